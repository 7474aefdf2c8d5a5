/*
 * Counts through a fixed period frame by frame. After Restart, each Update adds the frame's
 * elapsed game time and recomputes the elapsed and remaining ratios and seconds. When the period
 * is reached, Finished turns true and the timer stops advancing until it is restarted. Before the
 * first Restart, Update does nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Melradex
{
/*
	Used for shooting cooldown metrics
*/
public class GameplayTimer : ObjUpdate
{
	bool started = false;
	bool finished = false;
	float elapsedRatio;
	float remainingRatio;
	double elapsedSeconds;
	double remainingSeconds;
	double startTime;
	double periodTime;
	
	public bool Started { get { return started; } }
	
	public bool Finished { get { return finished; } }
	
	public float ElapsedRatio { get { return elapsedRatio; } }
	public float RemainingRatio { get { return remainingRatio; } }
	public double ElapsedSeconds { get { return elapsedSeconds; } }
	public double RemainingSeconds { get { return remainingSeconds; } }
	
	
	public GameplayTimer (double periodTime) : this (false, periodTime) { }
	
	public GameplayTimer (bool start, double newPeriodTime) : base(true)
	{
		periodTime = newPeriodTime;
		if (start)
			Restart();
	}
	
	public void Restart(double newPeriodTime)
	{
		periodTime = newPeriodTime;
		Restart();
	}
	
	public void Restart ()
	{
		started = true;
		startTime = MelradexGame.gameTime.TotalGameTime.TotalSeconds;
		elapsedSeconds = 0;
		// Runs Update with zero elapsed time so the values refresh at once: a 2 s period gives
		// ElapsedRatio 0, RemainingRatio 1, RemainingSeconds 2, and Finished from a previous run
		// is cleared.
		Update(new GameTime(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(0)));
	}
	
	public override void Update (GameTime gameTime)
	{
		if (!started)
			return;
		
		elapsedSeconds += gameTime.ElapsedGameTime.TotalSeconds;
		
		// With a 2 s period and 0.5 s accumulated, ElapsedRatio is 0.25, RemainingRatio 0.75 and
		// RemainingSeconds 1.5.
		elapsedRatio = (float) Utils.clampRatio (elapsedSeconds / periodTime);
		remainingRatio = 1 - elapsedRatio;
		
		remainingSeconds = Math.Max (0, periodTime - elapsedSeconds);
		
		// Clearing started here freezes every value at its last state, so Finished stays true
		// until Restart.
		finished= elapsedSeconds >= periodTime;
		if (finished)
			started = false;
	}
}

}
