using Microsoft.Xna.Framework;

namespace Melradex
{
	/// <summary>
	/// A segment from P0 to P1 drawn with round ends (a capsule); a disc when both ends meet.
	/// </summary>
	public class RoundLine
	{
		public RoundLine(Vector2 p0, Vector2 p1)
		{
			P0 = p0;
			P1 = p1;
		}

		public RoundLine(float x0, float y0, float x1, float y1)
			: this(new Vector2(x0, y0), new Vector2(x1, y1))
		{
		}

		public Vector2 P0 { get; set; }
		public Vector2 P1 { get; set; }
	}
}
