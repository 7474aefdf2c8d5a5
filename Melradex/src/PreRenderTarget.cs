using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
    /// <summary>
    /// PreRenderTarget base class
    /// </summary>
    public abstract class PreRenderTarget
    {
        /// <summary>
        /// Every instance is kept in this list for the life of the program.
        /// </summary>
        static List<PreRenderTarget> Instances = new List<PreRenderTarget>();

        RenderTarget2D texture;
        public RenderTarget2D Texture { get { return texture; } }

        bool renderThisFrame;
        public virtual bool RenderThisFrame
        {
            get { return renderThisFrame; }
            set { renderThisFrame = value; }
        }

        public PreRenderTarget(int width, int height)
        {
            texture = Drawing3D_V2.NewRenderTarget(width, height);
            renderThisFrame = false;

            // Registering here is what makes RenderAll visit the instance.
            Instances.Add(this);
        }

        protected abstract void Render();

        public virtual void Draw2D(Vector2 centerPos, float transition)
        {
            // Nothing is drawn at 0 or below. Otherwise transition fades the texture.
            if (transition > 0)
                MelradexGame.Draw2D.SpriteBatch.Draw(Texture, centerPos - new Vector2(Texture.Width / 2, Texture.Height / 2), Color.White * transition);
        }

        public static void RenderAll()
        {
            foreach (PreRenderTarget prt in Instances)
            {
                if (prt.RenderThisFrame)
                {
                    // The render target is switched and not restored here; the caller must set the
                    // back buffer again.
                    MelradexGame.Draw2D.Device.SetRenderTarget(prt.Texture);
                    prt.Render();
                }
            }
        }
    }

    /// <summary>
    /// PreRenderTarget for base class that will render it's texture once (white by default)
    /// </summary>
    public class PreRenderTargetOnce : PreRenderTarget
    {
        bool done;
        public bool Done { get { return done; } }
        public delegate void DrawCB();
        DrawCB DrawCallback;

        public PreRenderTargetOnce(DrawCB DrawCallback, int width, int height)
            : base(width, height)
        {
            done = false;
            this.DrawCallback = DrawCallback;
        }

        /// <summary>
        /// Once rendered this PRT won't be available to be drawn again
        /// </summary>
        public override bool RenderThisFrame
        {
            // The setter is ignored, so the render state depends only on done.
            get { return !done; }
            set { }
        }

        /// <summary>
        /// Once rendered this PRT won't be available to be drawn again
        /// </summary>
        protected override void Render()
        {
            DrawCallback();
            // Set only after the callback returns. If the callback throws, done stays false and
            // the render is tried again.
            done = true;
        }
    }
}
