/*
 * Loads the decals from directory/top: decal1 to decal(countTop-1) into TexturesTop, and decal0 as
 * Background.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Melradex.Racing
{
  public class Decals
  {
    public static Texture2D[] TexturesTop;
    public static Texture2D Background;

    public static void LoadContent(string directory, int countTop, int countHood)
    {
      // With countTop 4 there are three slots holding decal1 to decal3, while countTop 0 fails on
      // a negative array size.
      TexturesTop = new Texture2D[countTop - 1];
      for (int i = 0; i < countTop - 1; i++)
      {
        TexturesTop[i] = MelradexGame.ContentManager.Load<Texture2D>(
          directory + "/top/decal" + (i+1).ToString("0"));
      }

      Background = MelradexGame.ContentManager.Load<Texture2D>(
         directory + "/top/decal0"
      );
    }
  }
}
