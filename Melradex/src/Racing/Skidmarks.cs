/*
 * Records tyre skid marks as a ring of triangles and draws them with a dedicated effect. Info
 * keeps the last two pose frames of a car. Each Set with a positive skid ratio stores a frame and,
 * once two frames exist, calls Add. Add builds a quad for each rear wheel between the two frames
 * and writes it through NewTriangle and NewVertex into the shared vertex array. When that array
 * wraps, its contents move into one of two vertex buffers, so the array plus the buffers hold up
 * to three generations of marks. LoadContent must run before Add or Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing
{
    public class Skidmarks
    {
        #region Cursor/Buffer
        /// <summary>
        /// Triangles to draw from the vertex array; it grows by one per triangle and stops at
        /// vertices.Length / 3, so after the first wrap the whole array is drawn.
        /// </summary>
        static int primitiveCount;
        /// <summary>
        /// Next array slot to write; it wraps to 0 at the end of the array, which is what triggers
        /// the flush in Add.
        /// </summary>
        static int freeIndex;
        static VertexSkid[] vertices;
        #endregion

        #region Rendering Objects
        static Effect effect;

        static VertexBuffer[] vertexBuffers;
        static readonly int NbBuffers = 3;
        /// <summary>
        /// Scratch copy used in Add to read out a buffer's older contents before they are
        /// overwritten.
        /// </summary>
        static VertexSkid[] verticesTempForSwap;
        static bool[] vertexBufferIsSet;
        static int CurrentBuffer;
        #endregion

        public static void LoadContent()
        {
            effect = MelradexGame.ContentManager.Load<Effect>("Effects/Skidmark");

            effect.Parameters["DepthFactor"].SetValue(0.0002f);
            effect.Parameters["Color"].SetValue(GameSpecifics.Data.SkidColor.ToVector3());

            // The stride is 16 bytes (a 12-byte position plus a 4-byte alpha), giving 32700
            // vertices, that is 10900 triangles or 5450 six-vertex quads; since 32700 is a
            // multiple of 6, freeIndex returns to exactly 0 at the end of a quad.
            vertices = new VertexSkid[523200 / VertexSkid.VertexDeclaration.VertexStride];

            // With NbBuffers at 3 this makes two GPU buffers, each as large as the vertex array,
            // which serves as the third generation.
            vertexBuffers = new VertexBuffer[NbBuffers - 1];
            for (int i = 0; i < vertexBuffers.Length; i++)
                vertexBuffers[i] = new VertexBuffer(MelradexGame.Draw2D.Device, typeof(VertexSkid), vertices.Length, BufferUsage.None);
            vertexBufferIsSet = new bool[vertexBuffers.Length];
            CurrentBuffer = 0;
            verticesTempForSwap = new VertexSkid[vertices.Length];

            Reset();
        }

        public static void Reset()
        {
            // Before LoadContent nothing is allocated, so there is nothing to clear.
            if (vertexBufferIsSet == null)
                return;
            // Vertex data is left in place; with primitiveCount at 0 and no buffer marked set,
            // Draw skips all of it, and new writes start over at index 0.
            freeIndex = 0;
            primitiveCount = 0;
            for (int i = 0; i < vertexBufferIsSet.Length; i++)
                vertexBufferIsSet[i] = false;
        }

        public static void Draw()
        {
            bool userPrimitives = primitiveCount > 0;
            if (userPrimitives)
            {
                MelradexGame.Draw2D.Device.RasterizerState = RasterizerState.CullNone;
                MelradexGame.Draw2D.Device.DepthStencilState = DepthStencilState.Default;
                MelradexGame.Draw2D.Device.BlendState = GameSpecifics.Data.SkidBlend;

                effect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
                effect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);

                effect.CurrentTechnique.Passes[0].Apply();

                try
                {
                    // Draws primitiveCount triangles from vertex 0; before the first wrap these
                    // are exactly the ones written so far.
                    MelradexGame.Draw2D.Device.DrawUserPrimitives<VertexSkid>(PrimitiveType.TriangleList, vertices, 0, primitiveCount);
                }
                catch (Exception e)
                {
                    // A failed draw is logged and breaks into the debugger, and drawing goes on
                    // with the buffers.
                    Utils.DebugOut(e);
                    Utils.BreakDebugger();
                }
            }

            if (vertexBuffers == null)
                return;

            // When the array had nothing to draw, states and the effect pass still have to be set
            // for the buffers; this path uses AlphaBlend instead of the game's skid blend.
            if (!userPrimitives)
            {
                MelradexGame.Draw2D.Device.RasterizerState = RasterizerState.CullNone;
                MelradexGame.Draw2D.Device.DepthStencilState = DepthStencilState.Default;
                MelradexGame.Draw2D.Device.BlendState = BlendState.AlphaBlend;

                effect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
                effect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);

                effect.CurrentTechnique.Passes[0].Apply();
            }

            for (int i = 0; i < vertexBuffers.Length; i++)
            {
                if (vertexBufferIsSet[i])
                {
                    try
                    {
                        MelradexGame.Draw2D.Device.SetVertexBuffer(vertexBuffers[i]);
                        // A set buffer always holds a full array, so all of its 10900 triangles
                        // are drawn.
                        MelradexGame.Draw2D.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, vertices.Length / 3);
                    }
                    catch (Exception e)
                    {
                        Utils.DebugOut(e);
                        Utils.BreakDebugger();
                    }
                }
            }
        }

        public static void Add(Info info)
        {
            // Only the rear wheels (IDs 2 and 3) leave marks; each adds a quad of four corners
            // written as six vertices in two triangles.
            for (int i = 2; i < 4; i++)
            {
                var v0 = info.Vertex(i, 0);
                var v1 = info.Vertex(i, 1);
                var v2 = info.Vertex(i, 2);
                var v3 = info.Vertex(i, 3);

                var alphaCurrent = info.AlphaCurrent;
                var alphaPrevious = info.AlphaPrevious;

                // The two triangles share corners 1 and 2, so the quad spans from the newer
                // frame's edge (corners 0 and 1) to the older frame's edge (corners 2 and 3).
                NewTriangle(v0, v1, v2, alphaCurrent, alphaPrevious, true);
                NewTriangle(v1, v2, v3, alphaCurrent, alphaPrevious, false);

                // Since each quad is six vertices and the array length is a multiple of six,
                // freeIndex is 0 here exactly when the array has just been filled.
                if (freeIndex == 0 && primitiveCount > 0)
                {
                    // When this buffer already holds a generation, it is read out, the full array
                    // replaces it, and the older data is copied back into the array, where new
                    // marks overwrite it from index 0, so the oldest marks vanish a quad at a
                    // time. Example: at the third wrap, buffer 0 holds generation 1, receives
                    // generation 3, and the array goes back to generation 1.
                    var swap = vertexBufferIsSet[CurrentBuffer];
                    if (swap)
                        vertexBuffers[CurrentBuffer].GetData<VertexSkid>(verticesTempForSwap);
                    vertexBuffers[CurrentBuffer].SetData<VertexSkid>(vertices);
                    vertexBufferIsSet[CurrentBuffer] = true;
                    if (swap)// hack
                        verticesTempForSwap.CopyTo(vertices, 0);
                    // Alternates between the two buffers.
                    CurrentBuffer = (CurrentBuffer + 1) % vertexBuffers.Length;
                }
            }
        }

        static void NewTriangle(Vector3 V0, Vector3 V1, Vector3 V2, float AlphaCurrent, float AlphaPrevious,
            bool isFirstTriangle)
        {
            // AlphaPrevious goes to corners 0 and 1 and AlphaCurrent to corners 2 and 3, matching
            // the frames those corners are read from in Info.Vertex.
            NewVertex(V0, AlphaPrevious, isFirstTriangle);
            NewVertex(V1, isFirstTriangle ? AlphaPrevious : AlphaCurrent, !isFirstTriangle);
            NewVertex(V2, AlphaCurrent, isFirstTriangle);

            // The cap holds the count at the array's triangle capacity once writing wraps.
            if (primitiveCount < vertices.Length / 3)
                primitiveCount++;
        }

        static void NewVertex(Vector3 value, float Alpha, bool side)
        {
            ref VertexSkid v = ref vertices[freeIndex];
            v = new VertexSkid(value, Alpha);
            // Writing wraps around, so the oldest vertices in the array are replaced first.
            freeIndex = (freeIndex + 1) % vertices.Length;
        }

        static float PeriodRatio { get {
                var periodSeconds = 10f * 60;
                var time = (MelradexGame.gameTime.TotalGameTime.TotalSeconds - RaceLogic.Instance.RaceStartTime) / periodSeconds;
                return (float)time % 1f; } }

        #region Skidmarks Info class

        public class Info
        {

            Car car;

            const int WheelFrontLeft = 0;
            const int WheelFrontRight = 1;
            const int WheelRearLeft = 2;
            const int WheelRearRight = 3;
            /// <summary>
            /// Two frames are enough for one quad: the edge at the newest pose and the edge at the
            /// pose before it.
            /// </summary>
            private static readonly int nbFrames = 2;

            public struct Frame
            {
                public Vector3 Pos;
                public Vector3 Forward;
                public Vector3 RightDir;
                public Vector3 VeloOrtho;
                public float SkidRatio;

                public void Set(Vector3 pos, Vector3 forward, Vector3 right, Vector3 veloOrtho,
                    float skidRatio)
                {
                    Pos = pos;
                    Forward = forward;
                    RightDir = right;
                    VeloOrtho = veloOrtho;
                    SkidRatio = skidRatio;
                }
            }

            /// <summary>
            /// Slot the next Set writes; right after a write it points at the older of the two
            /// stored frames.
            /// </summary>
            int index;
            bool ready;

            Frame[] frames = new Frame[nbFrames];            

            float LenFrontAxis { get { return car.Specs.Offset_CenterModel_to_FrontAxisPivot; } }
            float HalfWheelWidth { get { return Car.DisplayData.WheelWidth / 2f; } }
            Vector2 LenLateral { get { return car.Specs.Offset_Lateral_Wheel; } }

            public bool Ready { get { return ready; } }
            public bool AnyFrameIsSet { get { return ready || index > 0; } }

            public Info(Car car)
            {
                this.car = car;
            }

            public void Reset()
            {
                index = 0;
                ready = false;
            }

            public void Set(Vector3 pos, Vector3 up, Vector3 forward, Vector3 right,
                Vector3 veloOrtho, float skidRatio)
            {
                // Non-skidding updates are dropped without touching the frames, so unless Reset is
                // called first, the next skid joins its quad to the last stored frame.
                if (skidRatio <= 0)
                    return;

                frames[index].Set(pos, forward, right, veloOrtho, skidRatio);
                // Ready turns true when the second frame is stored (written at index 1) and stays
                // true until Reset.
                if (!ready && index == nbFrames - 1)
                    ready = true;
                index = (index + 1) % nbFrames;
               
                if (ready)
                {
                    Add(this);
                }
            }

            public Vector3 Vertex(int wheelID, int vertexID)
            {
                // After Set, index % 2 is the older frame and (index + 1) % 2 the newer; adding 2
                // * nbFrames keeps the operand non-negative. Corners 0 and 1 read the newer frame,
                // corners 2 and 3 the older.
                Frame f = frames[(index - 2 - (vertexID < 2 ? 1 : 0) + 2 * nbFrames) % nbFrames];

                // Front wheels (IDs 0 and 1) sit LenFrontAxis ahead of the frame position and rear
                // wheels at it; even IDs go toward +RightDir, odd IDs toward -RightDir.
                float x = wheelID < 2 ? LenFrontAxis : 0; 
                float y = ((wheelID % 2 == 0 ? 1 : -1) * (wheelID < 2 ? LenLateral.X : LenLateral.Y)) / 1.05f;
                // Even corners lie on the +VeloOrtho side and odd corners on the -VeloOrtho side.
                // Example: wheel 2, corner 1, LenLateral.Y 1.05, half width 0.2, StockCar: y is 1,
                // and the offset is RightDir * 1.2 minus VeloOrtho * 0.2.
                int sign = vertexID % 2 == 0 ? 1 : -1; 

                // The ±HalfWheelWidth spread gives a
                // full-width strip. StockCar also pushes each mark outward by that half width, but
                // not when y is 0.
                return f.Pos + f.Forward * x + f.RightDir * ( y + ( MelradexGame.Id == MelradexGame.ID.StockCar ? HalfWheelWidth : 0 ) * Math.Sign(y) )  + f.VeloOrtho * HalfWheelWidth * sign;
            }

            /// <summary>
            /// Skid ratio of the older stored frame (index % 2), used for corners 2 and 3.
            /// </summary>
            public float AlphaCurrent { get { return frames[(index - 2 + nbFrames) % nbFrames].SkidRatio; } }

            /// <summary>
            /// Skid ratio of the newer stored frame ((index + 1) % 2), used for corners 0 and 1.
            /// </summary>
            public float AlphaPrevious { get { return frames[(index - 3 + 2 * nbFrames) % nbFrames].SkidRatio; } }
        }
        #endregion

        #region VertexSkid

        public struct VertexSkid : IVertexType
        {
            public Vector3 Position;
            public float Alpha;

            public VertexSkid(Vector3 position, float alpha)
            {
                Position = position;
                Alpha = alpha;
            }

            /// <summary>
            /// The alpha reaches the shader through the BlendWeight usage at offset 12, which gives
            /// the 16-byte stride.
            /// </summary>
            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                new VertexElement(0 /* offset */, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12 /* offset: Position * Vector3 bytes*/, VertexElementFormat.Single, VertexElementUsage.BlendWeight, 0));

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexSkid.VertexDeclaration; }
            }
        }
        #endregion
    }
}
