/*
 * Puts a shared Menu3DDynamicScreen behind a menu entry with a callback ID. Each draw pass draws
 * the entry itself, then forwards the same pass to the screen, which draws only on non-first
 * passes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Melradex.Racing;

namespace Melradex.Menus3D
{
public class Menu3DItemDynamicScreen : Menu3DItem
{
	Menu3DDynamicScreen screen;
	
	public Menu3DItemDynamicScreen (int callbackID, string name, Menu3DDynamicScreen screen) : base (callbackID, name)
	{
		this.screen = screen;
	}

	public override void DrawPass (float parentMenuTransition, float scaleWidth, bool isFirstPass)
	{
		base.DrawPass (parentMenuTransition, scaleWidth, isFirstPass);
		
		screen.DrawPass (parentMenuTransition, scaleWidth, isFirstPass);
	}
}

}
