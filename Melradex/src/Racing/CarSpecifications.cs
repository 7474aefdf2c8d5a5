using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelradexDataTypes;
using static Melradex.Drawing3D_V2;

namespace Melradex.Racing
{
  public class CarSpecifications
  {
    #region Data Members
    
    public const float Ralenti = 0.11f;
    public const float MaxDrag = 0.00125f;
    public const float GearChangeTime = 0.4f;
    public const float MaxBrake = 0.00035f;

    public readonly float PitchMaxAngle, RollMaxAngle;
    public readonly float FrontWheelDiameter, RearWheelDiameter;

    /// <summary>
    /// Computed bounding sphere radius
    /// </summary>
    public readonly float BoundingSphereRadius;
    public readonly float BodyHalfHeight;

    public readonly float Offset_CenterModel_to_PitchPivot;
    /// X value of the bumper when in memory local space, to get Pitch rotate point
    public readonly float Offset_CenterModel_to_FrontBumper;
    /// X is in (local?) memory space
    public readonly float Offset_CenterModel_to_FrontAxisPivot;
    public readonly float Offset_RearWheel_Lateral;

    /// <summary>
    /// Used to calculate the resistance.
    /// Length part
    /// </summary>
    public readonly float LengthPower2;
    /// <summary>
    /// Used to calculate the resistance.
    /// Width part
    /// </summary>
    public readonly float WidthPower2;
    public readonly float Length, Width;

    public readonly Vector2 Offset_Lateral_Wheel;

    public readonly int ID;
    public readonly int GearsCount;
    /// <summary>
    /// Different for each car due to the scaling label
    /// </summary>
    public readonly Matrix IconTransform;
    public readonly Vector3 CamChase1Pos;

    /// <summary>
    /// Position in local space
    /// </summary>
    public readonly Vector3 FrontAxis;

    public readonly Model Model;
    public readonly ModelMesh meshMainBody, meshMainLowPoly,
      meshGarniture, meshShadow, meshTop, meshDoors;
    /// <summary>
    /// contains min max points
    /// </summary>
    public readonly BoundingBoxTransformable boundingBoxData;
    public readonly BoundingSphere boundingSphere;
    #endregion

    #region Methods
    public float GearRatioInverted(int gear)
    {
      float factorEngineRPM = 1.0f;
      // gear indexes the list directly. A factor of 1 leaves the ratio unchanged.
      return CarHandling.Current.gearRatiosInverted[gear] * factorEngineRPM;
    }

    public CarSpecifications(int ID, Model m, Matrix IconTransform,
      float PitchMaxAngle, float RollMaxAngle, Vector3 CamChase1Pos)
    {
      MelradexGame.ContentLoadString = "Car Init";
      this.meshMainBody = m.Meshes[CarBones.NameMainBody];
      this.meshMainLowPoly = m.Meshes[CarBones.NameMainLowPoly];
      this.meshShadow = m.Meshes[CarBones.NameShadow];
      this.meshDoors = m.Meshes[CarBones.NameDoors];
      this.meshTop = m.Meshes[CarBones.NameTop];
      this.meshGarniture = m.Meshes[CarBones.NameGarniture];

      this.ID = ID;
      this.Model=m;
      ModelMesh fl = m.Meshes[CarBones.NameFrontLeftWheel];
      ModelMesh rl = m.Meshes[CarBones.NameRearWheel];
      //extracting constants from geometry
      //front wheel position - this is the center of front axis
      FrontAxis=Vector3.Transform(fl.BoundingSphere.Center, fl.ParentBone.Transform);
      // The pitch pivot sits halfway along X between the model center and the front axle.
      Offset_CenterModel_to_PitchPivot = FrontAxis.X/2f;
      Offset_CenterModel_to_FrontAxisPivot = FrontAxis.X;
      //note: memory local coords are not actual local coords
      Offset_RearWheel_Lateral = Math.Abs(FrontAxis.Z);
      //BodyHalfHeight is needed in some Pitch calculations
      BoundingSphereRadius = Vector3.Transform(Vector3.UnitX * meshMainBody.BoundingSphere.Radius,
        meshMainBody.ParentBone.Transform).Length();
      Vector3 rearLeftCenter = m.Meshes[CarBones.NameRearLeftWheel].BoundingSphere.Center;
      Vector3 rearLeftWheelPos = Vector3.Transform(rearLeftCenter, m.Meshes[CarBones.NameRearLeftWheel].ParentBone.Transform);
      //from transform
      Vector3 frontLeftCenter = m.Meshes[CarBones.NameFrontLeftWheel].BoundingSphere.Center;
      Vector3 frontLeftWheelPos = Vector3.Transform(frontLeftCenter, 
        m.Meshes[CarBones.NameFrontLeftWheel].ParentBone.Transform);

      // X holds the front lateral wheel offset and Y the rear one, both positive.
      Offset_Lateral_Wheel = new Vector2(
           Math.Abs(frontLeftWheelPos.Z), Math.Abs(rearLeftWheelPos.Z)
      );

      //set mesh bones transform to Z axis instead of X axis up
      foreach (ModelBone b in m.Bones)
        b.Transform *= Matrix.CreateRotationY(MathHelper.PiOver2);
      this.IconTransform = IconTransform;
      this.PitchMaxAngle = PitchMaxAngle;
      this.RollMaxAngle = RollMaxAngle;
      this.CamChase1Pos = CamChase1Pos;
      this.GearsCount = CarHandling.Current.gearRatiosInverted.Count;
      // Wheel height times pi gives the distance covered per turn. A height of 0.6 gives about
      // 1.885.
      this.FrontWheelDiameter = Math.Abs(
        ((BoundingBoxes)fl.Tag).BBoxTransformed.Max.Y - ((BoundingBoxes)fl.Tag).BBoxTransformed.Min.Y)
        * MathHelper.Pi;
      this.RearWheelDiameter = Math.Abs(
          ((BoundingBoxes)rl.Tag).BBoxTransformed.Max.Y - ((BoundingBoxes)rl.Tag).BBoxTransformed.Min.Y)
          * MathHelper.Pi;

      this.BodyHalfHeight = Vector3.Transform(meshMainBody.BoundingSphere.Center,
        meshMainBody.ParentBone.Transform).Y;

      boundingBoxData = new BoundingBoxTransformable(m.Meshes[GameSpecifics.Data.BoneForBoundingBox],
        GameSpecifics.Data.BBoxScale);

      // This comes from the untransformed box, in the same space as FrontAxis.X.
      Offset_CenterModel_to_FrontBumper = this.boundingBoxData.OriginalBox.Max.X;

      {
        {
          //compute Bounding box&sphere dimensions
          BoundingBox origBB= ((BoundingBoxes)m.Meshes[CarBones.NameMainBody].Tag).BBoxOriginal;
          boundingSphere = BoundingSphere.CreateFromBoundingBox(BoundingBox.CreateFromPoints(
            Utils.TransformList(origBB.GetCorners(), m.Meshes[CarBones.NameMainBody].ParentBone.Transform)
            ));

          // The box diagonal is rotated into car space. The absolute values undo sign flips from
          // the rotation. A diagonal of (2, 1, 4) gives Width 2, Length 4, WidthPower2 4 and
          // LengthPower2 16.
          Vector3 diag = this.boundingBoxData.OriginalBox.Max - this.boundingBoxData.OriginalBox.Min;
          diag = Vector3.TransformNormal(diag, this.boundingBoxData.OriginalTransform);
          Width = Math.Abs(diag.X);
          Length = Math.Abs(diag.Z);
          WidthPower2 = (float)Math.Pow(Width, 2);
          LengthPower2 = (float)Math.Pow(Length, 2);


        }

      }

    }

    public int UpShift(int currentGear)
    {
      // The gear never goes above GearsCount.
      return Math.Min(currentGear + 1, GearsCount);
    }
    public int DownShift(int currentGear)
    {
      // The gear never goes below 1, so shifting never reaches gear 0.
      return Math.Max(currentGear - 1, 1);
    }

    #endregion
  }
}
