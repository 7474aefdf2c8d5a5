/*
 * Looks up named meshes and bone indices in a car model so other code can reach the rear lights,
 * trim, wheels and unsuspended parts directly. The constructor only calls Reset, which can be
 * called again to rebind to another model and instance. Rear lights and the unsuspended mesh are
 * optional and flagged, while the trim and wheel parts must exist.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing
{
    /// <summary>
    /// bones contains the SPECIFIC bones for EACH CAR, so there are hardcoded references to them
    /// </summary>
    public class CarBones
    {
        public ModelMesh meshLightsRear, meshGarniture, meshGarnitureLowPoly;
        public ModelMesh meshFLWheel, meshFRWheel, meshRRWheel, meshRLWheel;
        public ModelMesh meshNotSuspended;
        /// <summary>
        /// Filled in the order FL, FR, RL, RR, which differs from the order in which the wheel
        /// fields are declared.
        /// </summary>
        public List<ModelMesh> meshesWheel;
        public int boneRearLeftWheel, boneRearRightWheel, boneFRWheel, boneFLWheel;

        public static readonly string NameMainBody = "MAINBODY";
        public static readonly string NameMainLowPoly = "MAINBODYLOWPOLY";
        public static readonly string NameLightsRear = "LIGHTS_REAR";
        public static readonly string NameRearLeftWheel = "RLWHEEL";
        public static readonly string NameRearRightWheel = "RRWHEEL";
        public static readonly string NameFrontRightWheel = "FRWHEEL";
        public static readonly string NameFrontLeftWheel = "FLWHEEL";
        /// <summary>
        /// Holds the same string as NameRearLeftWheel.
        /// </summary>
        public static readonly string NameRearWheel = "RLWHEEL";
        public static readonly string NameGarniture = "MISC";
        public static readonly string NameGarnitureLowPoly = "MISCLOWPOLY";
        public static readonly string NameShadow = "SHADOW";
        public static readonly string NameDoors = "DOORS";
        public static readonly string NameTop = "TOP";
        public static readonly string NameHood = "HOOD";
        public static readonly string NameNotSuspended = "NOTSUSPENDED";

        /// <summary>
        /// Set by Reset. When a flag is false, the matching mesh field keeps whatever it held
        /// before, which is null on first construction.
        /// </summary>
        public bool HasMeshLightsRear, HasNotSuspended;

        public CarBones(ModelInstance modelInstance, Model model)
        {
            Reset(modelInstance, model);
        }

        public void Reset(ModelInstance modelInstance, Model model)
        {
            try
            {
                // The Meshes indexer throws when no mesh has this name, so the catch turns a
                // missing part into HasMeshLightsRear = false instead of an error.
                meshLightsRear = model.Meshes[NameLightsRear];
                HasMeshLightsRear = true;
            }
            catch (Exception)
            {
                HasMeshLightsRear = false;
            }

            try
            {
                meshNotSuspended = model.Meshes[NameNotSuspended];
                HasNotSuspended = true;
            }
            catch (Exception)
            {
                HasNotSuspended = false;
            }

            // These lookups are outside any try block, so a model lacking any of these trim or
            // wheel names makes Reset throw and leaves the later fields unassigned.
            meshGarniture = model.Meshes[NameGarniture];
            meshGarnitureLowPoly = model.Meshes[NameGarnitureLowPoly];
            boneRearLeftWheel = modelInstance.FindBoneIndex(NameRearLeftWheel);
            boneRearRightWheel = modelInstance.FindBoneIndex(NameRearRightWheel);
            boneFRWheel = modelInstance.FindBoneIndex(NameFrontRightWheel);
            boneFLWheel = modelInstance.FindBoneIndex(NameFrontLeftWheel);

            meshFLWheel = model.Meshes[NameFrontLeftWheel];
            meshFRWheel = model.Meshes[NameFrontRightWheel];
            meshRRWheel = model.Meshes[NameRearRightWheel];
            meshRLWheel = model.Meshes[NameRearLeftWheel];
            meshesWheel = new List<ModelMesh>() { meshFLWheel, meshFRWheel, meshRLWheel, meshRRWheel };
        }
    }
}
