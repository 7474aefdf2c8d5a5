using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing
{
	/// <summary>
	/// Slipstream of the player's car: each frame, every car just ahead lends it some draft (the
	/// strongest wins, see Car.Draft), which lowers its drag, drives the draft sound and the DRAFT
	/// indicator. Two counter-rotating vortices trail from the rear corners of the car giving the
	/// most draft to the player's front corners, fading in and out with the draft.
	/// </summary>
	public static class Drafting
	{
		/// <summary>
		/// Draft right behind a car, the scale of Car.ComputeActualDrag's example (0.1 cuts the drag by
		/// 60% on easy); cars cannot overlap, so at most about 0.075 is reached.
		/// </summary>
		public const float MaxDraft = 0.1f;
		/// <summary>The slipstream ends this many car lengths behind a car (centre to centre).</summary>
		const float MaxDistanceInCarLengths = 4f;
		/// <summary>Cosine of the largest angle between the two cars' directions (about 25 degrees).</summary>
		const float MinAlignment = 0.9f;
		const float TransitionStep = 1f / 15f, SpinPerFrameAtMaxSpeed = 0.4f;
		const int Segments = 24, Turns = 3;
		const float MaxAlpha = 0.35f, RadiusOfWidth = 0.15f, RibbonHalfWidth = 0.3f;

		static BasicEffect effect;
		static VertexPositionColor[] vertices;
		static int sourceCarID;
		static float transition, spin;

		static float MaxDistance { get { return MaxDistanceInCarLengths * Car.MaxLengthOfEveryCar; } }

		public static void LoadContent()
		{
			effect = Drawing3D_V2.NewDefaultEffect;
			effect.VertexColorEnabled = true;
			vertices = new VertexPositionColor[2 * 2 * (Segments + 1)];
			Reset();
		}

		/// <summary>
		/// A new race starts without a vortex.
		/// </summary>
		public static void Reset()
		{
			sourceCarID = -1;
			transition = 0f;
			spin = 0f;
			Car.DisplayData.CurrentUpdate.DraftVortexTransition = 0f;
			Car.DisplayData.CurrentDraw.DraftVortexTransition = 0f;
		}

		/// <summary>
		/// Draft a car gets from a car ahead: MaxDraft right behind it, falling linearly to nothing at
		/// maxDistance behind it and at one leader width to its side; nothing unless both move the
		/// same way. Directions are unit vectors, or zero for a car at rest.
		/// </summary>
		public static float DraftBehind(Vector3 followerCenter, Vector3 followerDirection, Vector3 leaderCenter, Vector3 leaderDirection,
			Vector3 leaderRight, float leaderWidth, float maxDistance)
		{
			if (Vector3.Dot(followerDirection, leaderDirection) < MinAlignment)
				return 0f;
			Vector3 toFollower = followerCenter - leaderCenter;
			float behind = -Vector3.Dot(toFollower, leaderDirection);
			float aside = Math.Abs(Vector3.Dot(toFollower, leaderRight));
			if (behind <= 0f || behind >= maxDistance || aside >= leaderWidth)
				return 0f;
			return MaxDraft * (1f - behind / maxDistance) * (1f - aside / leaderWidth);
		}

		/// <summary>
		/// Runs on an update thread once the cars have moved and the collision data is ready; fills
		/// the vortex fields of the display data being updated.
		/// </summary>
		public static void Update()
		{
			CarAudio.Draft.engineStates[0].Volume = 0f;
			Car player = Car.PlayerCar0;
			int strongest = -1;
			if (MelradexGame.UpdateGameplay)
			{
				player.GetDraftInfo(out Vector3 center, out Vector3 direction, out _);
				float best = 0f;
				foreach (Car leader in Car.Items)
				{
					if (!Car.DistanceAreaLessThanOneAndAHalf(player.ID, leader.ID))
						continue;
					leader.GetDraftInfo(out Vector3 leaderCenter, out Vector3 leaderDirection, out Vector3 leaderRight);
					float draft = DraftBehind(center, direction, leaderCenter, leaderDirection, leaderRight, leader.Specs.Width, MaxDistance);
					if (draft <= 0f)
						continue;
					player.Draft = draft;
					if (draft > best)
					{
						best = draft;
						strongest = leader.ID;
					}
				}
				player.UpdateGameplayIndicatorValues();
				spin = MathHelper.WrapAngle(spin + SpinPerFrameAtMaxSpeed * player.SpeedRatio);
			}

			if (strongest >= 0)
				sourceCarID = strongest;
			transition = MathHelper.Clamp(transition + (strongest >= 0 ? TransitionStep : -TransitionStep), 0f, 1f);
			CarDisplayData.Instance display = Car.DisplayData.CurrentUpdate;
			display.DraftVortexTransition = transition;
			if (transition > 0f)
				FillVortices(display, player, Car.Items[sourceCarID]);
		}

		/// <summary>
		/// Each vortex starts at a rear corner of the leader and ends at the same front corner of the
		/// follower. Its transform maps (radius across, radius up, wake length) with no translation;
		/// the wave direction holds the wake's axis and the vortex's spin angle.
		/// </summary>
		static void FillVortices(CarDisplayData.Instance display, Car follower, Car leader)
		{
			Corners(leader, false, out Vector3 startLeft, out Vector3 startRight, out Vector3 right, out Vector3 up);
			Corners(follower, true, out Vector3 endLeft, out Vector3 endRight, out _, out _);
			float radius = leader.Specs.Width * RadiusOfWidth;

			display.DraftVortexStartLeft = startLeft;
			display.DraftVortexStartRight = startRight;
			display.DraftVortexTransformLeft = VortexTransform(right * radius, up * radius, endLeft - startLeft);
			display.DraftVortexTransformRight = VortexTransform(right * radius, up * radius, endRight - startRight);
			display.DraftVortexWaveDirectionLeft = new Vector4(Vector3.Normalize(endLeft - startLeft), spin);
			display.DraftVortexWaveDirectionRight = new Vector4(Vector3.Normalize(endRight - startRight), -spin);
			display.DraftVortexCarDistanceRatio = Utils.clampRatio(Vector3.Distance(startLeft + startRight, endLeft + endRight) / 2f / MaxDistance);
		}

		static void Corners(Car car, bool front, out Vector3 left, out Vector3 right, out Vector3 rightAxis, out Vector3 up)
		{
			car.GetDraftInfo(out Vector3 center, out _, out rightAxis);
			up = car.OrientationUp;
			Vector3 forward = Vector3.Cross(up, rightAxis);
			Vector3 end = center + forward * (front ? 1f : -1f) * car.Specs.Length / 2f;
			left = end - rightAxis * car.Specs.Width / 2f;
			right = end + rightAxis * car.Specs.Width / 2f;
		}

		static Matrix VortexTransform(Vector3 across, Vector3 up, Vector3 wake)
		{
			Matrix m = Matrix.Identity;
			m.Right = across;
			m.Up = up;
			m.Backward = wake;
			return m;
		}

		/// <summary>
		/// Draws the vortices of the display data being drawn, over the scene, as translucent ribbons
		/// winding round the wake and fading towards its end. A game without racing loads no
		/// drafting and draws none.
		/// </summary>
		public static void DrawEffect()
		{
			if (effect == null)
				return;
			CarDisplayData.Instance display = Car.DisplayData.CurrentDraw;
			if (display.DraftVortexTransition <= 0f)
				return;
			float alpha = MaxAlpha * display.DraftVortexTransition * (1f - display.DraftVortexCarDistanceRatio);
			int half = vertices.Length / 2;
			FillRibbon(0, display.DraftVortexStartLeft, display.DraftVortexTransformLeft, display.DraftVortexWaveDirectionLeft, alpha);
			FillRibbon(half, display.DraftVortexStartRight, display.DraftVortexTransformRight, display.DraftVortexWaveDirectionRight, alpha);

			GraphicsDevice device = MelradexGame.Draw2D.Device;
			device.RasterizerState = RasterizerState.CullNone;
			device.DepthStencilState = DepthStencilState.DepthRead;
			device.BlendState = BlendState.AlphaBlend;
			effect.View = MelradexGame.Instance.Camera.View;
			effect.Projection = MelradexGame.Instance.Camera.Proj;
			effect.CurrentTechnique.Passes[0].Apply();
			device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, half - 2);
			device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, half, half - 2);
			device.DepthStencilState = DepthStencilState.Default;
		}

		/// <summary>
		/// A strip along the wake whose two edges wind Turns times round its axis, widening as it goes.
		/// </summary>
		static void FillRibbon(int first, Vector3 start, Matrix transform, Vector4 wave, float alpha)
		{
			Vector3 axis = new Vector3(wave.X, wave.Y, wave.Z);
			for (int i = 0; i <= Segments; i++)
			{
				float t = i / (float)Segments;
				Vector3 center = start + transform.Backward * t;
				Vector3 radial = Vector3.Transform(transform.Right, Matrix.CreateFromAxisAngle(axis, wave.W + Turns * MathHelper.TwoPi * t)) * (1f + t);
				Color color = Color.White * (alpha * (1f - t));
				vertices[first + 2 * i] = new VertexPositionColor(center + radial * (1f - RibbonHalfWidth), color);
				vertices[first + 2 * i + 1] = new VertexPositionColor(center + radial * (1f + RibbonHalfWidth), color);
			}
		}
	}
}
