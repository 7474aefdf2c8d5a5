/*
 * Loads and draws the static scenery shared by race and garage: a cloud mesh and sky texture
 * always, and, when racing is active, stands, floor, infield props, the start arch and the
 * per-track road data handed to RoadTrack. LoadContent must run first, because it fills the static
 * model fields, configures RoadTrack and creates the instance that the draw methods run on. Every
 * draw goes through the shared overrideEffect with overrideEffectTechnique. The infield and cloud
 * paths set its LightDirection parameter before each group of meshes. Placement data comes from
 * RoadTrack.Instance, so the draws follow whichever track is current there.
 */
#region Using Statements

using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Melradex.Racing
{
    /// <summary>
    /// Used by both race and garage
    /// </summary>
    public class EnvironmentObjects
    {
        /// <summary>
        /// indexInfieldBoneSkip is only created in LoadContent when IsThereActuallyRacing holds,
        /// and DrawInFieldObjects reads it.
        /// </summary>
        public static Model gradin, floor; static List<int> indexInfieldBoneSkip;
        /// <summary>
        /// Meshes taken out of the start arch model; both are placed with
        /// RoadTrack.Instance.StartArchTransform in DrawInFieldObjects.
        /// </summary>
        private static ModelMesh startArchFloor, startArchEnseigne;
        private static ModelMesh cloud;
        /// <summary>
        /// Infield props; each mesh is positioned by the bone with the same index in
        /// RoadTrack.Instance.infield, on top of its own parent bone.
        /// </summary>
        private static Model infieldObjects;

        /// <summary>
        /// Shared effect for every draw in this class; DrawInFieldObjects and DrawClouds overwrite
        /// its LightDirection parameter before drawing.
        /// </summary>
        public static Effect overrideEffect = null;
        public static string overrideEffectTechnique = "";

        public static Texture2D TextureSky;
        
        public static EnvironmentObjects Instance = null;

        /// <summary>
        /// Number of infield meshes that passed the skip list and the frustum test during the last
        /// DrawInFieldObjects call.
        /// </summary>
        public static int InFieldDrawnCount = 0;

        /// <summary>
        /// defaultTransform turns models -90 degrees about X; floorTransform applies that turn
        /// first and then scales by 20.
        /// </summary>
        public static readonly Matrix
            defaultTransform = Matrix.CreateRotationX(MathHelper.PiOver2 * -1),
            floorTransform = defaultTransform * Matrix.CreateScale(20);

        public static void LoadContent()
        {
            cloud = MelradexGame.ContentManager.Load<Model>(RacingGame.PathModelsEnv + "cloud").Meshes["CLOUD"];

            TextureSky = MelradexGame.ContentManager.Load<Texture2D>(MelradexGame.PathTextures + "sky");

            // Everything below is needed only by the race-track draws; without racing, only the
            // cloud, the sky and Instance get set.
            if (RacingGame.IsThereActuallyRacing)
            {
                #region Gradin

                gradin = MelradexGame.ContentManager.Load<Model>(RacingGame.PathModelsEnv + "gradin");

                floor = MelradexGame.ContentManager.Load<Model>(RacingGame.PathModelsEnv + "floor");
                Drawing3D_V2.ChangeEffectUsedByModel(floor, overrideEffect);

                #endregion

                #region Load Infield objs

                infieldObjects = MelradexGame.ContentManager.Load<Model>(RacingGame.PathModelsEnv + "infield");
                // Bone indices of infield meshes whose name contains SKIP, collected once here so
                // DrawInFieldObjects can leave them out every frame.
                indexInfieldBoneSkip = new List<int>();
                foreach (var infieldMesh in infieldObjects.Meshes)
                    if (infieldMesh.Name.Contains("SKIP"))
                        indexInfieldBoneSkip.Add(infieldMesh.ParentBone.Index);

                #endregion

                #region Load Start Arch

                var startArch = MelradexGame.ContentManager.Load<Model>(RacingGame.PathModelsEnv + "startArch");
                startArchFloor = startArch.Meshes["FLOORTEX"];
                startArchEnseigne = startArch.Meshes["ENSEIGNE"];

                #endregion

                #region Load track

                // Each index in TrackDataIndexes yields a pair, track{index} and
                // infieldPlacements{index}, stored at the same list position so instance i matches
                // placements i.
                var instances = new List<MelradexDataTypes.Track>(GameSpecifics.Data.TrackDataIndexes.Count);
                var instancesInfieldPlacements = new List<MelradexDataTypes.ModelTransformsOnly>(GameSpecifics.Data.TrackDataIndexes.Count);

                foreach (int index in GameSpecifics.Data.TrackDataIndexes)
                {
                    instances.Add(MelradexGame.ContentManager.Load<MelradexDataTypes.Track>(RacingGame.PathModelsEnv + GameSpecifics.Data.TrackDataDirectory + "/" + "track" + index.ToString()));
                    instancesInfieldPlacements.Add(MelradexGame.ContentManager.Load<MelradexDataTypes.ModelTransformsOnly>(RacingGame.PathModelsEnv + GameSpecifics.Data.TrackDataDirectory + "/" + "infieldPlacements" + index.ToString()));
                }

                //We need to use BoundingBoxes class, custom model load, floor and track must me transformed using the same values
                var startArchFloorBB = ((MelradexDataTypes.BoundingBoxes)startArch.Meshes["FLOORTEX"].Tag).BBoxOriginal;
                // The stand width along X, stretched by GradinLengthFactor as DrawGradins does,
                // goes to RoadTrack together with the top of the start arch floor (Max.Y), so the
                // road is laid out against the same model sizes used when drawing.
                var bboxGradin = ((MelradexDataTypes.BoundingBoxes)gradin.Meshes[0].Tag).BBoxOriginal;
                
                RoadTrack.LoadContent(
                    instances, 
                    MelradexGame.ContentManager.Load<Texture2D>(MelradexGame.PathTextures + GameSpecifics.Data.RoadTexture), 
                    0.05f
                  , 0.01f
                  , startArchFloorBB.Max.Y
                  , (bboxGradin.Max.X - bboxGradin.Min.X) * GameSpecifics.Data.GradinLengthFactor
                  , new Vector2(0.93066406f, 0.048828125f)
                  , new Vector2(0.25097656f, 0.14648438f)
                  , overrideEffect
                  , RacingGame.TechniqueLambert);
                
                // One RoadTrack per loaded track, numbered by list position; SwitchCurrent(0) then
                // makes the first one current.
                for (int i = 0; i < instances.Count; i++)
                    new RoadTrack(i, instances[i], instancesInfieldPlacements[i], false);

                RoadTrack.SwitchCurrent(0);

                #endregion
            }

            // The constructor stores itself in Instance, so a later LoadContent call replaces it.
            new EnvironmentObjects();
        }

        public EnvironmentObjects()
        {
            Instance = this;
        }

        public void Draw_NoEdges()
        {
            // Floor meshes draw with their own first effect, which LoadContent passed through
            // ChangeEffectUsedByModel with overrideEffect.
            foreach (var mesh in floor.Meshes)
                 Drawing3D_V2.DrawModelMesh_CustomEffect(mesh.Effects[0], mesh, floorTransform, overrideEffectTechnique);
        }

        public void DrawGradins()
        {
            Matrix transform;
            ModelMesh gradinMesh;

            // Each Vector4 holds a stand position in X, Y and Z and its yaw in radians in W; only
            // the first mesh of the stand model is drawn.
            foreach (Vector4 gradinPositionRotation in RoadTrack.Instance.GradinPositionsRotations)
            {
                gradinMesh = gradin.Meshes[0];

                // Order matters: base turn, stretch along X by GradinLengthFactor, yaw, then move
                // into place.
                transform =
                    defaultTransform
                        * Matrix.CreateScale(GameSpecifics.Data.GradinLengthFactor,1,1)
                  * Matrix.CreateRotationY(gradinPositionRotation.W)
                  * Matrix.CreateTranslation(new Vector3(gradinPositionRotation.X, gradinPositionRotation.Y, gradinPositionRotation.Z));

                Utils.BoundingBoxTransformed(((MelradexDataTypes.BoundingBoxes)gradinMesh.Tag).BBoxTransformed, transform);

                if (gradinMesh.Name.Contains("SKIP"))
                    continue;

                Drawing3D_V2.DrawModelMesh_CustomEffect(overrideEffect, gradinMesh, transform, overrideEffectTechnique);
            }
        }

        public void DrawInFieldObjects()
        {
            // Light comes from the negated garage or results car position while those screens
            // show, otherwise from the focused car's current position, normalized in every case.
            overrideEffect.Parameters["LightDirection"].SetValue(
                Vector3.Normalize(
                (RaceLogic.Instance.ShowingGarageOrPaintShop
                    ? Car.PlayerCar0.GarageTransform.Translation * -1
                    : RaceLogic.Instance.ShowingResults ? Car.PlayerCar0.ShowingResultsTransform.Translation * -1 : Car.DisplayData.CurrentDraw.Positions[Car.FocusOfCameraCar.ID])
                ));

            InFieldDrawnCount = 0;
            foreach (var mesh in infieldObjects.Meshes)
            {
                // Infield meshes are turned +90 degrees about X, then placed by the infield bone
                // at the same index; DrawInField also applies the mesh's own parent bone transform
                // first.
                var transform = Matrix.CreateRotationX(MathHelper.PiOver2) * RoadTrack.Instance.infield.BoneTransforms[mesh.ParentBone.Index];

                var bboxTransformed = Utils.BoundingBoxTransformed(((MelradexDataTypes.BoundingBoxes)mesh.Tag).BBoxTransformed, transform);

                var frustum = QuakeCam.Enabled ? QuakeCam.Instance.Frustum : Car.DisplayData.CurrentDraw.CamInfo.Frustum;

                // A mesh is skipped when it was flagged SKIP at load, when no frustum is
                // available, or when its transformed box lies fully outside the frustum of
                // QuakeCam (if enabled) or of the race camera.
                if (indexInfieldBoneSkip.Contains(mesh.ParentBone.Index)
                    ||
                    frustum == null
                    ||
                    frustum.Contains(bboxTransformed) == ContainmentType.Disjoint)
                    continue;

                DrawInField(mesh, transform);
                InFieldDrawnCount++;
            }

            //Draw the  start arch
            overrideEffect.Parameters["LightDirection"].SetValue(RoadTrack.Instance.StartArchTransform.Up);
            // The start arch floor is lit along its Up vector and its sign along its Backward
            // vector.
            DrawInField(startArchFloor, RoadTrack.Instance.StartArchTransform);

            overrideEffect.Parameters["LightDirection"].SetValue(RoadTrack.Instance.StartArchTransform.Backward);
            DrawInField(startArchEnseigne, RoadTrack.Instance.StartArchTransform);
        }
        
        public void DrawClouds()
        {
            // Fixed light from above, tilted slightly forward: normalize(0, -1, -0.25).
            overrideEffect.Parameters["LightDirection"].SetValue(Vector3.Normalize(Vector3.Forward * 0.25f + Vector3.Down));

            // Games other than the monster truck draw a single cloud 50 units up and stop here.
            if (MelradexGame.Id != MelradexGame.ID.Racing3MonsterTruck)
            {
                DrawInField(cloud, Matrix.CreateTranslation(Vector3.Up * 50));
                return;
            }

            if (RaceLogic.Instance.ShowingGarageOrPaintShop)
            {
                // Garage view: six clouds 60 units up at MoveInCircle fractions 0, 1/6 through
                // 5/6, each offset scaled by 250 on X and Z.
                for (int i = 0; i < 6; i++)
                {
                    Vector2 cloudOffset = Utils.MoveInCircle(i / 6f) * 250;

                    DrawInField(cloud, Matrix.CreateTranslation(Vector3.Up * 60 + Vector3.UnitX * cloudOffset.X + Vector3.UnitZ * cloudOffset.Y));
                }
                return;
            }

            const int planeSeparation = 375;

            // Base cloud pose: a quarter turn about Y and a scale, then lifted 100 above the
            // camera and shifted 300 toward -X.
            Matrix cloudTransform =
                Matrix.CreateRotationY(MathHelper.PiOver2)
                * Matrix.CreateScale(1.5f)
                * 3f
                * Matrix.CreateTranslation(
                        Vector3.Up * (MelradexGame.Instance.Camera.Pos.Y + 100)
                      + Vector3.Left * 300);

            // Truncation splits the truck's Z into 375-unit slots. For Z = 1000, i0 = 2 and the
            // five clouds sit at Z = -187.5, 187.5, 562.5, 937.5 and 1312.5, so the row moves one
            // slot when the truck crosses a slot boundary. The cast truncates toward zero, so Z =
            // -100 and Z = 100 both give i0 = 0.
            int i0 = (int)(Monster.Car.Instance.Position3D.Z / planeSeparation);

            // Constant half-slot shift that puts each cloud midway between two slot boundaries.
            float progressBetween = -0.5f;

            DrawInField(cloud, cloudTransform * Matrix.CreateTranslation(-Vector3.Forward * ((i0 - 2 + progressBetween) * planeSeparation)));
            DrawInField(cloud, cloudTransform * Matrix.CreateTranslation(-Vector3.Forward * ((i0 - 1 + progressBetween) * planeSeparation)));
            DrawInField(cloud, cloudTransform * Matrix.CreateTranslation(-Vector3.Forward * ((i0 + progressBetween) * planeSeparation)));
            DrawInField(cloud, cloudTransform * Matrix.CreateTranslation(-Vector3.Forward * ((i0 + 1 + progressBetween) * planeSeparation)));
            DrawInField(cloud, cloudTransform * Matrix.CreateTranslation(-Vector3.Forward * ((i0 + 2 + progressBetween) * planeSeparation)));
        }

        private void DrawInField(ModelMesh mesh, Matrix transform)
        {
            // The mesh's parent bone transform comes first, so each mesh keeps its offset within
            // its model before being placed.
            Drawing3D_V2.DrawModelMesh_CustomEffect(overrideEffect, mesh, mesh.ParentBone.Transform * transform, overrideEffectTechnique);
        }
    }
}
