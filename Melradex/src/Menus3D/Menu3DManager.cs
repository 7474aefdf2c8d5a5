using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Melradex.Menus3D
{
	/// <summary>
	/// Owns every Menu3D: menu IDs are indexes into its list. Only the focused menu gets input, and
	/// all menus still on screen are drawn into Texture, the 3D menu overlay.
	/// </summary>
	public class Menu3DManager : ObjUpdate
	{
		public delegate void ItemCallback(int itemCallbackID);
		public delegate void SFXCallback();

		public static Menu3DManager Instance { get; private set; }
		/// <summary>
		/// Set once all item textures are ready; PreRender must run on the draw thread.
		/// </summary>
		public static bool DeferredRender { get; set; }
		public static bool ReadyForInput { get; private set; }
		/// <summary>
		/// Height of the "press A" prompt, shared by the gameplay prompts placed below it.
		/// </summary>
		public static float PromptY { get { return -0.4f; } }

		public ItemCallback itemCallback;
		private readonly SFXCallback sfxCallback;
		private readonly List<Menu3D> menus = new List<Menu3D>();
		/// <summary>
		/// Shown until a pad is found (FocusID -1); being no ID, B can never lead back to it.
		/// </summary>
		private readonly Menu3D pressAMenu;
		private readonly RenderTarget2D renderTarget;
		private readonly Matrix projection;
		private bool active;

		public Point BorderSize { get; private set; }
		public Vector3 CamPos { get; private set; }
		public BasicEffect Effect { get; private set; }
		public Texture2D Texture { get { return renderTarget; } }
		public int FocusID { get; private set; }

		private Menu3D Focused { get { return FocusID < 0 ? pressAMenu : menus[FocusID]; } }

		public bool Active
		{
			get { return active; }
			set
			{
				if (active == value)
					return;
				active = value;
				if (active)
					Focused.Enable();
				else
					Focused.Disable();
			}
		}

		/// <summary>
		/// Gameplay goes on behind a shown menu that runs in demo mode; with no menu shown it is real.
		/// </summary>
		public bool ModeDemo { get { return active && Focused.ModeDemo; } }

		public int CurrentMenuSelectionCallbackID { get { return Focused.CurrentSelectionCallbackID; } }

		private Menu3DManager(ItemCallback itemCallback, Point uiSize, Point borderSize, string pressAText, SFXCallback sfxCallback)
			: base(true)
		{
			PauseWithGameplay = false;
			this.itemCallback = itemCallback;
			this.sfxCallback = sfxCallback;
			BorderSize = borderSize;
			CamPos = new Vector3(0f, 0f, 2.7f);
			projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, (float)uiSize.X / uiSize.Y, 0.1f, 100f);
			renderTarget = Drawing3D_V2.NewRenderTarget(uiSize.X, uiSize.Y);
			Effect = new BasicEffect(MelradexGame.Draw2D.Device);
			Effect.TextureEnabled = true;

			pressAMenu = new Menu3D(-1, -1, new List<Menu3DItem> { new Menu3DItem(-1, pressAText) });
			pressAMenu.CenterY = PromptY;
			FocusID = -1;
		}

		/// <summary>
		/// Must run before any menu is built: items measure themselves against the loaded model.
		/// </summary>
		public static void LoadContent(ItemCallback itemCallback, Point uiSize, Point borderSize, Model itemModel, string pressAText, Texture2D cursorTexture, SFXCallback sfxCallback)
		{
			Menu3DItem.LoadContent(itemModel);
			Menu3DCursor.CursorTexture = cursorTexture;
			Instance = new Menu3DManager(itemCallback, uiSize, borderSize, pressAText, sfxCallback);
			Instance.Active = true;
		}

		#region menu creation

		private int Add(Menu3D menu)
		{
			menus.Add(menu);
			return menu.ID;
		}

		/// <summary>
		/// The title leads the list as a Menu3DItemTitle, so a titled menu is never empty.
		/// </summary>
		private static List<Menu3DItem> WithTitle(string title, List<Menu3DItem> items)
		{
			List<Menu3DItem> all = new List<Menu3DItem> { new Menu3DItemTitle(title) };
			all.AddRange(items);
			return all;
		}

		public int NewMenu(List<Menu3DItem> items)
		{
			return Add(new Menu3D(menus.Count, -1, items));
		}

		public int NewMenu(string title, List<Menu3DItem> items)
		{
			return NewMenu(title, items, -1);
		}

		/// <summary>
		/// B in this menu returns to previousMenuID.
		/// </summary>
		public int NewMenu(string title, List<Menu3DItem> items, int previousMenuID)
		{
			return Add(new Menu3D(menus.Count, previousMenuID, WithTitle(title, items)));
		}

		public int NewMenuPause(string title, List<Menu3DItem> items)
		{
			return Add(new Menu3DPause(menus.Count, -1, WithTitle(title, items)));
		}

		/// <summary>
		/// Each read adds a menu holding one separator: it shows nothing and ignores every button.
		/// </summary>
		public int NewEmptyMenu
		{
			get { return Add(new Menu3D(menus.Count, -1, new List<Menu3DItem> { Menu3DItem.Separator })); }
		}

		#endregion

		#region menu settings

		/// <summary>
		/// Hidden items are skipped by the selection and leave no gap in the layout.
		/// </summary>
		public void SetVisible(int menuID, int itemCallbackID, bool visible)
		{
			menus[menuID].SetVisible(itemCallbackID, visible);
			menus[menuID].SetVisible(visible, itemCallbackID);
		}

		public void SetModeDemo(int menuID, bool modeDemo)
		{
			menus[menuID].ModeDemo = modeDemo;
		}

		public void SetPositionY(int menuID, float positionY)
		{
			menus[menuID].CenterY = positionY;
		}

		public void SetAdditionalHandleInput(int menuID, Menu3D.HandleInputCB handleInputCB, Menu3D.HandleInputDirectionCB handleInputDirectionCB)
		{
			menus[menuID].handleInputCB = handleInputCB;
			menus[menuID].handleInputDirectionCB = handleInputDirectionCB;
		}

		#endregion

		#region focus and input

		public void ChangeFocus(int menuID)
		{
			Focused.Disable();
			FocusID = menuID;
			if (active)
				Focused.Enable();
			sfxCallback();
		}

		public void HandleInput(Buttons b, Utils.Input.PressOrRelease pressOrRelease)
		{
			Focused.HandleInput(b, pressOrRelease);
		}

		public void HandleInput(Vector2 direction)
		{
			int selectionBefore = Focused.CurrentSelectionCallbackID;
			Focused.HandleInput(direction);
			if (Focused.CurrentSelectionCallbackID != selectionBefore)
				sfxCallback();
		}

		/// <summary>
		/// Each frame, the shown menu marks its selected item, which then lights up.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			pressAMenu.Update();
			foreach (Menu3D menu in menus)
				menu.Update();
		}

		#endregion

		#region rendering

		/// <summary>
		/// Draws every item's label into its texture, once the content load has built them all.
		/// </summary>
		public void PreRender()
		{
			foreach (Menu3DItem item in Menu3DItem.AllInstances)
				item.PreRender();
			MelradexGame.Draw2D.Device.SetRenderTarget(null);
			DeferredRender = false;
			ReadyForInput = true;
		}

		/// <summary>
		/// Draws the menus still on screen (the focused one and those fading out) and the gameplay
		/// indicators and prompts into Texture. BasicEffect has a single technique, so the caller's
		/// technique name selects nothing; the menus have only this colour pass.
		/// </summary>
		public void Render(bool isColorPass, string techniqueName)
		{
			GraphicsDevice device = MelradexGame.Draw2D.Device;
			device.SetRenderTarget(renderTarget);
			device.Clear(Color.Transparent);
			device.BlendState = BlendState.AlphaBlend;
			// Items draw their backgrounds, then their text faces over them, in list order; panels turned
			// away from the camera (transition 0) are culled.
			device.DepthStencilState = DepthStencilState.None;
			device.RasterizerState = RasterizerState.CullCounterClockwise;
			device.SamplerStates[0] = SamplerState.LinearClamp;

			Effect.View = Matrix.CreateLookAt(CamPos, Vector3.Zero, Vector3.Up);
			Effect.Projection = projection;
			Effect.Alpha = 1f;

			DrawIfOnScreen(pressAMenu);
			foreach (Menu3D menu in menus)
				DrawIfOnScreen(menu);
			GameplayIndicator.DrawAllPass();
			GameplayPrompt.DrawAllPass();
			IndicatorTexture.DrawAllPass();
			IndicatorTextureCustom.DrawAllPass();

			device.SetRenderTarget(null);
		}

		private static void DrawIfOnScreen(Menu3D menu)
		{
			if (menu.Transition > 0f)
				menu.Draw();
		}

		#endregion
	}
}
