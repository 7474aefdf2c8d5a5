/*
 * Runs the monster-truck race mode: it turns pad input into car requests, draws the chronometer
 * and the level-select screens, and splits each frame between the main thread and a background
 * physics loop. Update copies the car pose into drawInfo, moves the camera, records the ghost and
 * sets the engine sound, then signals resetEvent. UpdateLoop, started by LoadContent on a
 * ManagedThread, waits on that event, steps the car twice, checks the finish line and clears
 * Working. Update spins on Working before it touches the car again, so the two threads take turns
 * on the car. LoadContent must run before Update, because it creates drawInfo.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ManagedThread = Melradex.Threading.ManagedThread;
using Melradex.Menus3D;

using PressOrRelease = Melradex.Utils.Input.PressOrRelease;

namespace Melradex.Racing.Monster
{
	public class Logic
	{
		/// <summary>
		/// Per-frame copy of the car pose and suspension ratios, filled by Update.
		/// CheckReachedEndLevel on the worker thread reads the pose from here, not from the car.
		/// </summary>
		public class DrawInfo
		{
			public Matrix carTransform;
			public Vector2 carSuspensions;
		}

		/// <summary>
		/// Keeps only the translation of the car's final transform, so rotation and scale are
		/// dropped.
		/// </summary>
		public static Matrix GarageTransform { get { return Matrix.CreateTranslation(Car.Instance.FinalTransform.Translation); } }

		public static bool UpdateGameplay { get { return !RaceLogic.Instance.ShowingGarageOrPaintShop; } }

		/// <summary>
		/// Set to true by Update just before it wakes the worker, and set to false at the end of
		/// each worker pass, including one that threw.
		/// </summary>
		static private bool Working = false;
        /// <summary>
        /// Auto-reset: each Set releases a single WaitOne. Several Sets before the worker waits
        /// again still give only one pass.
        /// </summary>
        static private AutoResetEvent resetEvent = new AutoResetEvent(false);

		/// <summary>
		/// Smoothed engine load that drives the engine pitch. It moves a tenth of the way to its
		/// target each frame.
		/// </summary>
		public static float EngineRPM;

		public class Input
		{
			public static bool IsButtonAPressed;
			
            /// <summary>
            /// Polled each frame. The right shoulder toggles slow motion directly, and A is stored
            /// for the finish-menu check.
            /// </summary>
            public static void Update()
            {
                Car.SlowMo = MelradexGame.Input.isPressedV3(Buttons.RightShoulder);
                IsButtonAPressed = MelradexGame.Input.isPressedV3(Buttons.A);

                // Once the finish is reached, the pad is ignored and the car is held at full brake
                // with no thrust or steering.
                if (ReachedEndLevel)
                {
                    Car.Instance.WantedThrust = 0;
                    Car.Instance.WantedBrakes = 1;
                    Car.Instance.WantedRotation = 0;
                    return;
                }

                // While the car is spawning, the previous requests are left unchanged.
                if (!Car.Instance.Spawning)
                {
                    // A gives full thrust; otherwise thrust is the size of the triggers' Y value,
                    // and the brakes use X the same way.
                    Car.Instance.WantedThrust = MelradexGame.Input.isPressedV3(Buttons.A) ? 1 : Math.Abs(InputV3.Triggers.Y);
                    Car.Instance.WantedBrakes = MelradexGame.Input.isPressedV3(Buttons.X) ? 1 : Math.Abs(InputV3.Triggers.X);

                    Vector2 stickDPAD = InputV3.MergeSticks(InputV3.DPad, InputV3.StickLeft);
                    // Cubing keeps the sign but softens steering near centre: a deflection of 0.5
                    // gives 0.125, and a full deflection gives 1.
                    Car.Instance.WantedRotation = (float)Math.Pow(Math.Abs(stickDPAD.X), 3) * Math.Sign(stickDPAD.X);
                }
            }

			/// <summary>
			/// Acts on button release only, and does nothing after the finish. Y resets the car;
			/// the left shoulder switches sens unless the car is spawning.
			/// </summary>
			public static void ButtonActionCB(Buttons b, PressOrRelease pressOrRelease)
			{
				if(ReachedEndLevel)
					return;

				if (pressOrRelease == PressOrRelease.Release)
				{
					switch (b)
					{
						case Buttons.Y: Car.Instance.Reset(); break;
						case Buttons.LeftShoulder:
						{
							if (!Car.Instance.Spawning)
								Car.Instance.sens.Switch();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Zero-based level index stored by ChooseLevel.HandleInput and read by StartRace. It stays
		/// -1 until a level is chosen.
		/// </summary>
		public static int StartRaceDeferredLevel = -1;
		/// <summary>
		/// Turns the menu off, loads the stored level, and only then resets the car.
		/// </summary>
		public static void StartRace()
		{
			Menu3DManager.Instance.Active = false;
			Level.Load(StartRaceDeferredLevel);
			Car.Instance.Reset();
		}

		private static ObjDrawUpdateWithTransition ChronoTransition = new ObjDrawUpdateWithTransition(0.06f);
		public static void DrawChronometer()
		{
			if (ChronoTransition.PauseWithGameplay)
				ChronoTransition.PauseWithGameplay = false;

			// Shown when no menu is open or the pause menu has focus, but only once the fade to
			// black is finished or almost finished.
			ChronoTransition.Shown = (!Menu3DManager.Instance.Active || UI.Menus.FocusIsOnPauseMenu)
										&& RaceLogic.Instance.FadeToBlack.FinishedOrAlmostFinished;
										
			// When the hide transition has fully run out, nothing is drawn.
			if (ChronoTransition.Transition <= 0)
				return;

			// Slides the timer from y = -60 (off screen) at transition 0 to y = 100 at transition
			// 1. The background sits 89 pixels below the text's top.
			float posY = MathHelper.SmoothStep(-60, 100, ChronoTransition.Transition);
			MelradexGame.Draw2D.SpriteBatch.Draw(UI.Menus.ChronoBG, new Vector2(MelradexGame.Draw2D.Device.Viewport.Width / 2, posY + 89), null, Color.White, 0, new Vector2(UI.Menus.ChronoBG.Width / 2, UI.Menus.ChronoBG.Height / 2), new Vector2(1.05f, 1.85f), SpriteEffects.None, 0);

            // The width of "0:" at scale 1.3 is the unit for the left offset. The text starts 1.5
            // units left of centre when minutes are zero and 2 units otherwise, which allows for
            // the longer string.
            Vector2 measured = MelradexGame.Draw2D.FontTitle.MeasureString("0:") * 1.3f;

            TimeSpan time = GhostReplay.RecordingInstance.RunningTime;
            MelradexGame.Draw2D.DrawStringOutlinedNotCentered(Utils.Format_TimeSpan(time), MelradexGame.Draw2D.FontTitle
                , new Vector2(MelradexGame.Draw2D.Device.Viewport.Width * 0.5f - measured.X * (time.Minutes == 0? 1.5f : 2f), posY)
                , Color.Gold, 1.3f, 3);
        }

        /// <summary>
        /// Level-select grid of 4 rows of 3 cells. selection is a zero-based level index, and rows
        /// differ by levelByRow.
        /// </summary>
        public class ChooseLevel
		{
            static int selection = 0;
            /// <summary>
            /// previousSelection and selectionChangeOnFrame drive the gold crossfade between the
            /// old cell and the new one. The value -1000 makes ChangeRatio start out finished, so
            /// input works at once.
            /// </summary>
            static int previousSelection = 0;
            static int selectionChangeOnFrame = -1000;
            const int levelByRow = 3;

            public static int Selection { get { return selection; } }
            /// <summary>
            /// Steps down to the nearest lower level that is unlocked.
            /// </summary>
            public static void CheckSelectionIsAvailable()
            {
                while (Progression.IsLevelLocked(selection))
                    --selection;
            }

            /// <summary>
            /// Locked levels are half-faded white. The new selection fades from white to gold while
            /// the old one fades back to white.
            /// </summary>
            static Color TextColor(int level)
            {
                if (Progression.IsLevelLocked(level))
                    return Color.White * 0.5f;

                if (level == selection)
                    return Color.Lerp(Color.White, Color.Gold, ChangeRatio);
                if (level == previousSelection)
                    return Color.Lerp(Color.Gold, Color.White, ChangeRatio);

                return Color.White;
            }

            static Color BorderColor(int level)
            {
                Color trans = Color.Black * 0.75f;
                if (level == selection)
                    return Color.Lerp(trans, Color.Gold, ChangeRatio);
                if (level == previousSelection)
                    return Color.Lerp(Color.Gold, trans, ChangeRatio);

                return trans;
            }

            /// <summary>
            /// Seconds since the last move divided by 0.25, then passed through clampRatio. At a
            /// 1/60 s target step, 7.5 frames give 0.5 and 15 frames give 1.
            /// </summary>
            static float ChangeRatio { get { return Utils.clampRatio((MelradexGame.CurrentFrame - selectionChangeOnFrame) * (float)MelradexGame.Instance.TargetElapsedTime.TotalSeconds / 0.25f); } }
            /// <summary>
            /// Compared with the zero-based selection using &lt;=, so a trial allows indices 0 to
            /// 3.
            /// </summary>
            public static int MaxLevelAllowed { get { return Trial.IsTrial ? 3 : 12; } }

            /// <summary>
            /// On releasing A, the selected level starts if it is within MaxLevelAllowed and no
            /// fade is playing; otherwise the error sound plays. On releasing Y, the delete prompt
            /// opens only if the selected level has a stored ghost record.
            /// </summary>
            public static void HandleInput(Buttons b, PressOrRelease pressOrRelease)
            {
                if (b == Buttons.A && pressOrRelease == PressOrRelease.Release)
                {
                    if(RaceLogic.Instance.FadeToBlack.Playing) return;
                    if (selection <= MaxLevelAllowed)
                    {
                    	// The level is not started here. StartRace reads this index once the menu
                    	// calls it.
                    	Logic.StartRaceDeferredLevel = selection;
                        UI.Menus.CallStartRaceMonster();
                    }
                    else
                    	CarAudio.PlaySFX(CarAudio.SFXID.Error);
                }
                else if (b == Buttons.Y && pressOrRelease == PressOrRelease.Release && GhostReplay.UserRecords[Selection].IsSet)
                {
                    UI.Menus.IndicatorDeleteGhostLabel.RenderThisFrame = true;
                    UI.Menus.CallDeleteGhostMenu();
                }
            }

            /// <summary>
            /// A move needs the previous crossfade to be complete and the stick past 0.5. The
            /// larger axis picks the direction: positive Y moves up a row (-3) and positive X moves
            /// one cell right. Sideways moves run across rows, so right from index 2 goes to 3, the
            /// first cell of the next row. The target must be in range and unlocked, or the move is
            /// ignored.
            /// </summary>
            public static void HandleInputDirection(Vector2 direction)
            {
                if (ChangeRatio >= 1 && direction.Length() > 0.5f)
                {
                    bool inY = Math.Abs(direction.Y) > Math.Abs(direction.X);
                    bool isPositive = inY ? direction.Y > 0 : direction.X > 0;
                    int movement = inY ? (isPositive ? -levelByRow : levelByRow) : (isPositive ? 1 : -1);

                    if (selection + movement >= 0 && selection + movement < Level.NbLevels && !Progression.IsLevelLocked(selection + movement))
                    {
                        previousSelection = selection;
                        selectionChangeOnFrame = MelradexGame.CurrentFrame;
                        selection += movement;
                    }
                }

                // Recomputed on every call. It is the next frame number while the selection is
                // above the trial limit, and -1 otherwise.
                UI.Menus.NotInTrialChooseLevelUntil = (selection <= ChooseLevel.MaxLevelAllowed)? -1 : MelradexGame.CurrentFrame + 1;
            }

            /// <summary>
            /// Draws into the menu item's transparent-cleared target. level is the 1-based label;
            /// colours and progression calls use level - 1.
            /// </summary>
            public static void RenderScreenCB(Menu3DItem myself)
			{
				MelradexGame.Draw2D.Device.Clear(Color.Transparent);
				MelradexGame.Draw2D.SpriteBatch.Begin();

                int level = 1;
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < levelByRow; x++)
                    {
                        // Cell centres in 0..1 are squeezed into 0.05..0.8 across and 0.05..0.95
                        // down. Column 0 gives 1/6, which becomes 0.05 + 0.75 * 0.1667 ≈ 0.175 of
                        // the width.
                        Vector2 levelPos = new Vector2((x + 0.5f) / (float)levelByRow, (y + 0.5f) / 4f);
                        levelPos.X = MathHelper.Lerp(0.05f, 0.8f, levelPos.X);
                        levelPos.Y = MathHelper.Lerp(0.05f, 0.95f, levelPos.Y);
                        Vector2 pos = new Vector2(MelradexGame.Draw2D.Device.Viewport.Width * levelPos.X, MelradexGame.Draw2D.Device.Viewport.Height * levelPos.Y);
                        MelradexGame.Draw2D.SpriteBatch.Draw(UI.Menus.LevelChoiceBG, pos, null, Color.White, 0f, new Vector2(UI.Menus.LevelChoiceBG.Width / 2, UI.Menus.LevelChoiceBG.Height / 2), 1f, SpriteEffects.None, 0f);
                        MelradexGame.Draw2D.SpriteBatch.Draw(UI.Menus.LevelChoiceBorder, pos, null, BorderColor(level - 1), 0f, new Vector2(UI.Menus.LevelChoiceBG.Width / 2, UI.Menus.LevelChoiceBG.Height / 2), 1f, SpriteEffects.None, 0f);
                        MelradexGame.Draw2D.DrawStringOutlined(level.ToString("0"), MelradexGame.Draw2D.Font, pos - Vector2.UnitY * (3 + UI.Menus.LevelChoiceBG.Height * 0.25f) - Vector2.UnitX * UI.Menus.LevelChoiceBG.Width * 0.3f, TextColor(level - 1), 0.85f, 2);

                        // Stars and the time difference appear only on unlocked cells.
                        if (!Progression.IsLevelLocked(level - 1))
                        {
                            DrawStar(level - 1, 0, pos);
                            DrawStar(level - 1, 1, pos);
                            DrawStar(level - 1, 2, pos);

                            bool difPositive;
                            // The out flag picks the colour: true is red, false is green.
                            string timeStr = Progression.DifferenceToTarget(level - 1, out difPositive);
                            MelradexGame.Draw2D.DrawStringOutlined(timeStr, MelradexGame.Draw2D.Font, pos + Vector2.UnitY * 25, TimeDiffColor(difPositive), 0.7f, 1);
                        }
                        
                        level++;
                    }
				MelradexGame.Draw2D.SpriteBatch.End();
			}

            public static Color TimeDiffColor(bool isPositive)
            {
                return isPositive? Color.Red : new Color(0, 200, 0);
            }

            /// <summary>
            /// Star 0 sits to the upper right of the cell centre. Stars 1 and 2 sit 0.22 of the
            /// cell height lower, shifted left and right by 0.2 of the height. A level with 2 stars
            /// fills indices 0 and 1. The outline is drawn after the filled star, so it lies on
            /// top.
            /// </summary>
            static void DrawStar(int level, int starIndex, Vector2 posCenter)
            {
                bool gotIt = starIndex < Progression.StarsForEachLevel(level);
                Vector2 pos = posCenter;
                pos += new Vector2(UI.Menus.LevelChoiceBG.Width * 0.22f, UI.Menus.LevelChoiceBG.Height * -0.25f);
                if (starIndex >= 1)
                {
                    pos.Y += UI.Menus.LevelChoiceBG.Height * 0.22f;
                    pos.X += UI.Menus.LevelChoiceBG.Height * 0.2f * (starIndex == 1 ? -1 : 1);
                }
                if (gotIt)
                    MelradexGame.Draw2D.SpriteBatch.Draw(UI.Menus.LevelStar, pos, null, Color.White, 0f, new Vector2(UI.Menus.LevelStarBG.Width / 2, UI.Menus.LevelStarBG.Height / 2), 1f, SpriteEffects.None, 0f);
                MelradexGame.Draw2D.SpriteBatch.Draw(UI.Menus.LevelStarBG, pos, null, Color.White, 0f, new Vector2(UI.Menus.LevelStarBG.Width / 2, UI.Menus.LevelStarBG.Height / 2), 1f, SpriteEffects.None, 0f);
            }

            /// <summary>
            /// The border is copied first, then two text lines at 0.66 and 1.33 of the centre
            /// height, with the Y button icon at 0.65 of the centre width.
            /// </summary>
            public static void DeleteGhostPromptRenderCB(Menu3DItem myself)
			{
				MelradexGame.Draw2D.Device.Clear(Color.Transparent);
				MelradexGame.Draw2D.SpriteBatch.Begin();
				myself.copyBorderTexture(true);
                MelradexGame.Draw2D.DrawStringOutlined("    DELETE", MelradexGame.Draw2D.Font, Utils.PointToVec2(MelradexGame.Draw2D.Device.Viewport.Bounds.Center) * new Vector2(1.0f, 0.66f), Color.White, 0.495f, 2);
                MelradexGame.Draw2D.DrawStringOutlined("    RECORD", MelradexGame.Draw2D.Font, Utils.PointToVec2(MelradexGame.Draw2D.Device.Viewport.Bounds.Center) * new Vector2(1.0f, 1.33f), Color.White, 0.495f, 2);
                MelradexGame.Draw2D.SpriteBatch.Draw(UI.Menus.buttonY, Utils.PointToVec2(MelradexGame.Draw2D.Device.Viewport.Bounds.Center) * new Vector2(0.65f, 1), null, Color.White, 0f, new Vector2(UI.Menus.buttonY.Width / 2, UI.Menus.buttonY.Height / 2), 0.75f, SpriteEffects.None, 0f);
				MelradexGame.Draw2D.SpriteBatch.End();
			}

			public static void DeleteGhostLabelRenderCB(Menu3DItem myself)
			{
				MelradexGame.Draw2D.Device.Clear(Color.Transparent);
				MelradexGame.Draw2D.SpriteBatch.Begin();
				myself.copyBorderTexture(true);
				// Selection + 1 makes the number match the 1-based labels in the grid.
				MelradexGame.Draw2D.DrawStringOutlined("    REALLY   " + Utils.newLine + 
                    "DELETE RECORD" + Utils.newLine + 
                    "FOR LEVEL " + (Selection + 1).ToString("0") + "?"
					, MelradexGame.Draw2D.Font
					, Utils.PointToVec2(MelradexGame.Draw2D.Device.Viewport.Bounds.Center)
					, Color.White, 0.5f, 1);
				MelradexGame.Draw2D.SpriteBatch.End();
			}

            public static void LabelRenderCB(Menu3DItem myself)
            {
                MelradexGame.Draw2D.Device.Clear(Color.Transparent);
                MelradexGame.Draw2D.SpriteBatch.Begin();
                myself.copyBorderTexture(true);
                MelradexGame.Draw2D.DrawStringOutlined("REACH THE END" + Utils.newLine + Utils.newLine +
                                            "BEAT MELRADEX" + Utils.newLine + Utils.newLine + Utils.newLine +
                                            "BEAT MELRADEX" + Utils.newLine
                    , MelradexGame.Draw2D.Font
                    , new Vector2(MelradexGame.Draw2D.Device.Viewport.Width * 0.55f, MelradexGame.Draw2D.Device.Viewport.Height * 0.45f)
                    , Color.White, 0.65f, 2);

                MelradexGame.Draw2D.DrawStringOutlined("SLOW GHOST", MelradexGame.Draw2D.Font
                    , new Vector2(MelradexGame.Draw2D.Device.Viewport.Width * 0.46f, MelradexGame.Draw2D.Device.Viewport.Height * 0.42f)
                    , Color.White, 0.65f, 2);
                MelradexGame.Draw2D.DrawStringOutlined("FAST GHOST", MelradexGame.Draw2D.Font
                    , new Vector2(MelradexGame.Draw2D.Device.Viewport.Width * 0.45f, MelradexGame.Draw2D.Device.Viewport.Height * 0.42f + MelradexGame.Draw2D.Font.LineSpacing * 3 * 0.65f)
                    , Color.White, 0.65f, 2);

                // Row i has i stars spaced 0.1 of the width, with rows at 0.19, 0.55 and 0.91 of
                // the height. Shifting row 2 by half a spacing and row 3 by a full one centres
                // every row on 0.5: row 2 sits at 0.45 and 0.55, and row 3 at 0.4, 0.5 and 0.6.
                for (int i = 1; i <= 3; i++)
                    for (int j = 0; j < i; j++)
                    {
                        Vector2 pos = new Vector2(MelradexGame.Draw2D.Device.Viewport.Width, MelradexGame.Draw2D.Device.Viewport.Height) * new Vector2(0.5f + j * 0.1f, 0.19f + 0.36f * (i - 1));
                        if (i == 1)
                            pos.Y += 0;
                        if (i == 2)
                        {
                            pos.Y -= 10;
                            pos.X -= MelradexGame.Draw2D.Device.Viewport.Width * 0.1f / 2;
                        }
                        if (i == 3)
                            pos.X -= MelradexGame.Draw2D.Device.Viewport.Width * 0.1f;
                        MelradexGame.Draw2D.SpriteBatch.Draw(UI.Menus.LevelStar, pos, null, Color.White, 0f, new Vector2(UI.Menus.LevelStar.Width / 2, UI.Menus.LevelStar.Height / 2), 1f, SpriteEffects.None, 0f);
                        MelradexGame.Draw2D.SpriteBatch.Draw(UI.Menus.LevelStarBG, pos, null, Color.White, 0f, new Vector2(UI.Menus.LevelStar.Width / 2, UI.Menus.LevelStar.Height / 2), 1f, SpriteEffects.None, 0f);
                    }
                   
                MelradexGame.Draw2D.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Stored as the frame number of the finish. Setting true again restamps the frame; setting
        /// false stores -1.
        /// </summary>
        public static bool ReachedEndLevel
        {
            get { return reachedEndLevelOnFrame >= 0; }
            set
            {
                if (!value) { reachedEndLevelOnFrame = -1; return; }
                reachedEndLevelOnFrame = MelradexGame.CurrentFrame;
            }
        }
        static int reachedEndLevelOnFrame = -1;

        /// <summary>
        /// Runs on the worker thread and does nothing if the level has no end object. It uses
        /// drawInfo.carTransform, which is the pose Update copied before waking the worker.
        /// </summary>
        private static void CheckReachedEndLevel()
        {
            if (Level.EndPosCollObject == null)
                return;

            if (ReachedEndLevel)
            {
                // Opens the end menu once more than 2 seconds of frames have passed (121 frames at
                // 1/60 s), no menu is open and A is released. Until the menu opens, each pass
                // checks again.
                if (Menu3DManager.Instance.Active == false && (MelradexGame.CurrentFrame - reachedEndLevelOnFrame) * MelradexGame.Instance.TargetElapsedTime.TotalSeconds > 2.0f && !Input.IsButtonAPressed)
                    UI.Menus.CallEndLevelMenu();
            }
            else
            {
                // Moves the finish segment into car space, where the body bounding box is
                // axis-aligned. It then casts a ray from P0 towards P1, and a hit closer than the
                // segment length counts as crossing.
                Matrix carTransformInverse = Matrix.Invert(drawInfo.carTransform);

                Vector3 uTransformed = Vector3.Transform(CollObject.Convert3D(Level.EndPosCollObject.P0), carTransformInverse);
                Vector3 vTransformed = Vector3.Transform(CollObject.Convert3D(Level.EndPosCollObject.P1), carTransformInverse);
                Ray detection = new Ray(uTransformed, Vector3.Normalize(vTransformed - uTransformed));

                float? inter = detection.Intersects(Car.MainBodyBoundingBox);
                if (inter.HasValue && inter.Value < Level.EndPosCollObject.Length)
                {
                    ReachedEndLevel = true;
                    // Runs only once per finish, because ReachedEndLevel stops this branch from
                    // being entered again.
                    GhostReplay.EndRecording_And_CheckNewRecord();

                    UI.Menus.MonsterResultsItem.RenderThisFrame = true;
                }
            }
        }

        public static DrawInfo drawInfo;
        /// <summary>
        /// Main-thread step. In the garage or paint shop, it refreshes drawInfo with a fixed
        /// suspension value of 0.21 and the camera, then returns without waking the worker.
        /// </summary>
        public static void Update()
		{
            UI.Menus.Update();
            RaceLogic.Instance.FadeToBlack.Update();

            if (!MelradexGame.UpdateGameplay)
            {
                if (RaceLogic.Instance.ShowingGarageOrPaintShop)
                {
                    drawInfo.carTransform = Car.Instance.FinalTransform;
                    drawInfo.carSuspensions = Vector2.One * 0.21f;

                    MelradexGame.Instance.Camera.UpdateCustom(UpdateThread.CamUpdateCallback.Invoke());
                }
                return;
            }

			// Waits until the worker's previous pass is done before reading the car.
			SpinWait.SpinUntil(() => !Working);
			Working = true;

			drawInfo.carTransform = Car.Instance.TransformWithSens;
			drawInfo.carSuspensions = Car.Instance.SuspensionsCompressionsDrawRatios;

            MelradexGame.Instance.Camera.UpdateCustom(UpdateThread.CamUpdateCallback.Invoke());

            // The ghost is recorded while no menu is open, and also after the finish.
            if (!Menu3DManager.Instance.Active || ReachedEndLevel)
				GhostReplay.Record(Car.Instance.Position2D, Car.Instance.SuspensionsCompressionsDrawRatios, Car.Instance.Orientation1D, Car.Instance.WheelForwardRotation, Car.Instance.sens.TransitionForGhostRecording);

			// Wakes the physics worker only after the snapshot above is taken and the audio has read
			// the car; moving this earlier lets the worker mutate the car during the reads.
			UpdateAudioEngine();
			resetEvent.Set();			
			Particles.ResetEvent.Set();
        }

        private static void UpdateAudioEngine()
        {
            // Forward speed along the wheel direction as a fraction of MaxVelo, scaled by 0.7. It
            // is negative when reversing.
            float spRatio = Vector2.Dot((Car.Convert2D(Car.Instance.Velocity3D)), Car.Instance.ComputeWheelsForwardDirection) / Car.Instance.MaxVelo;
            spRatio *= 0.7f; //max even running against the wall

            // The target is lost acceleration times 0.7 (zero while braking) plus the speed ratio,
            // clamped. EngineRPM then moves 10% of the way towards it.
            EngineRPM = MathHelper.Lerp(EngineRPM, Utils.clampRatio(Car.Instance.accelerationLost * (Car.Instance.WantedBrakes > 0 ? 0 : 0.7f) + spRatio), 0.1f);
            CarAudio.Engines.engineStates[0].Volume = MathHelper.Lerp(CarAudio.Engines.engineStates[0].Volume, MelradexGame.UpdateGameplay && !Menu3DManager.Instance.Active ? 0.4f : 0, 0.1f);
            // Maps RPM 0..1 to pitch -1..0.5, so 0.5 gives -0.25. Volume eases towards 0.4 during
            // play with no menu, and towards 0 otherwise.
            CarAudio.Engines.engineStates[0].Pitch = MathHelper.Lerp(-1, 0.5f, Utils.clampRatio(EngineRPM));
        }

		/// <summary>
		/// Endless worker loop; each wake runs two car updates and then the finish check.
		/// Exceptions are logged and the debugger is broken into, but Working is still cleared, so
		/// Update's spin still ends.
		/// </summary>
		private static void UpdateLoop()
		{
			while (true)
			{
				resetEvent.WaitOne();

				try
				{
					Car.Instance.Update();
                    Car.Instance.Update();
                    CheckReachedEndLevel();
				}
				catch (Exception e)
				{
					Utils.DebugOut(e);
					Utils.BreakDebugger();
				}

				Working = false;
			}
		}

        /// <summary>
        /// Creates drawInfo and starts the physics worker. This must happen before the first
        /// Update.
        /// </summary>
        public static void LoadContent()
		{
            drawInfo = new DrawInfo();

			ManagedThread physicsThread = new ManagedThread(3);
			physicsThread.AddTask(new Threading.ThreadTask(UpdateLoop));
		}
	}
}
