/*
 * Draws the monster-truck 3D scene for one of two passes: a colour pass using the toon and Lambert
 * techniques, or a normal-depth pass where both technique slots hold the normal-depth technique.
 * Clouds go first, then the device is switched to opaque blending and default depth before the
 * level collision mesh, the car and the environment are drawn in that order. Debug geometry is
 * added only in the colour pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Melradex;

namespace Melradex.Racing.Monster
{
    /// <summary>
    /// Drawing helpers
    /// </summary>
    public class Draw
    {
        public static int PrimitiveCount;

        /// <summary>
        /// Draw 3D scene
        /// </summary>
        public static void Draw3DItems_EdgeDetect_MonsterTruck(bool isColorPass)
        {
            // choose shater
            string techniqueName = isColorPass ? RacingGame.TechniqueToon : RacingGame.TechniqueNormalDepth;
            string techniqueNameLambert = isColorPass ? RacingGame.TechniqueLambert : RacingGame.TechniqueNormalDepth;

            // Objects drawn through the shared override effect take their colours from the car
            // palette texture and use the technique chosen above.
            EnvironmentObjects.overrideEffect.Parameters["Texture"].SetValue(Car.Palette);
            EnvironmentObjects.overrideEffectTechnique = techniqueName;

            EnvironmentObjects.Instance.DrawClouds();

            // Set after the clouds, so the solid geometry that follows is opaque and depth-tested
            // whatever state the cloud drawing left behind.
            MelradexGame.Draw2D.Device.BlendState = BlendState.Opaque;
            MelradexGame.Draw2D.Device.DepthStencilState = DepthStencilState.Default;

            DrawCollisionObjects(isColorPass, techniqueName, techniqueNameLambert);

            Car.Instance.Draw(isColorPass);

            Environment.DrawEnvironment(isColorPass, techniqueName);

            if (isColorPass)
                Debug.Draw3D();
        }

        private static void DrawCollisionObjects(bool isColorPass, string techniqueName, string shadingTechniqueLambert)
        {
            // Culling is off so collision triangles show from both sides, whatever their winding.
            MelradexGame.Draw2D.Device.RasterizerState = RasterizerState.CullNone;

            // have to be drawn with overrideEffect until lite version is ready
            Effect effect = EnvironmentObjects.overrideEffect;
            effect.CurrentTechnique = effect.Techniques[shadingTechniqueLambert];
            // Identity world matrix: the level vertex buffer already holds world-space positions.
            effect.Parameters["World"].SetValue(Matrix.Identity);
            effect.Parameters["LightDirection"].SetValue(GameSpecifics.Data.LightDir);
            // Ambient 0.3 and diffuse 0.7 add up to 1 per channel, so a face lit head-on reaches
            // full brightness.
            Vector3 AmbientLight = Vector3.One * .3f;
            effect.Parameters["AmbientLight"].SetValue(AmbientLight);
            effect.Parameters["DiffuseLight"].SetValue(Vector3.One - AmbientLight);
            effect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
            effect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                MelradexGame.Draw2D.Device.SetVertexBuffer(Level.VertexBuffer);
                // Draws Level.PrimitiveCount triangles from vertex 0, three vertices per triangle.
                MelradexGame.Draw2D.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, Level.PrimitiveCount);
            }
        }
    }
}
