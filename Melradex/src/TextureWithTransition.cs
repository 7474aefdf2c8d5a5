/*
 * Wraps a Texture2D in a show/hide transition object, passing true for auto update and false for
 * auto draw to the base. Width and Height are read straight from the texture.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
    public class TextureWithTransition : ObjDrawUpdateWithTransition
    {
        public readonly Texture2D Texture;
        public int Width { get { return Texture.Width; } }
        public int Height { get { return Texture.Height; } }

        public TextureWithTransition(Texture2D Texture, float transitionTimeSeconds, bool initialShownState)
            : base(transitionTimeSeconds, initialShownState, true, false)
        {
            this.Texture = Texture;
        }
    }
}
