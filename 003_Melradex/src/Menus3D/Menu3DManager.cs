using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex.Menus3D
{
	public class Menu3DManager
	{
		public bool Active { get; set; }
		public Point BorderSize { get; set; }
		public Vector3 CamPos { get; set; }
		public void ChangeFocus(int menuID) { throw new NotImplementedException(); }
		public int CurrentMenuSelectionCallbackID { get; set; }
		public static bool DeferredRender { get; set; }
		public BasicEffect Effect { get; set; }
		public int FocusID { get; set; }
		public void HandleInput(Buttons b, Utils.Input.PressOrRelease pressOrRelease) { throw new NotImplementedException(); }
		public void HandleInput(Vector2 direction) { throw new NotImplementedException(); }
		public static Menu3DManager Instance { get; set; }
		public Menu3DManager.ItemCallback itemCallback;
		public static void LoadContent(Menu3DManager.ItemCallback itemCallback, Point uiSize, Point borderSize, Model itemModel, string pressAText, Texture2D cursorTexture, Menu3DManager.SFXCallback sfxCallback) { throw new NotImplementedException(); }
		public bool ModeDemo { get; set; }
		public int NewEmptyMenu { get; set; }
		public int NewMenu(List<Menu3DItem> items) { throw new NotImplementedException(); }
		public int NewMenu(string title, List<Menu3DItem> items) { throw new NotImplementedException(); }
		public int NewMenu(string title, List<Menu3DItem> items, int previousMenuID) { throw new NotImplementedException(); }
		public int NewMenuPause(string title, List<Menu3DItem> items) { throw new NotImplementedException(); }
		public void PreRender() { throw new NotImplementedException(); }
		public static float PromptY { get; set; }
		public static bool ReadyForInput { get; set; }
		public void Render(bool isColorPass, string techniqueName) { throw new NotImplementedException(); }
		public void SetAdditionalHandleInput(int menuID, Menu3D.HandleInputCB handleInputCB, Menu3D.HandleInputDirectionCB handleInputDirectionCB) { throw new NotImplementedException(); }
		public void SetModeDemo(int menuID, bool modeDemo) { throw new NotImplementedException(); }
		public void SetPositionY(int menuID, float positionY) { throw new NotImplementedException(); }
		public void SetVisible(int menuID, int itemCallbackID, bool visible) { throw new NotImplementedException(); }
		public Texture2D Texture { get; set; }
		public delegate void ItemCallback(int itemCallbackID);
		public delegate void SFXCallback();
	}
}
