/*
 * Routes gamepad input for the racing game on top of InputV3, which is given two static callbacks:
 * one opens the main menu, the other handles single press or release events. Button events go, in
 * priority order, to the upsell screen, the active 3D menu, the gameplay prompt, the monster-truck
 * logic and finally Back and Start. Each frame Update waits for assets and menus, lets the base
 * read the pad, then feeds the 3D menu, or the monster-truck logic, or the camera swing and the
 * player car's wanted steering, throttle and brakes.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Melradex.Racing.Monster;

#endregion

namespace Melradex.Racing
{
    public class InputRacing : InputV3
    {
        #region Constructor

        public InputRacing()
            :
            base(endFindPadCB, ButtonActionCB)
        {
        }

        #endregion

        #region Callbacks

        private static void endFindPadCB(GameTime gameTime)
        {
            UI.Menus.CallMainMenu();
        }

        private static void ButtonActionCB(GameTime gameTime, Buttons b, Utils.Input.PressOrRelease pressOrRelease)
        {
			#region Upsell

			// While the upsell shows, every button is swallowed; only releasing Y opens the
			// marketplace.
			if (UI.ShowingUpSell)
			{
				if(b == Buttons.Y && pressOrRelease == Utils.Input.PressOrRelease.Release)
				    Utils.ShowMarketPlace_DontRaiseException(MelradexGame.Input.PlayerIndex);

				return;
			}

			#endregion

            #region Menu3D?

            if(Menus3D.Menu3DManager.Instance.Active)
            {
                Menus3D.Menu3DManager.Instance.HandleInput(b, pressOrRelease);
                return;
            }

            #endregion

            // A true result means the prompt consumed the button.
            if (Menus3D.GameplayPrompt.HandleInput(b, pressOrRelease))
                return;

            //Let Tiny logic know a button was pressed
            if(MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
                Monster.Logic.Input.ButtonActionCB(b, pressOrRelease);

            // Back and Start act on release, and the monster-truck logic above has already seen
            // the same button without stopping this.
            if(pressOrRelease == Utils.Input.PressOrRelease.Release)
            {
                switch (b)
                {
                    case Buttons.Back:
                        UI.Menus.CallConfirmQuitMenu(true);
                        break;

                    case Buttons.Start:
                    UI.Menus.CallPauseMenu();
                        break;
                }
            }

        }

        #endregion

        #region Update

        public override void Update(GameTime gameTime)
        {
            #region Check

            // These checks run before base.Update, so the pad is not read until crowd, car numbers
            // and 3D menus are ready.
            if (AvatarCrowd.Ready == false ||
                CarNumber.Ready == false)
                return;

            if (Menus3D.Menu3DManager.ReadyForInput == false)
                return;

            #endregion

            #region Base handle input

            base.Update(gameTime);

            #endregion

            #region No pad found, bail

            if (PadIndexFound == false)
                return;

            #endregion

            if (UI.ShowingUpSell)
                return;

            #region Menu3D?

            if (Menus3D.Menu3DManager.Instance.Active)
            {
                // Menus navigate with the left stick and D-pad merged.
                Menus3D.Menu3DManager.Instance.HandleInput(MergeSticks(StickLeft, DPad));
                return;
            }

            #endregion

            //Tiny logic
            if(MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck)
            {
                // Monster-truck logic reads input itself, so the camera and car input below are
                // skipped.
                Monster.Logic.Input.Update();
                return;
            }

            #region Camera Control

            // The left shoulder wins if both are held.
            int direction = isPressedV3(Buttons.LeftShoulder) ? -1 : (isPressedV3(Buttons.RightShoulder) ? 1 : 0);

            //Always kick back towards direction 0
            if (direction == 1
                    ? (CameraRacing.CameraControlValue < 0.999f)
                    : (direction == 0
                           ? (Math.Abs(CameraRacing.CameraControlValue) > 0.001f)
                           : (Math.Abs(CameraRacing.CameraControlValue) > -0.999f)))
            {
                // Each step moves 0.2 toward the target and is clamped to [-1, 1]. At 0.3 with no
                // shoulder held: 0.3, then 0.1, then -0.1, which the sign check snaps to 0. For
                // direction -1 the test always passes, and the clamp holds the value at -1.
                float before = CameraRacing.CameraControlValue;

                CameraRacing.CameraControlValue = MathHelper.Clamp(CameraRacing.CameraControlValue + 0.1f * Math.Sign(direction - CameraRacing.CameraControlValue) * 2,-1,1);

                //Must insure not going beyond 0
                if (Math.Sign(before) != 0 && Math.Sign(before) != Math.Sign(CameraRacing.CameraControlValue))
                    CameraRacing.CameraControlValue = 0;
            }

            #endregion

            #region Bail if not playing

            // Bots, paused gameplay and an inactive window get no player input.
            if (Car.PlayerCar0.IsBot ||
                MelradexGame.UpdateGameplay == false ||
                MelradexGame.Instance.IsActive == false)
                return;

            #endregion

            if (MelradexGame.Instance.Camera.DoHandleInput)
            {
                Car.PlayerCar0.WantedInput.Steer = StickLeft.X;
                Car.PlayerCar0.WantedInput.SteerDigital = DPad.X;
            }

            #region Update Input

            // The analog trigger wins only when the camera is not handling input and the trigger
            // is pressed; otherwise the X button brakes fully or not at all.
            Car.PlayerCar0.WantedInput.Brakes =
                MelradexGame.Instance.Camera.DoHandleInput == false && Triggers.X > 0
                ? Utils.clampRatio(Triggers.X)
                : (isPressedV3(Buttons.X) ? 1 : 0);

            // Throttle follows the same rule with the other trigger component and the A button.
            Car.PlayerCar0.WantedInput.Throttle =
                MelradexGame.Instance.Camera.DoHandleInput == false && Triggers.Y > 0
                ? Utils.clampRatio(Triggers.Y)
                : (isPressedV3(Buttons.A) ? 1 : 0);

            // A square-root curve boosts small deflections and keeps the sign: 0.25 gives 0.5 and
            // -0.25 gives -0.5; it overwrites any steering set above.
            Car.PlayerCar0.WantedInput.Steer = (float)(Math.Sign(StickLeft.X) * Math.Sqrt(Math.Abs(StickLeft.X)));

            Car.PlayerCar0.WantedInput.SteerDigital = DPad.X;

            #endregion
        }

        #endregion
    }
}
