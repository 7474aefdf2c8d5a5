/*
 * Keeps a ring of per-frame car rendering snapshots: update code fills one Instance while drawing
 * reads the slot just before it. SwitchBuffers advances the ring and hands the draw slot's camera
 * data to the game camera. DrawReady becomes true only after two switches. Each Instance holds
 * mesh instances per car model, plus per-car transforms, visibility flags, draft vortex parameters
 * and collision info; StartFrame resets its mesh instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Melradex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelradexDataTypes;

namespace Melradex.Racing
{
  public class CarDisplayData
  {
    Instance[] instances;

    readonly int nbInstances;
    int updateInstanceIndex;
    int bufferSwitchCount;

    /// <summary>
    /// The counter stops at 2, so this stays true after the second SwitchBuffers call and the
    /// counter never grows further.
    /// </summary>
    public bool DrawReady { get { return bufferSwitchCount >= 2; } }
    public Instance CurrentUpdate { get { return instances[updateInstanceIndex]; } }
    /// <summary>
    /// The slot before the update slot, wrapping around: with 3 instances and update index 0, the
    /// draw index is 2.
    /// </summary>
    public Instance CurrentDraw { get { return instances[(updateInstanceIndex - 1 + nbInstances) % nbInstances]; } }

    public readonly float WheelWidth;

    public CarDisplayData(int nbInstances, int numberOfDifferentCarModels, int numberOfDifferentCars, 
                          ModelMesh wheelMesh, ModelMesh wheelLowPolyMesh)
    {
      this.nbInstances = nbInstances;
      instances = new Instance[nbInstances];
      for (int i = 0; i < nbInstances; i++)
        instances[i] = new Instance(numberOfDifferentCarModels, numberOfDifferentCars, wheelMesh, wheelLowPolyMesh);

      updateInstanceIndex = 0;
      bufferSwitchCount = 0;

      // wheelMesh.Tag must be a BoundingBoxes; otherwise the as-cast yields null and this line
      // throws. The width is the Y extent of the original box.
      var bbox = (wheelMesh.Tag as BoundingBoxes).BBoxOriginal;
      this.WheelWidth = Math.Abs(bbox.Min.Y - bbox.Max.Y);
    }

    public void SwitchBuffers()
    {
      // Counts only up to the point where DrawReady turns true.
      if (!DrawReady)
        bufferSwitchCount++;

      updateInstanceIndex = (updateInstanceIndex + 1) % nbInstances;
      // Runs after advancing, so the camera takes the data of the snapshot that will be drawn
      // next, not the one being filled.
      MelradexGame.Instance.Camera.UpdateCustom(CurrentDraw.CamInfo);
    }

    public class Instance
    {
      public MeshInstance Wheel;
      public MeshInstance WheelLowPoly;

      /// <summary>
      /// These accessors index the per-model arrays by specID, which must be below
      /// numberOfDifferentCarModels.
      /// </summary>
      public MeshInstance Garniture(int specID) { return GarnitureOfEveryModel[specID]; }
      public MeshInstance LightsRear(int specID) { return LightsRearOfEveryModel[specID]; }
      public MeshInstance GarnitureLowPoly(int specID) { return GarnitureLowPolyOfEveryModel[specID]; }
      public MeshInstance Suspended(int specID) { return NotSuspendeds[specID]; }

      public MeshInstance[] GarnitureOfEveryModel;
      public MeshInstance[] GarnitureLowPolyOfEveryModel;
      public MeshInstance[] LightsRearOfEveryModel;
      public MeshInstance[] NotSuspendeds;
      
      public bool[] IsVisible;
      public bool[] IsFarAwayLowPoly;
      public Matrix[] WorldSuspended;
      public Matrix[] WorldNotSuspended;
      public Matrix[] Orientations;
      public Vector3[] Positions;   //1 "Vector3" per car

      public float DraftVortexTransition;
      public Matrix DraftVortexTransformLeft;
      public Matrix DraftVortexTransformRight;
      public Vector3 DraftVortexStartLeft;
      public Vector3 DraftVortexStartRight;
      public Vector4 DraftVortexWaveDirectionLeft;
      public Vector4 DraftVortexWaveDirectionRight;
      public float DraftVortexCarDistanceRatio;


      public List<CarCollisions.CarInfo> CarInfos;
      
      public Camera3D.PosLookAtUp CamInfo;

      public Instance(int numberOfDifferentCarModels, int numberOfDifferentCars, ModelMesh wheelMesh, ModelMesh wheelLowPolyMesh)
      {
        // Entries start null, and StartFrame skips any entry still null.
        GarnitureOfEveryModel = new MeshInstance[numberOfDifferentCarModels];
        LightsRearOfEveryModel = new MeshInstance[numberOfDifferentCarModels];
        NotSuspendeds = new MeshInstance[numberOfDifferentCarModels];
        GarnitureLowPolyOfEveryModel = new MeshInstance[numberOfDifferentCarModels];

        // 4 wheels per car, multiply for instances count
        Wheel = new MeshInstance(wheelMesh, numberOfDifferentCars * 4);
        WheelLowPoly = new MeshInstance(wheelLowPolyMesh, numberOfDifferentCars * 4);

        // These arrays hold one entry per car, indexed by car.
        Orientations = new Matrix[numberOfDifferentCars];
        WorldSuspended = new Matrix[numberOfDifferentCars];
        WorldNotSuspended = new Matrix[numberOfDifferentCars];
        Positions = new Vector3[numberOfDifferentCars];
        IsVisible = new bool[numberOfDifferentCars];
        IsFarAwayLowPoly = new bool[numberOfDifferentCars];

        // Starts empty, with capacity preset to the current Car.Items count.
        CarInfos = new List<CarCollisions.CarInfo>(Car.Items.Count);
      }

      /// <summary>
      /// Resets the wheel meshes and every non-null model mesh instance before the frame's data is
      /// added.
      /// </summary>
      public void StartFrame()
      {
        Wheel.StartFrame();
        WheelLowPoly.StartFrame();

        foreach (var mi in GarnitureOfEveryModel)
          if (mi != null)
            mi.StartFrame();
        foreach (var mi in GarnitureLowPolyOfEveryModel)
          if (mi != null)
            mi.StartFrame();
        foreach (var mi in LightsRearOfEveryModel)
          if (mi != null)
            mi.StartFrame();
        foreach (var mi in NotSuspendeds)
          if (mi != null)
            mi.StartFrame();
      }
    }
  }
}
