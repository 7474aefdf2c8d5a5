/*
 * Shows a button prompt during gameplay: a 3D menu item whose face carries a button icon just left
 * of the prompt text, and which reports its callback id when that button is released. Callback
 * carries the id, text, icon and button and owns the fade transition used when drawing. Each
 * prompt registers in a static list; DrawAllPass draws all plates and then all faces, and
 * HandleInput offers a button event to every prompt whose callback is currently Shown.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Melradex.Menus3D
{
    public class GameplayPrompt : Menu3DItem
    {
        /// <summary>
        /// Filled by the constructor; nothing here removes entries.
        /// </summary>
        private static List<GameplayPrompt> Instances = new List<GameplayPrompt>();
        public class Callback : ObjDrawUpdateWithTransition
        {
            public readonly string Prompt;
            public readonly int ID;
            public readonly Buttons Button;
            public readonly Texture2D ButtonTex;

            public Callback(int ID, string prompt, Texture2D buttonTex, Buttons button) : base(0.2f, false, true, false)
            {
                PauseWithGameplay = false;
                this.ID = ID;
                Prompt = prompt;
                ButtonTex = buttonTex;
                Button = button;
            }
        }
        Callback callback;

        public static void DrawAllPass()
        {
            foreach (GameplayPrompt instance in Instances)
            {
                // The item itself stays unselected, so its face keeps the white colour; visibility
                // comes from callback.Transition.
                instance.Update(false);
                instance.DrawPass(instance.callback.Transition, instance.settings.WidthUsed, true);
            }
            foreach (GameplayPrompt instance in Instances)
            {
                instance.DrawPass(instance.callback.Transition, instance.settings.WidthUsed, false);
            }
        }

        public GameplayPrompt(float positionY, Callback callback) : base (callback.ID, callback.Prompt)
        {
            PositionY = positionY;
            this.callback = callback;
            // Moves the text start right by the icon width less 10 pixels; PreRender draws the
            // icon so it ends exactly where the text begins.
            settings.GapPixelStartX += callback.ButtonTex.Width - 10;
            // Widens the plate by the icon's share of the texture width, passed through
            // Utils.clampRatio.
            settings.WidthUsed = Utils.clampRatio(settings.WidthUsed + (float)callback.ButtonTex.Width / settings.Width);
            Instances.Add(this);
        }

        public override void PreRender()
        {
            PreRenderBegin();
            // Icon drawn at the top edge, its right side at GapPixelStartX.
            MelradexGame.Draw2D.SpriteBatch.Draw(callback.ButtonTex, Vector2.UnitX * (settings.GapPixelStartX - callback.ButtonTex.Width), Color.White);
            PreRenderText();
            MelradexGame.Draw2D.SpriteBatch.End();
        }

        /// <summary>
        /// Only a release of the matching button counts; it forwards this item's CallbackID to the
        /// manager and reports the event as handled.
        /// </summary>
        private bool HandleInputInstance(Buttons b, Utils.Input.PressOrRelease pressOrRelease)
        {
            if (b == callback.Button && pressOrRelease == Utils.Input.PressOrRelease.Release)
            {
                Menu3DManager.Instance.itemCallback(CallbackID);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Uses |= rather than stopping at the first match, so every shown prompt bound to the same
        /// button fires; the result is true if any of them did.
        /// </summary>
        public static bool HandleInput(Buttons b, Utils.Input.PressOrRelease pressOrRelease)
        {
            bool handled = false;
            foreach (GameplayPrompt instance in Instances)
            {
                if (instance.callback.Shown) { handled |= instance.HandleInputInstance(b, pressOrRelease); }
            }
            return handled;
        }
    }
}
