using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Melradex;
using Melradex.DebugTools;
using Melradex.Menus3D;
using Melradex.Racing.Monster;

namespace Melradex.Racing
{
	public class RacingGame:
		MelradexGame
	{

		#region FIELDS

		public	 static List<ModelMesh>	MeshesWithChangingParameters = new List<ModelMesh>();

		private bool endOfFirstLoad;

		#endregion
		#region OBJECT

		public	  static readonly string	PathModels				= "Models/";
		public	  static readonly string	PathModelsCar			= PathModels + "Cars/";
		public	  static readonly string	PathModelsEnv			= PathModels + "Environment/";
		public	  static readonly string	PathSFX					= "SFX/";
																			
		public	  static readonly string	TechniqueNormalDepth	= "NormalDepth";
		public	  static readonly string	TechniqueToon			= "Toon";
		public	  static readonly string	TechniqueLambert		= "Lambert";


		public static Stopwatch	watch;

		private static Effect postProcessEdgesEffect;
		private static RenderTarget2D	normalDepthRenderTarget;
		private static RenderTarget2D	UIrenderTarget;
		private static Rectangle		screenDestRect;

		//=============================================================================
		//=============================================================================
		public static bool IsThereActuallyRacing => Id == ID.StockCar || Id == ID.Racing2;

		//=============================================================================
		//=============================================================================
		public RacingGame(GameSpecifics data) :
			base(
				data.GameID,
				data.SupportFullHD && SupportHDReady ? 1920 : 1280,
				data.GameName,
				new Melradex.Threading.ThreadTaskDelegate(ContentLoad.Callback),
				(float)16/(float)9,
				false,
				true,
				false,
				false,
				false,
				false,
				false,
				new Camera3D.Setup(MathHelper.ToRadians(70), (float)16/(float)9, 0.01f, 600f)
			)
		{
			Content.RootDirectory =	"Content";

			watch =	new Stopwatch();

			TargetElapsedTime =		TimeSpan.FromMilliseconds(33.3667);
		}

		//=============================================================================
		//=============================================================================
		protected override void	Initialize()
		{
			DebugInfoOverrideSpriteBatch =	false;

			base.Initialize();

			Thread.CurrentThread.SetProcessorAffinity(1);
		}

		//=============================================================================
		//=============================================================================
		protected override void LoadContent()
		{
			base.LoadContent();
		}
		public static void LoadContentCustom()
		{
			postProcessEdgesEffect =	MelradexGame.ContentManager.Load<Effect>("Effects/PostProcessEdgesEffect");

			PresentationParameters presentationParameters =	Draw2D.Device.PresentationParameters;
			//override super sampling for speed on monster truck
			SuperSamplingDynamic.LoadContent(Id == ID.Racing3MonsterTruck ? new Point(1920, 1080) : new Point(1280, 720), Id ==  ID.Racing3MonsterTruck ? 1.0f : 2.0f);

			normalDepthRenderTarget =	new RenderTarget2D
			(
				Draw2D.Device,
				SuperSamplingDynamic.SceneTarget.Width,
				SuperSamplingDynamic.SceneTarget.Height,
				false,
				presentationParameters.BackBufferFormat,
				presentationParameters.DepthStencilFormat,
				0,
				RenderTargetUsage.DiscardContents
			);

			UIrenderTarget =	new RenderTarget2D
			(
				Draw2D.Device,
				UI.UISize.X,
				UI.UISize.Y,
				false,
				presentationParameters.BackBufferFormat,
				presentationParameters.DepthStencilFormat,
				0,
				RenderTargetUsage.DiscardContents
			);

			screenDestRect =	new Rectangle(0, 0, Draw2D.Device.Viewport.Width, Draw2D.Device.Viewport.Height);



		}

		//=============================================================================
		//=============================================================================
		protected override void	UnloadContent()
		{
		}
		protected override void Update(GameTime gameTime)
		{
			watch.Reset();
			watch.Start();

			base.StartOfFrame(gameTime);

			bool continueToUpdate				=	ContentLoadFinished &&
													AvatarCrowd.Ready &&
													CarNumber.Ready &&
													AvatarCrowd.PlayerAvatarsReady;


			if (continueToUpdate)
			{

				if (!base.IsFixedTimeStep)
				{
					base.IsFixedTimeStep = true;
				}

				if (!endOfFirstLoad)
				{
					endOfFirstLoad =	true;
					CarAudio.PlaySFX(CarAudio.SFXID.Gentlemen);
				}

				Input.Update(gameTime);

				UpdateGameplay =	!Menu3DManager.Instance.Active ||
									 Menu3DManager.Instance.ModeDemo ||
									 Id == ID.Racing3MonsterTruck &&
									 RaceLogic.Instance.ShowingGarageOrPaintShop;

				UpdateGameplay = UpdateGameplay && !(UI.ShowingUpSell && !Menu3DManager.Instance.ModeDemo) &&
								 (Id != ID.Racing3MonsterTruck || Monster.Logic.UpdateGameplay);

				if (Id == ID.Racing3MonsterTruck)
					Monster.Logic.Update();
				else if (GameSpecifics.Data.BufferedUpdate)
				{
					SpinWait.SpinUntil(() => !UpdateThread.UpdateWorldWorking); //wait for the update thread

					UpdateSerial();

					if (base.IsActive || Networking.Utils.SessionOK)
					{
						Car.DisplayData.SwitchBuffers();
					}
				}
			}
			else
			{
				base.IsFixedTimeStep = false;
			}

			if (continueToUpdate)
				MelradexGame.Debug_TimeRuler_BeginMark("UPDATE BASE", Color.White);

			base.Update(gameTime);

			if (continueToUpdate)
			{
				MelradexGame.Debug_TimeRuler_EndMark("UPDATE BASE");
#if !RACING_DETACHED_THREAD


				if (GameSpecifics.Data.BufferedUpdate)
				{
					// Raised before the signal, so the next update waits for this frame's work even
					// when the thread has not woken yet.
					UpdateThread.UpdateWorldWorking = true;
					UpdateThread.WaitHandleUpdateWorldStart.Set(); //start the other update thread now
				}
#endif
			}
		}
		void UpdateSerial()
		{


			RaceLogic.Instance.CheckAndDoDeferredReset();


			foreach (Car car in Car.Items)
			{
				if (UpdateGameplay || PreviousFrameWasUpdateGameplay)
					car.Update_SkidInfo();
			}

			Tachometer.Instance.Value =	Car.PlayerCar0.SpeedRatio;

			CounterTower.Instance.LapCount =	Math.Min(RaceLogic.Instance.LapCount, Car.PlayerCar0.Lap);
			CounterTower.Instance.PlayerRank =	Car.PlayerCar0.Rank;

			for (int i =	0; i < Car.Items.Count; i++)
				CounterTower.Instance.SortedIndexes[i] =	RaceLogic.Instance.CarAtRank(i);

			RaceLogic.Instance.SwitchBuffers();
			UI.Menus.Update();

			if (Input.PadIndexFound)
			{

				bool preventHapticFeedback	=	!UpdateGameplay			||
												Menu3DManager.Instance.ModeDemo;

				Car.PlayerCar0.CollisionVibration =	preventHapticFeedback ? 0f : Utils.decrementRatio(Car.PlayerCar0.CollisionVibration, 12);

				GamePad.SetVibration(Input.PlayerIndex, preventHapticFeedback ? 0f : Car.PlayerCar0.CollisionVibration, 0f);
			}

		}

		//=============================================================================
		//=============================================================================
		protected override void Draw(GameTime gameTime)
		{

			MelradexGame.Debug_TimeRuler_BeginMark("DRAWS", Color.Green);
			Monster.Draw.PrimitiveCount = 0;


			if (AvatarCrowd.DeferredRender) AvatarCrowd.Initialize();
			if (CarIcons.Instance != null)
				CarIcons.Instance.RedrawPlayerIfNecessary(); //update the player car icon with the live car directly before rendering (not the same as the live player car)

			if (CarIcons.Instance != null && CarIcons.Instance.DeferredRender) CarIcons.Instance.Render();


			if (Menu3DManager.DeferredRender) Menu3DManager.Instance.PreRender();
			if (Progression.DeferredRender) Progression.Instance.PreRender();

			GraphicsDevice.Clear(Color.CornflowerBlue);

			if (ContentLoadFinished && AvatarCrowd.Ready)
			{
				if (UI.GameplayUItransition.Transition > 0f && IsThereActuallyRacing)
				{
					EnvironmentObjects.overrideEffect.Parameters["Texture"].SetValue((Monster.Car.Palette == null) ? Car.PaletteTexture : Monster.Car.Palette);

					CounterTower.Instance.Draw(false, TechniqueNormalDepth, TechniqueNormalDepth);
					CounterTower.Instance.Draw(true, TechniqueLambert, TechniqueLambert);
					DrawEdges(CounterTower.Instance.TargetNormalDepth, 0.6f, 50f);

					Tachometer.Instance.Render(false, TechniqueNormalDepth);
					Tachometer.Instance.Render(true, TechniqueToon);
					DrawEdges(Tachometer.Instance.RenderNormalDepth, 0.6f, 0.1f);
				}

				PreRenderTarget.RenderAll();

				
				Menu3DManager.Instance.Render(true, TechniqueLambert);

				bool bCarShop =	MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck &&
								!MelradexGame.UpdateGameplay &&
								!RaceLogic.Instance.ShowingGarageOrPaintShop;
				if (!bCarShop)
				{
					SuperSamplingDynamic.Update(gameTime);

					Draw2D.Device.RasterizerState = RasterizerState.CullCounterClockwise;

					//render normal depth
					//--------------------------------------------------------------
					Draw2D.Device.SetRenderTarget(normalDepthRenderTarget);
					Draw2D.Device.Viewport = new Viewport(0, 0, SuperSamplingDynamic.CurrentWidth, SuperSamplingDynamic.CurrentHeight);
					Draw2D.Device.Clear(Color.Transparent);

					Draw3DItems_EdgeDetect(false);

					//render toon scene
					//--------------------------------------------------------------
					SuperSamplingDynamic.SetRenderTarget();
					Draw2D.SpriteBatch.Begin();
					Draw2D.SpriteBatch.Draw(EnvironmentObjects.TextureSky, Draw2D.Device.Viewport.Bounds, Color.White);
					Draw2D.SpriteBatch.End();

					Draw3DItems_EdgeDetect(true);

					//edges
					//--------------------------------------------------------------
					DrawEdges(normalDepthRenderTarget, SuperSamplingDynamic.RatioToMaxSize, Id == ID.Racing3MonsterTruck ? 0.07f : 0.1f);
					Skidmarks.Draw();
					Drafting.DrawEffect();
					AvatarCrowd.Draw();

				}

				//ui
				//--------------------------------------------------------------
				Draw2D.Device.SetRenderTarget(UIrenderTarget);
				Draw2D.Device.Clear(Color.Transparent);
				if (!QuakeCam.Enabled)
				{
					UI.DrawFixedResolution();
					if (MelradexGame.Id == ID.Racing3MonsterTruck)
					{
						if (MelradexGame.DebugLoaded)
							DebugSystem.Instance.TimeRuler.Visible = Monster.Debug.CurrentType == Monster.Debug.Type.Performance;

						base.Draw(gameTime);
					}
				}
				//final composite
				//--------------------------------------------------------------
				Draw2D.Device.SetRenderTarget(null);

				Draw2D.SpriteBatch.Begin(
					SpriteSortMode.Immediate,
					null,
					SuperSamplingDynamic.Sampler,
					null,
					null,
					null);

				Draw2D.SpriteBatch.Draw(SuperSamplingDynamic.SceneTarget, screenDestRect, SuperSamplingDynamic.SourceRectangle, Color.White);

				Draw2D.SpriteBatch.Draw(UIrenderTarget, screenDestRect, Color.White);
				Draw2D.SpriteBatch.End();

				Draw2D.PrepareFor3D();

				if (MelradexGame.Id != ID.Racing3MonsterTruck)
					base.Draw(gameTime);
			}
			Draw2D.Device.SetRenderTarget(null);

			UI.DrawDebug(gameTime);

			DrawSplashScreenV2(
				ContentLoadFinished && AvatarCrowd.Ready && AvatarCrowd.PlayerAvatarsReady,
				AvatarCrowd.ReadyRatio);




			MelradexGame.Debug_TimeRuler_EndMark("DRAWS");

			watch.Stop();
			
			TimeIntoFrameAtEndDraw =	watch.Elapsed.TotalMilliseconds;


		}
		public void SaveRenderTarget()
		{
		}


		void DrawAvatar(int? renderIndex, float rotY, Matrix avatarWorld)
		{
			AvatarRenderer avatar =	!renderIndex.HasValue ? AvatarCrowd.PlayerRender : AvatarCrowd.aRenders[renderIndex.Value % AvatarCrowd.aRenders.Length];

			//transform of the model		
			Matrix	modelTransform =	RaceLogic.Instance.ShowingResults ?
											Car.PlayerCar0.ShowingResultsTransform :
											RaceLogic.Instance.ShowingGarageOrPaintShop ?
												Car.PlayerCar0.GarageTransform :
												Matrix.Identity;

			avatar.World =	Matrix.CreateScale(0.04f) * Matrix.CreateRotationY(rotY) * modelTransform * avatarWorld;

			avatar.View =	MelradexGame.Instance.Camera.View;
			avatar.Projection = MelradexGame.Instance.Camera.Proj;

			avatar.LightDirection =	Vector3.Normalize(modelTransform.Backward);

			//animation position
			AvatarAnimation animation =		!renderIndex.HasValue ? AvatarCrowd.aAnim : AvatarCrowd.AnimClap;
			int phaseIndex =	!renderIndex.HasValue ? 0 : renderIndex.Value;
			animation.CurrentPosition =		TimeSpan.FromSeconds(
												(MelradexGame.gameTime.TotalGameTime.TotalSeconds + ((float)phaseIndex/(float)AvatarCrowd.aRenders.Length)) %
												animation.Length.TotalSeconds);

			avatar.Draw(animation);
		}
		//=============================================================================
		//=============================================================================
		void Draw3DItems_EdgeDetect(bool isColorPass)
		{
			MeshInstance.PrimitiveCount =	0;

			Car.DrawCountersStartOfFrame();

			string techniqueColor =	isColorPass ? TechniqueToon : TechniqueNormalDepth;
			string techniqueLambert =	isColorPass ? TechniqueLambert : TechniqueNormalDepth;
							
			GraphicsDevice.BlendState = BlendState.Opaque;
			GraphicsDevice.DepthStencilState = DepthStencilState.Default;

			//player on results
			//--------------------------------------------------------------
			if (RaceLogic.Instance.ShowingResults && AvatarCrowd.PlayerRender != null)
			{
				MelradexGame.Debug_TimeRuler_BeginMark("AVATARS", Color.Chocolate);

				DrawAvatar
				(
					null,
					0,
					Matrix.CreateTranslation(Car.PlayerCar0.ShowingResultsTransform.Up * Car.PlayerCar0.Specs.boundingBoxData.OriginalBox.Max.Z)
				);

				for (int i =	0; i < 20; i++)
				{
					float progress =	((float)(i * 2 + ((i * 2) % 2))) / 80;

					Vector2 localPos =	Utils.MoveInCircle(progress) * Car.MaxLengthOfEveryCar * ((i % 2 == 0) ? 0.9f : 1.1f);

					DrawAvatar
					(
						i,
						MathHelper.PiOver2 + MathHelper.TwoPi * progress,
						Matrix.CreateTranslation
						(
							(Car.PlayerCar0.ShowingResultsTransform.Forward * Car.MaxLengthOfEveryCar * 0.35f) +
							 Vector3.Normalize(Car.PlayerCar0.ShowingResultsTransform.Right) * localPos.X -
							 Vector3.Normalize(Car.PlayerCar0.ShowingResultsTransform.Backward)  * localPos.Y
						)
					);
				}

				MelradexGame.Debug_TimeRuler_EndMark("AVATARS");
			}

			//track and environment
			if (IsThereActuallyRacing)
			{
				RoadTrack.overrideEffectTechnique = techniqueLambert;
				RoadTrack.Instance.Draw(gameTime);

				EnvironmentObjects.overrideEffect.Parameters["Texture"].SetValue(Car.PaletteTexture);
				RoadTrack.overrideEffectTechnique = techniqueLambert;
				RoadTrack.Instance.DrawBarrierVertices();

				EnvironmentObjects.overrideEffectTechnique = techniqueLambert;
				EnvironmentObjects.Instance.Draw_NoEdges();
			}
			else
			{
				if (Monster.Car.Instance != null)
					Monster.Draw.Draw3DItems_EdgeDetect_MonsterTruck(isColorPass);

				return; //don't draw additional items (cars)
			}

			string passTag =	isColorPass ? "SHADING" : "NORM-DEPTH";

			string TagBody =			"BODY " + passTag;
			string TagWheelHighP =		"WHEEL HIGHP " + passTag;
			string TagWheelLowP =		"WHEEL LOWP " + passTag;
			string TagGarniture =		"GARNITURE " + passTag;
			string TagLights =			"LIGHTS " + passTag;			
			string TagInFieldObjects =	"INFIELD OBJ  " + passTag;
			string TagInField =			"INFIELD  " + passTag;
			string tagCar =	" " + passTag;

			//clouds
			//--------------------------------------------------------------
			EnvironmentObjects.overrideEffectTechnique = techniqueColor;
			EnvironmentObjects.Instance.DrawClouds();


			//gradins
			//--------------------------------------------------------------
			MelradexGame.Debug_TimeRuler_BeginMark(TagInFieldObjects, Color.Gold);
			if (isColorPass)
			{
				GraphicsDevice.BlendState = BlendState.AlphaBlend;
			}

			//always use edge detect lit effect for alpha blends
			EnvironmentObjects.overrideEffectTechnique = techniqueLambert;
			EnvironmentObjects.overrideEffect.Parameters["LightDirection"].SetValue(GameSpecifics.Data.LightDir);
			EnvironmentObjects.Instance.DrawGradins();
			GraphicsDevice.BlendState = BlendState.Opaque;
			MelradexGame.Debug_TimeRuler_EndMark(TagInFieldObjects);

			//in field objects - other grandstands and street sign
			//--------------------------------------------------------------
			MelradexGame.Debug_TimeRuler_BeginMark(TagInField, Color.CornflowerBlue);
			EnvironmentObjects.overrideEffectTechnique = techniqueColor;
			EnvironmentObjects.Instance.DrawInFieldObjects();
			MelradexGame.Debug_TimeRuler_EndMark(TagInField);

			EnvironmentObjects.overrideEffect.Parameters["LightDirection"].SetValue(GameSpecifics.Data.LightDir);
			

			ResetModelEffectTexture();

			//garnitures
			MelradexGame.Debug_TimeRuler_BeginMark(TagGarniture, Color.Lavender);
			foreach (MeshInstance garnitureToDraw in Car.DisplayData.CurrentDraw.GarnitureOfEveryModel)
				if (garnitureToDraw != null)
					garnitureToDraw.Draw(techniqueColor);

			foreach (MeshInstance garnitureLowPoly in Car.DisplayData.CurrentDraw.GarnitureLowPolyOfEveryModel)
				if (garnitureLowPoly != null)
					garnitureLowPoly.Draw(techniqueColor);
			MelradexGame.Debug_TimeRuler_EndMark(TagGarniture);


			foreach (MeshInstance notSuspendeds in Car.DisplayData.CurrentDraw.NotSuspendeds)
				if (notSuspendeds != null)
					notSuspendeds.Draw(techniqueColor);

			MelradexGame.Debug_TimeRuler_BeginMark(TagWheelHighP, Color.DeepPink);
			Car.DisplayData.CurrentDraw.Wheel.Draw(techniqueColor);
			MelradexGame.Debug_TimeRuler_EndMark(TagWheelHighP);

			MelradexGame.Debug_TimeRuler_BeginMark(TagWheelLowP, Color.DeepPink);
			Car.DisplayData.CurrentDraw.WheelLowPoly.Draw(techniqueColor);
			MelradexGame.Debug_TimeRuler_EndMark(TagWheelLowP);

			if (isColorPass)
			{
				MelradexGame.Debug_TimeRuler_BeginMark(TagLights, Color.SeaGreen);
				foreach (MeshInstance lightRear in Car.DisplayData.CurrentDraw.LightsRearOfEveryModel)
					if (lightRear != null)
						lightRear.Draw(
							techniqueColor, 
							true, 
							-MelradexGame.Instance.Camera.LookDirection * new Vector3(1, 0, 1));

				MelradexGame.Debug_TimeRuler_EndMark(TagLights);
			}

			MelradexGame.Debug_TimeRuler_BeginMark(TagBody, Color.BlueViolet);
			// Draw the car
			
			for(int i = 0; i < Car.Items.Count; i++)
				Car.Items[i].DrawMainBody(isColorPass, techniqueColor);

			MelradexGame.Debug_TimeRuler_EndMark(TagBody);

			if (isColorPass)
			{
				MelradexGame.Debug_TimeRuler_BeginMark("DECALS" + tagCar, Color.BurlyWood);
				for (int i = 0; i < Car.Items.Count; i++)
					if (Car.DisplayData.CurrentDraw.IsVisible[i] && !Car.DisplayData.CurrentDraw.IsFarAwayLowPoly[i])
						Car.Items[i].DrawNumberAndDecals(Car.DisplayData.CurrentDraw.WorldSuspended[i], techniqueColor);
				MelradexGame.Debug_TimeRuler_EndMark("DECALS" + tagCar);
			}
		}
		void ResetModelEffectTexture()
		{
			foreach (ModelMesh mesh in MeshesWithChangingParameters)
				mesh.Effects[0].Parameters["Texture"].SetValue(Car.PaletteTexture);
		}
		void DrawEdges(Texture2D normalDepthTex, float edgeWidth, float depthThreshold)
		{
			EffectParameterCollection effectParameters = postProcessEdgesEffect.Parameters;
			Vector2 screenResolution     =          new Vector2(normalDepthTex.Width, normalDepthTex.Height);

			effectParameters["EdgeWidth"].SetValue(edgeWidth);
			effectParameters["ScreenResolution"].SetValue(screenResolution);
			effectParameters["NormalDepthTexture"].SetValue(normalDepthTex);

			effectParameters["NormalSensitivity"].SetValue(15f);
			if (MelradexGame.Id == ID.Racing3MonsterTruck)
			{
				effectParameters["NormalSensitivity"].SetValue(15f);
				effectParameters["NormalThreshold"].SetValue(0.4f);
			}
			else
				effectParameters["DepthSensitivity"].SetValue(5f);

			effectParameters["DepthThreshold"].SetValue(depthThreshold);

			postProcessEdgesEffect.CurrentTechnique = postProcessEdgesEffect.Techniques["EdgeDetect"];

			Draw2D.SpriteBatch.Begin(
				SpriteSortMode.Deferred,
				null,
				null,
				null,
				null,
				postProcessEdgesEffect
			);

			Draw2D.SpriteBatch.Draw(normalDepthTex, Vector2.Zero, null, Color.White);

			Draw2D.SpriteBatch.End();

		}

		#endregion

	}
}
