/*
 * Renders small 3D icons of the cars into offscreen render targets and draws them as outlined 2D
 * sprites. All cars except the player's share one atlas with five 300x75 cells per row, which
 * Render fills. The player's icon has its own texture. RedrawPlayerIfNecessary draws the model
 * into an intermediate target, then composites it with a 2-pixel black outline. Texture and
 * SourceRectangle return the texture and cell for a car ID, and Draw uses them. LoadContent must
 * run after Car.Items is filled, because the constructor sizes the atlas from its count.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Melradex.Racing
{
    public class CarIcons
    {
        private static readonly Point carSize = new Point(300, 75);
        /// <summary>
        /// Integer division gives (150, 37); Draw uses this as the sprite origin, so screenPos
        /// marks the icon's centre.
        /// </summary>
        public static readonly Vector2 Origin = new Vector2(carSize.X / 2, carSize.Y / 2);
        private static readonly int carsInOneRow = 5;
        /// <summary>
        /// With XNA's row-vector order, each model is rotated -90 degrees about X, then half a turn
        /// about Y, then offset by (0.05, -0.0275, 0).
        /// </summary>
        private static readonly Matrix world = Matrix.CreateRotationX(MathHelper.ToRadians(-90)) * Matrix.CreateRotationY(MathHelper.Pi) * Matrix.CreateTranslation(new Vector3(0.05f, -0.0275f, 0));

        public static CarIcons Instance;

        private static string Technique;

        public static void LoadContent(string technique)
        {
            Technique = technique;
            Instance = new CarIcons();
        }

        RenderTarget2D render;

        RenderTarget2D renderPlayer;
        RenderTarget2D renderPlayerUnoutlined;

        /// <summary>
        /// Stays true until Render completes. Once it is false, SourceRectangle shifts every
        /// non-player cell down by one pixel.
        /// </summary>
        public bool DeferredRender = true;

        /// <summary>
        /// RedrawPlayerIfNecessary clears this only after the player icon has actually been drawn,
        /// and DrawDebug draws nothing while it is set.
        /// </summary>
        public static bool PlayerIconMustBeRedrawn = false;

        readonly Matrix view;
        readonly Matrix proj;

        public RenderTarget2D Texture(int carID)
        {
            if (carID != Car.PlayerCarIDs.X)
                return render;
            else
                return renderPlayer;
        }

        public Rectangle SourceRectangle(int carID)
        {
            // Column is carID % 5 and row is carID / 5. For carID 7 this gives (600, 75, 300, 75),
            // or (600, 76, 300, 75) once DeferredRender is false.
            if (carID != Car.PlayerCarIDs.X)
                return new Rectangle((carID % carsInOneRow) * carSize.X, (carID / carsInOneRow) * carSize.Y + (DeferredRender ? 0 : 1), carSize.X, carSize.Y);
            else
                return renderPlayer.Bounds;
        }

        public CarIcons()
        {
            int w = carsInOneRow * carSize.X;
            // A row is always added: 12 cars give 3 rows, and 10 cars also give 3 with the last
            // one empty, so h is 225 for a 1500-pixel-wide atlas.
            int numberInOneColumn = 1 + Car.Items.Count / carsInOneRow;
            int h = numberInOneColumn * carSize.Y;

            render = Drawing3D_V2.NewRenderTarget(w, h);
            renderPlayer = Drawing3D_V2.NewRenderTarget(carSize.X, carSize.Y);
            renderPlayerUnoutlined = Drawing3D_V2.NewRenderTarget(carSize.X, carSize.Y);

            // An aspect ratio of 4 matches the 300x75 cell, so each model fills its cell viewport
            // without stretching.
            proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), (float)carSize.X/(float)carSize.Y, 0.01f, 500 * 0.001f);
            view = Matrix.CreateLookAt(Vector3.Backward * 95 * 0.001f, Vector3.Zero, Vector3.Up);

            DeferredRender = true;
        }

        /// <summary>
        /// Calls SpriteBatch.Draw without Begin or End, so the caller must have a batch open. The
        /// atlas is scaled to the viewport width, and the player icon is drawn over its top-left
        /// corner at the same scale.
        /// </summary>
        public void DrawDebug()
        {
            if (!PlayerIconMustBeRedrawn)
            {
                float scale = (float)MelradexGame.Draw2D.Device.Viewport.Width / render.Width;
                MelradexGame.Draw2D.SpriteBatch.Draw(render, Vector2.One * 0f * 200, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);
                MelradexGame.Draw2D.SpriteBatch.Draw(renderPlayer, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);

            }
        }

        /// <summary>
        /// Clearing to transparent keeps empty cells and the pixels around each car see-through
        /// when they are drawn as sprites.
        /// </summary>
        private void SetRender(RenderTarget2D renderParam)
        {
            MelradexGame.Draw2D.Device.SetRenderTarget(renderParam);
            MelradexGame.Draw2D.Device.RasterizerState = RasterizerState.CullCounterClockwise;
            MelradexGame.Draw2D.Device.BlendState = BlendState.AlphaBlend;
            MelradexGame.Draw2D.Device.DepthStencilState = DepthStencilState.Default;
            MelradexGame.Draw2D.Device.Clear(Color.Transparent);
        }

        public void RedrawPlayerIfNecessary()
        {
            if(PlayerIconMustBeRedrawn)
            {
                // Returning here leaves PlayerIconMustBeRedrawn set, so the redraw is retried on
                // the next call.
                if(!CarNumber.Ready)
                    return;
                SetRender(renderPlayerUnoutlined);
                {
                    if (Monster.Car.Instance != null)
                        Monster.Car.Instance.DrawIcon(Technique, world, view, proj);
                    else
                        Car.Items[Car.PlayerCarIDs.X].DrawIcon(Technique, world, view, proj);
                }

                SetRender(renderPlayer);
                MelradexGame.Draw2D.SpriteBatch.Begin();
                // Draws 24 black copies at offsets from -2 to 2 on each axis, skipping (0,0),
                // which makes a 2-pixel outline around the icon's opaque pixels.
                for (int i = -2; i <= 2; i++)
                {
                    for (int j = -2; j <= 2; j++)
                    {
                        if (!(i==j && i == 0))
                            MelradexGame.Draw2D.SpriteBatch.Draw(renderPlayerUnoutlined, new Vector2(i, j), Color.Black);
                    }
                }
                // The white copy is drawn last so it covers the inside of the black copies.
                MelradexGame.Draw2D.SpriteBatch.Draw(renderPlayerUnoutlined, Vector2.Zero, Color.White);
                MelradexGame.Draw2D.SpriteBatch.End();


                MelradexGame.Draw2D.Device.SetRenderTarget(null);

                PlayerIconMustBeRedrawn = false;
            }
        }

        public void Render()
        {
            // If this returns, DeferredRender stays true and the atlas is left untouched.
            if (!CarNumber.Ready)
                return;

            SetRender(render);

            if (Monster.Car.Instance != null)
                Monster.Car.Instance.DrawIcon(Technique, world, view, proj);
            else
            {
                for (int i = 0; i < Car.Items.Count; i++)
                {
                    if (i != Car.PlayerCarIDs.X)
                    {
                        // Limiting the viewport to the car's cell lets the same matrices place
                        // each model in its own slot. The player's cell is skipped because its
                        // icon comes from renderPlayer.
                        MelradexGame.Draw2D.Device.Viewport = new Viewport(SourceRectangle(i));
                        Car.Items[i].DrawIcon(Technique, world, view, proj);
                    }
                }
            }


            MelradexGame.Draw2D.Device.SetRenderTarget(null);

            DeferredRender = false;
        }

        public void Draw(Vector2 screenPos, int carID)
        {
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    // Non-player icons get eight black copies one pixel apart as an outline. The
                    // player's texture already carries its own outline.
                    if (!(i==j && i == 0))
                        if (carID != Car.PlayerCarIDs.X)
                            MelradexGame.Draw2D.SpriteBatch.Draw(Texture(carID), screenPos + new Vector2(i, j), SourceRectangle(carID), Color.Black, 0, Origin, 0.5f, SpriteEffects.None, 0);
                }
            }

            MelradexGame.Draw2D.SpriteBatch.Draw(Texture(carID), screenPos, SourceRectangle(carID), Color.White, 0, Origin, 0.5f, SpriteEffects.None, 0);
        }
	}
}
