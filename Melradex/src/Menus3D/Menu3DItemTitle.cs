/*
 * A heading item that cannot be selected, laid out at 1.5 times the base item's height and tinted
 * with the fixed color (255, 76, 85).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Melradex.Menus3D
{
    public class Menu3DItemTitle : Menu3DItem
    {
        public readonly static Color Color = new Color(255, 76, 85);

        public override float SizeY { get { return base.SizeY * 1.5f; } }

        protected override Vector3 DiffuseColor
        {
            get { return Color.ToVector3(); }
        }

        public override bool Selectable { get { return false; } }

        public Menu3DItemTitle(string name) : base(-1, name) { }
    }
}
