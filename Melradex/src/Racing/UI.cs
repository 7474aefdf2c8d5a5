/*
 * Draws the 2D overlay for the racing games and the monster truck mode, and builds, updates and
 * dispatches the 3D menu screens. The outer class loads the overlay textures and decides each
 * frame whether the gameplay indicators show. DrawFixedResolution draws the counter tower,
 * tachometer, menu texture, logo, fade, trial upsell and promo video inside one sprite batch, all
 * sliding on one shared transition. The nested Menus class registers every menu with Menu3DManager
 * in its LoadContent and keeps the returned IDs in static fields. Its Update then sets item and
 * indicator visibility from game state, and ItemActivatedCallback turns activated item codes into
 * focus changes, fades and saves. Most screen changes start a fade whose completion callback
 * switches focus, and an empty menu holds focus while the fade plays, so Menus.LoadContent must
 * run before Update, drawing or any callback uses those IDs and objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Melradex.Menus3D;

namespace Melradex.Racing
{
    /// <summary>
    /// All things 2D
    /// </summary>
    public class UI
    {
        /// <summary>
        /// Reference resolution for menus and the logo position: 1920 × 1080.
        /// </summary>
        public static readonly Point UISize = new Point(1920, 1080);


        // 2D UI objects that transition up and down (will be using sprite batch)
        public static ObjDrawUpdateWithTransition GameplayUItransition;

        //Prompts text
        private static Texture2D Upsell;
        /// <summary>
        /// Drawn over Upsell with the same centre and scale, and only when the current player is
        /// allowed to purchase.
        /// </summary>
        private static Texture2D UpsellPrompt;


        /// <summary>
        /// Video and all things video related
        /// </summary>
        private static Texture2D vBG;
        /// <summary>
        /// One player is shared by both promo videos. DrawFixedResolution stops and disposes it
        /// when neither promo is shown, and replaces it with a new instance before the next Play.
        /// </summary>
        private static VideoPlayer vPlayer = new VideoPlayer();
        /// <summary>
        /// These clips and vBG belong to this class but are loaded by Menus.LoadContent, so the
        /// video block in DrawFixedResolution depends on that call having run.
        /// </summary>
        private static Video videoGentlemen, videoDirtTrack;

        /// <summary>
        /// Shortcut to the shared sprite batch. Only DrawDebug uses it. Other methods use
        /// MelradexGame.Draw2D.SpriteBatch directly, which is the same object.
        /// </summary>
        private static SpriteBatch SB
        {
            get
            {
                return MelradexGame.Draw2D.SpriteBatch;
            }
        }

        /// <summary>
        /// Creates the gameplay slide transition and loads the two upsell textures. It must run
        /// before the first DrawFixedResolution, which reads GameplayUItransition and the upsell
        /// textures.
        /// </summary>
        public static void LoadContent()
        {
            // Built with the same arguments as GameLogoTransition in Menus.LoadContent, so both
            // slides move alike.
            GameplayUItransition = new ObjDrawUpdateWithTransition(0.2f, false, true, false);
            // Keeps animating while gameplay is paused, so indicators can slide during the pause
            // menu.
            GameplayUItransition.PauseWithGameplay = false;

            // The Racing2 build loads "Textures/upsell2". Every other build loads
            // "Textures/upsell".
            Upsell = MelradexGame.ContentManager.Load<Texture2D>("Textures/upsell" + (MelradexGame.Id == MelradexGame.ID.Racing2 ? "2" : ""));
            UpsellPrompt = MelradexGame.ContentManager.Load<Texture2D>("Textures/upsellPurchasePrompt");
        }


        /// <summary>
        /// Trial upsell begins 30 seconds before the eight-minute mark: 8 × 60 − 30 = 450 seconds
        /// of total game time.
        /// </summary>
        private static readonly double upsellStartTime = (TimeSpan.FromMinutes(8) - TimeSpan.FromSeconds(30)).TotalSeconds;

        /// <summary>
        /// Opens and closes its own batch, so it must not be called while DrawFixedResolution's
        /// batch is open, because XNA throws when Begin is called twice without End.
        /// </summary>
        public static void DrawDebug(GameTime gameTime)
        {
            // BackToFront sorting is used for the debug text.
            SB.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            {
                // Shows load progress as a whole percentage, e.g. a ratio of 0.42 shows 42%.
                if (!AvatarCrowd.Ready || !CarNumber.Ready)
                    MelradexGame.Draw2D.DrawString("AVATAR CROWD " + (int)(AvatarCrowd.ReadyRatio * 100.0f) + "%", new Vector2(1300, 200), Color.White);
            }

            // This loading line is drawn inside the same batch as the crowd text, after it.
            if (!MelradexGame.ContentLoadFinished)
            {
                MelradexGame.Draw2D.DrawString("LOADING " + MelradexGame.ContentLoadString, new Vector2(200,50), Color.Red, new Vector2(1f, 0.4f));
            }

            // Ends the batch begun at the top of the method through the SB shortcut, which points
            // to the same object.
            MelradexGame.Draw2D.SpriteBatch.End();
        }

        /// <summary>
        /// Read once per frame by DrawFixedResolution to drive GameplayUItransition. The result is
        /// false whenever no controller is chosen, a fade to black is playing, or a menu other than
        /// pause has focus.
        /// </summary>
        public static bool GameplayIndicatorsShown
        {
            get
            {
                // Until a controller has been picked, nothing is shown.
                bool shown = MelradexGame.Input.PadIndexFound;
                shown = shown && !RaceLogic.Instance.PlayingFadeToBlack;
                // Indicators stay visible under the pause menu but not under other menus.
                shown = shown && (!Menu3DManager.Instance.Active || Menus.FocusIsOnPauseMenu);
                // The monster truck mode skips the lap and rolling start checks.
                if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                    return shown;
                // Only the racing modes get here. If any earlier test failed, the final return
                // gives false without touching the car or race state.
                if(shown)
                {
                    // After the player finishes, indicators stay only while the checkered flag is
                    // still drawn.
                    shown = !Car.PlayerCar0.FinishedRacingLaps || RaceLogic.Instance.CheckeredFlag.RenderThisFrame;
                    // During a rolling start they hide while a message plays.
                    shown = shown && (!RaceLogic.Instance.RollingStart || !RaceLogic.Instance.PlayingMessage);
                    return shown;
                }
                return false;
            }
        }


        /// <summary>
        /// Called every frame. Besides drawing, it sets GameplayUItransition.Shown and starts,
        /// switches or stops the promo video, so skipping a call also freezes those changes.
        /// Everything is drawn inside the single batch opened on the next line.
        /// </summary>
        public static void DrawFixedResolution()
        {
            // Deferred sorting draws sprites in call order. The order below is therefore the
            // stacking order: gameplay UI, menu texture, logo, fade, upsell, video, then the
            // monster debug and chronometer draws.
            MelradexGame.Draw2D.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Setting Shown drives the slide transition that the drawing below uses as t.
            GameplayUItransition.Shown = GameplayIndicatorsShown;

            float t = GameplayUItransition.Transition;
            // The counter tower is drawn only when its instance exists, so modes without it skip
            // this block.
            if (CounterTower.Instance != null)
            {
                // counter tower
                Color c = Color.White * 0.6f;
                // The counter tower slides in from the right edge. At t = 0 x equals the viewport
                // width (off screen). At t = 1 on a 1920 wide viewport x = 70 + 1536 = 1606. The
                // scene is drawn at half its render size.
                Rectangle r = new Rectangle((int)MathHelper.Lerp(MelradexGame.Draw2D.Device.Viewport.Width, 70 + MelradexGame.Draw2D.Device.Viewport.Width * 8 / 10, t), 0, CounterTower.Instance.TargetScene.Width / 2, CounterTower.Instance.TargetScene.Height / 2);
                // The background slides by its own width times t, so it is fully off screen at t =
                // 0.
                MelradexGame.Draw2D.SpriteBatch.Draw(CounterTower.Instance.Background, Vector2.UnitX * (MelradexGame.Draw2D.Device.Viewport.Width - CounterTower.Instance.Background.Width * t), c);
                // The render target is squeezed into r, which is half its width and height, at the
                // sliding x position.
                MelradexGame.Draw2D.SpriteBatch.Draw(CounterTower.Instance.TargetScene, r, Color.White);
            }
            // tachometer
            if (RacingGame.IsThereActuallyRacing)
            {
                // Starts at minus half the render width because the tachometer is drawn at scale
                // 0.5, which puts it just off the left edge. It ends at x = 80.
                Vector2 pos = new Vector2(MathHelper.Lerp(-Tachometer.Instance.RenderScene.Width / 2, 80, GameplayUItransition.Transition), 800);
                // The origin is zero and the scale is 0.5, so pos is the tachometer's top left
                // corner, 800 pixels down.
                MelradexGame.Draw2D.SpriteBatch.Draw(Tachometer.Instance.RenderScene, pos, null, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            }
            // RaceLogic draws its own 2D elements into this open batch using the same slide value,
            // so they move in step with the tachometer.
            RaceLogic.Instance.Draw2DUI(GameplayUItransition.Transition);

            // In menu overlay
            MelradexGame.Draw2D.SpriteBatch.Draw(Menu3DManager.Instance.Texture, Vector2.Zero, Color.White);

            // The logo is skipped entirely once its transition has fallen back to 0.
            if (Menus.GameLogoTransition.Transition > 0.0f)
            {
                Color c = Color.White;
                // The position uses the fixed UISize rather than the viewport: y is 1080 × 0.21 =
                // 226.8. The transition is scaled by 1.1 before clampRatio, so with a transition
                // of 0.5 the slide input is 0.55 and the slide finishes ahead of the transition
                // itself.
                Vector2 pos = new Vector2(
                    MathHelper.SmoothStep(-Menus.GameLogo.Width / 2, UISize.X * 0.5f, Utils.clampRatio(Menus.GameLogoTransition.Transition * 1.1f)),
                    UISize.Y * 0.21f);
                if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                {
                    // The monster truck logo is tinted red and raised 20 pixels.
                    c = Color.Red;
                    pos.Y -= 20f;
                    // The monster truck logo sits at a third of the x position, but only once it
                    // is on screen. Negative starting x values are left as they are, so the slide
                    // still begins off screen.
                    if (pos.X > 0)
                        pos.X *= 0.33f;
                }
                // The origin is the logo's centre, so pos is where the centre of the logo lands.
                MelradexGame.Draw2D.SpriteBatch.Draw(Menus.GameLogo, pos, null, c, 0, new Vector2(Menus.GameLogo.Width / 2, Menus.GameLogo.Height / 2), 1, SpriteEffects.None, 0);
            }
            // The fade is drawn after the logo and menu texture so it covers them. The upsell and
            // video that follow stay above the fade.
            RaceLogic.Instance.DrawTransitionFadeToBlack();

            // Upsell, Prompt
            float upsellOrPrompt = ShowingUpSell ? Utils.SmoothStep((float)Utils.clampRatio((MelradexGame.gameTime.TotalGameTime.TotalSeconds - upsellStartTime) / 2)) : -1f;
            // upsellOrPrompt is −1 when no upsell is due. Otherwise it is an eased ratio of time
            // past the 450 second mark over 2 seconds: at 451 s the ratio is 0.5 before easing,
            // and from 452 s on it is clamped to 1. A value of exactly 0 at 450 s draws nothing.
            if (upsellOrPrompt > 0f)
            {
                // The upsell is centred on the viewport and uses the eased ratio as its scale, so
                // it grows from nothing to full size over about two seconds.
                MelradexGame.Draw2D.SpriteBatch.Draw(Upsell, Utils.PointToVec2(MelradexGame.Draw2D.Device.Viewport.Bounds.Center), null, Color.White, 0, new Vector2(Upsell.Width / 2, Upsell.Height / 2), upsellOrPrompt, SpriteEffects.None, 0);
                // The purchase prompt shares the upsell's centre and scale, so both grow together.
                // It is skipped when this player cannot buy.
                if (Trial.UserCanPurchase(MelradexGame.Input.PlayerIndex))
                    MelradexGame.Draw2D.SpriteBatch.Draw(UpsellPrompt, Utils.PointToVec2(MelradexGame.Draw2D.Device.Viewport.Bounds.Center), null, Color.White, 0, new Vector2(UpsellPrompt.Width / 2, UpsellPrompt.Height / 2), upsellOrPrompt, SpriteEffects.None, 0);
            }

            // Video of Gentlemen and Dirt Track
            {
                // Decide which video to play (if any)
                if (Menus.OtherGame1Shown
                    && (vPlayer.IsDisposed || vPlayer.State == MediaState.Stopped || vPlayer.Video != videoGentlemen))
                {
                    // The video player is disposed when both promo items are hidden, so it has to
                    // be recreated before replaying.
                    if (vPlayer.IsDisposed)
                        vPlayer = new VideoPlayer();
                    // Play starts the clip first. Mute and loop are then set on the playing
                    // player.
                    vPlayer.Play(videoGentlemen);
                    vPlayer.IsMuted = true;
                    vPlayer.IsLooped = true;
                }
                else if (Menus.OtherGame2Shown
                    && (vPlayer.IsDisposed || vPlayer.State == MediaState.Stopped || vPlayer.Video != videoDirtTrack))
                {
                    if (vPlayer.IsDisposed)
                        vPlayer = new VideoPlayer();
                    // This branch is reached only when the first promo is not shown. If both flags
                    // are true, the first video wins.
                    vPlayer.Play(videoDirtTrack);
                    vPlayer.IsMuted = true;
                    vPlayer.IsLooped = true;
                }
                else if (!Menus.OtherGame1Shown && !Menus.OtherGame2Shown
                    && !vPlayer.IsDisposed
                    && vPlayer.State == MediaState.Playing)
                {
                    // Stops before disposing. The next frame sees IsDisposed and skips drawing,
                    // and the player is recreated only when a promo item shows again.
                    vPlayer.Stop();
                    // The player is disposed here and not reused. Both play branches test
                    // IsDisposed first and build a new VideoPlayer.
                    vPlayer.Dispose();
                    GC.Collect();
                }
                // Draw
                if (!vPlayer.IsDisposed && vPlayer.State == MediaState.Playing)
                {
                    // The background frame is drawn at 45% of the viewport, 8 pixels up and left
                    // of the video, so it shows as a border behind it.
                    MelradexGame.Draw2D.SpriteBatch.Draw(vBG, new Vector2(MelradexGame.Draw2D.Device.Viewport.Width, MelradexGame.Draw2D.Device.Viewport.Height) * new Vector2(0.45f, 0.45f) - new Vector2(8, 8), Color.White);
                    // The video is drawn unscaled with its top left at 45% of the viewport. On a
                    // 1280 × 720 viewport it sits at (576, 324) and the border frame at (568,
                    // 316).
                    MelradexGame.Draw2D.SpriteBatch.Draw(vPlayer.GetTexture(), new Vector2(MelradexGame.Draw2D.Device.Viewport.Width, MelradexGame.Draw2D.Device.Viewport.Height) * new Vector2(0.45f, 0.45f), null, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
                }
            }

            // DEBUG
            if (Monster.Car.Instance != null)
            {
                // The monster truck debug views are drawn into this batch only while a monster car
                // instance exists.
                Monster.AvatarCam.Instance.Draw();
                Monster.Debug.Draw2D();
            }

            // CHRONOMETER
            if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                Monster.Logic.DrawChronometer();
            
            // Closes the batch opened at the start. None of the calls above may end it themselves,
            // or the draws after them would fail.
            MelradexGame.Draw2D.SpriteBatch.End();
        }

        /// <summary>
        /// Total game time counts from game start, not from the current race. A trial session
        /// therefore gets the upsell after 450 seconds, whatever screen is showing.
        /// </summary>
        public static bool ShowingUpSell
        {
            get { return Trial.IsTrial && MelradexGame.gameTime.TotalGameTime.TotalSeconds > upsellStartTime; }
        }


        /// <summary>
        /// Owns every menu screen. LoadContent registers the screens and keeps their IDs. Update
        /// sets visibility from game state each frame. ItemActivatedCallback and the Call* methods
        /// move focus, usually behind a fade.
        /// </summary>
        public class Menus
        {
            /// <summary>
            /// Codes passed into Menu3DItem constructors and handed back to ItemActivatedCallback
            /// on activation. Their values follow declaration order from PressA = 0, so inserting a
            /// member renumbers the ones after it.
            /// </summary>
            public enum ItemID
            {
                PressA,
                MainRace,
                MainPaintShop,
                MainGarage,
                MainControls,
                MainUnlock,
                MainAbout,
                MainExit,
                EndLevelNext,
                EndLevelRestart,
                EndLevelMenu,
                DeleteGhostOK,
                DeleteGhostBack,
                ControlsOK,
                AboutOK,
                PauseResume,
                PauseRestart,
                PauseMainMenu,
                ConfirmQuitYes,
                ConfirmQuitNo,
                RaceLaunch,
                ChooseStartPos,
                ShowResults,
                ResultsOK,
                GarageUseThisCar,
                ConfirmChallengeYes,
                ConfirmChallengeNo,
                GaragePrevious,
                GarageNext,
                PaintShopOK,
                MultiCreate,
                MultiJoin,
                ChooseMultiPlayerCreateOrJoin,
                ChooseSinglePlayer
            };



            #region attributes

            /// <summary>
            /// Menu handles returned by Menu3DManager. IDEndLevel, IDControls, IDChooseLevelMonster
            /// and IDDeleteGhost are assigned only in the monster truck build, and IDRaceSettings
            /// only when there is actual racing.
            /// </summary>
            private static int IDMain, IDChooseMultiOrSinglePlayer, IDEndLevel, IDChooseLevelMonster, IDRaceSettings, IDDeleteGhost, IDAbout, IDControls, IDPause, IDShowResults, IDConfirmQuit, IDEmptyDemo, IDEmptyNoDemo, IDPaintShop, IDGarage;

            /// <summary>
            /// Track choices are numbered from 1000. TrialLevelRestricted lets only choice 1000,
            /// the first track, pass in trial.
            /// </summary>
            private static readonly int TrackChoiceBase = 1000;
            public static readonly int MaxNetworkPlayers = 4;
            /// <summary>
            /// A frame number. Update shows the trial notice on the level picker while CurrentFrame
            /// is below it. It is set outside the code shown here.
            /// </summary>
            public static int NotInTrialChooseLevelUntil = -1;

            /// <summary>
            /// Update feeds these two callbacks each frame with the visibility flag, whether the
            /// value is active, and the current and maximum values.
            /// </summary>
            private static GameplayIndicator.Callback IndicatorDraft, IndicatorDrift;
            /// <summary>
            /// IndicatorNotAvailableInTrial is created only when there is actual racing, and
            /// IndicatorNewRecord only in the monster truck build. Update uses each one in the
            /// branch for its own mode.
            /// </summary>
            private static GameplayPrompt.Callback IndicatorShowResults, IndicatorNewCarUnlocked, IndicatorNotAvailableInTrial, IndicatorNewRecord;
            private static IndicatorTexture.Callback IndicatorCurrentCar;
            /// <summary>
            /// Textured 3D panels created only in the monster truck build. Update sets their Shown
            /// flags, and several also set RenderThisFrame, each frame.
            /// </summary>
            public static IndicatorTextureCustom MonsterResultsItem, MonsterTargetItem, MonsterChooseLevelItem, MonsterChooseLevelLabelItem, IndicatorDeleteGhostLabel, IndicatorDeleteGhostPrompt, MonsterNotInTrialMainMenu, MonsterNotInTrialChooseLevel, MonsterUturnPrompt;
            /// <summary>
            /// Five-column results table, filled by CopyResults right before the results menu takes
            /// focus.
            /// </summary>
            private static Menu3DDynamicScreen ResultsScreen;

            /// <summary>
            /// Set by CallConfirmQuitMenu and read when NO is chosen, to decide between resuming
            /// gameplay and returning to the main menu.
            /// </summary>
            static bool stateConfirmQuitDuringGameplay;

            #endregion

            #region LoadContent
            /// <summary>
            /// GameLogo is loaded in every build. The controls, chrono, level and star textures are
            /// loaded only in the monster truck build, and their drawing callbacks are registered
            /// only there too.
            /// </summary>
            public static Texture2D GameLogo, ControlsTexture, ChronoBG, LevelChoiceBG, LevelChoiceBorder, LevelStarBG, LevelStar;
            public static Texture2D buttonY, buttonLB;
            /// <summary>
            /// Update sets its Shown flag each frame, and DrawFixedResolution reads its Transition
            /// to place the logo.
            /// </summary>
            public static ObjDrawUpdateWithTransition GameLogoTransition;
            /// <summary>
            /// Written by the About render callbacks while those entries are drawn, and read by
            /// DrawFixedResolution to pick which promo video plays.
            /// </summary>
            public static bool OtherGame1Shown = false, OtherGame2Shown = false;

            /// <summary>
            /// Pre-render callback of the monster results panel. It clears the panel to
            /// transparent, draws the border, then the run time, target and difference, and last
            /// the spinning stars for this run.
            /// </summary>
            private static void MonsterResultsRenderCB(Menu3DItem myself)
            {
                // It returns before Begin, so there is no batch to end on this path.
                if (Monster.Level.CurrentIndex < 0)
                    return;

                // The clear makes every pixel outside the text and stars transparent, so the 3D
                // panel shows only what is drawn here.
                MelradexGame.Draw2D.Device.Clear(Color.Transparent);
                MelradexGame.Draw2D.SpriteBatch.Begin();
                // The border is copied first so the text and stars draw over it.
                myself.copyBorderTexture(true);

                TimeSpan current = Monster.GhostReplay.RecordingInstance.TotalTime;
                // The target is nullable. When it is null, only the run time is drawn, at half
                // height.
                TimeSpan? targetWithStars = Monster.Progression.Target(Monster.Level.CurrentIndex);

                // Placed at 20% of the height when a target exists, so the target (40%) and
                // difference (60%) lines fit beneath it. Otherwise it is centred at 50%.
                MelradexGame.Draw2D.DrawStringOutlined("YOUR TIME  " + Utils.Format_TimeSpan(current), MelradexGame.Draw2D.FontTitle, new Vector2(MelradexGame.Draw2D.Device.Viewport.Width / 2, MelradexGame.Draw2D.Device.Viewport.Height * (targetWithStars == null ? 0.5f : 0.2f)), Color.White, 0.3f, 1);
                if (targetWithStars != null)
                {
                    MelradexGame.Draw2D.DrawStringOutlined("TARGET     " + Utils.Format_TimeSpan(targetWithStars.Value), MelradexGame.Draw2D.FontTitle, new Vector2(MelradexGame.Draw2D.Device.Viewport.Width / 2, MelradexGame.Draw2D.Device.Viewport.Height * 0.4f), Color.White, 0.3f, 1);
                    bool ahead;
                    // The difference comes back as a string. The out flag says whether the run
                    // beat the target and picks the colour of the line.
                    string s = "DIFF       " + Monster.Progression.DifferenceToTarget(Monster.GhostReplay.RecordingInstance.TotalTime, targetWithStars.Value, out ahead);
                    MelradexGame.Draw2D.DrawStringOutlined(s, MelradexGame.Draw2D.FontTitle, new Vector2(MelradexGame.Draw2D.Device.Viewport.Width / 2, MelradexGame.Draw2D.Device.Viewport.Height * 0.6f), Monster.Logic.ChooseLevel.TimeDiffColor(ahead), 0.3f, 1);
                }

                // stars

                int stars = Monster.Progression.StarsForEachLevel(Monster.Level.CurrentIndex, Monster.GhostReplay.RecordingInstance);
                // Stars earned on this run are spread around the screen centre. With 1 star it
                // sits at 0.5. With 2 stars they sit at 0.45 and 0.55. With 3 stars they sit at
                // 0.4, 0.5 and 0.6.
                for (int i = 1; i <= stars; ++i)
                {
                    // to draw them more evenly
                    float wantedStarsPosX = 0.3f + i * 0.1f;
                    if (stars == 1)
                        wantedStarsPosX += 0.1f;
                    if (stars == 2)
                        wantedStarsPosX += 0.05f;
                    // Stars sit at 80% of the height, below the three text lines.
                    Vector2 p = MelradexGame.ViewportSize * new Vector2(wantedStarsPosX, 0.8f);
                    // Spin angle at 4 radians per second, wrapped to one turn so the float stays
                    // small.
                    float angle = (float)(MelradexGame.gameTime.TotalGameTime.TotalSeconds * 4) % MathHelper.TwoPi;
                    // The scale pulses between 0.6 and 1 using the smooth pulsing ratio at 0.6.
                    float scale = MathHelper.Lerp(0.6f, 1, MelradexGame.PulsingRatioSmooth(MelradexGame.gameTime, 0.6f));
                    // With the default Begin sort order, the background texture drawn next lands
                    // on top of the star. Both use the same rotation, scale and origin.
                    MelradexGame.Draw2D.SpriteBatch.Draw(LevelStar, p, null, Color.White, angle, new Vector2(LevelStar.Width / 2, LevelStar.Height / 2), scale, SpriteEffects.None, 0);
                    MelradexGame.Draw2D.SpriteBatch.Draw(LevelStarBG, p, null, Color.White, angle, new Vector2(LevelStar.Width / 2, LevelStar.Height / 2), scale, SpriteEffects.None, 0);
                }

                MelradexGame.Draw2D.SpriteBatch.End();
            }
            /// <summary>
            /// Draws a red two-line trial notice over the border. It is shown by Update when the
            /// paint shop entry is highlighted on the main menu in trial.
            /// </summary>
            private static void MonsterNotInTrialMainMenuRenderCB(Menu3DItem myself)
            {
                MelradexGame.Draw2D.Device.Clear(Color.Transparent);
                MelradexGame.Draw2D.SpriteBatch.Begin();
                myself.copyBorderTexture(true);

                MelradexGame.Draw2D.DrawStringOutlined("NOT AVAILABLE", MelradexGame.Draw2D.Font, MelradexGame.ViewportSize * new Vector2(0.5f, 0.25f), Color.Red, 1, 2);
                MelradexGame.Draw2D.DrawStringOutlined("IN TRIAL", MelradexGame.Draw2D.Font, MelradexGame.ViewportSize * new Vector2(0.5f, 0.68f), Color.Red, 1, 2);

                MelradexGame.Draw2D.SpriteBatch.End();
            }
            /// <summary>
            /// Same notice split over three lines at 20%, 47.5% and 75% of the height. It is shown
            /// on the level picker while NotInTrialChooseLevelUntil is ahead of the current frame.
            /// </summary>
            private static void MonsterNotInTrialChooseLevelRenderCB(Menu3DItem myself)
            {
                MelradexGame.Draw2D.Device.Clear(Color.Transparent);
                MelradexGame.Draw2D.SpriteBatch.Begin();
                myself.copyBorderTexture(true);

                MelradexGame.Draw2D.DrawStringOutlined(" NOT", MelradexGame.Draw2D.Font, MelradexGame.ViewportSize * new Vector2(0.5f, 0.2f), Color.Red, 1, 2);
                MelradexGame.Draw2D.DrawStringOutlined(" AVAILABLE", MelradexGame.Draw2D.Font, MelradexGame.ViewportSize * new Vector2(0.5f, 0.475f), Color.Red, 1, 2);
                MelradexGame.Draw2D.DrawStringOutlined(" IN TRIAL", MelradexGame.Draw2D.Font, MelradexGame.ViewportSize * new Vector2(0.5f, 0.75f), Color.Red, 1, 2);

                MelradexGame.Draw2D.SpriteBatch.End();
            }
            /// <summary>
            /// Draws the LB button icon at a quarter of the width, enlarged 1.2 times, with a red U
            /// TURN label to its right.
            /// </summary>
            private static void MonsterUturnPromptRenderCB(Menu3DItem myself)
            {
                MelradexGame.Draw2D.Device.Clear(Color.Transparent);
                MelradexGame.Draw2D.SpriteBatch.Begin();
                myself.copyBorderTexture(true);

                MelradexGame.Draw2D.SpriteBatch.Draw(buttonLB, MelradexGame.ViewportSize * new Vector2(0.25f, 0.5f), null, Color.White, 0, new Vector2(buttonLB.Width / 2, buttonLB.Height / 2), 1.2f, SpriteEffects.None, 0);
                MelradexGame.Draw2D.DrawStringOutlined("U TURN", MelradexGame.Draw2D.Font, MelradexGame.ViewportSize * new Vector2(0.62f, 0.45f), Color.Red, 1, 2);

                MelradexGame.Draw2D.SpriteBatch.End();
            }
            /// <summary>
            /// Pre-render callback of the target panel. It shows what the player must beat next on
            /// the current level: reach the end with no stars, otherwise the ghost picture, its
            /// speed label and time, and then the star row.
            /// </summary>
            private static void MonsterTargetRenderCB(Menu3DItem myself)
            {
                MelradexGame.Draw2D.Device.Clear(Color.Transparent);
                // Called without a recording, unlike the results panel, which counts stars from
                // the recording of the run.
                int stars = Monster.Progression.StarsForEachLevel(Monster.Level.CurrentIndex);
                TimeSpan? target = Monster.Progression.Target(Monster.Level.CurrentIndex);
                MelradexGame.Draw2D.SpriteBatch.Begin();
                myself.copyBorderTexture(true);

                MelradexGame.Draw2D.DrawStringOutlined("TARGET", MelradexGame.Draw2D.Font, new Vector2(MelradexGame.Draw2D.Device.Viewport.Bounds.Width / 2, MelradexGame.Draw2D.Device.Viewport.Bounds.Height * 0.12f), Color.White, 1, 2);
                // With no stars yet the target is only to reach the end, so no ghost or time is
                // shown.
                if (stars == 0)
                {
                    MelradexGame.Draw2D.DrawStringOutlined("REACH", MelradexGame.Draw2D.Font, MelradexGame.ViewportSize * new Vector2(0.5f, 0.4f), Color.White, 1, 2);
                    MelradexGame.Draw2D.DrawStringOutlined("THE END", MelradexGame.Draw2D.Font, MelradexGame.ViewportSize * new Vector2(0.5f, 0.55f), Color.White, 1, 2);
                }
                else if (target != null)
                {
                    // The ghost picture is centred at 36% of the height, under the TARGET title at
                    // 12%.
                    Vector2 pos = new Vector2(MelradexGame.Draw2D.Device.Viewport.Bounds.Width / 2, MelradexGame.Draw2D.Device.Viewport.Bounds.Height * 0.36f);
                    // fake bold, put a black version
                    for (int i = -1; i <= 1; ++i)
                        for (int j = -1; j <= 1; ++j)
                            if (i != 0 || j != 0)
                            {
                                // The eight one-pixel offsets around the centre (every i, j in
                                // −1..1 except 0, 0) draw black copies that form an outline.
                                MelradexGame.Draw2D.SpriteBatch.Draw(Monster.GhostReplay.MelradexPictureTexture, pos + new Vector2(i, j), null, Color.Black, 0, new Vector2(Monster.GhostReplay.MelradexPictureTexture.Width / 2, Monster.GhostReplay.MelradexPictureTexture.Height / 2), 1f, SpriteEffects.None, 0.0f);
                            }
                    // The white picture is drawn last so it sits inside its black outline.
                    MelradexGame.Draw2D.SpriteBatch.Draw(Monster.GhostReplay.MelradexPictureTexture, pos, null, Color.White, 0, new Vector2(Monster.GhostReplay.MelradexPictureTexture.Width / 2, Monster.GhostReplay.MelradexPictureTexture.Height / 2), 1f, SpriteEffects.None, 0.0f);

                    // One star means the next ghost to beat is the slow one. Two or more means the
                    // fast one.
                    MelradexGame.Draw2D.DrawStringOutlined((stars == 1 ? "SLOW" : "FAST") + " GHOST", MelradexGame.Draw2D.Font, new Vector2(MelradexGame.Draw2D.Device.Viewport.Bounds.Width / 2, MelradexGame.Draw2D.Device.Viewport.Bounds.Height * 0.55f), Color.White, 0.6f, 2);
                    // The target time goes at 85% of the height, below the SLOW or FAST GHOST
                    // label at 55%.
                    MelradexGame.Draw2D.DrawStringOutlined(Utils.Format_TimeSpan(target.Value), MelradexGame.Draw2D.Font, new Vector2(MelradexGame.Draw2D.Device.Viewport.Bounds.Width / 2, MelradexGame.Draw2D.Device.Viewport.Bounds.Height * 0.85f), Color.White, 1, 2);
                }
                // Draws the stars already held plus the next one to earn, capped at 3. With 0
                // stars one star is drawn at x = 0.5 + (1 − 2 + 1) × 0.1 = 0.5, set lower at 0.8.
                // With 1 star two are drawn at 0.45 and 0.55. With 2 or 3 stars three are drawn at
                // 0.4, 0.5 and 0.6.
                for (int i = 1; i <= Math.Min(3, stars + 1); ++i)
                {
                    float wantedStarsPosX = 0.5f + (i - 2 + (stars == 1 ? 0.5f : stars == 0 ? 1f : 0f)) * 0.1f;
                    Vector2 p = new Vector2(MelradexGame.Draw2D.Device.Viewport.Bounds.Width * wantedStarsPosX, MelradexGame.Draw2D.Device.Viewport.Bounds.Height * (0.7f + (stars == 0 ? 0.1f : 0f)));
                    MelradexGame.Draw2D.SpriteBatch.Draw(LevelStar, p, null, Color.White, 0, new Vector2(LevelStar.Width / 2, LevelStar.Height / 2), 1, SpriteEffects.None, 0);
                    MelradexGame.Draw2D.SpriteBatch.Draw(LevelStarBG, p, null, Color.White, 0, new Vector2(LevelStar.Width / 2, LevelStar.Height / 2), 1, SpriteEffects.None, 0);
                }

                MelradexGame.Draw2D.SpriteBatch.End();
            }
            /// <summary>
            /// Draws the About panel with the splash image and the credit lines. It calls no Begin
            /// or End, so it relies on the caller having a batch open, unlike the monster callbacks
            /// that manage their own.
            /// </summary>
            private static void AboutMelradexPreRenderCallback(Menu3DItem myself)
            {
                myself.copyBorderTexture(true);

                MelradexGame.Draw2D.SpriteBatch.Draw(MelradexGame.splashTex, new Vector2(myself.settings.Width * 0.48f, myself.settings.Height * 0.22f), null, Color.White, 0, new Vector2(MelradexGame.splashTex.Width / 2, MelradexGame.splashTex.Height / 2), 0.77f, SpriteEffects.None, 0);
                // Text starts at 47% of the panel height, under the splash image at 22%.
                float pos = myself.settings.Height * 0.47f;
                foreach (string line in new string[]{ "I'M A ONE-MAN TEAM", "FROM A SMALL TOWN, FRANCE", "", "EMAIL", "GAMES@STUDIO.EXAMPLE", "", "DON'T HESITATE TO", "CONTACT ME FOR", "FEEDBACK OR COMMENTS", "", "MUSIC : SAM MILLER", "@ MUSIC.EXAMPLE" })
                {
                    // A single line, matched by its exact text, is drawn in gold. Every other line
                    // is white.
                    MelradexGame.Draw2D.DrawStringOutlined(line, MelradexGame.Draw2D.Font, new Vector2(myself.settings.Width * 0.5f, pos), line == "GAMES@STUDIO.EXAMPLE" ? Color.Gold : Color.White, 0.7f, 2);
                    // Blank lines add 0.3 of the font line spacing and text lines add 0.5. The
                    // empty entries in the list therefore act as small gaps between groups.
                    pos += MelradexGame.Draw2D.Font.LineSpacing * (line.Length == 0 ? 0.3f : 0.5f);
                }
            }
            /// <summary>
            /// Promo panel for the first other game: gold title lines, a 0.6 line-spacing gap, then
            /// white availability lines at a slightly smaller scale.
            /// </summary>
            private static void AboutOtherGame1PreRenderCallback(Menu3DItem myself)
            {
                myself.copyBorderTexture(true);

                float pos = myself.settings.Height * 0.05f;
                // The leading empty string leaves a blank half line at the top before the title.
                foreach (string line in new string[]{ "", "    GENTLEMEN", "START YOUR ENGIIINES" })
                {
                    MelradexGame.Draw2D.DrawStringOutlined(line, MelradexGame.Draw2D.Font, new Vector2(myself.settings.Width * 0.5f, pos), Color.Gold, 0.7f, 2);
                    pos += MelradexGame.Draw2D.Font.LineSpacing * 0.5f;
                }
                pos += MelradexGame.Draw2D.Font.LineSpacing * 0.6f;
                foreach (string line in new string[]{ "AVAILABLE ON THE", "XBOX INDIES MARKETPLACE", "FOR 1 $ / Euro" })
                {
                    MelradexGame.Draw2D.DrawStringOutlined(line, MelradexGame.Draw2D.Font, new Vector2(myself.settings.Width * 0.5f, pos), Color.White, 0.6f, 2);
                    pos += MelradexGame.Draw2D.Font.LineSpacing * 0.5f;
                }
            }
            /// <summary>
            /// Same layout as the first promo panel. Two leading blanks push the single title line
            /// down to match the two-line title there.
            /// </summary>
            private static void AboutOtherGame2PreRenderCallback(Menu3DItem myself)
            {
                myself.copyBorderTexture(true);

                float pos = myself.settings.Height * 0.05f;
                foreach (string line in new string[]{ "", "", "DIRT TRACK RACER" })
                {
                    MelradexGame.Draw2D.DrawStringOutlined(line, MelradexGame.Draw2D.Font, new Vector2(myself.settings.Width * 0.5f, pos), Color.Gold, 0.7f, 2);
                    pos += MelradexGame.Draw2D.Font.LineSpacing * 0.5f;
                }
                pos += MelradexGame.Draw2D.Font.LineSpacing * 0.6f;
                foreach (string line in new string[]{ "AVAILABLE ON THE", "XBOX INDIES MARKETPLACE", "FOR 1 $ / Euro" })
                {
                    MelradexGame.Draw2D.DrawStringOutlined(line, MelradexGame.Draw2D.Font, new Vector2(myself.settings.Width * 0.5f, pos), Color.White, 0.6f, 2);
                    pos += MelradexGame.Draw2D.Font.LineSpacing * 0.5f;
                }
            }
            /// <summary>
            /// Positions are fractions of the panel height starting at 0.33 and stepping by 0.05.
            /// Only the first two lines, at 0.33 and 0.38, fall below 0.39 and are gold.
            /// </summary>
            private static void WaitingForHostPreRender(Menu3DItem myself)
            {
                myself.copyBorderTexture(true);

                float pos = 0.33f;
                foreach (string line in new string[]{ "WAITING FOR HOST", "TO START THE RACE", "", "THE RACE WILL", "START SOON", "", "B BUTTON", "TO QUIT GAME" })
                {
                    MelradexGame.Draw2D.DrawStringOutlined(line, MelradexGame.Draw2D.Font, new Vector2(myself.settings.Width * 0.5f, myself.settings.Height * pos), pos < 0.39f ? Color.Gold : Color.White, 1, 2);
                    pos += 0.05f;
                }
            }

            /// <summary>
            /// Draws the controls picture at 0.7 scale, centred on the current viewport, over the
            /// item border.
            /// </summary>
            private static void ControlsPreRenderCallback(Menu3DItem myself)
            {
                myself.copyBorderTexture(true);

                MelradexGame.Draw2D.SpriteBatch.Draw(ControlsTexture, Utils.PointToVec2(MelradexGame.Draw2D.Device.Viewport.Bounds.Center), null, Color.White, 0, new Vector2(ControlsTexture.Width / 2, ControlsTexture.Height / 2), 0.7f, SpriteEffects.None, 0);
            }

            #endregion

            #region rendering other 3D menu items

            /// <summary>
            /// The three About panels and the controls panel are built in LoadContent and drawn
            /// from the render callbacks below, not placed in any menu list.
            /// </summary>
            static Menu3DItem aboutMelradexItem, aboutOtherGame1Item, aboutOtherGame2Item, controlsItem;

            /// <summary>
            /// Called by the GENTLEMEN entry each time it draws. It records visibility for the
            /// video logic, then draws the large panel with the entry's own transition.
            /// </summary>
            private static void AboutOtherGame1RenderCallback(int callbackCode, float parentMenuTransition, float itemTransition, Vector3 selectedColor)
            {
                // This flag drives video playback in DrawFixedResolution. It is true only when the
                // parent menu is almost fully in (above 0.9) and the item is visible.
                OtherGame1Shown = parentMenuTransition > 0.9f && itemTransition > 0f;
                aboutOtherGame1Item.DrawPass(itemTransition, 1.0f, false);
            }
            /// <summary>
            /// Same as the first promo callback, for the second promo flag and panel.
            /// </summary>
            private static void AboutOtherGame2RenderCallback(int callbackCode, float parentMenuTransition, float itemTransition, Vector3 selectedColor)
            {
                OtherGame2Shown = parentMenuTransition > 0.9f && itemTransition > 0f;
                aboutOtherGame2Item.DrawPass(itemTransition, 1.0f, false);
            }
            /// <summary>
            /// The developer panel sets no flag, so no video plays while it is shown.
            /// </summary>
            private static void AboutMelradexRenderCallback(int callbackCode, float parentMenuTransition, float itemTransition, Vector3 selectedColor)
            {
                aboutMelradexItem.DrawPass(itemTransition, 1.0f, false);
            }

            private static void ControlsRenderCallback(int callbackCode, float parentMenuTransition, float itemTransition, Vector3 selectedColor)
            {
                // Uses the parent menu transition rather than the item's own, so the controls
                // picture follows the whole menu.
                controlsItem.DrawPass(parentMenuTransition, 1.0f, false);
            }

            #endregion

            #region Init

            /// <summary>
            /// Handed to Menu3DManager in LoadContent as its menu sound callback.
            /// </summary>
            private static void MenuSFXCallback()
            {
                CarAudio.PlaySFX(CarAudio.SFXID.Menu);
            }

            /// <summary>
            /// Loads the menu textures and the videos, then registers every menu. The order
            /// matters: Menu3DManager.LoadContent comes before any NewMenu, IDMain before the menus
            /// that name it as parent, and IDEmptyNoDemo before the paint shop and garage that use
            /// it as parent. RaceLogic.Instance and CarIcons.Instance must already exist, because
            /// the choice items and the car indicator read them here.
            /// </summary>
            public static void LoadContent()
            {
                // Racing2 loads "Textures/gameLogo2", monster truck loads
                // "Textures/gameLogo.MonsterTruck1", and every other build loads
                // "Textures/gameLogo".
                GameLogo = MelradexGame.ContentManager.Load<Texture2D>("Textures/gameLogo" + (MelradexGame.Id == MelradexGame.ID.Racing2 ? "2" : MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck ? ".MonsterTruck1" : ""));
                // Same arguments as GameplayUItransition in UI.LoadContent.
                GameLogoTransition = new ObjDrawUpdateWithTransition(0.2f, false, true, false);
                // The logo transition also runs during pause.
                GameLogoTransition.PauseWithGameplay = false;

                // Videos are a bit different - only loading once to prevent weird stutters
                videoGentlemen = MelradexGame.ContentManager.Load<Video>("Videos/videoGENTLEMEN");
                videoDirtTrack = MelradexGame.ContentManager.Load<Video>("Videos/videoDIRT");
                // Border texture drawn 8 pixels up and left of the video.
                vBG = MelradexGame.ContentManager.Load<Texture2D>("Textures/VideoBG");

                if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                {
                    ControlsTexture = MelradexGame.ContentManager.Load<Texture2D>("UI/controls");
                    ChronoBG = MelradexGame.ContentManager.Load<Texture2D>("UI/chronoBG");
                    LevelChoiceBG = MelradexGame.ContentManager.Load<Texture2D>("UI/levelBG");
                    LevelChoiceBorder= MelradexGame.ContentManager.Load<Texture2D>("UI/levelBorder");
                    LevelStarBG = MelradexGame.ContentManager.Load<Texture2D>("UI/starBG");
                    LevelStar = MelradexGame.ContentManager.Load<Texture2D>("UI/star");
                }

                // The menu manager must be loaded before any NewMenu call below, because they use
                // Menu3DManager.Instance.
                Menu3DManager.LoadContent(new Menu3DManager.ItemCallback(ItemActivatedCallback), UISize, new Point(3, 70), MelradexGame.ContentManager.Load<Model>(RacingGame.PathModelsEnv + @"menuItem"), "PRESS A", MelradexGame.ContentManager.Load<Texture2D>(MelradexGame.PathTextures + @"menuCursor"), new Menu3DManager.SFXCallback(MenuSFXCallback));

                // main menu
                {

                    // The six leading separators push the real entries down the menu. The UNLOCK
                    // entry is shown or hidden by Update depending on trial and purchase rights.
                    List<Menu3DItem> items = new List<Menu3DItem>(
                    new Menu3DItem[]
                    {
                        Menu3DItem.Separator,
                        Menu3DItem.Separator,
                        Menu3DItem.Separator,
                        Menu3DItem.Separator,
                        Menu3DItem.Separator,
                        Menu3DItem.Separator,
                        new Menu3DItem((int)ItemID.MainRace, "RACE TRACK"),
                        new Menu3DItem((int)ItemID.MainGarage, "GARAGE"),
                        new Menu3DItem((int)ItemID.MainPaintShop, "PAINT SHOP"),
                        Menu3DItem.Separator,
                        new Menu3DItem((int)ItemID.MainUnlock, "UNLOCK FULL GAME"),
                        new Menu3DItem((int)ItemID.MainAbout, "ABOUT"),
                        new Menu3DItem((int)ItemID.MainExit, "EXIT")
                    }
                    );

                    // The garage entry is dropped when there is only one car model to choose from.
                    if (Car.NumberOfDifferentCarModels <= 1)
                        for (int i = 0; i < items.Count; ++i)
                            if (items[i].CallbackID == (int)ItemID.MainGarage)
                                items.RemoveAt(i);

                    // Index 8 comes after the six separators and the next two entries. With the
                    // garage present it lands before PAINT SHOP. With the garage removed it lands
                    // after PAINT SHOP. Removal must therefore happen first.
                    if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                        items.Insert(8, new Menu3DItem((int)ItemID.MainControls, "CONTROLS"));

                    // This menu has no title and no parent.
                    IDMain = Menu3DManager.Instance.NewMenu(items);
                }

                // about

                aboutMelradexItem = new Menu3DItem(0.2f, -1, " ");
                aboutMelradexItem.settings.RotateLeft = false;
                aboutMelradexItem.settings.PosLeftMax = 0.1f;
                // Height and depth scale are both multiplied by 11, which turns the single-line
                // item into a tall panel, and the width grows by 10%.
                aboutMelradexItem.settings.Height *= 11;
                aboutMelradexItem.settings.Scale.Z *= 11f;
                aboutMelradexItem.settings.Scale.X *= 1.1f;
                // The panel content comes from this pre-render callback. The text given in the
                // constructor is a single space.
                aboutMelradexItem.settings.CustomPreRenderCallback = new Menu3DItem.Settings.PreRenderCallback(AboutMelradexPreRenderCallback);
                // The two promo panels repeat the developer panel's settings exactly and differ
                // only in their pre-render callback.
                aboutOtherGame1Item = new Menu3DItem(0.2f, -1, " ");
                aboutOtherGame1Item.settings.RotateLeft = false;
                aboutOtherGame1Item.settings.PosLeftMax = 0.1f;
                aboutOtherGame1Item.settings.Height *= 11;
                aboutOtherGame1Item.settings.Scale.Z *= 11f;
                aboutOtherGame1Item.settings.Scale.X *= 1.1f;
                aboutOtherGame1Item.settings.CustomPreRenderCallback = new Menu3DItem.Settings.PreRenderCallback(AboutOtherGame1PreRenderCallback);
                aboutOtherGame2Item = new Menu3DItem(0.2f, -1, " ");
                aboutOtherGame2Item.settings.RotateLeft = false;
                aboutOtherGame2Item.settings.PosLeftMax = 0.1f;
                aboutOtherGame2Item.settings.Height *= 11;
                aboutOtherGame2Item.settings.Scale.Z *= 11f;
                aboutOtherGame2Item.settings.Scale.X *= 1.1f;
                aboutOtherGame2Item.settings.CustomPreRenderCallback = new Menu3DItem.Settings.PreRenderCallback(AboutOtherGame2PreRenderCallback);

                {
                    // All three entries carry the AboutOK code, so activating any of them leaves
                    // the menu through the simulated B release. Their extra draw callbacks draw
                    // the large panels beside them.
                    Menu3DItem melradexEntry = new Menu3DItemWithAdditionalDrawCallback((int)ItemID.AboutOK, "MELRADEX", new Menu3DItemWithAdditionalDrawCallback.AdditionalDrawCallback(AboutMelradexRenderCallback), -1);

                    Menu3DItem otherGame1Entry = new Menu3DItemWithAdditionalDrawCallback((int)ItemID.AboutOK, "GENTLEMEN ...", new Menu3DItemWithAdditionalDrawCallback.AdditionalDrawCallback(AboutOtherGame1RenderCallback), -1);
                    
                    Menu3DItem otherGame2Entry = new Menu3DItemWithAdditionalDrawCallback((int)ItemID.AboutOK, "DIRT TRACK ...", new Menu3DItemWithAdditionalDrawCallback.AdditionalDrawCallback(AboutOtherGame2RenderCallback), -1);
                    
                    // The promo entries come first, then the developer entry, a separator and
                    // BACK. Its parent is the main menu.
                    IDAbout = Menu3DManager.Instance.NewMenu("ABOUT", new List<Menu3DItem>(new Menu3DItem[]{ otherGame1Entry, otherGame2Entry, melradexEntry, Menu3DItem.Separator, new Menu3DItem((int)ItemID.AboutOK, "BACK") }), IDMain);
                }

                // The CONTROLS entry and its menu exist only in the monster truck build, matching
                // the entry inserted into the main menu.
                if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                {
                    // controls

                    controlsItem = new Menu3DItem(-1, " ");
                    controlsItem.settings.RotateLeft = false;
                    controlsItem.settings.PosLeftMax = 0.1f;
                    controlsItem.settings.Height *= 11;
                    controlsItem.settings.Scale.Z *= 11f;
                    controlsItem.settings.Scale.X *= 1.1f;
                    controlsItem.settings.CustomPreRenderCallback = new Menu3DItem.Settings.PreRenderCallback(ControlsPreRenderCallback);

                    {
                        // The only entry is BACK. Its draw callback draws the controls panel using
                        // the parent menu transition.
                        Menu3DItemWithAdditionalDrawCallback backItem = new Menu3DItemWithAdditionalDrawCallback((int)ItemID.ControlsOK, "BACK", new Menu3DItemWithAdditionalDrawCallback.AdditionalDrawCallback(ControlsRenderCallback), -1);

                        IDControls = Menu3DManager.Instance.NewMenu("CONTROLS", new List<Menu3DItem>(new Menu3DItem[] { backItem }), IDMain);
                    }
                }


                // level end
                if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                {
                    // Menu shown when a monster truck level ends. Update hides NEXT until the next
                    // level is unlocked and allowed.
                    List<Menu3DItem> items = new List<Menu3DItem>(new Menu3DItem[] {
                        Menu3DItem.Separator,
                        new Menu3DItem((int)ItemID.EndLevelNext, "NEXT"),
                        new Menu3DItem((int)ItemID.EndLevelRestart, "RESTART"),
                        new Menu3DItem((int)ItemID.EndLevelMenu, "MENU")
                    });

                    // Untitled and given no parent, unlike most other menus.
                    IDEndLevel = Menu3DManager.Instance.NewMenu("", items);
                }


                // choose level
                if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                {
                    {
                        // at 3D position 0 which is middle screen !
                        IDChooseLevelMonster = Menu3DManager.Instance.NewMenu("LEVEL", new List<Menu3DItem>(new Menu3DItem[] { }), IDMain);
                        // Gives the level picker the input handlers from
                        // Monster.Logic.ChooseLevel, because the menu itself has no items.
                        Menu3DManager.Instance.SetAdditionalHandleInput(IDChooseLevelMonster, Monster.Logic.ChooseLevel.HandleInput, Monster.Logic.ChooseLevel.HandleInputDirection);
                        // Sets the vertical position of the level menu in 3D space.
                        Menu3DManager.Instance.SetPositionY(IDChooseLevelMonster, 0.35f);
                        // The delete-ghost menu's parent is the level picker, so its BACK (a
                        // simulated B release) returns to the picker.
                        IDDeleteGhost = Menu3DManager.Instance.NewMenu("", new List<Menu3DItem>(new Menu3DItem[] { new Menu3DItem((int)ItemID.DeleteGhostOK, "DELETE"), new Menu3DItem((int)ItemID.DeleteGhostBack, "BACK") }), IDChooseLevelMonster);
                        // Set lower on screen than the level picker at 0.35.
                        Menu3DManager.Instance.SetPositionY(IDDeleteGhost, -0.2f);
                    }
                }


                // race settings
                if (RacingGame.IsThereActuallyRacing)
                {
                    // Choice items are bound to RaceLogic settings objects. Only GRID carries a
                    // code, ChooseStartPos, and ItemActivatedCallback ignores it. START RACE is
                    // the only entry here that acts.
                    IDRaceSettings = Menu3DManager.Instance.NewMenu("RACE", new List<Menu3DItem>(new Menu3DItem[] {
                        new Menu3DItemChoice(-1, "TRACK", RoadTrack.TrackNames, RaceLogic.Instance.SettingRaceTrack),
                        new Menu3DItemChoice(-1, "LAPS", RaceLogic.LapCountChoices, RaceLogic.Instance.SettingLapCount),
                        new Menu3DItemChoice((int)ItemID.ChooseStartPos, "GRID", RaceLogic.StartPosChoicesStrings, RaceLogic.Instance.SettingGridPos),
                        new Menu3DItemChoice(-1, "DIFFICULTY", RaceLogic.DifficultyNames, RaceLogic.Instance.SettingDifficulty),
                        new Menu3DItemChoice(-1, "CAUTION", RaceLogic.CautionFlagNames, RaceLogic.Instance.SettingCautionFlags),
                        Menu3DItem.Separator,
                        new Menu3DItem((int)ItemID.RaceLaunch, "START RACE")
                    }), IDMain);
                }

                // choose mp or sp
                IDChooseMultiOrSinglePlayer = Menu3DManager.Instance.NewMenu("", new List<Menu3DItem>(new Menu3DItem[] { new Menu3DItem((int)ItemID.ChooseSinglePlayer, "SINGLE PLAYER"), new Menu3DItem((int)ItemID.ChooseMultiPlayerCreateOrJoin, "MULTI PLAYER") }), IDMain);

                // Pause
                IDPause = Menu3DManager.Instance.NewMenuPause("PAUSE", new List<Menu3DItem>(new Menu3DItem[] { new Menu3DItem((int)ItemID.PauseResume, "RESUME"), new Menu3DItem((int)ItemID.PauseRestart, "RESTART RACE"), new Menu3DItem((int)ItemID.PauseMainMenu, "MAIN MENU") }));

                // Confirm Quit
                IDConfirmQuit = Menu3DManager.Instance.NewMenu("REALLY QUIT ?", new List<Menu3DItem>(new Menu3DItem[] { new Menu3DItem((int)ItemID.ConfirmQuitYes, "YES"), new Menu3DItem((int)ItemID.ConfirmQuitNo, "NO") }));
                // Empty ID with or without demos
                IDEmptyDemo = Menu3DManager.Instance.NewEmptyMenu;
                IDEmptyNoDemo = Menu3DManager.Instance.NewEmptyMenu;
                // Two empty menus take focus during fades. One keeps the background demo running
                // and one does not.
                Menu3DManager.Instance.SetModeDemo(IDEmptyNoDemo, false);

                // Show Results
                ResultsScreen = new Menu3DDynamicScreen(5,
                    Math.Min(18, GameSpecifics.Data.CarCountMax),
                    1120, 800
                );
                // The results menu holds one dynamic-screen item showing ResultsScreen. Activating
                // it sends ResultsOK, which fades back to the main menu.
                IDShowResults = Menu3DManager.Instance.NewMenu(new List<Menu3DItem>(new Menu3DItem[] { new Menu3DItemDynamicScreen((int)ItemID.ResultsOK, "RACE RESULTS", ResultsScreen) }));
                // Set higher than the level picker, and run without the background demo.
                Menu3DManager.Instance.SetPositionY(IDShowResults, 0.45f);
                Menu3DManager.Instance.SetModeDemo(IDShowResults, false);

                // Gameplay indicators and prompts
                IndicatorDraft = new GameplayIndicator.Callback("MAX DRAFT : ", "DRAFTING : ", 999);
                // Both indicators take a label for the maximum value and one for the current
                // value. Update drives them every frame.
                IndicatorDrift = new GameplayIndicator.Callback("MAX DRIFT : ", "DRIFTING : ", 999);
                // This prompt carries the ShowResults code and the Start button texture, so it is
                // reported to ItemActivatedCallback as ShowResults.
                IndicatorShowResults = new GameplayPrompt.Callback((int)ItemID.ShowResults, " RESULTS", MelradexGame.ContentManager.Load<Texture2D>(MelradexGame.PathTextures + "buttonStart"), Buttons.Start);
                // Casting -1 to Buttons means the prompt has no button attached.
                IndicatorNewCarUnlocked = new GameplayPrompt.Callback(-1, "NEW CAR UNLOCKED", MelradexGame.Draw2D.BlankTex, (Buttons)(-1));
                if (RacingGame.IsThereActuallyRacing)
                    IndicatorNotAvailableInTrial = new GameplayPrompt.Callback(-1, "NOT AVAILABLE IN TRIAL", MelradexGame.Draw2D.BlankTex, (Buttons)(-1));
                // The car icon comes from CarIcons using the X component of the player car IDs.
                IndicatorCurrentCar = new IndicatorTexture.Callback("MY CAR", CarIcons.Instance.Texture(Car.PlayerCarIDs.X));

                if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                {
                    // new record
                    IndicatorNewRecord = new GameplayPrompt.Callback(-1, "NEW RECORD", MelradexGame.Draw2D.BlankTex, (Buttons)(-1));
                    // The prompt is kept only in a local. Update changes its visibility through
                    // the IndicatorNewRecord callback.
                    GameplayPrompt newRecordPrompt = new GameplayPrompt(0.1f, IndicatorNewRecord);
                    newRecordPrompt.settings.ColorOverridden = Color.Red.ToVector3();
                    newRecordPrompt.settings.RotateLeft = false;
                    newRecordPrompt.settings.PosLeftMax = -0.12f;

                    // results
                    MonsterResultsItem = new IndicatorTextureCustom(-0.17f, true, 400, 150, new Menu3DItem.Settings.PreRenderCallback(MonsterResultsRenderCB));

                    // target
                    MonsterTargetItem = new IndicatorTextureCustom(0f, false, 400, 200, new Menu3DItem.Settings.PreRenderCallback(MonsterTargetRenderCB));
                    // The target panel is scaled to 70%, pushed right with PosLeftMax 1.05 and
                    // raised to 0.12.
                    MonsterTargetItem.settings.Scale.Z *= 0.7f;
                    MonsterTargetItem.settings.Scale.X *= 0.7f;
                    MonsterTargetItem.settings.PosLeftMax = 1.05f;
                    MonsterTargetItem.PositionY = 0.12f;

                    // level picker
                    MonsterChooseLevelItem = new IndicatorTextureCustom(0f, true, 800, 450, new Menu3DItem.Settings.PreRenderCallback(Monster.Logic.ChooseLevel.RenderScreenCB));
                    // The level picker is enlarged to 1.8 times. Update sets both Shown and
                    // RenderThisFrame each frame while the picker has focus.
                    MonsterChooseLevelItem.settings.Scale.Z *= 1.8f;
                    MonsterChooseLevelItem.settings.Scale.X *= 1.8f;
                    MonsterChooseLevelItem.settings.PosLeftMax = 0.6f;
                    MonsterChooseLevelLabelItem = new IndicatorTextureCustom(-0f, false, 400, 320, new Menu3DItem.Settings.PreRenderCallback(Monster.Logic.ChooseLevel.LabelRenderCB));
                    // The label is set to redraw every frame here and never changed in Update,
                    // which sets only its Shown flag.
                    MonsterChooseLevelLabelItem.RenderThisFrame = true;
                    MonsterChooseLevelLabelItem.settings.Scale.Z *= 0.5f;
                    MonsterChooseLevelLabelItem.settings.Scale.X *= 0.5f;
                    MonsterChooseLevelLabelItem.settings.PosLeftMax = 1f;

                    // delete ghost
                    IndicatorDeleteGhostPrompt = new IndicatorTextureCustom(-0.35f, false, 300, 70, new Menu3DItem.Settings.PreRenderCallback(Monster.Logic.ChooseLevel.DeleteGhostPromptRenderCB));
                    // The delete-ghost prompt is half size and redraws every frame. Update shows
                    // it only on the picker, when the selected level has a stored record and the
                    // trial notice is hidden.
                    IndicatorDeleteGhostPrompt.settings.Scale.Z *= 0.5f;
                    IndicatorDeleteGhostPrompt.settings.Scale.X *= 0.5f;
                    IndicatorDeleteGhostPrompt.settings.PosLeftMax = 1f;
                    IndicatorDeleteGhostPrompt.RenderThisFrame = true;
                    IndicatorDeleteGhostLabel = new IndicatorTextureCustom(0.2f, false, 300, 110, new Menu3DItem.Settings.PreRenderCallback(Monster.Logic.ChooseLevel.DeleteGhostLabelRenderCB));
                    IndicatorDeleteGhostLabel.settings.Scale.Z *= 0.75f;
                    IndicatorDeleteGhostLabel.settings.Scale.X *= 0.75f;
                    IndicatorDeleteGhostLabel.settings.PosLeftMax = 1.05f;

                    // not in trial
                    MonsterNotInTrialMainMenu = new IndicatorTextureCustom(-0.08f, true, 440, 77, new Menu3DItem.Settings.PreRenderCallback(MonsterNotInTrialMainMenuRenderCB));
                    // The main-menu trial notice is scaled to 60% and moved left with a negative
                    // PosLeftMax.
                    MonsterNotInTrialMainMenu.settings.Scale.Z *= 0.6f;
                    MonsterNotInTrialMainMenu.settings.Scale.X *= 0.6f;
                    MonsterNotInTrialMainMenu.settings.PosLeftMax = -0.38f;
                    MonsterNotInTrialMainMenu.RenderThisFrame = true;
                    MonsterNotInTrialChooseLevel = new IndicatorTextureCustom(-0.35f, false, 400, 120, new Menu3DItem.Settings.PreRenderCallback(MonsterNotInTrialChooseLevelRenderCB));
                    MonsterNotInTrialChooseLevel.settings.Scale.Z *= 0.5f;
                    MonsterNotInTrialChooseLevel.settings.Scale.X = 0.5f;
                    MonsterNotInTrialChooseLevel.settings.PosLeftMax = 1f;
                    MonsterNotInTrialChooseLevel.RenderThisFrame = true;

                    // U turn prompt
                    MonsterUturnPrompt = new IndicatorTextureCustom(0.25f, true, 440, 60, new Menu3DItem.Settings.PreRenderCallback(MonsterUturnPromptRenderCB));
                    // The U-turn prompt is scaled to 70% and redraws every frame. Update shows it
                    // on level index 1 once the car passes x = 498.
                    MonsterUturnPrompt.settings.Scale.Z *= 0.7f;
                    MonsterUturnPrompt.settings.Scale.X *= 0.7f;
                    MonsterUturnPrompt.settings.PosLeftMax = -0.2f;
                    MonsterUturnPrompt.RenderThisFrame = true;

                    // Button textures used by the monster truck prompts, such as the LB icon in
                    // the U-turn panel.
                    buttonY = MelradexGame.ContentManager.Load<Texture2D>(MelradexGame.PathTextures + "buttonY");
                    buttonLB = MelradexGame.ContentManager.Load<Texture2D>(MelradexGame.PathTextures + "buttonLB");
                }

                // Draft and drift indicators sit at heights 0.3 and 0.2, above the prompts that
                // are placed relative to PromptY.
                new GameplayIndicator(0.3f, IndicatorDraft);
                new GameplayIndicator(0.2f, IndicatorDrift);
                new GameplayPrompt(Menu3DManager.PromptY, IndicatorShowResults);
                // The prompts stack downward from PromptY: results at PromptY, new car at −0.2,
                // trial notice at −0.25, current car at −0.3.
                new GameplayPrompt(Menu3DManager.PromptY - 0.2f, IndicatorNewCarUnlocked);
                if (RacingGame.IsThereActuallyRacing)
                {
                    GameplayPrompt notInTrialPrompt = new GameplayPrompt(Menu3DManager.PromptY - 0.25f, IndicatorNotAvailableInTrial);
                    // StockCar keeps the trial notice unrotated and at PosLeftMax 0. Other builds
                    // push it to 0.95.
                    if (MelradexGame.Id == MelradexGame.ID.StockCar)
                    {
                        notInTrialPrompt.settings.RotateLeft = false;
                        notInTrialPrompt.settings.PosLeftMax = 0f;
                    }
                    else
                    {
                        notInTrialPrompt.settings.PosLeftMax = 0.95f;
                    }
                    notInTrialPrompt.settings.ColorOverridden = Color.Red.ToVector3();
                    // Shortens the left gap to a quarter for this prompt.
                    notInTrialPrompt.settings.GapPixelStartX /= 4;
                }
                new IndicatorTexture(Menu3DManager.PromptY - 0.3f, IndicatorCurrentCar);

                // paint shop
                {
                    // Monster truck falls through to a label that only serves to find the entry
                    // and remove it below.
                    string decalName = MelradexGame.Id == MelradexGame.ID.StockCar ? "ROOF" : MelradexGame.Id == MelradexGame.ID.Racing2 ? "HOOD" : "TODO";
                    List<Menu3DItem> items = new List<Menu3DItem>(new Menu3DItem[] {
                        new Menu3DItemChoiceColor(-1, "COLOR", 0.35f, new Menu3DItemChoiceColor.DynamicCallbackColor(RaceLogic.Instance.SettingPlayerColor)),
                        new Menu3DItemChoiceList(-1, "NUMBER", 0.35f, true, 1f, new Menu3DItemChoiceList.DynamicCallback(RaceLogic.Instance.SettingPlayerNumber)),
                        new Menu3DItemChoiceList(-1, decalName, 0.35f, false, 1f, new Menu3DItemChoiceList.DynamicCallback(RaceLogic.Instance.SettingDecalRoof)),
                        Menu3DItem.Separator,
                        new Menu3DItem((int)ItemID.PaintShopOK, "BACK")
                    });

                    // Monster truck has no decal option, so that entry is removed by name.
                    if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                        for (int i = 0; i < items.Count; ++i)
                            if (items[i].Name == decalName)
                                items.RemoveAt(i);

                    // The parent is the empty no-demo menu, so B from the paint shop moves focus
                    // there. Update watches for that focus to save and fade back to the main menu.
                    IDPaintShop = Menu3DManager.Instance.NewMenu("PAINT SHOP", items, IDEmptyNoDemo);
                    // The garage choice is reset to 0 when the paint shop is built.
                    Garage.Choice = 0;
                    Menu3DManager.Instance.SetModeDemo(IDPaintShop, false);
                }

                // garage
                {
                    // NEXT also carries Progression's draw callback. The three separators space
                    // out the final entry.
                    List<Menu3DItem> items = new List<Menu3DItem>(new Menu3DItem[] {
                        new Menu3DItemWithAdditionalDrawCallback((int)ItemID.GarageNext, "NEXT", new Menu3DItemWithAdditionalDrawCallback.AdditionalDrawCallback(Progression.RenderCallback), -1),
                        new Menu3DItem((int)ItemID.GaragePrevious, "PREVIOUS"),
                        Menu3DItem.Separator,
                        Menu3DItem.Separator,
                        Menu3DItem.Separator
                    });
                    // The label of the last entry is picked each time by GarageButtonCallback from
                    // the two names given.
                    items.Add(new Menu3DItemIndexedName((int)ItemID.GarageUseThisCar, new List<string>(new string[] { "USE THIS CAR", "UNLOCK" }), new Menu3DItemIndexedName.CallbackIndex(GarageButtonCallback), -1));

                    // Shares the paint shop's parent, so leaving the garage goes through the same
                    // save-and-fade path in Update.
                    IDGarage = Menu3DManager.Instance.NewMenu("GARAGE", items, IDEmptyNoDemo);
                    Menu3DManager.Instance.SetModeDemo(IDGarage, false);
                }
            }
            #endregion

            #region Update

            /// <summary>
            /// The answer depends on the car currently highlighted in the garage, Garage.Selection.
            /// </summary>
            private static int GarageButtonCallback(int code)
            {
                // The returned value indexes the names of the garage item: 0 shows "USE THIS CAR",
                // 1 shows "UNLOCK".
                if (!Progression.Instance.IsLocked(Garage.Selection))
                    return 0;
                else
                    return 1;
            }

            /// <summary>
            /// Track choices map to TrackChoiceBase plus the track value. Track 0 gives 1000 and
            /// passes, while track 1 gives 1001 and is blocked in trial.
            /// </summary>
            private static bool TrialLevelRestricted(int levelSelected)
            {
                return Trial.IsTrial && levelSelected >= TrackChoiceBase + 1;
            }

            /// <summary>
            /// For example, car 2 is refused in trial, while cars 0 and 1 are allowed.
            /// </summary>
            private static bool TrialCarRestricted(int car)
            {
                // In trial only cars 0 and 1 may be used.
                return Trial.IsTrial && car >= 2;
            }

            /// <summary>
            /// Read by GameplayIndicatorsShown so the indicators stay visible under the pause menu.
            /// </summary>
            public static bool FocusIsOnPauseMenu { get { return Menu3DManager.Instance.FocusID == IDPause; } }

            /// <summary>
            /// Game time in seconds when the drift indicator last started changing. With −1, the
            /// hold test time − (−1) &lt; 1 is false at any non-negative time, so there is no hold
            /// before the first drift.
            /// </summary>
            static double driftChangingTime = -1;
            /// <summary>
            /// Last positive truncated drift value, shown while the indicator is held after drift
            /// drops to 0. It is −1 until any drift happens.
            /// </summary>
            static int driftPrevious = -1;

            /// <summary>
            /// Runs once per frame. In order, it pauses on a controller disconnect, sets the unlock
            /// entry and logo, handles leaving the garage or paint shop, then sets the mode's
            /// indicators and item visibility.
            /// </summary>
            public static void Update()
            {
                // special case - not pause menu and in 
                if (!Menu3DManager.Instance.Active && MelradexGame.Input.SinglePadDisconnected)
                    CallPauseMenu();
                // special case - visibility toggle
                if (Menu3DManager.Instance.Active && Menu3DManager.Instance.FocusID == IDMain)
                {
                    // UNLOCK FULL GAME is visible only in trial when this player can buy.
                    Menu3DManager.Instance.SetVisible(IDMain, (int)ItemID.MainUnlock, Trial.IsTrialAndCanPurchase(MelradexGame.Input.PlayerIndex));
                }


                // && binds tighter than ||. The logo shows on the main menu, or whenever no
                // controller has been picked yet.
                GameLogoTransition.Shown = Menu3DManager.Instance.Active && Menu3DManager.Instance.FocusID == IDMain || !MelradexGame.Input.PadIndexFound;

                // Entered when B has taken focus back to the empty menu from the garage or paint
                // shop. Changes are saved before the fade back to the main menu. The fade guard
                // keeps this from starting twice.
                if (RaceLogic.Instance.ShowingGarageOrPaintShop && Menu3DManager.Instance.FocusID == IDEmptyNoDemo && !RaceLogic.Instance.PlayingFadeToBlack)
                {
                    // Changes are saved first. Paint shop changes also mark the player icon for
                    // redrawing, then the fade starts with CallMainMenuAfterTransition as its
                    // callback.
                    SaveLoad.Save();
                    if (RaceLogic.Instance.GarageOrPaintShop == RaceLogic.GaragePaintShop.PaintShop)
                        CarIcons.PlayerIconMustBeRedrawn = true;
                    // just swipe
                    RaceLogic.Instance.FadeToBlack.Initiate(CallMainMenuAfterTransition);
                }
                {
                    // The monster truck build drives its custom panels. Other builds drive the
                    // results, trial, new car, car icon, draft and drift indicators.
                    if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                    {
                        // add levels when you complete them
                        if (Menu3DManager.Instance.Active && Menu3DManager.Instance.FocusID == IDEndLevel)
                            Menu3DManager.Instance.SetVisible(IDEndLevel, (int)ItemID.EndLevelNext, Monster.Progression.IsNextLevelUnlocked && Monster.Level.CurrentIndex + 1 <= Monster.Logic.ChooseLevel.MaxLevelAllowed);
                        // new record
                        IndicatorNewRecord.Shown = Monster.GhostReplay.NewRecordNeedsSaving;
                        // results
                        MonsterResultsItem.Shown = Monster.Logic.ReachedEndLevel && !RaceLogic.Instance.PlayingFadeToBlack;
                        // The panel's visibility and its redraw flag follow the same condition, so
                        // the panel is only re-rendered while it is visible.
                        MonsterResultsItem.RenderThisFrame = Monster.Logic.ReachedEndLevel && !RaceLogic.Instance.PlayingFadeToBlack;
                        // target
                        MonsterTargetItem.Shown = Monster.Level.CurrentIndex >= 0 && !Menu3DManager.Instance.Active && (MelradexGame.CurrentFrame - Monster.Car.Instance.ResetOnFrame) * MelradexGame.Instance.TargetElapsedTime.TotalSeconds < 3d;
                        // level picker
                        bool chooseLevel = Menu3DManager.Instance.Active && Menu3DManager.Instance.FocusID == IDChooseLevelMonster;
                        // not in trial
                        MonsterNotInTrialMainMenu.Shown = Menu3DManager.Instance.Active && Menu3DManager.Instance.FocusID == IDMain && Trial.IsTrial && Menu3DManager.Instance.CurrentMenuSelectionCallbackID == (int)ItemID.MainPaintShop;
                        // NotInTrialChooseLevelUntil is a frame number. The default of -1 keeps
                        // the notice hidden.
                        MonsterNotInTrialChooseLevel.Shown = chooseLevel && MelradexGame.CurrentFrame < NotInTrialChooseLevelUntil;
                        // U turn prompt
                        MonsterUturnPrompt.Shown = Monster.Level.CurrentIndex == 1 && !Menu3DManager.Instance.Active && Monster.Car.Instance.Position2D.X > 498;
                        // level picker item
                        MonsterChooseLevelItem.Shown = chooseLevel;
                        // The picker panel is redrawn only while it has focus, and its label
                        // appears at the same time.
                        MonsterChooseLevelItem.RenderThisFrame = chooseLevel;
                        MonsterChooseLevelLabelItem.Shown = chooseLevel;
                        // Del ghost
                        IndicatorDeleteGhostPrompt.Shown = chooseLevel && Monster.GhostReplay.UserRecords[Monster.Logic.ChooseLevel.Selection].IsSet && !MonsterNotInTrialChooseLevel.Shown;
                        // The label appears only while the delete-ghost confirmation menu has
                        // focus.
                        IndicatorDeleteGhostLabel.Shown = Menu3DManager.Instance.Active && Menu3DManager.Instance.FocusID == IDDeleteGhost;
                        // The pause menu changes are made only while it has focus, which is when
                        // they take effect.
                        if (Menu3DManager.Instance.Active && Menu3DManager.Instance.FocusID == IDPause)
                        {
                            // Once the level end is reached, pause offers only resume, because
                            // restart and main menu go through the end level menu.
                            bool cont = !Monster.Logic.ReachedEndLevel;
                            Menu3DManager.Instance.SetVisible(IDPause, (int)ItemID.PauseMainMenu, cont);
                            Menu3DManager.Instance.SetVisible(IDPause, (int)ItemID.PauseRestart, cont);
                        }
                    }
                    else
                    {
                        // Appears once the player has finished the race laps, unless a fade is
                        // running or a menu is open. Pressing Start then activates ShowResults.
                        IndicatorShowResults.Shown = Car.PlayerCar0.FinishedRacingLaps && !RaceLogic.Instance.PlayingFadeToBlack && !Menu3DManager.Instance.Active;
                        // Example: with track value 1 selected, the check gets 1001, so in trial
                        // the notice shows while race settings have focus.
                        IndicatorNotAvailableInTrial.Shown = Menu3DManager.Instance.Active && Menu3DManager.Instance.FocusID == IDRaceSettings && TrialLevelRestricted(TrackChoiceBase + RaceLogic.Instance.SettingRaceTrack.Value);
                        // JustUnlockedCar stays set until CallMainMenuAfterTransition clears it,
                        // so the prompt stays up until then.
                        IndicatorNewCarUnlocked.Shown = RaceLogic.Instance.JustUnlockedCar != null;

                        bool menuShown = Menu3DManager.Instance.Active;

                        // The player's car icon shows only while the main menu has focus.
                        IndicatorCurrentCar.Shown = menuShown && Menu3DManager.Instance.FocusID == IDMain;

                        // Draft and drift indicators
                        bool indicatorsShown = !Menu3DManager.Instance.Active && GameplayUItransition.Shown;
                        // Draft counts as active only at 1 or more, since values are truncated to
                        // int for display.
                        IndicatorDraft.Update(indicatorsShown, Car.PlayerCar0.DraftCurrent >= 1f, (int)Car.PlayerCar0.DraftCurrent, (int)Car.PlayerCar0.DraftMax);
                        // The drift value is truncated, so a current drift of 0.9 counts as 0.
                        int driftNow = (int)Car.PlayerCar0.DriftCurrent;
                        // The drift indicator is kept up for 1 second after it last changed, even
                        // when the current drift has dropped to 0.
                        bool drifting = MelradexGame.gameTime.TotalGameTime.TotalSeconds - driftChangingTime < 1 || driftNow >= 1;
                        if (drifting)
                        {
                            // The timestamp is refreshed only while the indicator is not already
                            // marked as changing. The one-second hold is then measured from when a
                            // change started.
                            if (!IndicatorDrift.Changing)
                                driftChangingTime = MelradexGame.gameTime.TotalGameTime.TotalSeconds;
                            // While held, a drift of 0 is replaced by the last positive value, so
                            // the indicator keeps showing the final score instead of 0.
                            if (driftNow == 0)
                                driftNow = driftPrevious;
                        }

                        // Receives the substituted value during a hold. Example: drift falls to 0
                        // half a second after the timestamp, so drifting stays true and the last
                        // positive value is shown.
                        IndicatorDrift.Update(indicatorsShown, drifting, driftNow, (int)Car.PlayerCar0.DriftMax);
                        // Zero and negative values are never stored, so the held value is always
                        // the last real score.
                        if (driftNow > 0)
                            driftPrevious = driftNow;
                    }
                }
            }
            #endregion

            #region SelectItem

            /// <summary>
            /// Registered with Menu3DManager in LoadContent. Each activated item code is cast to
            /// ItemID. DeleteGhostOK and ConfirmQuitNo call this method again with another code to
            /// reuse its handling.
            /// </summary>
            private static void ItemActivatedCallback(int itemID)
            {
                switch ((ItemID)itemID)
                {
                    // Restarting a finished level saves any pending ghost, closes the menus and
                    // resets the car at once, with no fade.
                    case ItemID.EndLevelRestart:
                        Monster.GhostReplay.SaveIfNeeded();
                        Menu3DManager.Instance.Active = false;
                        Monster.Car.Instance.Reset();
                        break;
                    case ItemID.EndLevelMenu:
                        // The fade guard keeps a second press from starting another fade while one
                        // plays.
                        if (!RaceLogic.Instance.PlayingFadeToBlack)
                        {
                            Monster.GhostReplay.SaveIfNeeded();
                            RaceLogic.Instance.FadeToBlack.Initiate(CallMainMenuAfterTransition);
                        }
                        break;
                    case ItemID.EndLevelNext:
                        if (!RaceLogic.Instance.PlayingFadeToBlack)
                        {
                            Monster.GhostReplay.SaveIfNeeded();
                            // The next level index is stored before the fade starts, and
                            // Monster.Logic.StartRace runs as the fade's callback.
                            Monster.Logic.StartRaceDeferredLevel = Monster.Level.CurrentIndex + 1;
                            RaceLogic.Instance.FadeToBlack.Initiate(Monster.Logic.StartRace);
                        }
                        break;

                    #region delete ghost
                    // delete ghost
                    case ItemID.DeleteGhostOK:
                        // Deletes only if a record exists, then reuses the BACK handling to leave
                        // the menu.
                        if (Monster.GhostReplay.UserRecords[Monster.Logic.ChooseLevel.Selection].IsSet)
                            Monster.GhostReplay.UserRecords[Monster.Logic.ChooseLevel.Selection].ResetAndDelete();
                        // pretty hackish
                        ItemActivatedCallback((int)ItemID.DeleteGhostBack);
                        // After a delete, the same path as BACK returns to the level picker.
                        break;
                    #endregion

                    #region about, controls
                    case ItemID.MainAbout:
                        // The About menu is the main menu's child, so its BACK entries return
                        // here.
                        Menu3DManager.Instance.ChangeFocus(IDAbout);
                        break;
                    case ItemID.MainControls:
                        Menu3DManager.Instance.ChangeFocus(IDControls);
                        break;
                    case ItemID.DeleteGhostBack:
                    case ItemID.ControlsOK:
                    case ItemID.AboutOK:
                    case ItemID.ConfirmChallengeNo:
                    case ItemID.PaintShopOK:
                        // Simulating a released B button makes the menu manager go back to the
                        // parent menu.
                        Menu3DManager.Instance.HandleInput(Buttons.B, Utils.Input.PressOrRelease.Release);
                        break;
                    #endregion

                    #region unlock (marketplace)
                    case ItemID.MainUnlock:
                        // Opens the platform purchase screen for the current player through a
                        // helper whose name says it does not raise exceptions.
                        Utils.ShowMarketPlace_DontRaiseException(MelradexGame.Input.PlayerIndex);
                        break;
                    #endregion

                    #region use this car (garage)
                    case ItemID.GarageUseThisCar:
                        // Locked cars launch an unlock challenge unless trial forbids that car, in
                        // which case an error sound plays.
                        if (Progression.Instance.IsLocked(Garage.Selection))
                        {
                            if (!TrialCarRestricted(Garage.Selection))
                            {
                                Progression.Instance.LaunchChallenge();
                                // Focus moves to the empty demo menu so no item can be picked
                                // while the challenge starts.
                                Menu3DManager.Instance.ChangeFocus(IDEmptyDemo);
                            }
                            else
                            {
                                CarAudio.PlaySFX(CarAudio.SFXID.Error);
                            }
                        }
                        else
                        {
                            // The selected unlocked car becomes the player's choice before the
                            // simulated B leaves the garage.
                            Garage.ValidatedChoice();
                            // After picking an unlocked car, B is simulated to leave the garage.
                            // Update then saves and fades out.
                            Menu3DManager.Instance.HandleInput(Buttons.B, Utils.Input.PressOrRelease.Release);
                        }
                        break;
                    case ItemID.ConfirmChallengeYes:
                        // Performs the same two steps as the unlocked-challenge path in
                        // GarageUseThisCar.
                        Progression.Instance.LaunchChallenge();
                        Menu3DManager.Instance.ChangeFocus(IDEmptyDemo);
                        break;
                    #endregion

                    case ItemID.GaragePrevious:
                        // false steps to the previous car, and true, below, to the next one.
                        Garage.ChangeSens(false);
                        break;
                    case ItemID.GarageNext:
                        Garage.ChangeSens(true);
                        break;

                    #region main menu (pause)
                    case ItemID.PauseMainMenu:
                        RaceLogic.Instance.FadeToBlack.Initiate(CallMainMenuAfterTransition);
                        // Focus moves to the empty menu so no item can be chosen while the fade
                        // plays.
                        Menu3DManager.Instance.ChangeFocus(IDEmptyNoDemo);
                        break;
                    case ItemID.ResultsOK:
                        // The results OK follows the same fade-to-main-menu path as pause MAIN
                        // MENU.
                        RaceLogic.Instance.FadeToBlack.Initiate(CallMainMenuAfterTransition);
                        Menu3DManager.Instance.ChangeFocus(IDEmptyNoDemo);
                        break;
                    #endregion

                    #region main menu (pause) - restart race for regular games, restart level for monster
                    case ItemID.PauseRestart:
                        if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                        {
                            // Monster truck restarts in place by resetting the car without a fade.
                            // Other games fade and restart the race.
                            Menu3DManager.Instance.Active = false;
                            Monster.Car.Instance.Reset();
                        }
                        else
                        {
                            // After the fade, CallRaceRestartAndDismissMenus restarts gameplay and
                            // hides the menus.
                            RaceLogic.Instance.FadeToBlack.Initiate(CallRaceRestartAndDismissMenus);
                            Menu3DManager.Instance.ChangeFocus(IDEmptyNoDemo);
                        }
                        break;
                        #endregion
                    #region 3D results
                    case ItemID.ShowResults:
                        // The guard keeps a repeated Start press from launching a second fade.
                        if (!RaceLogic.Instance.PlayingFadeToBlack)
                        {
                            RaceLogic.Instance.FadeToBlack.Initiate(CallShowResultsMenu);
                        }
                        break;
                    #endregion

                    #region garage & paint shop
                    case ItemID.MainPaintShop:
                        // The paint shop is refused in the monster truck trial.
                        if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck && Trial.IsTrial)
                        {
                            CarAudio.PlaySFX(CarAudio.SFXID.Error);
                        }
                        else
                        {
                            // The paint shop opens from the fade's callback, and focus parks on
                            // the empty demo menu until then.
                            RaceLogic.Instance.FadeToBlack.Initiate(CallPaintShop);
                            Menu3DManager.Instance.ChangeFocus(IDEmptyDemo);
                        }
                        break;
                    case ItemID.MainGarage:
                        // The garage opens the same way, through CallGarage after the fade.
                        RaceLogic.Instance.FadeToBlack.Initiate(CallGarage);
                        Menu3DManager.Instance.ChangeFocus(IDEmptyDemo);
                        break;
                    // paintshop OK is in controls section
                    #endregion

                    #region exit
                    case ItemID.MainExit:
                        // false records that quitting started from the menus, so NO returns to the
                        // main menu and the demo keeps running behind the prompt.
                        CallConfirmQuitMenu(false);
                        break;
                    case ItemID.ConfirmQuitYes:
                        // YES ends the game immediately, with no save and no fade.
                        MelradexGame.Instance.Exit();
                        break;
                    case ItemID.ConfirmQuitNo:
                        // NO returns to where the quit prompt was opened: gameplay resumes,
                        // otherwise the main menu regains focus.
                        if (stateConfirmQuitDuringGameplay)
                            ItemActivatedCallback((int)ItemID.PauseResume);
                        else
                            Menu3DManager.Instance.ChangeFocus(IDMain);
                        break;
                    #endregion


                    case ItemID.MainRace:
                        // The monster truck build goes to its level picker, and other builds go to
                        // race settings.
                        Menu3DManager.Instance.ChangeFocus(MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck ? IDChooseLevelMonster : IDRaceSettings);
                        break;


                    #region Resume

                    #region resume from pause : resume

                    case ItemID.PauseResume:
                        // Hiding the menus is all it takes to resume. ConfirmQuitNo also reuses
                        // this case when the quit prompt was opened during gameplay.
                        Menu3DManager.Instance.Active = false;
                        break;

                    #endregion

                    #region actually launch the race from single player

                    case ItemID.RaceLaunch:
                        // The trial races the first track only.
                        if (TrialLevelRestricted(TrackChoiceBase + RaceLogic.Instance.SettingRaceTrack.Value))
                        {
                            CarAudio.PlaySFX(CarAudio.SFXID.Error);
                        }
                        else
                        {
                            // The race settings are saved before the race starts, so the chosen
                            // track, laps and grid persist.
                            SaveLoad.Save();
                            // fade to black and then start !
                            RaceLogic.Instance.StartRaceWithTransition(true);
                            // disable menu
                            Menu3DManager.Instance.ChangeFocus(IDEmptyDemo);
                        }
                        break;

                    #endregion

                    #endregion

                    #region Nothing !

                    // -1 is the code of items that do nothing, such as separators.
                    case (ItemID)(-1):
                    // The GRID choice carries this code, and single player currently needs no
                    // action on activation.
                    case ItemID.ChooseStartPos:
                    case ItemID.ChooseSinglePlayer:
                        break;

                    #endregion

                    // Reached by any code not listed above, including MultiCreate, MultiJoin and
                    // the other items with no case.
                    default:
                        // Any unhandled item ID breaks into the debugger.
                        Utils.BreakDebugger();
                        break;
                }
            }

            #region CopyResults

            /// <summary>
            /// Fills ResultsScreen with a window of ranks around the player: position, car ID,
            /// driver number, name and finish gap. It sets the column layout first and marks the
            /// screen stale last.
            /// </summary>
            private static void CopyResults()
            {
                // The five widths add up to 100 + 140 + 140 + 300 + 300 = 980 pixels, inside the
                // 1120-pixel screen.
                ResultsScreen.ColumnsWidth[0] = 100;
                ResultsScreen.ColumnsWidth[1] = 140;
                ResultsScreen.ColumnsWidth[2] = 140;
                ResultsScreen.ColumnsWidth[3] = 300;
                ResultsScreen.ColumnsWidth[4] = 300;
                // The name and gap columns are left-aligned. The numeric columns keep the default
                // alignment.
                ResultsScreen.AlignLeft[3] = true; ResultsScreen.AlignLeft[4] = true;

                // mandatory section : create before using
                foreach (List<string> column in ResultsScreen.Data)
                    column.Clear();

                // First rank shown in the results window, so the player sits near the middle of
                // maxLines rows. Example with 20 cars, 18 lines and player rank 12: Max(0, 12 − 9)
                // = 3, Min(20 − 18, 3) = 2, so ranks 2 to 19 are listed.
                int firstRank = Math.Min(
                    Car.Items.Count - ResultsScreen.maxLines,
                    Math.Max(0, Car.PlayerCar0.Rank - ResultsScreen.maxLines / 2)
                );

                // One row is written per visible line, in all five columns.
                for (int i = 0; i < ResultsScreen.maxLines; ++i)
                {
                    int rank = firstRank + i;
                    // The highlighted row is the player's own row within the window, not their
                    // absolute rank.
                    if (rank == Car.PlayerCar0.Rank)
                        ResultsScreen.Selection = i;

                    // CarAtRank turns a 0-based rank into an index into Car.Items.
                    Car car = Car.Items[RaceLogic.Instance.CarAtRank(rank)];

                    if (i < ResultsScreen.maxLines)
                    {
                        // Ranks are 0-based, so the shown position adds 1: rank 0 shows "1".
                        ResultsScreen.Data[0].Add((rank + 1).ToString("0"));
                        if (car.FinishedRacingLaps)
                        {
                            ResultsScreen.Data[1].Add(car.ID.ToString("0"));
                            ResultsScreen.Data[2].Add("#" + car.DriverNumber.ToString("0"));
                            string fullname;
                            // The player's own car shows the player name instead of the driver
                            // name.
                            if (car.ID == Car.PlayerCarIDs.X)
                                fullname = PlayerNames.PlayerName;
                            else
                                fullname = car.DriverName;
                            // Names are cut to at most 10 characters to fit the name column.
                            // Shorter names are copied whole.
                            char[] c = new char[Math.Min(10, fullname.Length)];
                            // Example: a 14-character name keeps its first 10 characters, and a
                            // 6-character name is copied whole.
                            fullname.CopyTo(0, c, 0, c.Length);
                            ResultsScreen.Data[3].Add(new string(c));
                            ResultsScreen.Data[4].Add(car.FinishGap);
                        }
                        else
                        {
                            // Cars that have not finished get placeholder cells, so every column
                            // keeps the same row count.
                            ResultsScreen.Data[1].Add("-1");
                            ResultsScreen.Data[2].Add("--");
                            ResultsScreen.Data[3].Add("--");
                            ResultsScreen.Data[4].Add("--");
                        }
                    }
                }

                // Tells the dynamic screen its data changed so it is redrawn.
                ResultsScreen.UpToDate = false;
            }

            #endregion

            /// <summary>
            /// Fade callback for a race restart. It starts gameplay first, then hides the menus.
            /// </summary>
            private static void CallRaceRestartAndDismissMenus()
            {
                RaceLogic.Instance.StartRaceGameplay();
                Menu3DManager.Instance.Active = false;
            }

            private static void CallPaintShop()
            {
                CallGarageOrPaintShop(IDPaintShop);
            }

            private static void CallGarage()
            {
                CallGarageOrPaintShop(IDGarage);
            }

            /// <summary>
            /// Shared by CallPaintShop and CallGarage. It narrows the camera FOV, records which
            /// screen is open, prepares the garage or loads the monster paint shop level, then
            /// gives the menu focus.
            /// </summary>
            private static void CallGarageOrPaintShop(int newID)
            {
                // No FOV when in paintshop
                MelradexGame.Instance.Camera.UseLessFOV = true;

                // Any other ID maps to None.
                RaceLogic.Instance.GarageOrPaintShop = newID == IDGarage ? RaceLogic.GaragePaintShop.Garage : newID == IDPaintShop ? RaceLogic.GaragePaintShop.PaintShop : RaceLogic.GaragePaintShop.None;
                // The garage gets its OnShown setup. A monster truck paint shop loads the paint
                // shop level instead, and other builds need neither.
                if (RaceLogic.Instance.GarageOrPaintShop == RaceLogic.GaragePaintShop.Garage)
                    Garage.OnShown();
                else if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                    Monster.Level.Load(Monster.Level.PaintShopIndex);
                // Focus is given last, after RaceLogic knows which screen is open, because Update
                // tests ShowingGarageOrPaintShop to handle leaving.
                Menu3DManager.Instance.ChangeFocus(newID);
            }

            /// <summary>
            /// Opened from Update on a single-pad disconnect, and callable from outside this class.
            /// </summary>
            public static void CallPauseMenu()
            {
                // Ignored while a fade is playing.
                if (!RaceLogic.Instance.PlayingFadeToBlack)
                {
                    // The menus are activated before focus moves to pause. Multiplayer then hides
                    // RESTART RACE for clients in a working session.
                    Menu3DManager.Instance.Active = true;
                    Menu3DManager.Instance.ChangeFocus(IDPause);

                    // visibility toggles
                    if (GameSpecifics.Data.SupportMultiPlayer)
                        Menu3DManager.Instance.SetVisible(IDPause, (int)ItemID.PauseRestart, Networking.Utils.IsHost || !Networking.Utils.SessionOK);
                }
            }

            #region Show results

            /// <summary>
            /// Returns the track choice to track 0. In the monster truck build it also loads the
            /// menu level and resets the car there.
            /// </summary>
            private static void SetDefaultTrack()
            {
                if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                {
                    Monster.Level.Load(Monster.Level.MenuIndex);
                    Monster.Car.Instance.Reset();
                }
                // Resets the track choice to the first track.
                RaceLogic.Instance.SettingRaceTrack.Value = 0;
            }

            /// <summary>
            /// Fade callback for ShowResults. It plays applause and resets the track, then fills
            /// the table before the results menu gains focus, so its first draw already has data.
            /// </summary>
            private static void CallShowResultsMenu()
            {
                CarAudio.PlaySFX(CarAudio.SFXID.Applause);
                SetDefaultTrack();
                // Only the level switches for the results screen; the race itself is not
                // restarted.
                RaceLogic.Instance.DeferredSwitchLevelOnly = true;

                // The narrower FOV is restored to normal only by CallMainMenuAfterTransition.
                MelradexGame.Instance.Camera.UseLessFOV = true;
                CopyResults();
                RaceLogic.Instance.ShowingResults = true;
                Menu3DManager.Instance.Active = true;
                Menu3DManager.Instance.ChangeFocus(IDShowResults);
            }
            #endregion
            /// <summary>
            /// Fade callback used when leaving the garage or paint shop, the pause MAIN MENU,
            /// results OK and the end-level MENU. It either opens the paint shop for a newly
            /// unlocked car or returns to the main menu.
            /// </summary>
            public static void CallMainMenuAfterTransition()
            {
                // After unlocking a car, the fade goes to the paint shop with the new car selected
                // instead of the main menu.
                if (RaceLogic.Instance.JustUnlockedCar != null)
                {
                    Menu3DManager.Instance.Active = true;
                    // The unlocked car is selected and the flag is cleared before the paint shop
                    // opens, so the new car prompt disappears.
                    Garage.ValidatedChoice(RaceLogic.Instance.JustUnlockedCar.Value);
                    RaceLogic.Instance.JustUnlockedCar = null;
                    // The results flag is cleared before the paint shop opens.
                    RaceLogic.Instance.ShowingResults = false;
                    // Opens the paint shop right away. This path runs from a fade callback, so no
                    // second fade starts.
                    CallPaintShop();
                }
                else
                {
                    // The normal FOV is restored and the demo camera and demo race restart behind
                    // the main menu.
                    MelradexGame.Instance.Camera.UseLessFOV = false;
                    CameraRacing.Demo.Start();
                    RaceLogic.Instance.StartRaceDemo();

                    RaceLogic.Instance.ShowingResults = false;
                    // Clearing the garage/paint shop state stops Update from starting another
                    // save-and-fade on the next frame.
                    RaceLogic.Instance.GarageOrPaintShop = RaceLogic.GaragePaintShop.None;
                    SetDefaultTrack();
                    CallMainMenu();
                }
            }
            /// <summary>
            /// Opens the end-level menu. Activation comes first, because changing focus alone does
            /// not show the menus.
            /// </summary>
            public static void CallEndLevelMenu()
            {
                Menu3DManager.Instance.Active = true;
                Menu3DManager.Instance.ChangeFocus(IDEndLevel);
            }
            public static void CallMainMenu()
            {
                Menu3DManager.Instance.Active = true;
                Menu3DManager.Instance.ChangeFocus(IDMain);
            }
            /// <summary>
            /// Focus parks on the empty demo menu first. Monster.Logic.StartRace then runs when the
            /// fade completes.
            /// </summary>
            public static void CallStartRaceMonster()
            {
                Menu3DManager.Instance.ChangeFocus(IDEmptyDemo);
                RaceLogic.Instance.FadeToBlack.Initiate(Monster.Logic.StartRace);
            }
            /// <summary>
            /// The delete-ghost menu is a child of the level picker, so its BACK returns there.
            /// </summary>
            public static void CallDeleteGhostMenu()
            {
                Menu3DManager.Instance.ChangeFocus(IDDeleteGhost);
            }
            /// <summary>
            /// Opens the quit confirmation from gameplay (true) or from the menus (false). The flag
            /// decides where NO returns and whether the background demo runs.
            /// </summary>
            public static void CallConfirmQuitMenu(bool duringGameplay)
            {
                stateConfirmQuitDuringGameplay = duringGameplay;
                Menu3DManager.Instance.Active = true;
                Menu3DManager.Instance.ChangeFocus(IDConfirmQuit);
                // Background demo mode runs only when quitting from the menus, not from gameplay.
                Menu3DManager.Instance.SetModeDemo(IDConfirmQuit, !duringGameplay);
            }
            #endregion
        }
    }
}
