/*
 * Keeps one off-screen scene target sized for the maximum supersampling factor and renders into a
 * variable part of it. LoadContent must run first: it sets the range and allocates the target.
 * Update lowers a ratio clamped to 0.5–1 by 0.1 on slow gameplay frames, and raises it by 0.06 per
 * frame once half a second passes without slowness. The viewport and size properties turn that
 * ratio into a factor between the midpoint and the maximum.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Melradex
{
	public class SuperSamplingDynamic
	{
		public static RenderTarget2D SceneTarget;
		public static SamplerState Sampler = SamplerState.AnisotropicClamp;
		static double LastTimeWasRunningSlowly;
		 
		static Point minResolution;
		static Vector2 SuperSamplingFactorRange;
		
		static float dynamicRatio; 
		
		
		// ---- super sampling ----
		// Create a scene at a higher resolution to eliminate excess jaggies
		public static void LoadContent (Point MinResolution, float SamplingFactorMax)
		{
			minResolution = MinResolution;
			
			if( SamplingFactorMax < 1.0f)
				throw new Exception( "Sampling Factor Max must be >= 1" );
			
			SuperSamplingFactorRange = new Vector2 (1f, SamplingFactorMax);
			
			DynamicRatio = 1f;
			
			PresentationParameters pParams = MelradexGame.Draw2D.Device.PresentationParameters;
			
			SceneTarget = new RenderTarget2D (MelradexGame.Draw2D.Device, 
				(int) (MinResolution.X * SamplingFactorMax),
				(int) (MinResolution.Y * SamplingFactorMax),
				false,
				pParams.BackBufferFormat,
				pParams.DepthStencilFormat,
				0,
				RenderTargetUsage.DiscardContents
			);
			
			// -1 means no slow frame has been recorded, so the ratio cannot grow until a first
			// slowdown.
			LastTimeWasRunningSlowly = -1;
		}
		
		
		/// <summary>
		/// This is the top-left region of SceneTarget actually drawn this frame.
		/// </summary>
		public static Rectangle SourceRectangle { get { return new Rectangle (0, 0, CurrentWidth, CurrentHeight); } }
		
		public static int CurrentWidth { get { return (int) (minResolution.X * ratioToMinResolution); } }
		
		public static int CurrentHeight { get { return (int) (minResolution.Y * ratioToMinResolution); } }
		
		/// <summary>
		/// With minimum width 1280 and factor max 2, a current width of 1920 gives 1920 / 2560 =
		/// 0.75.
		/// </summary>
		public static float RatioToMaxSize { get { return CurrentWidth / (minResolution.X * SuperSamplingFactorRange.Y); } }
		
		public static void SetRenderTarget ()
		{
			MelradexGame.Draw2D.Device.SetRenderTarget (SceneTarget);
			
			MelradexGame.Draw2D.Device.Viewport = new Viewport (0, 0,
	    		(int) (minResolution.X * ratioToMinResolution),
	    		(int) (minResolution.Y * ratioToMinResolution));
		}
		
		public static void Update (GameTime gameTime)
		{
			// only check if game is running slowly...
			if (gameTime.IsRunningSlowly && MelradexGame.UpdateGameplay)
			{
				DynamicRatio -= 0.1f;
				
				LastTimeWasRunningSlowly = gameTime.TotalGameTime.TotalSeconds;
				
				return;
			}
			
			// or has been not running slowly for some seconds
			if (HasBeenNotRunningSlowly (gameTime))
				DynamicRatio += 0.06f;
		}
		
		static float DynamicRatio
		{
			get { return dynamicRatio; }
			set { dynamicRatio = MathHelper.Clamp (value, 0.5f, 1f); }
		}
		
		/// <summary>
		/// With factor max 2, a ratio of 0.5 gives factor 1.5, so 1280x720 renders at 1920x1080; a
		/// ratio of 1 uses the full 2560x1440 target.
		/// </summary>
		static float ratioToMinResolution { get { return MathHelper.Lerp (SuperSamplingFactorRange.X, SuperSamplingFactorRange.Y, dynamicRatio); } }

		
		/// <summary>
		/// This stays true on every frame after the 0.5 s gap, so the ratio climbs 0.06 per frame
		/// until the clamp at 1.
		/// </summary>
		static bool HasBeenNotRunningSlowly (GameTime gameTime)
		{
			if (LastTimeWasRunningSlowly <= 0)
				return false;
			
			return gameTime.TotalGameTime.TotalSeconds - LastTimeWasRunningSlowly > 0.5f;
		}
	}
}
