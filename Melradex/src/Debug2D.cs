/*
 * Draws a debug rectangle outline as four one-pixel strips of the shared blank texture through the
 * game's SpriteBatch, so calls must come between that SpriteBatch's Begin and End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
  public class Debug2D
  {
    public Debug2D()
    {
    }

    public class DebugRectangle
    {
      public static void Draw(Rectangle rec, Color color)
      {
        Point[] corners = new Point[4];
        Utils.Rectangle_GetCorners(rec, corners);
        // Two horizontal strips of rec.Width start at corners 0 and 2, and two vertical strips
        // start at corners 0 and 1; the last one is one pixel taller.
        MelradexGame.Draw2D.SpriteBatch.Draw(MelradexGame.Draw2D.BlankTex,
          new Rectangle(corners[0].X, corners[0].Y, rec.Width, 1), color);
        MelradexGame.Draw2D.SpriteBatch.Draw(MelradexGame.Draw2D.BlankTex,
          new Rectangle(corners[2].X, corners[2].Y, rec.Width, 1), color);
        MelradexGame.Draw2D.SpriteBatch.Draw(MelradexGame.Draw2D.BlankTex,
          new Rectangle(corners[0].X, corners[0].Y, 1, rec.Height), color);
        MelradexGame.Draw2D.SpriteBatch.Draw(MelradexGame.Draw2D.BlankTex,
          new Rectangle(corners[1].X, corners[1].Y, 1, rec.Height + 1), color);
      }
    }
  }
}
