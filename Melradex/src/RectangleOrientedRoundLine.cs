/*
 * Keeps the four edges of a rotated rectangle as RoundLine segments. The constructor stores
 * corners of a rectangle of the given size around pos; Update rotates them, translates them and
 * rebuilds the list.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Melradex {
    public class RectangleOrientedRoundLine {
        public List<RoundLine> list;
        Vector2 P0;
        Vector2 P1;
        Vector2 P2;
        Vector2 P3;
        Vector2 position;
        double rotation;
        public RectangleOrientedRoundLine(Vector2 size, Vector2 pos, float rotation) {
            list = new List<RoundLine>();
            P0 = new Vector2(-size.X / 2, -size.Y / 2) + pos;
            P1 = new Vector2(-size.X / 2, size.Y / 2) + pos;
            P2 = new Vector2(size.X / 2, size.Y / 2) + pos;
            P3 = new Vector2(size.X / 2, -size.Y / 2) + pos;
            position = Vector2.Zero;
            this.rotation = 0d;
            Update(Vector2.Zero, rotation); }
        public void Update(Vector2 pos, double rotation) {
            position = pos;
            this.rotation = rotation;
            // Rotation is about the origin, so corners offset by pos swing around (0, 0) before
            // translation. A size (2, 1) rectangle at the origin turned a quarter maps corner (1,
            // 0.5) to (−0.5, 1).
            var world = Matrix.CreateRotationZ((float)rotation) * Matrix.CreateTranslation(new Vector3(position, 0));
            var p0 = Vector2.Transform(P0, world);
            var p1 = Vector2.Transform(P1, world);
            var p2 = Vector2.Transform(P2, world);
            var p3 = Vector2.Transform(P3, world);
            // Refilled each time as the closed loop p0, p1, p2, p3, p0.
            list.Clear();
            list.Add(new RoundLine(p0, p1));
            list.Add(new RoundLine(p1, p2));
            list.Add(new RoundLine(p2, p3));
            list.Add(new RoundLine(p3, p0));
        }
    }
}
