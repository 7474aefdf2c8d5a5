/*
 * Tracks a lap split by split and keeps the display text for the running lap time, the last split
 * or lap time, the best lap and the difference to the best lap. Callers call PassSplit with split
 * indexes in circular order, starting at 0. A lap starts on the first split 0 and ends on the next
 * split 0, which also starts the next lap. Each split stores the time since lap start, and the
 * difference to the best lap is taken at the same split. Reset clears the current lap but keeps
 * the best lap.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Melradex.Racing
{
	public class LapTime
	{
		public static readonly string Current =		"Current";
		public static readonly string Sector =		"Sector";
		public static readonly string Lap =			"Lap";
		public static readonly string Best =		"Best";
		public static readonly string Diff =		"Diff";

		public static readonly string MinusSign =	"-";
		public static readonly string PlusSign =	"+";
		public static readonly string Zero =		"0";

		StringBuilder strLapTimeCurrent,
					  strLapTimeSplit,
					  strLapTimeBest,
					  strLapTimeOffsetToBest;

		readonly string		separator;
		/// <summary>
		/// Must be at least 3, as the constructor checks.
		/// </summary>
		readonly int		splitCount;
		double				startTime,
							offsetToBest;
		/// <summary>
		/// Times of the best complete lap, in the same slot layout as currentLapSectors; -1 means
		/// no best lap yet.
		/// </summary>
		double[]			bestLapSectors;
		/// <summary>
		/// Time from lap start at each split, not the length of each sector; the last slot holds
		/// the full lap time.
		/// </summary>
		double[]			currentLapSectors;
		/// <summary>
		/// Starts at -1, so the only split PassSplit accepts first is 0.
		/// </summary>
		int					lastPassedSplit;


		bool LapStarted									=> startTime > 0;


		public LapTime(
			string		separator,
			int splitCount)
		{
			if (splitCount < 3) throw new Exception("split count must be >= 3");

			this.separator =			separator;
			this.splitCount =			splitCount;
			
			currentLapSectors =			new double[splitCount];
			bestLapSectors =			new double[splitCount];

			strLapTimeCurrent =			new StringBuilder(50);
			strLapTimeBest =			new StringBuilder(50);
			strLapTimeSplit =			new StringBuilder(50);
			strLapTimeOffsetToBest =	new StringBuilder(50);

			for (int i = 0; i < splitCount; i++) bestLapSectors[i] =		-1;
			strLapTimeBest.Length = 0;

			Reset();
		}

		/// <summary>
		/// Leaves bestLapSectors and strLapTimeBest alone, so the best lap survives a restart.
		/// </summary>
		public void Reset()
		{
			lastPassedSplit = -1;

			startTime = -1;
			offsetToBest = -1;

			for (int i = 0; i < splitCount; i++) currentLapSectors[i] = -1;

			strLapTimeCurrent.Length = 0;
			strLapTimeSplit.Length =	0;
			strLapTimeOffsetToBest.Length = 0;
		}

		public void PassSplit(int split, double timeSeconds)
		{
			//hr:min:sec.millisec -> 0:1:02.270

			if (split != (lastPassedSplit + 1) % splitCount) return;
			// With 3 splits, the only order that gets past the check is 0,1,2,0,1,... Repeated or
			// skipped splits change nothing.
			lastPassedSplit = split;

			if (!LapStarted)
			{
				if (split == 0) { startTime = timeSeconds; }
			}
			else
			{
				// This is the time since lap start, not the time since the previous split.
				double totalSeconds = timeSeconds - startTime;

				strLapTimeSplit.Length = 0;
				AppendFormattedTime(strLapTimeSplit, totalSeconds, separator, true);

				if (split == 0)
				{
					// When split 0 closes a lap, the next lap is timed from the same instant.
					startTime = timeSeconds;

					strLapTimeSplit.Insert(0, Lap + "  ");
				}
				else if (startTime != -1) strLapTimeSplit.Insert(0, Sector + "  ");

				// Split 0 closes the lap, so its time goes in the last slot: with 3 splits, split
				// 1→0, 2→1, 0→2.
				int splitIndex = split == 0 ? splitCount - 1 : split - 1;

				currentLapSectors[splitIndex] = totalSeconds;

				if (bestLapSectors[splitIndex] > 0)
				{
					strLapTimeOffsetToBest.Length = 0;

					// A negative value means ahead of the best lap at this split, e.g. 41.2 − 42.0
					// = −0.8.
					offsetToBest = currentLapSectors[splitIndex] - bestLapSectors[splitIndex];
					AppendFormattedTime(strLapTimeOffsetToBest, offsetToBest, separator, true, false, true);
					strLapTimeOffsetToBest.Insert(0, Diff + "  ");
				}

				if (split == 0)
				{
					// On a new best full lap, every split time is copied, so later diffs compare
					// against one whole lap.
					if (bestLapSectors[splitCount - 1] < 0 ||
						currentLapSectors[splitCount - 1] < bestLapSectors[splitCount - 1])
					{
						for (int i = 0; i < splitCount; i++) bestLapSectors[i] = currentLapSectors[i];

						strLapTimeBest.Length = 0;
						AppendFormattedTime(strLapTimeBest, bestLapSectors[splitCount - 1], separator, true);
						strLapTimeBest.Insert(0, Best + "  ");

					}
				}
			}
		}

		public StringBuilder CurrentLap
		{
			get
			{
				strLapTimeCurrent.Length = 0;

				// When no lap is running, the text is empty; otherwise it shows the elapsed time
				// to tenths of a second.
				if (startTime != -1)
				{
					AppendFormattedTime(strLapTimeCurrent, MelradexGame.gameTime.TotalGameTime.TotalSeconds - startTime, separator, false);
					strLapTimeCurrent.Insert(0, Current + "  ");
				}

				return strLapTimeCurrent;
			}
		}

		public StringBuilder CurrentSplit											=> strLapTimeSplit;
		public StringBuilder CurrentBest											=> strLapTimeBest;
		public StringBuilder CurrentDiff											=> strLapTimeOffsetToBest;
		public double		DiffValue											=> offsetToBest;

		static void AppendFormattedTime(StringBuilder str, double value, string separator, bool detailMilliSeconds)
													=> AppendFormattedTime(str, value, separator, detailMilliSeconds, true, false);


		static void AppendFormattedTime(StringBuilder str, double valueTotalSeconds, string separator, bool detailMilliSeconds, bool addLeadingZeroesToSeconds, bool showPlusSign)
		{
			// The sign is formatted apart from the digits, because TimeSpan parts of a negative
			// value would be negative.
			bool neg = valueTotalSeconds < 0;

			if (neg) valueTotalSeconds -= 2 * valueTotalSeconds;

			// Each part is inserted at index 0, so the text is built right to left: milliseconds,
			// separator, seconds, then minutes. Hours are never shown.
			TimeSpan timeSpan = TimeSpan.FromSeconds(valueTotalSeconds);

			//milli seconds
			str.Insert(0, StringNoAlloc.Digit(timeSpan.Milliseconds / (detailMilliSeconds ? 1 : 100), detailMilliSeconds ? 3 : 1));
			str.Insert(0, separator);            
			
			//seconds
			str.Insert(0, StringNoAlloc.Digit(timeSpan.Seconds, addLeadingZeroesToSeconds ? 2 : 1));

			// Minutes appear only from 60 s up: 62.27 s with separator "." gives "1.02.270", but
			// 2.27 s gives "02.270".
			if (timeSpan.Minutes > 0)
			{
				str.Insert(0, separator);
				str.Insert(0, StringNoAlloc.Digit(timeSpan.Minutes, 1));
			}

			if (neg)
				str.Insert(0, MinusSign);
			else if (showPlusSign)
				str.Insert(0, PlusSign);
		}
	}
}
