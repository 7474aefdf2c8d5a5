/*
 * Static debug tool that draws an avatar and lets a gamepad move, rotate, scale and animate it, or
 * fly a free camera. Turning Enabled on moves the avatar back to ResetPos and copies the game
 * camera's position, direction and up vector. Draw is called once per pass and reads input only on
 * the first pass. Clicking the left stick switches between avatar mode and camera mode. ViewMat
 * builds a view matrix from the free-camera state, while Draw itself renders with the game
 * camera's matrices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Melradex
{
	public class AvatarManualPlacement
	{
					 static bool enabled = false;

		/// <summary>
		/// Per-axis multipliers for how far the sticks move the avatar each frame while A is held.
		/// </summary>
		public static Vector3 FactorTranslation = Vector3.One;
		public static float FactorTranslationCamera = 1;

		public static Vector3 ResetPos = Vector3.Zero;



		static AvatarRenderer render = null;
		static float scale = 1;
		static Vector3 pos = ResetPos;
		static Vector3 rot = Vector3.Zero;

		const int modeAvatar = 0;
		const int modeCamera = 1;

		/// <summary>
		/// Index into AvatarAnimationPreset. LeftShoulder steps it forward and wraps it to 0 once
		/// the value is not a defined preset.
		/// </summary>
		static int animPreset = 10;
		static AvatarAnimation anim = new AvatarAnimation((AvatarAnimationPreset)animPreset);

		static int mode = modeAvatar;//0 = Avatar, 1 = Cam

		static Vector3 camPos, camDir, camUp;

		public static bool Enabled
		{
			set
			{
				// Only a change from false to true resets the position and copies the camera.
				// Setting true while already enabled keeps the current placement.
				if (!enabled)//Passage de false à true
				{
					if (value)
					{
						pos = ResetPos;
						RecordCurrentCamPos();
					}
				}
				enabled = value;
			}
			get
			{
				return enabled;
			}
		}

		public static AvatarRenderer Render { set { render = value; } }

		public static void Draw(bool isFirstPass)
		{
			if (!enabled)
				return;
			// If no renderer was supplied through Render, one is created here for a random avatar
			// on the first draw.
			if (render == null)
				render = new AvatarRenderer(AvatarDescription.CreateRandom(), false);

			// Input is read only on the first pass, so a frame drawn in several passes applies
			// each stick movement once.
			if (isFirstPass)
				HandleInput();

			render.View = MelradexGame.Instance.Camera.View;
			render.Projection = MelradexGame.Instance.Camera.Proj;
			render.World = World;

			render.Draw(anim);
		}

		static Matrix World
		{
			get
			{
				// The avatar is scaled first, then rotated about X, Y and Z in that order, and
				// translated last, so it rotates about its own origin rather than about the world
				// origin.
				return Matrix.CreateScale(scale) * Matrix.CreateRotationX(rot.X) *
					Matrix.CreateRotationY(rot.Y) * Matrix.CreateRotationZ(rot.Z) *
					Matrix.CreateTranslation(pos);
			}
		}

		static void HandleInput()
		{
			if (!MelradexGame.Input.PadIndexFound)
				return;

			if (!Enabled)
				return;

			// Toggles the mode with a modulo of 2, so mode 1 goes back to 0.
			if (MelradexGame.Input.justReleasedV3(Buttons.LeftStick))
				mode = (mode + 1) % 2;

			if (mode == modeAvatar)
			{
				if (MelradexGame.Input.justReleasedV3(Buttons.Back))
				{
					scale = 1;
					rot = Vector3.Zero;
				}
				if (MelradexGame.Input.justReleasedV3(Buttons.Start))
					pos = ResetPos;

				if (MelradexGame.Input.justReleasedV3(Buttons.LeftShoulder))
				{
					animPreset++; if (!Enum.IsDefined(typeof(AvatarAnimationPreset), (AvatarAnimationPreset)animPreset)) animPreset = 0;
					anim = new AvatarAnimation((AvatarAnimationPreset)animPreset);
				}
				if (MelradexGame.Input.justReleasedV3(Buttons.RightShoulder))
					render = new AvatarRenderer(AvatarDescription.CreateRandom(), false);




				// Left stick controls X and Z position
				if (MelradexGame.Input.isPressedV3(Buttons.A))
				{
					// While A is held, left stick Y moves X, right stick Y moves Y, and left stick
					// X moves along negative Z. The return lets only one held button act per
					// frame, checked in the order A, X, B, Y.
					pos.X += InputV3.StickLeft.Y * FactorTranslation.X;
					pos.Y += InputV3.StickRight.Y * FactorTranslation.Y;
					pos.Z -= InputV3.StickLeft.X * FactorTranslation.Z;

					return;
				}

				if (MelradexGame.Input.isPressedV3(Buttons.X))
				{
					rot.X += InputV3.StickLeft.X * .1f;
					rot.Y += InputV3.StickRight.X * .1f;
					// The difference between the two triggers rolls the avatar about Z, 0.1 radian
					// per frame at full press.
					rot.Z += (InputV3.Triggers.X - InputV3.Triggers.Y) * .1f;

					return;
				}

				if (MelradexGame.Input.isPressedV3(Buttons.B))
				{
					scale += InputV3.StickLeft.X * .05f;
					// At full stick the scale changes by 0.05 per frame. It is then held between
					// 0.01 and 100.
					scale = MathHelper.Clamp(scale, .01f, 100); // don't let the scale get too extreme
					return;
				}

				if (MelradexGame.Input.isPressedV3(Buttons.Y))
				{
					// Scrubs the animation by up to 0.05 seconds per frame. A negative stick value
					// passes a negative time span.
					anim.Update(TimeSpan.FromSeconds(InputV3.StickLeft.X * .05f), true);
					return;
				}
			}
			else if (mode == modeCamera)
			{
				// When Triggers.X exceeds Triggers.Y, the camera moves backward along its
				// normalized look direction, 0.3 units per frame times FactorTranslationCamera at
				// full press.
				camPos -= Vector3.Normalize(camDir) * (InputV3.Triggers.X - InputV3.Triggers.Y) * .3f * FactorTranslationCamera;

				// Yaw turns the direction about world Y. Pitch then turns it about the side axis,
				// which is the cross product of the direction and the up vector. camUp itself is
				// never changed.
				camDir = Vector3.Transform(camDir, Matrix.CreateRotationY(-InputV3.StickLeft.X * .1f));
				Vector3 rotAxisCam = Vector3.Normalize(Vector3.Cross(camDir, camUp));
				camDir = Vector3.Transform(camDir, MyMath.MatrixRotationAxisCenter(Vector3.Zero, rotAxisCam, InputV3.StickLeft.Y * .1f));


				// The right stick strafes along the side axis and along the direction crossed with
				// the side axis, using the same speed factor.
				camPos += rotAxisCam * InputV3.StickRight.X * .3f * FactorTranslationCamera;
				camPos += Vector3.Normalize(Vector3.Cross(camDir, rotAxisCam)) * InputV3.StickRight.Y * .3f * FactorTranslationCamera;
			}
		}

		private static void RecordCurrentCamPos()
		{
			camPos = MelradexGame.Instance.Camera.Pos;
			camDir = MelradexGame.Instance.Camera.LookDirection;
			camUp = MelradexGame.Instance.Camera.Up;
		}

		public static Matrix ViewMat
		{
			get
			{
				// The camera looks at the point one direction vector ahead of its position.
				return Matrix.CreateLookAt(camPos, camPos + camDir, camUp);
			}
		}
	}
}
