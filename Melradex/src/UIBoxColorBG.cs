/*
 * Draws a UIBox and then fills its inside rectangle with a fixed background colour whose alpha
 * follows the box's transition ratio, at a layer depth 0.01 above the box's own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
    /// <summary>
    /// UIBox with this class has a specified background color
    /// </summary>
    public class UIBoxColorBG : UIBox
    {
        Color bgCol;

        public UIBoxColorBG(Rectangle rect, float depth, Color bgCol)
            : base(rect, depth)
        {
            this.bgCol = bgCol;
        }

        public override void Draw()
        {
            base.Draw();
            
            sb.Draw(blankTex, insideRect, null, Utils.ColorWithAlpha(bgCol, transitionRatio), 0f, Vector2.Zero, SpriteEffects.None, depth + .01f);
        }
    }
}
