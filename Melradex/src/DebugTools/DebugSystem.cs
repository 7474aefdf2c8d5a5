using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.DebugTools
{
	/// <summary>
	/// The debug tools; Instance exists once MelradexGame has loaded its content.
	/// </summary>
	public class DebugSystem
	{
		public static DebugSystem Instance { get; private set; }

		public TimeRuler TimeRuler { get; } = new TimeRuler();

		internal static void Initialize()
		{
			Instance = new DebugSystem();
		}
	}

	/// <summary>
	/// Measures named marks through each frame, on one bar per thread. When Visible, it draws the
	/// last complete frame's marks as coloured spans on bars one target frame wide.
	/// </summary>
	public class TimeRuler
	{
		const int BarCount = 5, MaxMarks = 32, BarHeight = 8, BarGap = 2;

		struct Mark
		{
			public string Name;
			public Color Color;
			public double Begin, End;
		}

		Mark[][] current = NewBars(), previous = NewBars();
		readonly int[] currentCount = new int[BarCount], previousCount = new int[BarCount];
		readonly Stopwatch watch = Stopwatch.StartNew();

		public bool Visible { get; set; }

		static Mark[][] NewBars()
		{
			Mark[][] bars = new Mark[BarCount][];
			for (int i = 0; i < BarCount; i++)
				bars[i] = new Mark[MaxMarks];
			return bars;
		}

		/// <summary>
		/// Closes the frame. A mark still open (End below 0) ends with it and carries on in the new
		/// frame from its start.
		/// </summary>
		internal void StartFrame()
		{
			lock (watch)
			{
				double now = watch.Elapsed.TotalMilliseconds;
				Mark[][] closed = current;
				current = previous;
				previous = closed;
				for (int b = 0; b < BarCount; b++)
				{
					previousCount[b] = currentCount[b];
					currentCount[b] = 0;
					for (int i = 0; i < previousCount[b]; i++)
						if (previous[b][i].End < 0)
						{
							previous[b][i].End = now;
							current[b][currentCount[b]++] = new Mark { Name = previous[b][i].Name, Color = previous[b][i].Color, Begin = 0, End = -1 };
						}
				}
				watch.Restart();
			}
		}

		/// <summary>
		/// Marks past MaxMarks in a frame are not recorded.
		/// </summary>
		internal void BeginMark(int bar, string name, Color color)
		{
			lock (watch)
				if (currentCount[bar] < MaxMarks)
					current[bar][currentCount[bar]++] = new Mark { Name = name, Color = color, Begin = watch.Elapsed.TotalMilliseconds, End = -1 };
		}

		/// <summary>
		/// Ends the latest open mark of that name on the bar.
		/// </summary>
		internal void EndMark(int bar, string name)
		{
			lock (watch)
				for (int i = currentCount[bar] - 1; i >= 0; i--)
					if (current[bar][i].End < 0 && current[bar][i].Name == name)
					{
						current[bar][i].End = watch.Elapsed.TotalMilliseconds;
						return;
					}
		}

		/// <summary>
		/// Draws with its own SpriteBatch Begin and End, near the bottom of the viewport.
		/// </summary>
		internal void Draw(Drawing2D draw2D, double frameMilliseconds)
		{
			Viewport viewport = draw2D.Device.Viewport;
			int left = viewport.Width / 10, width = viewport.Width * 8 / 10;
			int top = viewport.Height * 9 / 10 - BarCount * (BarHeight + BarGap);

			draw2D.SpriteBatch.Begin();
			lock (watch)
				for (int b = 0; b < BarCount; b++)
				{
					int y = top + b * (BarHeight + BarGap);
					draw2D.SpriteBatch.Draw(draw2D.BlankTex, new Rectangle(left, y, width, BarHeight), Color.Black * 0.6f);
					for (int i = 0; i < previousCount[b]; i++)
					{
						int x0 = left + (int)(width * Math.Min(1, previous[b][i].Begin / frameMilliseconds));
						int x1 = left + (int)(width * Math.Min(1, previous[b][i].End / frameMilliseconds));
						draw2D.SpriteBatch.Draw(draw2D.BlankTex, new Rectangle(x0, y, Math.Max(1, x1 - x0), BarHeight), previous[b][i].Color);
					}
				}
			draw2D.SpriteBatch.End();
		}
	}
}
