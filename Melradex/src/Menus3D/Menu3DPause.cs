/*
 * Gives a menu pause behaviour: it records its ID in the static PauseID, turns demo mode off,
 * opens at the first item each time it is enabled, and on Start release deactivates the menu
 * manager.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using static Melradex.Utils.Input;

namespace Melradex.Menus3D {
  public class Menu3DPause : Menu3D {
    public static int PauseID;

    public Menu3DPause(int id, int previousMenu, List<Menu3DItem> items): base(id, previousMenu, items) {
      ModeDemo = false;
      PauseID = id;
    }

    /// <summary>
    /// When index 1 is selected, a pressed A is also passed to the base handler as a release, so
    /// that item's callback runs on the press.
    /// </summary>
    public override void HandleInput(Buttons b, PressOrRelease pressOrRelease) {
      base.HandleInput(b, pressOrRelease);
      if (b == Buttons.Start && pressOrRelease == PressOrRelease.Release) {
        Menu3DManager.Instance.Active = false;
      }
      // hack
      if (selection == 1 && b == Buttons.A && pressOrRelease == PressOrRelease.Pressed) {
        // send the release
        base.HandleInput(b, PressOrRelease.Release);
      }
    }

    /// <summary>
    /// Setting selection to 0 before base.Enable makes the search for a selectable item start from
    /// the top.
    /// </summary>
    public override void Enable() {
      // just reset the selection position when enabled
      selection = 0;
      base.Enable();
    }
      
  }
}
