/*
 * Shows a face painted by a caller-supplied callback into its own render target, placed on the
 * left or right side. It has no plate: DrawAllPass draws only the face, faded by the item's own
 * Transition. Callers set RenderThisFrame to request a repaint.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Menus3D
{
    public class IndicatorTextureCustom : Menu3DItem
    {
        public static List<IndicatorTextureCustom> Instances = new List<IndicatorTextureCustom>();

        private readonly PreRenderTargetMenu render;
        public static void DrawAllPass()
        {
            foreach (IndicatorTextureCustom instance in Instances)
            {
                instance.DrawPass(instance.Transition, instance.settings.WidthUsed, false);
            }
        }
        public bool RenderThisFrame { set { render.RenderThisFrame = value; } }

        public IndicatorTextureCustom(float positionY, bool isRight, int width, int height,
            Settings.PreRenderCallback renderCB) : base (0.2f, -1, "X")
        {
            Instances.Add(this);
            render = new PreRenderTargetMenu(width, height, renderCB);
            render.item = this;
            PositionY = positionY;

            // Zero stops the selection movement toward the camera and to the left.
            settings.ScaleSelected = 0f;
            // Fixes the face colour to white instead of the selection blend.
            settings.ColorOverridden = Color.White.ToVector3();
            settings.GapPixelStartX = 0;
            settings.RotateLeft = !isRight;

            float ratio = (float)render.Texture.Width / render.Texture.Height;
            // The depth scale is divided by the aspect ratio: a 512×256 target gives ratio 2, so
            // Scale.Z is multiplied by 4.73.
            settings.Scale.Z *= 9.46f / ratio;

            if (isRight) { settings.PosLeftMax = -0.01f; }
        }

        public override Texture2D DrawnTexture { get { return render.Texture; } }
    }
}
