using System;
using Microsoft.Xna.Framework;

namespace Melradex
{
	/// <summary>
	/// The game's camera (MelradexGame.Instance.Camera). Its pose is fed each frame through
	/// UpdateCustom. In LookAround mode the player orbits it with the right stick and zooms with
	/// the triggers, through UpdateLookAroundPosition.
	/// </summary>
	public class Camera3D
	{
		public enum ControlMode
		{
			Custom, LookAround
		}

		public class Setup
		{
			public readonly float FieldOfView, AspectRatio, NearPlane, FarPlane;

			public Setup(float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
			{
				FieldOfView = fieldOfView;
				AspectRatio = aspectRatio;
				NearPlane = nearPlane;
				FarPlane = farPlane;
			}
		}

		/// <summary>
		/// A camera pose. Up defaults to Vector3.Up. A value never set (default) has no Frustum,
		/// like the display buffers before the update thread's first camera update.
		/// </summary>
		public struct PosLookAtUp
		{
			public readonly Vector3 Pos;
			internal readonly Vector3 LookAt, Up;
			/// <summary>
			/// The view frustum of this pose with the game camera's projection.
			/// </summary>
			public readonly BoundingFrustum Frustum;

			public PosLookAtUp(Vector3 pos, Vector3 lookAt) : this(pos, lookAt, Vector3.Up) { }

			public PosLookAtUp(Vector3 pos, Vector3 lookAt, Vector3 up)
			{
				Pos = pos;
				LookAt = lookAt;
				Up = up;
				Camera3D camera = MelradexGame.Instance == null ? null : MelradexGame.Instance.Camera;
				Frustum = camera == null ? null : new BoundingFrustum(Matrix.CreateLookAt(pos, lookAt, up) * camera.Proj);
			}

			internal Matrix View => Matrix.CreateLookAt(Pos, LookAt, Up);
		}

		public delegate PosLookAtUp CameraUpdateDelegate();

		/// <summary>
		/// UseLessFOV narrows the field of view to this part of it (garage, paint shop, results).
		/// </summary>
		const float LessFOVFactor = 0.7f;
		const float LookAroundTurnSpeed = MathHelper.Pi;
		const float LookAroundMaxPitch = 1.4f;
		const float LookAroundZoomPerSecond = 2f;

		readonly Setup setup;
		bool useLessFOV;
		PosLookAtUp pose;
		float lookAroundYaw, lookAroundPitch, lookAroundDistance, lookAroundMinDistance, lookAroundMaxDistance;

		public ControlMode Control { get; set; }
		public Matrix View { get; private set; } = Matrix.Identity;
		public Matrix Proj { get; private set; }
		/// <summary>
		/// The camera's world matrix: its axes and, as translation, Pos.
		/// </summary>
		public Matrix OrientationMatrix { get; private set; } = Matrix.Identity;
		/// <summary>
		/// The frustum of the last pose given to UpdateCustom; null before the first.
		/// </summary>
		public BoundingFrustum CustomFrustum { get; private set; }

		public Vector3 Pos => pose.Pos;
		public Vector3 Up => pose.Up;
		public Vector3 LookDirection => Vector3.Normalize(pose.LookAt - pose.Pos);
		/// <summary>
		/// The camera takes the right stick and the triggers.
		/// </summary>
		public bool DoHandleInput => Control == ControlMode.LookAround;

		public Camera3D(Setup setup)
		{
			this.setup = setup;
			// At the origin looking along -Z, which the identity View is.
			pose = new PosLookAtUp(Vector3.Zero, Vector3.Forward);
			UpdateProj();
		}

		public bool UseLessFOV
		{
			get { return useLessFOV; }
			set { useLessFOV = value; UpdateProj(); }
		}

		void UpdateProj()
		{
			Proj = Matrix.CreatePerspectiveFieldOfView(setup.FieldOfView * (useLessFOV ? LessFOVFactor : 1f), setup.AspectRatio, setup.NearPlane, setup.FarPlane);
		}

		public void UpdateCustom(PosLookAtUp info)
		{
			pose = info;
			View = info.View;
			OrientationMatrix = Matrix.Invert(View);
			CustomFrustum = new BoundingFrustum(View * Proj);
		}

		public void EnableCustom(Vector3 pos, Vector3 lookAt)
		{
			Control = ControlMode.Custom;
			UpdateCustom(new PosLookAtUp(pos, lookAt));
		}

		/// <summary>
		/// The orbit starts behind the target, a little above it (positive pitch is above),
		/// halfway (geometrically) between the two distances.
		/// </summary>
		public void EnableLookAround(float minDistance, float maxDistance)
		{
			Control = ControlMode.LookAround;
			lookAroundMinDistance = minDistance;
			lookAroundMaxDistance = maxDistance;
			lookAroundDistance = (float)Math.Sqrt(minDistance * maxDistance);
			lookAroundYaw = 0f;
			lookAroundPitch = 0.3f;
		}

		/// <summary>
		/// Moves the orbit around center by this frame's input and returns the pose. forward,
		/// right and up are the axes of the orbit; it starts on the -forward side.
		/// </summary>
		public PosLookAtUp UpdateLookAroundPosition(Vector3 center, Vector3 forward, Vector3 right, Vector3 up)
		{
			if (DoHandleInput)
			{
				float seconds = (float)MelradexGame.gameTime.ElapsedGameTime.TotalSeconds;
				Vector2 stick = InputV3.StickRight;
				Vector2 triggers = InputV3.Triggers;

				lookAroundYaw += stick.X * LookAroundTurnSpeed * seconds;
				lookAroundPitch = MathHelper.Clamp(lookAroundPitch + stick.Y * LookAroundTurnSpeed * seconds, -LookAroundMaxPitch, LookAroundMaxPitch);
				// The left trigger moves away, the right one closer.
				lookAroundDistance *= (float)Math.Pow(LookAroundZoomPerSecond, (triggers.X - triggers.Y) * seconds);
				lookAroundDistance = MathHelper.Clamp(lookAroundDistance, lookAroundMinDistance, lookAroundMaxDistance);
			}

			Vector3 direction = Vector3.Transform(-forward, Matrix.CreateFromAxisAngle(right, -lookAroundPitch) * Matrix.CreateFromAxisAngle(up, lookAroundYaw));
			return new PosLookAtUp(center + direction * lookAroundDistance, center, up);
		}
	}
}
