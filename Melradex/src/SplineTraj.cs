using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Melradex
{
	/// <summary>
	/// Catmull-Rom path through points[1] .. points[n - 2]; the first and last points only shape
	/// the ends. A closed loop repeats its points around the seam, as RoadTrack does: four points
	/// make one area from points[1] to points[2]. Ratio 0..1 runs along the path in proportion to
	/// PartialLen of each segment, i.e. by distance unless a subclass says otherwise.
	/// </summary>
	public class SplineTraj
	{
		const int LengthSamples = 16;

		readonly Vector3[] points;
		// cumulated[k] is the length of the segments before segment k; the last entry is Length.
		readonly float[] cumulated;

		public SplineTraj(List<Vector3> points)
		{
			this.points = points.ToArray();
			cumulated = new float[points.Count - 2];
			for (int k = 0; k < cumulated.Length - 1; k++)
				cumulated[k + 1] = cumulated[k] + PartialLen(k);
		}

		public float Length { get { return cumulated[cumulated.Length - 1]; } }

		/// <summary>
		/// Length of segment index, the one from points[index + 1] to points[index + 2].
		/// </summary>
		protected virtual float PartialLen(int index)
		{
			float length = 0;
			Vector3 previous = Segment(index, 0);
			for (int i = 1; i <= LengthSamples; i++)
			{
				Vector3 p = Segment(index, (float)i / LengthSamples);
				length += Vector3.Distance(previous, p);
				previous = p;
			}
			return length;
		}

		Vector3 Segment(int index, float amount)
		{
			return Vector3.CatmullRom(points[index], points[index + 1], points[index + 2], points[index + 3], amount);
		}

		/// <summary>
		/// Ratios beyond 0..1 carry on along the end segments' curves.
		/// </summary>
		public Vector3 GetByRatio(float ratio)
		{
			float distance = ratio * Length;
			int k = Array.BinarySearch(cumulated, distance);
			k = k >= 0 ? k : ~k - 1;
			k = Math.Max(0, Math.Min(k, cumulated.Length - 2));
			float segmentLength = cumulated[k + 1] - cumulated[k];
			float amount = segmentLength > 0 ? (distance - cumulated[k]) / segmentLength : 0;
			return Segment(k, amount);
		}

		/// <summary>
		/// Direction of travel at ratio, from the point delta further on: (P(ratio + delta) -
		/// P(ratio)) / delta.
		/// </summary>
		public Vector3 Tangente(float ratio, float delta)
		{
			return (GetByRatio(ratio + delta) - GetByRatio(ratio)) / delta;
		}
	}
}
