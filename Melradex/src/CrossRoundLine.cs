/*
 * Builds line shapes out of RoundLine segments and declares the vertex layout used with them.
 * CrossRoundLine lays two segments through a centre point as an X. RoundLineVertex pairs its
 * fields with a VertexElement table whose offsets follow the field order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melradex { 
    public class CrossRoundLine {
        public List<RoundLine> list;
        Vector2 pos;
        public Vector2 Position { get { return pos; } }
        public CrossRoundLine(Vector2 center, float radius) {
            list = new List<RoundLine>();
            pos = center;
            var p0 = center; var p1 = center; var p2 = center; var p3 = center;
            // Each endpoint moves radius·√2 along both axes, so it lies 2·radius from the centre;
            // with radius 1 the offsets are about 1.414 and the ends sit 2 units away.
            var diagonalTemp = radius * (float)Math.Sqrt(2);
            p0.X -= diagonalTemp; p0.Y += diagonalTemp;
            p1.X += diagonalTemp; p1.Y += diagonalTemp;
            p2.X += diagonalTemp; p2.Y -= diagonalTemp;
            p3.X -= diagonalTemp; p3.Y -= diagonalTemp;
            // Opposite corners are joined, p0 to p2 and p1 to p3, so the two segments cross at
            // center.
            list.Add(new RoundLine(p0, p2));
            list.Add(new RoundLine(p1, p3));
        }
    }

    struct RoundLineVertex {
        public Vector3 pos;
        public Vector2 rhoTheta;
        public Vector2 scaleTrans;
        public float index;
        public RoundLineVertex(Vector3 pos, Vector2 norm, Vector2 tex, float index) {
            this.pos = pos;
            this.rhoTheta = norm;
            this.scaleTrans = tex;
            this.index = index;
        }
        /// <summary>
        /// Eight floats make 32 bytes; the element offsets 0, 12, 20 and 28 follow the field order,
        /// so reordering fields means changing both.
        /// </summary>
        public static int SizeInBytes = (3 + 2 + 2 + 1) * sizeof(float);
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement((sizeof(float) * 3), VertexElementFormat.Vector2, VertexElementUsage.Normal, 0),
            new VertexElement(sizeof(float) * (3+2), VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(sizeof(float) * (3+2+2), VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1)
        };
    }
}
