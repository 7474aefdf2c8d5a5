using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex
{
	public class Timer
	{
		public Timer(bool start) { }
		public Timer(float startTimeSeconds, float durationSeconds) { }
		public double ElapsedRatio(GameTime gameTime) { throw new NotImplementedException(); }
		public bool IsFinished(GameTime gameTime) { throw new NotImplementedException(); }
		public static double Ratio(GameTime gameTime, double startTimeSeconds, double durationSeconds) { throw new NotImplementedException(); }
		public double RemainingRatio(GameTime gameTime) { throw new NotImplementedException(); }
		public void Reset(GameTime gameTime, float durationSeconds) { throw new NotImplementedException(); }
		public bool Started { get; set; }
		public void Stop() { throw new NotImplementedException(); }
	}
}
