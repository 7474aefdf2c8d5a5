/*
 * Loads the shared scenery (picket fences, palm trees, two grass sizes, the start/end arch and a
 * particle mesh) into instanced meshes and particle systems, then draws them each frame.
 * LoadContent must run before SetEndPos, which reads the arch model, and before DrawEnvironment.
 * SetEndPos places the arch and its culling box. DrawEnvironment fills the instance lists from
 * garage trees or from frustum-visible level collision objects, mirrors side-edge scenery, then
 * draws fences, trees, grass, the ghost replay and particles. All state is static and shared
 * across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelradexDataTypes;
using MonsterDataTypes;

namespace Melradex.Racing.Monster
{
    /// <summary>
    /// The 3D aspects of the game - the environment
    /// </summary>
    public class Environment
    {
        private static MeshInstance FencesColor;
        private static MeshInstance FencesOutline;
        private static MeshInstance Trees;
        private static MeshInstance GrassBig;
        private static MeshInstance GrassSmall;
        public static BoundingBox FenceBox;
        public static BoundingBox TreeBox;
        public static BoundingBox GrassBigBox;
        public static BoundingBox GrassSmallBox;
        public static Particles EngineSmoke;
        public static Particles Dirt;

        public static Matrix EndPosTransform;
        public static BoundingBox EndPosBBox;
        private static Model StartArch;

        public static void LoadContent()
        {
            Model tempMdl = Drawing3D_V2.LoadModelWithEffect("Models/Environment/picketFence", EnvironmentObjects.overrideEffect);
            FencesColor = new MeshInstance(tempMdl.Meshes["COLOR"], 3000);
            FencesOutline = new MeshInstance(tempMdl.Meshes["OUTLINE"], 3000);
            FenceBox = ((BoundingBoxes)tempMdl.Meshes["COLOR"].Tag).BBoxTransformed;

            StartArch = Drawing3D_V2.LoadModelWithEffect("Models/Environment/endArch", EnvironmentObjects.overrideEffect);

            Model plmMdl = Drawing3D_V2.LoadModelWithEffect("Models/Environment/envPalmTree", EnvironmentObjects.overrideEffect);
            var mesh = plmMdl.Meshes[0];
            TreeBox = ((BoundingBoxes)mesh.Tag).BBoxTransformed;
            Trees = new MeshInstance(mesh, 100);

            tempMdl = Drawing3D_V2.LoadModelWithEffect("Models/Environment/envGrass", EnvironmentObjects.overrideEffect);
            GrassBigBox = ((BoundingBoxes)tempMdl.Meshes["BIG"].Tag).BBoxTransformed;
            GrassBig = new MeshInstance(tempMdl.Meshes["BIG"], 300);
            GrassSmallBox = ((BoundingBoxes)tempMdl.Meshes["SMALL"].Tag).BBoxTransformed;
            GrassSmall = new MeshInstance(tempMdl.Meshes["SMALL"], 200);

            Model particleMdl = Drawing3D_V2.LoadModelWithEffect("Models/Environment/particle", EnvironmentObjects.overrideEffect);
            mesh = particleMdl.Meshes[0];
            // Both particle systems share the one mesh from the particle model; smoke is black at
            // 0.1 alpha and dirt is opaque brown.
            EngineSmoke = new Particles(mesh, 230, new Color(new Vector4(0, 0, 0, 0.1f)), 0.2f, true, 3f);
            Dirt = new Particles(mesh, 200, new Color(183, 73, 0), 0.2f, false, 0.5f);
        }

        //This reassigns all the starting lines and that.
        public static void SetEndPos(Vector2 endPos)
        {
            // Scales by 8.65 first, then translates to endPos lifted 0.01 on Y. For a corner at
            // (1,0,1) and endPos mapped to (10,0,20), the result is (18.65,0.01,28.65).
            EndPosTransform = Matrix.CreateScale(8.65f) * Matrix.CreateTranslation(CollObject.Convert3D(endPos) + Vector3.UnitY * 0.01f);

            var bBox = ((BoundingBoxes)StartArch.Meshes["ENSEIGNE"].Tag).BBoxTransformed;
            // Only the ENSEIGNE mesh box is used to cull the whole arch. Transforming just Min and
            // Max works because the matrix is a positive uniform scale plus a translation, which
            // keeps Min below Max on every axis.
            EndPosBBox = new BoundingBox(Vector3.Transform(bBox.Min, EndPosTransform), Vector3.Transform(bBox.Max, EndPosTransform));
        }

        public static void DrawDebugFloor(bool isColorPass, String techniquename)
        {
        }

        private static List<Matrix> FencesTransforms = new List<Matrix>();

        public static void DrawEnvironment(bool isColorPass, String techniqueName)
        {
            // In the garage or paint shop, the instance lists restart only on the colour pass,
            // while garage trees are appended on every call, whatever the pass.
            if (RaceLogic.Instance.ShowingGarageOrPaintShop)
            {
                if (isColorPass)
                {
                    FencesColor.StartFrame();
                    FencesOutline.StartFrame();
                    Trees.StartFrame();
                    GrassBig.StartFrame();
                    GrassSmall.StartFrame();
                }
                foreach (Matrix m in Level.GarageTrees)
                    Trees.AddCall(m);
            }
            else if (MelradexGame.UpdateGameplay && (!isColorPass))
            {
                // During gameplay, transforms are gathered only on the non-colour pass. The colour
                // pass adds nothing and draws what this collection left in the instances.
                FencesColor.StartFrame();
                FencesOutline.StartFrame();
                Trees.StartFrame();
                GrassBig.StartFrame();
                GrassSmall.StartFrame();

                // Culling and collection are skipped when the custom frustum is null or its top
                // plane distance is NaN, so no instances are added on this pass.
                if ((MelradexGame.Instance.Camera.CustomFrustum != null) && (!float.IsNaN(MelradexGame.Instance.Camera.CustomFrustum.Top.D)))
                {
                    foreach (var collO in Level.CollObjects)
                    {
                        if (MelradexGame.Instance.Camera.CustomFrustum.Contains(collO.BiggestBoundingBox) != ContainmentType.Disjoint)
                        {
                            foreach (var m in collO.TreeTransforms)
                                Trees.AddCall(m);

                            foreach (var m in collO.GrassBigTransforms)
                            {
                                GrassBig.AddCall(m);
                                // Each big grass transform is drawn twice: once as given and once
                                // shifted 29.19875 units along Vector3.Right.
                                GrassBig.AddCall(m * Matrix.CreateTranslation(Vector3.Right * 29.19875f));
                            }

                            foreach (var m in collO.GrassSmallTransforms)
                                GrassSmall.AddCall(m);
                        }

                        if (MelradexGame.Instance.Camera.CustomFrustum.Contains(collO.FenceBox) != ContainmentType.Disjoint)
                        {
                            foreach (var m in collO.FenceTransforms)
                            {
                                FencesColor.AddCall(m);
                                FencesOutline.AddCall(m);
                                // LEFT and RIGHT edges get a mirrored copy of each fence on the
                                // far side.
                                if ((collO.type == LevelData.Edge.Type.LEFT) || (collO.type == LevelData.Edge.Type.RIGHT))
                                {
                                    FencesColor.AddCall(DuplicateOnOtherSide(m));
                                    // Reuses the transform just added to FencesColor, so the
                                    // outline copy matches the mirrored colour copy without
                                    // computing it again.
                                    FencesOutline.AddCall(FencesColor.Transforms[FencesColor.TransformCount - 1]);
                                }
                            }

                            // For side edges whose fence box is visible, each big grass transform
                            // adds four instances (original, mirror, shifted, mirror of shifted)
                            // and each small one adds two. These come on top of any instances
                            // added above when BiggestBoundingBox was visible.
                            if ((collO.type == LevelData.Edge.Type.LEFT) || (collO.type == LevelData.Edge.Type.RIGHT))
                            {
                                foreach (var m in collO.GrassBigTransforms)
                                {
                                    GrassBig.AddCall(m);
                                    GrassBig.AddCall(DuplicateOnOtherSide(m));
                                    GrassBig.AddCall(m * Matrix.CreateTranslation(Vector3.Right * 29.19875f));
                                    GrassBig.AddCall(DuplicateOnOtherSide(GrassBig.Transforms[GrassBig.TransformCount - 1]));
                                }

                                foreach (var m in collO.GrassSmallTransforms)
                                {
                                    GrassSmall.AddCall(m);
                                    GrassSmall.AddCall(DuplicateOnOtherSide(m));
                                }
                            }
                        }
                    }
                }
            }

            if (!RaceLogic.Instance.ShowingGarageOrPaintShop)
            {
                if (MelradexGame.Instance.Camera.CustomFrustum.Contains(EndPosBBox) != ContainmentType.Disjoint)
                {
                    // The arch is drawn mesh by mesh rather than instanced, and only outside the
                    // garage when EndPosBBox touches the frustum.
                    foreach (var modelMesh in StartArch.Meshes)
                        Drawing3D_V2.DrawModelMesh_NormalEffect(modelMesh, EnvironmentObjects.defaultTransform * EndPosTransform, techniqueName);
                }
            }

            // Fences are drawn with a fixed Vector3.Right direction, while trees and grass take
            // the game's light direction.
            Vector3 toPlayer = Vector3.Right;

            ((isColorPass) ? FencesColor : FencesOutline).Draw(techniqueName, true, toPlayer);
            Trees.Draw(techniqueName, true, GameSpecifics.Data.LightDir);
            GrassBig.Draw(techniqueName, true, GameSpecifics.Data.LightDir);
            GrassSmall.Draw(techniqueName, true, GameSpecifics.Data.LightDir);

            GhostReplay.DrawRecord(isColorPass, techniqueName);

            if (!RaceLogic.Instance.ShowingGarageOrPaintShop)
            {
                if (isColorPass)
                {
                    // Smoke is drawn with alpha blending, then the device is left in additive
                    // mode, which Dirt uses on the colour pass. On other passes the blend state is
                    // not touched here.
                    MelradexGame.Draw2D.Device.BlendState = BlendState.AlphaBlend;
                    EngineSmoke.Draw(isColorPass, techniqueName);
                    MelradexGame.Draw2D.Device.BlendState = BlendState.Additive;
                }
                Dirt.Draw(isColorPass, techniqueName);

            }
        }

        public static Matrix DuplicateOnOtherSide(Matrix transform)
        {
            // Post-multiplies by the matrix MyMath.MatrixRotationAxisCenter builds from the
            // transform's own position, the Left axis and Pi. The copy is therefore turned half a
            // turn about that axis through the original's position.
            return transform * MyMath.MatrixRotationAxisCenter(transform.Translation, Vector3.Left, MathHelper.Pi);
        }
    }
}
