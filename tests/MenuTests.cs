/*
 * Drives Menu3DManager with a real graphics device and built content, checking selection,
 * activation, back navigation, hidden items, pause handling and the rendered overlay. WithMenus
 * creates a TestGame, creates its device, loads content and calls Menu3DManager.LoadContent with a
 * callback that records activated IDs. It then hands the singleton to the test. Frame advances
 * every ObjUpdate by a full second, so transitions settle before each assertion. Sharing the
 * Graphics collection with RacingTests keeps these tests from running in parallel with that class,
 * which also touches the device and static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melradex;
using Melradex.Menus3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Melradex.Racing.UI.Menus;
using Release = Melradex.Utils.Input.PressOrRelease;

/// <summary>
/// Menu3DManager with real Menu3D and Menu3DItem objects, built as UI.Menus builds them (UI.Menus
/// itself needs the whole game loaded), on the built Content.
/// </summary>
[Collection("Graphics")]
public class MenuTests
{
	class TestGame : MelradexGame
	{
		public TestGame() : base(ID.Racing3MonsterTruck, 1280, "", null, 16f / 9, false, true, false, false, false, false, false, new Camera3D.Setup(1f, 16f / 9, 0.01f, 600f)) { }
		/// <summary>
		/// Exposes the protected LoadContent, so content loads without running the game loop.
		/// </summary>
		public void Load() => LoadContent();
	}

	/// <summary>
	/// Static because the LoadContent callback outlives any single test; WithMenus clears it before
	/// each one.
	/// </summary>
	static readonly List<int> activated = new List<int>();

	static void WithMenus(Action<Menu3DManager> test)
	{
		using (var game = new TestGame())
		{
			game.Content.RootDirectory = Path.Combine(AppContext.BaseDirectory, "Content");
			((IGraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
			game.Load();
			// Cleared here so one test's activations never show up in another's.
			activated.Clear();
			// As UI.Menus.LoadContent calls it.
			Menu3DManager.LoadContent(id => activated.Add(id), new Point(1920, 1080), new Point(3, 70),
				MelradexGame.ContentManager.Load<Model>("Models/Environment/menuItem"), "PRESS A",
				MelradexGame.ContentManager.Load<Texture2D>("Textures/menuCursor"), () => { });
			test(Menu3DManager.Instance);
		}
	}

	// Lets every transition finish.
	static void Frame() => ObjUpdate.UpdateAll(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1)));

	static Menu3DItem Item(ItemID id, string name) => new Menu3DItem((int)id, name);

	/// <summary>
	/// A stick pushed to negative Y is a single downward step.
	/// </summary>
	static void Down(Menu3DManager m) { m.HandleInput(-Vector2.UnitY); Frame(); }

	static int MainMenu(Menu3DManager m, params Menu3DItem[] items)
	{
		// A separator comes first, ahead of the given items, as the main menu has one; ChangeFocus
		// and a Frame then show the menu.
		int main = m.NewMenu(new List<Menu3DItem>(new[] { Menu3DItem.Separator }.Concat(items)));
		m.ChangeFocus(main);
		Frame();
		return main;
	}

	[Fact]
	public void AChoosesTheSelectedItemAndBReturnsToTheParentMenu()
	{
		WithMenus(m =>
		{
			int main = MainMenu(m, Item(ItemID.MainRace, "RACE TRACK"), Item(ItemID.MainAbout, "ABOUT"));
			// The level menu has no item of its own: its title keeps it from being empty.
			int level = m.NewMenu("LEVEL", new List<Menu3DItem>(), main);
			var levelButtons = new List<Buttons>();
			m.SetAdditionalHandleInput(level, (b, p) => levelButtons.Add(b), d => { });
			// Replaces the default callback so that activating an item also opens the level menu,
			// as a submenu would.
			m.itemCallback = id => { activated.Add(id); m.ChangeFocus(level); };

			Down(m);
			Assert.Equal((int)ItemID.MainAbout, m.CurrentMenuSelectionCallbackID);
			// Activation happens on release; the press alone records nothing.
			m.HandleInput(Buttons.A, Release.Pressed);
			Assert.Empty(activated);
			m.HandleInput(Buttons.A, Release.Release);
			Assert.Equal(new[] { (int)ItemID.MainAbout }, activated);
			Assert.Equal(level, m.FocusID);

			m.HandleInput(Buttons.Y, Release.Release);
			m.HandleInput(Buttons.B, Release.Release);
			// The level menu's extra handler sees both Y and B, and B also returns focus to the
			// parent.
			Assert.Equal(new[] { Buttons.Y, Buttons.B }, levelButtons);
			Assert.Equal(main, m.FocusID);
			m.HandleInput(Buttons.B, Release.Release);
			// Main has no parent, so B leaves focus where it is.
			Assert.Equal(main, m.FocusID);
		});
	}

	[Fact]
	public void HiddenItemsAreSkipped()
	{
		WithMenus(m =>
		{
			int main = MainMenu(m, Item(ItemID.MainRace, "RACE TRACK"), Item(ItemID.MainUnlock, "UNLOCK FULL GAME"), Item(ItemID.MainAbout, "ABOUT"));
			m.SetVisible(main, (int)ItemID.MainUnlock, false);
			Frame();
			// With UNLOCK hidden, one step down goes straight from RACE to ABOUT.
			Down(m);
			Assert.Equal((int)ItemID.MainAbout, m.CurrentMenuSelectionCallbackID);
			// Stepping down from the last shown item wraps round to the first.
			Down(m);
			Assert.Equal((int)ItemID.MainRace, m.CurrentMenuSelectionCallbackID);
			// Hiding the selected item moves the selection on.
			m.SetVisible(main, (int)ItemID.MainRace, false);
			Assert.Equal((int)ItemID.MainAbout, m.CurrentMenuSelectionCallbackID);
			// Hiding the selected last item wraps the selection to the first one shown.
			m.SetVisible(main, (int)ItemID.MainRace, true);
			m.SetVisible(main, (int)ItemID.MainAbout, false);
			Assert.Equal((int)ItemID.MainRace, m.CurrentMenuSelectionCallbackID);
		});
	}

	/// <summary>The main menu's MY CAR panel widens by its picture's share of the panel.</summary>
	[Fact]
	public void IndicatorPanelWidensByItsPicture()
	{
		WithMenus(m =>
		{
			var label = new IndicatorTexture(0, new IndicatorTexture.Callback("MY CAR", new Texture2D(MelradexGame.Draw2D.Device, 1, 1)));
			var indicator = new IndicatorTexture(0, new IndicatorTexture.Callback("MY CAR", new Texture2D(MelradexGame.Draw2D.Device, 64, 32)));
			Assert.True(indicator.settings.WidthUsed < 1);
			// The 64-pixel picture is 63 pixels wider than the 1-pixel one, so the used width
			// grows by 63 / Width.
			Assert.Equal(label.settings.WidthUsed + 63f / label.settings.Width, indicator.settings.WidthUsed, 4);
			// Out of the other tests' renders.
			((System.Collections.IList)typeof(IndicatorTexture).GetField("Instances", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		});
	}

	[Fact]
	public void PauseMenuStopsTheDemoAndStartResumes()
	{
		WithMenus(m =>
		{
			MainMenu(m, Item(ItemID.MainRace, "RACE TRACK"));
			// A shown main menu puts the manager in demo mode, and deactivating the manager ends
			// it.
			Assert.True(m.ModeDemo);
			int pause = m.NewMenuPause("PAUSE", new List<Menu3DItem> { Item(ItemID.PauseResume, "RESUME"), Item(ItemID.PauseRestart, "RESTART RACE") });
			m.Active = false;
			Assert.False(m.ModeDemo);

			// As UI.Menus.CallPauseMenu.
			m.Active = true;
			m.ChangeFocus(pause);
			Assert.Equal(pause, m.FocusID);
			Assert.Equal((int)ItemID.PauseResume, m.CurrentMenuSelectionCallbackID);
			Assert.False(m.ModeDemo);
			// On the pause menu, Start deactivates the manager, which resumes the race.
			m.HandleInput(Buttons.Start, Release.Release);
			Assert.False(m.Active);
		});
	}

	[Fact]
	public void RenderDrawsTheShownMenuOnlyIntoTheOverlay()
	{
		WithMenus(m =>
		{
			MainMenu(m, Item(ItemID.MainRace, "RACE TRACK"));
			m.PreRender();
			// PreRender is what makes the manager ready before it renders.
			Assert.True(Menu3DManager.ReadyForInput);
			var pixels = new Color[m.Texture.Width * m.Texture.Height];
			m.Render(true, "Lambert");
			m.Texture.GetData(pixels);
			// Any pixel with alpha above zero shows the menu was drawn into the overlay texture.
			Assert.Contains(pixels, p => p.A > 0);

			m.Active = false;
			Frame();
			m.Render(true, "Lambert");
			m.Texture.GetData(pixels);
			// Once the manager is inactive and its transition has finished, the overlay stays
			// fully transparent.
			Assert.DoesNotContain(pixels, p => p.A > 0);
		});
	}
}
