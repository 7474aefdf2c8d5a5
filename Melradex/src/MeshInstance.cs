/*
 * Draws many copies of one single-part model mesh per frame, using hardware instancing or a
 * per-matrix fallback. Callers reset the queue with StartFrame, queue world matrices with AddCall,
 * then call Draw. Draw uploads the queued matrices into a per-instance vertex stream and issues
 * one instanced draw per effect pass. DrawNoHWInstancing instead sets each matrix as World and
 * draws the mesh once per matrix. The mesh part's effect is shared state: technique, camera
 * matrices, texture and optional light overrides are written into it before drawing, and light
 * overrides are put back afterwards.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;


namespace Melradex
{
    public class MeshInstance
    {
        /// <summary>
        /// Running total of primitives submitted by every instance's Draw; it only grows here. For
        /// example, 50 instances of a 200-triangle part over one pass add 10,000.
        /// </summary>
        public static int PrimitiveCount = 0;

        /// <summary>
        /// Per-instance layout for stream 1: four Vector4 elements at 16-byte steps make up one
        /// 64-byte Matrix. This lets the Matrix array be uploaded directly as vertices and exposed
        /// to the shader as BlendWeight usages 0 to 3.
        /// </summary>
        static readonly VertexDeclaration InstanceVertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
            new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
            new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
            new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3)
        );

        /// <summary>
        /// Matrices queued since the last StartFrame; only the first transformCount entries are
        /// valid, and the array length fixes the instance capacity.
        /// </summary>
        private Matrix[] transforms;
        public Matrix[] Transforms { get { return transforms; } }
        private int transformCount;
        public int TransformCount { get { return transformCount; } }
        public readonly int meshPolyCount;


        DynamicVertexBuffer TransformsAsVertices;
        public ModelMesh mesh;
        public Texture2D OriginalTexture;
        /// <summary>
        /// Writes straight into the shared effect's Texture parameter, so the change stays for
        /// later draws of this mesh until OriginalTexture is put back, which DrawNoHWInstancing
        /// does when asked.
        /// </summary>
        public Texture2D OverrideTexture { set { this.mesh.MeshParts[0].Effect.Parameters["Texture"].SetValue(value); } }
        

        /// <summary>
        /// Throws for meshes with more than one part, since every method here reads only
        /// MeshParts[0]. The instance buffer is sized to maxTransformCount, and the effect's
        /// texture at this moment is kept as OriginalTexture.
        /// </summary>
        public MeshInstance(ModelMesh mesh, int maxTransformCount)
        {
            if (mesh.MeshParts.Count > 1)
            {
                throw new Exception("Mesh has multiple meshParts : not supported");
            }
            this.mesh = mesh;
            if (TransformsAsVertices == null || TransformsAsVertices.VertexCount < maxTransformCount)
            {
                TransformsAsVertices = new DynamicVertexBuffer(MelradexGame.Draw2D.Device, InstanceVertexDeclaration, maxTransformCount,
                    BufferUsage.WriteOnly);
            }
            transforms = new Matrix[maxTransformCount];
            OriginalTexture = this.mesh.MeshParts[0].Effect.Parameters["Texture"].GetValueTexture2D();
            transformCount = 0;
            meshPolyCount = this.mesh.MeshParts[0].PrimitiveCount;
        }

        /// <summary>
        /// Must run before each frame's AddCall calls; only the count is reset, not the stored
        /// matrices.
        /// </summary>
        public void StartFrame()
        {
            transformCount = 0;
        }
        public void AddCall(Matrix transform)
        {
            AddCall(transform, false);
        }

        public void AddCall(Matrix transform, bool breakDebuggerIfFull)
        {
            // When full, the count is stepped back to Length - 1, so each further call overwrites
            // the last slot. With 100 slots at most 100 instances are drawn, and the newest call
            // wins that last slot. Throws when maxTransformCount is zero.
            if (transformCount >= transforms.Length)
            {
                transformCount = transforms.Length - 1;
            }

            transforms[transformCount++] = transform;
        }

        public void Draw(string techniqueName)
        {
            Draw(techniqueName, false, Vector3.Zero);
        }
        public void Draw(string techniqueName, bool changeLight, Vector3 newLight)
        {
            Draw(techniqueName, changeLight, newLight, false, Vector3.Zero, MelradexGame.Instance.Camera.View, MelradexGame.Instance.Camera.Proj);
        }
        public void Draw(string techniqueName, Matrix view, Matrix proj)
        {
            Draw(techniqueName, false, Vector3.Zero, false, Vector3.Zero, view, proj);
        }
        /// <summary>
        /// Returns without touching the device when nothing was queued. Otherwise the queued
        /// matrices replace the buffer contents (Discard), the mesh vertices go on stream 0 and the
        /// instance buffer on stream 1 with frequency 1, so each matrix advances once per drawn
        /// copy. World is identity because placement comes from the instance stream. The technique
        /// used is techniqueName plus the HWInstancing suffix, which must exist in the effect.
        /// </summary>
        public void Draw(string techniqueName, bool changeLightDir, Vector3 lightDirection, bool changeLightAmbient, Vector3 lightAmbient, Matrix view, Matrix proj)
        {
            if (transformCount == 0) return;
            
            TransformsAsVertices.SetData(transforms, 0, transformCount, SetDataOptions.Discard);

            


            ModelMeshPart meshPart = mesh.MeshParts[0];
            MelradexGame.Draw2D.Device.SetVertexBuffers(
            new VertexBufferBinding(meshPart.VertexBuffer, meshPart.VertexOffset, 0),
            new VertexBufferBinding(TransformsAsVertices, 0, 1)
);

            MelradexGame.Draw2D.Device.Indices = meshPart.IndexBuffer;
            
            Effect effect = meshPart.Effect;
            
            effect.CurrentTechnique = effect.Techniques[techniqueName + "HWInstancing"];
            effect.Parameters["World"].SetValue(Matrix.Identity);
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(proj);
            
            // Old light values are read only when an override is requested, then written back
            // after all passes so later draws of this shared effect see the original lighting.
            Vector3 originalLightDir = changeLightDir ?
                effect.Parameters["LightDirection"].GetValueVector3() : Vector3.Zero;
            if (changeLightDir) effect.Parameters["LightDirection"].SetValue(lightDirection);
            Vector3 originalLightAmbient = changeLightAmbient ?
                effect.Parameters["AmbientLight"].GetValueVector3() : Vector3.Zero;
            if (changeLightAmbient) effect.Parameters["AmbientLight"].SetValue(lightAmbient);

            

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                int partPrimitiveCount = meshPart.PrimitiveCount;
                // One call draws transformCount copies of the part's triangle list.
                MelradexGame.Draw2D.Device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex, partPrimitiveCount, transformCount);
                
                PrimitiveCount += transformCount * partPrimitiveCount;
            }
            if (changeLightDir) effect.Parameters["LightDirection"].SetValue(originalLightDir);
            if (changeLightAmbient) effect.Parameters["AmbientLight"].SetValue(originalLightAmbient);
            

        }

        /// <summary>
        /// Fallback path: uses techniqueName as given, the current camera view and projection, and
        /// the count queued this frame. It issues one mesh draw per matrix per pass, so 20 matrices
        /// with a two-pass technique give 40 draws.
        /// </summary>
        public void DrawNoHWInstancing(string techniqueName, bool restoreOriginalTexture)
        {
            ModelMeshPart meshPart = mesh.MeshParts[0];
            Effect effect = meshPart.Effect;
            effect.CurrentTechnique = effect.Techniques[techniqueName];
            effect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
            effect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);
            if (restoreOriginalTexture)
            {
                effect.Parameters["Texture"].SetValue(OriginalTexture);
            }
            // One draw call per matrix added this frame.
            for (int i = 0; i < transformCount; i++)
            {
                effect.Parameters["World"].SetValue(transforms[i]);
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                
                    pass.Apply();
                    mesh.Draw();
                }

            }


        }
    }
}
