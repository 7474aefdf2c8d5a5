/*
 * Models a disc as a RoundLine whose two endpoints coincide, and a filled rectangle as a
 * horizontal RoundLine spanning its width, with half its height as radius.
 */
using Microsoft.Xna.Framework;

namespace Melradex {
	public class Disc : RoundLine {
		public Disc(Vector2 p) : base(p, p) {
		}
		public Disc(float x, float y) : base(x, y, x, y) {
		}
		public Vector2 Pos {
			get { return this.P0; }
			set { this.P0 = value; this.P1 = value; }
		}
	}
	public class RectangleFull {
		public RoundLine line;
		public int lineRadius;
		public RectangleFull(Vector2 size, Vector2 pos) {
			line = new RoundLine(new Vector2(pos.X - size.X/2, pos.Y), new Vector2(pos.X + size.X/2, pos.Y));
			lineRadius = (int)(size.Y * 0.5f);
		}
	}
}
