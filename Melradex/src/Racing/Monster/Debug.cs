/*
 * Holds a global debug display mode that starts at None and is stepped forward by Switch.
 */
using System;
using Microsoft.Xna.Framework;

namespace Melradex.Racing.Monster
{
	public class Debug
	{
		private static UIBoxRatio_DoubleSided debugVelocityY;
		private static UIBoxRatio_DoubleSided debugVelocityX;
		private static UIBoxRatio_DoubleSided debugAccelX;
		private static UIBoxRatio_DoubleSided debugAccelY;
		private static UIBoxRatio_DoubleSided debugAngularVelo;
		private static UIBoxRatio debugDamperFront;
		private static UIBoxRatio debugDamperRear;

        public enum Type
        {
            Physics,
            CollBoxes,
            None,
            Performance,
            PrimitiveCount
        }

        private static Type type = Type.None;

		public static Type CurrentType { get { return type; } }


        public static void Switch()
		{
			// Steps through the declared order Physics, CollBoxes, None, Performance,
			// PrimitiveCount. Past the last value the number is undefined, so the mode wraps back
			// to Physics.
			type = (Type)((int)type + 1);
			if (!Enum.IsDefined(typeof(Type), type)) type = Type.Physics;
		}


		public static void Draw2D()
		{
		}


		public static void Draw3D()
		{
		}
	}
}
