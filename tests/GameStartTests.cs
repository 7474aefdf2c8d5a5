using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Melradex;
using Melradex.Menus3D;
using Melradex.Racing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// Each game, built as its program builds it, runs its whole ContentLoad.Callback on the built
/// content, then its first updates and draws. MonoGame runs one Game loop per process, so each
/// game runs in a process of its own: this assembly started with the game's name.
/// </summary>
public class GameStartTests
{
	/// <summary>Ends the game's loop a few frames after the load, or after two minutes.</summary>
	class StopAfterLoad : GameComponent
	{
		readonly Stopwatch clock = Stopwatch.StartNew();
		public int FramesAfterLoad;
		public StopAfterLoad(Game game) : base(game) { game.Components.Add(this); }
		public override void Update(GameTime gameTime)
		{
			if ((MelradexGame.ContentLoadFinished && ++FramesAfterLoad > 5) || clock.Elapsed.TotalMinutes > 2)
				Game.Exit();
		}
	}

	/// <summary>
	/// RACE TRACK, the second track, then START RACE as the player reaches it (up from the first
	/// choice). In trial it is refused, and START RACE on the first track races; in the full game
	/// the second track races. Ends the game once the race has run a second.
	/// </summary>
	class RaceFromMenu : StopAfterLoad
	{
		readonly bool trial;
		public int RaceMenuID = -1, Selected = -1, FocusAfterFirstLaunch = -2, RacingSteps;
		int step;
		public RaceFromMenu(Game game, bool trial) : base(game) { this.trial = trial; }
		public override void Update(GameTime gameTime)
		{
			Menu3DManager menus = Menu3DManager.Instance;
			if (!MelradexGame.ContentLoadFinished)
			{
				base.Update(gameTime);
				return;
			}
			step++;
			if (step == 10)
			{
				Guide.SimulateTrialMode = trial;
				RaceLogic.Instance.SettingRaceTrack.Value = 1;
				menus.itemCallback((int)UI.Menus.ItemID.MainRace);
				RaceMenuID = menus.FocusID;
			}
			else if (step == 20)
			{
				menus.HandleInput(Vector2.UnitY);
				Selected = menus.CurrentMenuSelectionCallbackID;
				menus.HandleInput(Buttons.A, Utils.Input.PressOrRelease.Release);
			}
			else if (step == 30)
			{
				FocusAfterFirstLaunch = RaceLogic.Instance.PlayingFadeToBlack ? -3 : menus.FocusID;
				if (trial)
				{
					RaceLogic.Instance.SettingRaceTrack.Value = 0;
					menus.HandleInput(Buttons.A, Utils.Input.PressOrRelease.Release);
				}
			}
			else if ((step > 30 && !menus.Active && ++RacingSteps > 30) || step > 1000)
				Game.Exit();
		}
	}

	/// <summary>Runs one game; the exit code says which check failed (an exception also fails).</summary>
	public static int Main(string[] args)
	{
		using (Game game = args[0] == "Racing3" ? new Racing3.Racing3() : new Racing2.Main())
		{
			bool trial = args[0] == "Racing2TrialRace";
			var stop = args[0].EndsWith("Race") ? new RaceFromMenu(game, trial) : new StopAfterLoad(game);
			game.Run();
			Guide.SimulateTrialMode = true;
			if (stop is RaceFromMenu race)
				return race.RaceMenuID <= 0 ? 4 : race.Selected != (int)UI.Menus.ItemID.RaceLaunch ? 5
					: (race.FocusAfterFirstLaunch == race.RaceMenuID) != trial ? 6 : race.RacingSteps <= 30 ? 7
					: RoadTrack.TrackIndex != (trial ? 0 : 1) ? 8 : !CameraPathFollowsTheTrack() ? 9 : 0;
			if (stop.FramesAfterLoad <= 5)
				return 2;
			if (args[0] == "Racing3")
				return Melradex.Racing.Monster.Level.CurrentIndex == Melradex.Racing.Monster.Level.MenuIndex && Menu3DManager.Instance.Active ? 0 : 3;
			return Car.Items.Count == GameSpecifics.Data.CarCountMax && Menu3DManager.Instance.ModeDemo ? BarrierNormalsAreNumbers() ? 0 : 10 : 3;
		}
	}

	/// <summary>The camera path starts where the current track's first area starts.</summary>
	static bool CameraPathFollowsTheTrack() =>
		Vector3.Distance(RoadTrack.CameraPath.SplinePointsLow.GetByRatio(0), RoadTrack.Instance.GetArea(0).splineLow.GetByRatio(0)) < 1e-4f;

	static bool BarrierNormalsAreNumbers()
	{
		var barrier = (VertexBuffer)typeof(RoadTrack).GetField("BarrierVertexBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(RoadTrack.Instance);
		var vertices = new VertexPositionNormalTexture[barrier.VertexCount];
		barrier.GetData(vertices);
		return vertices.All(v => !float.IsNaN(v.Normal.X));
	}

	static void AssertStartsAndLoads(string game)
	{
		var start = new ProcessStartInfo("dotnet", typeof(GameStartTests).Assembly.Location + " " + game) { RedirectStandardError = true };
		using (Process process = Process.Start(start))
		{
			string errors = process.StandardError.ReadToEnd();
			Assert.True(process.WaitForExit(180000), game + " did not end");
			Assert.True(process.ExitCode == 0, game + " exited with " + process.ExitCode + ": " + errors);
		}
	}

	/// <summary>Its menu level is loaded behind the active menus.</summary>
	[Fact]
	public void Racing3LoadsItsMenuLevel() { AssertStartsAndLoads("Racing3"); }

	/// <summary>Every car is built and the demo race runs behind the menus.</summary>
	[Fact]
	public void Racing2LoadsAndRunsItsDemoRace() { AssertStartsAndLoads("Racing2"); }

	/// <summary>The race menu's START RACE starts a race, but not on a track the trial restricts.</summary>
	[Fact]
	public void Racing2RaceMenuStartsARaceOnTheTrialTrack() { AssertStartsAndLoads("Racing2TrialRace"); }

	/// <summary>In the full game the second track races, its front row on the start line.</summary>
	[Fact]
	public void Racing2FullGameRacesTheSecondTrack() { AssertStartsAndLoads("Racing2FullRace"); }
}
