using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
    public class SolidTexture : Texture2D
    {
        /// <summary>
        /// Color used
        /// </summary>
        public readonly Color color;

        /// <summary>
        /// Containing all available
        /// </summary>
        public static SolidTexture Red, DarkRed, Gold, Orange1, LightBlue, DarkBlue, CornFlowerBlue, Blue, Black;

        /// <summary>
        /// Needs MelradexGame.Draw2D.Device to exist, since each texture is created on it.
        /// </summary>
        public static void Initialize()
        {
            Red = new SolidTexture(Color.Red);
            DarkRed = new SolidTexture(Color.DarkRed);
            Orange1 = new SolidTexture(new Color(255, 58, 0));
            Black = new SolidTexture(Color.Black);
            Gold = new SolidTexture(Color.Gold);
            LightBlue = new SolidTexture(Color.LightBlue);
            DarkBlue = new SolidTexture(Color.DarkBlue);
            Blue = new SolidTexture(Color.Blue);
            CornFlowerBlue = new SolidTexture(Color.CornflowerBlue);
        }

        /// <summary>
        /// Create a 1x1 pixel texture with no loading/saving effort
        /// </summary>
        public SolidTexture(Color color)
            : base(MelradexGame.Draw2D.Device, 1, 1)
        {
            this.color = color;
            // The single element fills the only texel. The colour is also kept in a field so it
            // can be read without GetData.
            SetData(new [] { color });
        }
    }
}
