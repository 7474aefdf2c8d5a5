/*
 * Turns a compiled XNA content asset into a LevelData object. LevelReader reads the start, end and
 * world-size vectors, then an edge count, then that many edge records, and passes them all to the
 * LevelData constructor. Each edge record is one type byte followed by five Vector2 values, read
 * in the order of the Edge constructor's parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace MonsterDataTypes
{
    public class LevelData
    {
        public readonly Vector2 StartPos;
        public readonly Vector2 EndPos;
        public readonly Vector2 WorldSize;
        /// <summary>
        /// The readonly field stops reassignment only; the list itself stays mutable and is the
        /// same instance the reader built.
        /// </summary>
        public readonly List<Edge> Edges;
        public LevelData(Vector2 startPos, Vector2 endPos, Vector2 worldSize, List<Edge> edges)
        {
            StartPos = startPos;
            EndPos = endPos;
            WorldSize = worldSize;
            Edges = edges;
        }

        public class Edge
        {
            /// <summary>
            /// The byte is cast without range checking, so values above 5 become unnamed Type
            /// values. The racing code names the first three Asphalt, Invert and Snow.
            /// </summary>
            public enum Type
            {
                Normal,
                InvertNormalNoTrees,
                NoTrees,
                Ice,
                LEFT,
                RIGHT,
                /// <summary>
                /// These aliases share the underlying values 0, 1 and 2, so a switch cannot list an
                /// alias and its original as separate cases.
                /// </summary>
                Asphalt = Normal,
                Invert = InvertNormalNoTrees,
                Snow = NoTrees,
            }

            public readonly Vector2 P0;
            public readonly Vector2 P1;
            public readonly Vector2 NormalP0;
            public readonly Vector2 NormalP1;
            public readonly Vector2 NormalEdge;
            public readonly Type type;

            public Edge(Type type, Vector2 p0, Vector2 p1, Vector2 normalP0, Vector2 normalP1, Vector2 normalEdge)
            {
                this.type = type;
                this.P0 = p0;
                this.P1 = p1;
                this.NormalP0 = normalP0;
                this.NormalP1 = normalP1;
                this.NormalEdge = normalEdge;
            }
        }
    }

    public class LevelReader : ContentTypeReader<LevelData>
    {
        protected override LevelData Read(ContentReader input, LevelData existingInstance)
        {
            Vector2 startPos = input.ReadVector2();
            Vector2 endPos = input.ReadVector2();
            Vector2 worldSize = input.ReadVector2();
            // The count is used as the list capacity, so a negative value makes the constructor
            // throw before any edge is read, and zero yields an empty list.
            int size = input.ReadInt32();
            List<LevelData.Edge> edges = new List<LevelData.Edge>(size);


            for (int i = 0; i < size; i++)
                edges.Add(new LevelData.Edge((LevelData.Edge.Type)input.ReadByte(), input.ReadVector2(), input.ReadVector2(), input.ReadVector2(), input.ReadVector2(), input.ReadVector2()));

            return new LevelData(startPos, endPos, worldSize, edges);
        }
    }
}
