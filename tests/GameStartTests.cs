using System;
using System.Diagnostics;
using Melradex;
using Melradex.Menus3D;
using Melradex.Racing;
using Microsoft.Xna.Framework;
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

	/// <summary>Runs one game; the exit code says which check failed (an exception also fails).</summary>
	public static int Main(string[] args)
	{
		using (Game game = args[0] == "Racing3" ? new Racing3.Racing3() : new Racing2.Main())
		{
			var stop = new StopAfterLoad(game);
			game.Run();
			if (stop.FramesAfterLoad <= 5)
				return 2;
			if (args[0] == "Racing3")
				return Melradex.Racing.Monster.Level.CurrentIndex == Melradex.Racing.Monster.Level.MenuIndex && Menu3DManager.Instance.Active ? 0 : 3;
			return Car.Items.Count == GameSpecifics.Data.CarCountMax && Menu3DManager.Instance.ModeDemo ? 0 : 3;
		}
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
}
