/*
 * Extends the waving flag with text. An inner render target draws the flag texture plus one or two
 * outlined labels, and once that image is rendered it replaces the plain texture fed to the flag
 * mesh. Until the label image exists, the flag is not drawn at all. Each DrawLabel call marks the
 * image stale and requests one new render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing
{
    public class FlagAnimatedWithLabel : FlagAnimated
    {
        /// <summary>
        /// Renders flag animated with label. Inherits from PreRenderTarget
        /// Ugly, but made for readibiliy. Could do with the Decorator pattern
        /// </summary>
        private class Renderer : PreRenderTarget
        {
            private string label, labelSmall;

            private Color LabelColor;

            private bool upToDate;
            public bool UpToDate { get { return upToDate; } }

            private Texture2D flagTex;

            public Renderer(Texture2D flagTex, int width, int height) : base(width, height)
            {
                this.flagTex = flagTex;

                label = "";
                labelSmall = "";
                LabelColor = Color.White;

                upToDate = false;
            }

            public void DrawLabel(string label, string labelSmall, Color labelColor)
            {
                this.label = label;
                this.labelSmall = labelSmall;
                LabelColor = labelColor;
                upToDate = false;
                RenderThisFrame = true;
            }

            protected override void Render()
            {
                // A non-empty labelSmall switches to the two-line layout, so labelSmall must not
                // be null.
                bool hasTwoLabels = labelSmall.Length > 0;

                MelradexGame.Draw2D.Device.Clear(Color.Transparent);
                MelradexGame.Draw2D.SpriteBatch.Begin();

                MelradexGame.Draw2D.SpriteBatch.Draw(flagTex, Texture.Bounds, Color.White);

                // Text size scales with the target width over 375; a target 750 wide gives 2 for
                // the main label and 3.2 for the small one. The main label is offset by +15% of
                // the height in Y when there are two lines, or +5% when there is one.
                MelradexGame.Draw2D.DrawStringOutlined(label, RaceLogic.FontBig,
                  Utils.PointToVec2(Texture.Bounds.Center) + Vector2.UnitY * Texture.Height * (hasTwoLabels ? 0.15f : 0.05f) - Vector2.UnitX * Texture.Width * 0.03f,
                  LabelColor, Texture.Width / 375.0f, 4, SpriteEffects.FlipVertically);

                if (hasTwoLabels)
                {
                    MelradexGame.Draw2D.DrawStringOutlined(labelSmall, MelradexGame.Draw2D.FontTitle,
                                               Utils.PointToVec2(Texture.Bounds.Center) - Vector2.UnitY * Texture.Height * 0.3f - Vector2.UnitX * Texture.Width * 0.05f,
                                               LabelColor, 1.6f * Texture.Width / 375.0f, 4, SpriteEffects.FlipVertically);
                }

                MelradexGame.Draw2D.SpriteBatch.End();
                // This marks the image ready and stops further renders until DrawLabel is called
                // again.
                upToDate = true;
                RenderThisFrame = false;
            }
        }

        private Renderer labelRenderer;

        public void DrawLabel(string label, string labelSmall, Color labelColor)
        {
            labelRenderer.DrawLabel(label, labelSmall, labelColor);
        }

        public override void Draw2D(Vector2 centerPos, float transition)
        {
            if (labelRenderer.UpToDate)
                base.Draw2D(centerPos, transition);
        }

        /// <summary>
        /// Falls back to the plain flag texture until the label image has been rendered.
        /// </summary>
        protected override Texture2D FlagTex { get { return labelRenderer.UpToDate ? labelRenderer.Texture : base.FlagTex; } }

        public FlagAnimatedWithLabel(Texture2D flagTex, double lifetime, int width, int height) : base(flagTex, lifetime, width, height)
        {
            labelRenderer = new Renderer(flagTex, width, height);
        }
    }
}
