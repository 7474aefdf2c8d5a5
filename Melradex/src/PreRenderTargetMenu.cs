/*
 * Renders a menu item into a pre-render target by calling a supplied callback, but only on frames
 * flagged for rendering.
 */
#region Using directives

using System.Xml.Serialization;

using Melradex.Menus3D;

#endregion

namespace Melradex {
    public class PreRenderTargetMenu: PreRenderTarget {

        readonly Menu3DItem.Settings.PreRenderCallback renderCB;

        public Menu3DItem item;
        
        public PreRenderTargetMenu(int width, int height, Menu3DItem.Settings.PreRenderCallback renderCB): base(width, height) {
            this.renderCB = renderCB;
        }

        protected override void Render() {
            if(RenderThisFrame) {
                renderCB(item);
                // Clearing the flag keeps later frames from redrawing until it is set again.
                RenderThisFrame = false;
            }
        }
    }
}
