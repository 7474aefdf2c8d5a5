/*
 * Line3D keeps two distinct points and their squared distance to project points onto the infinite
 * line through them; Segment3D also keeps the length and gives the projection's position as a
 * ratio along A to B. Change rejects equal points, which would make the squared length zero and
 * the projection divide by it.
 */
using System;
using Microsoft.Xna.Framework;

namespace Melradex
{
    public class Line3D
    {
        protected Vector3 A, B;
        protected float lengthSquared;

        public Line3D(Vector3 a, Vector3 b)
        {
            Change(a, b);
        }

        public virtual void Change(Vector3 a, Vector3 b)
        {
            // Equal points would make lengthSquared zero and every projection divide by zero.
            if (a == b) { throw new ImpossibleException(); }
            A = a;
            B = b;
            lengthSquared = (A - B).LengthSquared();
        }

        public Vector3 ProjectPoint(Vector3 P)
        {
            return ProjectPoint(A, B, P, lengthSquared);
        }

        public static Vector3 ProjectPoint(Vector3 A, Vector3 B, Vector3 P)
        {
            return ProjectPoint(A, B, P, (A - B).LengthSquared());
        }
        /// <summary>
        /// With A (0,0,0), B (2,0,0) and P (1,5,0): dot 2 / 4 = 0.5, giving (1,0,0); the ratio is
        /// not clamped, so points past the ends project past them.
        /// </summary>
        public static Vector3 ProjectPoint(Vector3 A, Vector3 B, Vector3 P, float lengthSquared)
        {
            float ratio = Vector3.Dot(B - A, P - A) / lengthSquared;
            return A + ratio * (B - A);
        }
    }

    public class Segment3D : Line3D
    {
        private float length;

        public Segment3D(Vector3 a, Vector3 b) : base (a, b)
        { }

        public override void Change(Vector3 a, Vector3 b)
        {
            base.Change(a, b);
            // Change is virtual and Line3D's constructor calls it, so length is also set on
            // construction.
            length = (float)Math.Sqrt(lengthSquared);
        }

        /// <summary>
        /// 0 at A, 1 at B, outside [0, 1] beyond the ends; the example above gives 0.5.
        /// </summary>
        public float RatioOfProjectionIntoAB(Vector3 pointToProject)
        {
            return Vector3.Dot(pointToProject - A, B - A) / lengthSquared;
        }
    }
}
