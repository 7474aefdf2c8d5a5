/*
 * Runs a vertical 3D menu: a list of items stacked around a center height, with a selection index
 * moved by stick direction and confirmed or backed out with buttons. The constructor numbers each
 * item and lays out positions; setting CenterY or visibility by item ID redoes the layout. Update
 * does nothing until Enable has set Shown, and Enable also moves the selection onto a visible,
 * selectable item. Button releases send the selected item's callback ID, or the previous menu's
 * ID, to Menu3DManager.Instance.
 */
using System;
using System.Collections.Generic;
using static Melradex.Utils;
using static Melradex.Utils.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Melradex.Menus3D {
  // This NEEDS to inherit from this, because we are eventually passed a drawdummy.
  public class Menu3D: ObjDrawUpdateWithTransition {
    public delegate void HandleInputCB(Buttons b, PressOrRelease pressOrRelease);
    public delegate void HandleInputDirectionCB(Vector2 direction);

    public readonly int ID;
    public bool ModeDemo;
    private readonly int previousMenu;
    private List<Menu3DItem> items;
    protected int selection;
    private float scaleWidth;
    private float centerY;
    private Menu3DItem additionalBackground;
    /// <summary>
    /// Both hooks are called at the start of the matching HandleInput overload, before the menu's
    /// own handling, for presses as well as releases.
    /// </summary>
    public HandleInputCB handleInputCB;
    public HandleInputDirectionCB handleInputDirectionCB;
    /// <summary>
    /// Minimum absolute stick Y for AllowSelectionChange: 0.5 is ignored, 0.8 moves the selection
    /// if the selected item is also fully shown.
    /// </summary>
    private static readonly float inputThreshold = 0.75f;

    public float CenterY {
      set {
        centerY = value;
        UpdateItemPositions();
      }
    }

    /// <summary>
    /// The first set creates a blank item with CallbackID -1, drawn before all other items; the
    /// value becomes its Z scale, with X fixed at 1.14.
    /// </summary>
    public float AdditionalBackground {
      set {
        if (additionalBackground == null) {
          additionalBackground = new Menu3DItem(-1, " ");
          additionalBackground.settings.RotateLeft = false;
          additionalBackground.settings.UseLargeHeightTexture = true;
        }
        additionalBackground.settings.PosLeftMax = 0f;
        additionalBackground.settings.Scale = new Vector3(1.14f, 1f, value);
      }
    }

    public int CurrentSelectionCallbackID {
      get {return items[selection].CallbackID;}
    }

    /// <summary>
    /// Changes every item with that callback ID, and re-runs Enable while shown so the selection
    /// moves off an item that just became hidden.
    /// </summary>
    public void SetVisible(int itemCallbackID, bool value) {
      foreach (var item in items) {
        if (item.CallbackID == itemCallbackID && item.Visible != value) {
          item.Visible = value;
          if (Shown) {
            Enable();
          }
        }
      }
    }

    public bool Empty {
      // A one-item menu counts as empty when that item does.
      get {return items.Count == 0 || (items.Count == 1 && items[0].Empty);}
    }

    public static bool AllowSelectionChange(float dir, Menu3DItem selectedItem) {
      var hasLargeAmount = Math.Abs(dir) > inputThreshold;
      var selectedItemIsFullyShown = selectedItem.Transition > 0.99f;
      return hasLargeAmount && selectedItemIsFullyShown;
    }
    #region CONSTRUCTOR
    /// <summary>
    /// Zero items throws, since selection indexing needs at least one; each item's Index is set to
    /// its list position so Update can compare it with selection.
    /// </summary>
    public Menu3D(int id, int previousMenu, List<Menu3DItem> items): base(0.2f, false, true, false) {
      ModeDemo = true;
      PauseWithGameplay = false;
      if (items.Count == 0) {
        throw new ImpossibleException();
      }
      ID = id;
      this.items = items;
      this.previousMenu = previousMenu;
      additionalBackground = null;
      for (int i = 0; i < items.Count; ++i) {
        this.items[i].Index = i;
      }
      // set the intitial positions
      centerY = 0f;
      UpdateItemPositions();
    }
    #endregion

    public void SetVisible(bool value, int itemID) {
      FindItem(itemID).Visible = value;
      UpdateItemPositions();
    }

    public virtual void Enable() {
      Shown = true;
      // while the selection is not selectable and visible, move down until we find one, wrapping
      // back to the first item
      var start = selection;
      // With one item the loop stops even if that item is hidden or unselectable; with more,
      // wrapping back to the start without a match throws.
      while (!items[selection].Selectable || !items[selection].Visible) {
        if (items.Count == 1) {
          break;
        }
        selection = (selection + 1) % items.Count;
        if (selection == start) {
          throw new Exception("no selectable items");
        }
      }
      foreach (var item in items) {
        item.Enable();
      }
    }

    public void Disable() {
      Shown = false;
      foreach (var item in items) {
        item.Shown = false;
      }
    }

    /// <summary>
    /// Centers the visible items' total height on centerY, using the first item's size for the top
    /// offset. Example: centerY 0, three visible items of SizeY 1 gives scaleY 3, top 0 + 1.5 - 0.5
    /// = 1, positions 1, 0, -1. scaleWidth becomes the widest visible WidthUsed, passed to DrawPass
    /// so items share one width.
    /// </summary>
    private void UpdateItemPositions() {
      var scaleY = 0f;
      var maxWidth = 0f;
      foreach (var item in items) {
        if (item.Visible) {
          scaleY += item.SizeY;
          maxWidth = Math.Max(maxWidth, item.settings.WidthUsed);
        }
      }
      scaleWidth = maxWidth;
      // then go down from that positon
      var lastItemStop = centerY + (scaleY / 2f) - (items[0].SizeY / 2f);
      foreach (var item in items) {
        if (item.Visible) {
          item.PositionY = lastItemStop;
          lastItemStop -= item.SizeY;
        }
      }
    }

    private Menu3DItem FindItem(int itemID) {
      foreach (var item in items) {
        if (item.CallbackID == itemID) {
          return item;
        }
      }
      throw new Exception("not found");
    }

    public void Update() {
      if (!Shown) {
        return;
      }
      // Only the selected item gets true, and never in a single-item menu.
      foreach (var item in items) {
        // we only need to call a text update if we have more than 1 item, since if it's only text
        // it will always be in one place
        item.Update(items.Count > 1 && item.Index == selection);
      }
    }

    public void Draw() {
      if (additionalBackground != null) {
        additionalBackground.DrawPass(Transition, scaleWidth);
      }
      // Every visible item gets its first pass before any item gets the second pass with false.
      foreach (var item in items) {
        if (item.Visible){
          item.DrawPass(Transition, scaleWidth);
        }
      }
      foreach (var item in items) {
        if (item.Visible){
          item.DrawPass(Transition, scaleWidth, false);
        }
      }
    }

    public virtual void HandleInput(Buttons b, PressOrRelease pressOrRelease) {
      if (handleInputCB != null) {
        handleInputCB(b, pressOrRelease);
      }
      // Presses reach only the hook; A and B act on release.
      if (pressOrRelease == PressOrRelease.Pressed) {
        return;
      }
      switch (b) {
      case Buttons.A:
        // selection accepted
        if (items[selection].CallbackID >= 0) {
          // A negative CallbackID, such as the background's -1, means the item has no action.
          Menu3DManager.Instance.itemCallback(items[selection].CallbackID);
        }
        break;
      case Buttons.B:
        // A negative previousMenu means B does nothing.
        if (previousMenu >= 0) {
          Menu3DManager.Instance.ChangeFocus(previousMenu);
        }
        break;
      }
    }

    public void HandleInput(Vector2 direction){
      if (handleInputDirectionCB != null) {
        handleInputDirectionCB(direction);
      }
      // we need to sort through until we get an item we can select
      if (AllowSelectionChange(direction.Y, items[selection])) {
        // Up (positive Y) lowers the index; adding Count keeps the modulo non-negative: four
        // items, selection 0, Y 0.9 gives (0 - 1 + 4) % 4 = 3. Stepping repeats until a visible,
        // selectable item is reached, and the input then goes to that item.
        do {
          selection = (selection - Math.Sign(direction.Y) + items.Count) % items.Count;
        } while (!(items[selection].Selectable && items[selection].Visible));
      }
      items[selection].HandleInput(direction);
    }
  }
}
