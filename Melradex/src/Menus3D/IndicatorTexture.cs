/*
 * Shows a label together with a separate picture as a 3D menu item. In the face pass it draws
 * twice: first the callback's picture, squeezed to its aspect ratio and shifted sideways, then the
 * normal text face. The thirdPass flag switches DrawnTexture between the two during that call.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Menus3D
{
    public class IndicatorTexture : Menu3DItem
    {
        public class Callback : ObjDrawUpdateWithTransition
        {
            public readonly string Prompt;
            public readonly Texture2D Texture;

            public Callback(string prompt, Texture2D texture) : base(0.2f, false, true, false)
            {
                PauseWithGameplay = false;
                Prompt = prompt;
                Texture = texture;
            }
        }
        private static List<IndicatorTexture> Instances = new List<IndicatorTexture>();
        Callback callback;
        /// <summary>
        /// True only during the extra picture draw inside DrawPass; DrawnTexture reads it.
        /// </summary>
        bool thirdPass = false;

        public static void DrawAllPass()
        {
            foreach (IndicatorTexture instance in Instances)
            {
                instance.Update(false);
                instance.DrawPass(instance.callback.Transition, instance.settings.WidthUsed, true);
            }
            foreach (IndicatorTexture instance in Instances)
            {
                instance.DrawPass(instance.callback.Transition, instance.settings.WidthUsed, false);
            }
        }

        public IndicatorTexture(float positionY, Callback callback) : base(-1, callback.Prompt)
        {
            PositionY = positionY;
            this.callback = callback;
            // Widens the plate by the picture's share of the texture width.
            settings.WidthUsed = Utils.clampRatio(settings.WidthUsed + (float)callback.Texture.Width / settings.Width);
            Instances.Add(this);
        }

        /// <summary>
        /// Runs from the base constructor before callback is assigned, so it must not use callback.
        /// </summary>
        protected override void LoadSettings()
        {
            base.LoadSettings();
            settings.RotateLeft = false;
            settings.PosLeftMax = -0.1f;
            // Halves the text gap, from 150 to 75 pixels when the base value is kept.
            settings.GapPixelStartX /= 2;
        }

        public override void DrawPass(float parentMenuTransition, float scaleWidth, bool isFirstPass)
        {
            if (!isFirstPass)
            {
                thirdPass = true;
                float originalScaleX = settings.Scale.X;
                // A 256×128 picture gives ratio 2, so Scale.X becomes 0.2 for this draw.
                float ratio = (float) callback.Texture.Width / (float) callback.Texture.Height;
                settings.Scale.X = ratio / 10f;
                // Moves the picture along the item's left axis by -0.4 × WidthUsed.
                settings.TranslationLateral = -settings.WidthUsed * .4f;
                base.DrawPass(parentMenuTransition, scaleWidth, isFirstPass);
                // Restores scale and offset so the following text draw uses the item's own layout.
                settings.TranslationLateral = 0f;
                settings.Scale.X = originalScaleX;
                thirdPass = false;
            }
            // In the first pass only the plate is drawn; in the second this draws the text face
            // after the picture.
            base.DrawPass(parentMenuTransition, scaleWidth, isFirstPass);
        }

        public override Texture2D DrawnTexture { get { return thirdPass ? callback.Texture : base.DrawnTexture; } }
    }
}
