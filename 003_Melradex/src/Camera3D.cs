using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex
{
	public class Camera3D
	{
		public Camera3D.ControlMode Control { get; set; }
		public BoundingFrustum CustomFrustum { get; set; }
		public bool DoHandleInput { get; set; }
		public void EnableCustom(Vector3 pos, Vector3 lookAt) { throw new NotImplementedException(); }
		public void EnableLookAround(float minDistance, float maxDistance) { throw new NotImplementedException(); }
		public Vector3 LookDirection { get; set; }
		public Matrix OrientationMatrix { get; set; }
		public Vector3 Pos { get; set; }
		public Matrix Proj { get; set; }
		public Vector3 Up { get; set; }
		public void UpdateCustom(Camera3D.PosLookAtUp info) { throw new NotImplementedException(); }
		public Camera3D.PosLookAtUp UpdateLookAroundPosition(Vector3 center, Vector3 forward, Vector3 right, Vector3 up) { throw new NotImplementedException(); }
		public bool UseLessFOV { get; set; }
		public Matrix View { get; set; }
		public class Setup
		{
			public Setup(float fieldOfView, float aspectRatio, float nearPlane, float farPlane) { }
		}
		public enum ControlMode
		{
			Custom
		}
		public class PosLookAtUp
		{
			public PosLookAtUp(Vector3 pos, Vector3 lookAt) { }
			public PosLookAtUp(Vector3 pos, Vector3 lookAt, Vector3 up) { }
			public BoundingFrustum Frustum { get; set; }
			public Vector3 Pos { get; set; }
		}
		public delegate Camera3D.PosLookAtUp CameraUpdateDelegate();
	}
}
