/*
 * Unit tests for the shared helpers: InputV3's keyboard-to-gamepad mapping, Storage's byte-level
 * save files, the trial flags, time formatting and Modulo, Timer ratios, the dirt torque curve and
 * looped track splines. Each test builds its own inputs. Only the storage test touches disk, and
 * it uses a unique file name that it removes again. The spline test resets the static
 * RoadTrack.CameraPath before filling it, so that path holds only this test's areas.
 */
using System;
using System.Collections.Generic;
using Melradex;
using Melradex.Racing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class HelpersTests
{
	[Fact]
	public void KeyboardReachesEveryButtonTheGamesRead()
	{
		// Each key must set its button on its own; A and B each have two keys, so both keys are
		// checked.
		var map = new (Keys key, Buttons button)[]
		{
			(Keys.Enter, Buttons.A), (Keys.Space, Buttons.A), (Keys.Escape, Buttons.B), (Keys.Back, Buttons.B),
			(Keys.X, Buttons.X), (Keys.Y, Buttons.Y), (Keys.P, Buttons.Start), (Keys.Tab, Buttons.Back),
			(Keys.Q, Buttons.LeftShoulder), (Keys.E, Buttons.RightShoulder), (Keys.LeftShift, Buttons.LeftStick),
			(Keys.Up, Buttons.DPadUp), (Keys.Left, Buttons.DPadLeft),
		};
		foreach (var (key, button) in map)
			Assert.True(InputV3.FromKeyboard(new KeyboardState(key)).IsButtonDown(button), key + " -> " + button);

		// Racing reads throttle from Triggers.Y (right) and brake from Triggers.X (left).
		GamePadState drive = InputV3.FromKeyboard(new KeyboardState(Keys.Up, Keys.A));
		// Up drives the right trigger to full and leaves the left trigger at rest, while A pushes
		// the left stick fully left.
		Assert.Equal(1f, drive.Triggers.Right);
		Assert.Equal(0f, drive.Triggers.Left);
		Assert.Equal(new Vector2(-1, 0), drive.ThumbSticks.Left);
		Assert.Equal(1f, InputV3.FromKeyboard(new KeyboardState(Keys.S)).Triggers.Left);
		Assert.Equal(new Vector2(0, 1), InputV3.FromKeyboard(new KeyboardState(Keys.I)).ThumbSticks.Right);

		// Menus read MergeSticks(StickLeft, DPad): per axis the stronger one.
		Assert.Equal(new Vector2(0.3f, 1), InputV3.MergeSticks(new Vector2(0.3f, 0.2f), new Vector2(0, 1)));
	}

	[Fact]
	public void StorageSavesLoadsAndRemoves()
	{
		string file = "helpers-test-" + Guid.NewGuid() + ".sav";
		byte[] data = new byte[8];
		// UInt32.MaxValue fills bytes 0 to 3 and moves the out index on by four; the float then
		// fills bytes 4 to 7, leaving i at 8, the whole buffer.
		Storage.CopyAsBytes(UInt32.MaxValue, data, 0, out int i);
		Storage.CopyAsBytes(2.5f, data, i, out i);
		Assert.Equal(8, i);

		Storage.Save(new[] { data, new byte[] { 7 } }, file);
		// The load buffer a is 16 bytes against the 8 saved, and Load is still expected to
		// succeed; only the first eight bytes are read back.
		byte[] a = new byte[16], b = new byte[1];
		Assert.True(Storage.Load(new[] { a, b }, file));
		// An all-ones UInt32 cast to int is -1, which shows the four bytes came back unchanged.
		Assert.Equal(-1, (int)Storage.ReadFromBytes<UInt32>(a, 0, out i));
		Assert.Equal(2.5f, Storage.ReadFromBytes<float>(a, i, out i));
		Assert.Equal(7, b[0]);

		Storage.RemoveSave(file);
		// Once the save is removed, Load reports false instead of throwing.
		Assert.False(Storage.Load(new[] { a, b }, file));
	}

	[Fact]
	public void TrialStaysInForce()
	{
		Assert.True(Trial.IsTrial);
		// Opening the marketplace leaves the trial in force; afterwards only PlayerIndex.One is
		// reported as able to purchase.
		Utils.ShowMarketPlace_DontRaiseException(PlayerIndex.One);
		Assert.True(Trial.IsTrialAndCanPurchase(PlayerIndex.One));
		Assert.False(Trial.IsTrialAndCanPurchase(PlayerIndex.Two));
	}

	[Fact]
	public void TimesAndIndexesFollowTheirRules()
	{
		Assert.Equal("07.25", Utils.Format_TimeSpan(TimeSpan.FromMilliseconds(7250)));
		// 62,050 ms is 1 minute and 2.05 seconds; the 7,250 ms case above shows no minutes field
		// at all.
		Assert.Equal("1:02.05", Utils.Format_TimeSpan(TimeSpan.FromMilliseconds(62050)));
		Assert.Equal("+03.00", Utils.Format_TimeSpan(TimeSpan.FromSeconds(3), true));
		// With the sign flag set, even half a second below zero shows as -00.50.
		Assert.Equal("-00.50", Utils.Format_TimeSpan(TimeSpan.FromSeconds(-0.5), true));
		// Unlike C#'s % operator, which gives -1 here, Modulo wraps -1 to 4 for a divisor of 5.
		Assert.Equal(4, Utils.Modulo(-1, 5));

		// Garage: an unstarted timer is finished; the car change fades over its span.
		var timer = new Timer(false);
		// Timer(false) is unstarted, so it reports finished.
		Assert.True(timer.IsFinished(At(10)));
		timer.Reset(At(10), 0.6f);
		// Reset at 10 s for 0.6 s: at 10.3 s, 0.3 / 0.6 = 0.5 has elapsed and 0.5 remains; 10.5 s
		// falls before the end at 10.6 s and 10.7 s after it.
		Assert.Equal(0.5, timer.ElapsedRatio(At(10.3)), 6);
		Assert.Equal(0.5, timer.RemainingRatio(At(10.3)), 6);
		Assert.False(timer.IsFinished(At(10.5)));
		Assert.True(timer.IsFinished(At(10.7)));
		// At 12 s, with 10 and 1 given, the ratio is capped at 1.
		Assert.Equal(1, Timer.Ratio(At(12), 10, 1));
	}

	/// <summary>
	/// The GameTime carries total time only, with zero elapsed, which is all these timers read.
	/// </summary>
	static GameTime At(double seconds)
	{
		return new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.Zero);
	}

	[Fact]
	public void TorqueCurvePeaksWhereGearsShiftUp()
	{
		CurveRelationship torque = CarHandling.DirtHandling.TorqueCurve;
		// The curve's peak lies between 0.26 and 0.28 on its input axis.
		Assert.InRange(torque.MaximumIndex, 0.26f, 0.28f);
		Assert.Equal(0.5f, torque.Evaluate(0), 3);
		Assert.Equal(0.96875f, torque.Evaluate(0.635f), 2);
	}

	[Fact]
	public void TrackSplinesCloseTheLoop()
	{
		// The corners of a 10 by 10 square in the XZ plane, in order around it.
		var low = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, -10), new Vector3(0, 0, -10) };
		int n = low.Count;
		var areas = new RoadTrack.AreaSpline[n];
		for (int i = 0; i < n; i++)
		{
			// Each area takes the previous corner, its own two ends and the next corner; for i = 0
			// that is corners 3, 0, 1 and 2.
			var points = new List<Vector3> { low[Utils.Modulo(i - 1, n)], low[i], low[(i + 1) % n], low[(i + 2) % n] };
			areas[i] = new RoadTrack.AreaSpline(points, points, null, null);
			// Each spline passes through its two middle points: ratio 0 is corner i and ratio 1 is
			// the next corner.
			Assert.Equal(low[i], areas[i].splineLow.GetByRatio(0));
			Assert.Equal(low[(i + 1) % n], areas[i].splineLow.GetByRatio(1));
		}
		// The chord between these corners is 10 long, and the curve bends toward its neighbours,
		// so it is longer than that.
		Assert.True(areas[0].splineLow.Length > 10);

		// The camera path: last area, all areas, then the first two again, as RoadTrack builds it.
		RoadTrack.CameraPath.Reset();
		RoadTrack.CameraPath.Add(areas[n - 1]);
		foreach (var area in areas)
			RoadTrack.CameraPath.Add(area);
		RoadTrack.CameraPath.Add(areas[0]);
		RoadTrack.CameraPath.Add(areas[1]);
		// The extra areas at both ends give the first and last areas neighbours, so the finished
		// path joins up.
		RoadTrack.CameraPath.Finish(areas);
		SplineTraj loop = RoadTrack.CameraPath.SplinePointsLow;
		Assert.Equal(low[0], loop.GetByRatio(0));
		Assert.True(Vector3.Distance(low[0], loop.GetByRatio(1)) < 1e-4f);
		// Halfway along four equal sides lies the opposite corner, low[2].
		Assert.True(Vector3.Distance(low[2], loop.GetByRatio(0.5f)) < 1e-3f);
		// At the start the path heads along +X, toward low[1].
		Assert.True(Vector3.Dot(loop.Tangente(0, 0.001f), Vector3.UnitX) > 0);
	}
}
