/*
 * Renders counter numbers into a hundred small transparent textures. LoadContent builds one
 * PreRenderTargetOnce per slot, all sharing the DrawCarNumber callback. Each callback run draws
 * the next value of a shared counter, so the first hundred runs draw 0 to 99 in the order the
 * targets render. Ready turns true once the counter reaches the number of targets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Melradex.Racing
{
    /// <summary>
    /// Used to generate the car number textures used in menu
    /// when selecting the car
    /// </summary>
    public class CarNumber
    {
        #region Data Members
        //real size of plaque in mesh :121 × 56
        private static bool ready = false;
        private const float factor = 1.875f;

        public static bool Ready
        {
          get { return ready; }
        }

        public static readonly Point Size = new Point(121, 56);
        public static Texture2D[] Textures;
        static PreRenderTargetOnce[] Renders;
        static int drawnCount = 0;
        #endregion

        #region Methods

        public static void LoadContent()
        {
          // Resetting both makes a repeated LoadContent number from 0 again and report not ready
          // until every new target has been drawn.
          ready = false;
          drawnCount = 0;
          Renders = new PreRenderTargetOnce[100];
          Textures = new Texture2D[Renders.Length];
          for (int i=0;i<Renders.Length;i++)
          {
            Renders[i] = new PreRenderTargetOnce(new PreRenderTargetOnce.DrawCB(DrawCarNumber),
              Size.X,Size.Y);
            Textures[i] = Renders[i].Texture;
          }
        }

        private static void DrawCarNumber()
        {
          // Clearing to transparent leaves only the outlined digits in the texture.
          MelradexGame.Draw2D.Device.Clear(Color.Transparent);
          string str;
          // Post-increment, so the first run draws "0" and the counter becomes 1.
          int id_count = drawnCount++;
          str = id_count.ToString("0");
          MelradexGame.Draw2D.SpriteBatch.Begin();
          // Centers the text on the render target's viewport, shifted 5 pixels up.
          MelradexGame.Draw2D.DrawStringOutlined(str, MelradexGame.Draw2D.FontTitle,
            MelradexGame.Draw2D.Device.Viewport.Bounds.Center.PointToVec2()
            - Vector2.UnitY * 5
            , Color.White, 1, 2);
          MelradexGame.Draw2D.SpriteBatch.End();
          if (drawnCount == Renders.Length)
            ready = true;
        }

        #endregion
    }
}
