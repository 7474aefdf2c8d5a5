using System;
using Microsoft.Xna.Framework;

namespace Melradex
{
	public delegate float RelationShipCB(float x);

	/// <summary>
	/// A curve y = CB(x) over x in 0..1, sampled about every precision (the step is rounded to
	/// divide 1) and read back by linear interpolation; outside 0..1 the callback itself answers.
	/// </summary>
	public class CurveRelationship
	{
		readonly RelationShipCB CB;
		readonly int steps;
		readonly float[] samples;

		public CurveRelationship(RelationShipCB CB, float precision)
		{
			this.CB = CB;
			steps = Math.Max(1, (int)Math.Round(1 / precision));
			samples = new float[steps + 1];
			int maxAt = 0;
			for (int i = 0; i <= steps; i++)
			{
				samples[i] = CB((float)i / steps);
				if (samples[i] > samples[maxAt])
					maxAt = i;
			}
			MaximumIndex = (float)maxAt / steps;
		}

		/// <summary>
		/// Same curve; no caller draws the plot that the location and colours describe.
		/// </summary>
		public CurveRelationship(RelationShipCB CB, float precision, Rectangle drawLocation, Color drawColor, Color bgCol)
			: this(CB, precision) { }

		/// <summary>
		/// The x (not the slot) where the sampled curve is highest.
		/// </summary>
		public float MaximumIndex { get; }

		public virtual float Evaluate(float x)
		{
			if (x < 0 || x > 1)
				return CB(x);
			float slot = x * steps;
			int i = Math.Min((int)slot, steps - 1);
			return MathHelper.Lerp(samples[i], samples[i + 1], slot - i);
		}
	}
}
