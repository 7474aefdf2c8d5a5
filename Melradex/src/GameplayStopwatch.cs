/*
 * Accumulates the game time passed to each Update into Total while Running is true. Clearing
 * Running freezes the count, and Restart zeroes it and resumes counting.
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
	Used for displaying the time, etc during Gameplay
*/
public class GameplayStopwatch : ObjDrawUpdate
{
	protected TimeSpan total;
	public bool Running;
	
	public TimeSpan Total { get { return total; } }
	
	public GameplayStopwatch () : base (true, false)
	{
		total = TimeSpan.FromSeconds (0);
		Running = true;
		PauseWithGameplay = true;
	}
	
	/// <summary>
	/// Each call adds only that frame's elapsed time, so Total covers just the frames in which
	/// Update ran with Running set.
	/// </summary>
	public override void Update (GameTime gameTime)
	{
		// add only if running
		if (Running)
			total += TimeSpan.FromSeconds (gameTime.ElapsedGameTime.TotalSeconds);
	}
	
	public void Restart ()
	{
		total = TimeSpan.FromSeconds (0);
		Running = true;
	}
}

}
