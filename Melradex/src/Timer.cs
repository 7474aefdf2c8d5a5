using Microsoft.Xna.Framework;

namespace Melradex
{
	/// <summary>
	/// A span of game time: started at a time of TotalGameTime, running for a duration. A timer
	/// that is not started counts as finished.
	/// </summary>
	public class Timer
	{
		double startTimeSeconds;
		double durationSeconds;

		public Timer(bool start)
		{
			Started = start;
		}

		public Timer(float startTimeSeconds, float durationSeconds)
		{
			this.startTimeSeconds = startTimeSeconds;
			this.durationSeconds = durationSeconds;
			Started = true;
		}

		public bool Started { get; private set; }

		/// <summary>
		/// How far gameTime is into the span, clamped to 0..1; a span of no length is over at once.
		/// </summary>
		public static double Ratio(GameTime gameTime, double startTimeSeconds, double durationSeconds)
		{
			if (durationSeconds <= 0)
				return 1;
			return Utils.clampRatio((gameTime.TotalGameTime.TotalSeconds - startTimeSeconds) / durationSeconds);
		}

		public void Reset(GameTime gameTime, float durationSeconds)
		{
			startTimeSeconds = gameTime.TotalGameTime.TotalSeconds;
			this.durationSeconds = durationSeconds;
			Started = true;
		}

		public void Stop()
		{
			Started = false;
		}

		public double ElapsedRatio(GameTime gameTime)
		{
			return Started ? Ratio(gameTime, startTimeSeconds, durationSeconds) : 1;
		}

		public double RemainingRatio(GameTime gameTime)
		{
			return 1 - ElapsedRatio(gameTime);
		}

		public bool IsFinished(GameTime gameTime)
		{
			return ElapsedRatio(gameTime) >= 1;
		}
	}
}
