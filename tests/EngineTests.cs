/*
 * Drives MelradexGame's static frame steps directly through a subclass that exposes its protected
 * statics. ContentLoadFinished, UpdateGameplay and ObjUpdate.Skip are static and shared between
 * tests. So each test sets the ones it depends on before its first frame.
 */
using System;
using System.Threading;
using Melradex;
using Melradex.Threading;
using Microsoft.Xna.Framework;
using Xunit;

public class EngineTests
{
	// Reaches the engine's per-frame steps the way RacingGame does, without creating a game.
	class Engine : MelradexGame
	{
		/// <summary>
		/// The constructor is private and never called; the class gives access to BeginContentLoad
		/// and UpdateFrame only.
		/// </summary>
		Engine() : base(ID.Racing2, 1280, "", null, 1, false, false, false, false, false, false, false, null) { }
		public static void Load(ThreadTaskDelegate callback) => BeginContentLoad(callback);
		/// <summary>
		/// Only elapsed time is set; total time stays zero.
		/// </summary>
		public static void Frame(double seconds) => UpdateFrame(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
	}

	[Fact]
	public void RegistryPausesWithGameplayAndSkips()
	{
		MelradexGame.ContentLoadFinished = true;
		var paused = new RatioAutoUpdate(1f);
		var always = new RatioAutoUpdate(1f) { PauseWithGameplay = false };

		// With gameplay paused, only the object with PauseWithGameplay false advances, from 0 to
		// 0.25.
		MelradexGame.UpdateGameplay = false;
		Engine.Frame(0.25);
		Assert.Equal(0f, paused.Ratio);
		Assert.Equal(0.25f, always.Ratio);

		MelradexGame.UpdateGameplay = true;
		// Skip holds every update for one frame, so always stays at 0.25. It is cleared at once so
		// later frames and tests update again.
		ObjUpdate.Skip = true;
		Engine.Frame(0.25);
		ObjUpdate.Skip = false;
		Assert.Equal(0.25f, always.Ratio);

		Engine.Frame(0.25);
		Assert.Equal(0.25f, paused.Ratio);
	}

	[Fact]
	public void TransitionReachesShownAndBack()
	{
		MelradexGame.ContentLoadFinished = true;
		MelradexGame.UpdateGameplay = true;
		// Hides itself 0.25 s after each show, which OnShown starts.
		var flag = new ObjDrawUpdateWithTransitionAutoHide(0.2f, 0.25, false, true, false);

		// After two 0.1 s frames the show transition has completed; after two more the flag has
		// hidden itself and its transition is back at 0.
		flag.Shown = true;
		Engine.Frame(0.1);
		Engine.Frame(0.1);
		Assert.True(flag.Shown);
		Assert.Equal(1f, flag.Transition);

		Engine.Frame(0.1);
		Engine.Frame(0.1);
		Assert.False(flag.Shown);
		Assert.Equal(0f, flag.Transition);
	}

	[Fact]
	public void ContentLoadRunsBesideTheLoopAndFinishesOnlyAtItsEnd()
	{
		var gate = new ManualResetEventSlim();
		var done = new ManualResetEventSlim();
		var ratio = new RatioAutoUpdate(1f) { PauseWithGameplay = false };
		// Starting from true shows that BeginContentLoad clears the flag.
		MelradexGame.ContentLoadFinished = true; // left from an earlier load

		// The callback blocks on gate, for up to 5 s, so the first frame runs while the load is
		// still in progress.
		Engine.Load(() => { gate.Wait(5000); MelradexGame.ContentLoadFinished = true; done.Set(); });
		Engine.Frame(0.25);
		Assert.False(MelradexGame.ContentLoadFinished);
		Assert.Equal(0f, ratio.Ratio); // nothing is updated while the load may be building it

		gate.Set();
		Assert.True(done.Wait(5000));
		Engine.Frame(0.25);
		Assert.Equal(0.25f, ratio.Ratio);

		// A load that throws surfaces its exception on a later frame; SpinUntil repeats Frame(0)
		// for up to 5 s until it does.
		Engine.Load(() => throw new InvalidOperationException("no asset"));
		Assert.True(SpinWait.SpinUntil(() => { try { Engine.Frame(0); return false; } catch (InvalidOperationException) { return true; } }, 5000));
	}

	class Drawn : ObjDrawUpdate
	{
		public int Draws;
		public bool Fails;
		public Drawn() : base(false, true) { }
		public override void Draw(GameTime gameTime)
		{
			Draws++;
			if (Fails)
				throw new InvalidOperationException("draw");
		}
	}

	[Fact]
	public void AFailingDrawLeavesTheOthersDrawn()
	{
		var failing = new Drawn { Fails = true };
		var after = new Drawn();
		// failing is created before after, and after must still be drawn once even though failing
		// throws.
		ObjDrawUpdate.DrawAll(new GameTime());
		// Reset so that later draws reaching this object do not throw.
		failing.Fails = false;
		Assert.Equal(1, after.Draws);
	}
}
