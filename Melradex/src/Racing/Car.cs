/*
 * Simulates, times and draws the racing cars. Each Car adds itself to the static Items list, which
 * fixes its ID. Each frame, Update turns WantedInput into throttle, brakes, drag, gear changes and
 * steering, moves the car by its velocity and projects it back onto the track splines through
 * Reposition. That projection rebuilds the orientation from the rear point and both front wheel
 * points, keeps an area index and ratio per point in State, and drives split timing and lap
 * counting from the front-bumper timing point. Barrier handling tests the bounding box against a
 * virtual barrier plane found during projection. Update_Bones_and_World,
 * ComputeInstanceObjectsMatrices and FlushStateIntoDisplayData write into
 * DisplayData.CurrentUpdate, while the drawing methods read DisplayData.CurrentDraw;
 * InitializeStatic must run before the first car is built, and ResetSplitData must run after the
 * cars exist and before Reset, because track projection scans each car's split array.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Melradex.Racing;
using Melradex.Networking;
using Melradex.Menus3D;

namespace Melradex.Racing
{
  /// <summary>
  /// One instance per car on the grid; model and transforms used by the drawing code come from
  /// ModelInstance, and the per-model mesh instances are shared through the static DisplayData.
  /// </summary>
  public class Car : ModelInstance
  {
    /// <summary>
    /// Filled by the constructor and never shrunk here, so a car's index in this list is its ID,
    /// which also indexes the per-car arrays in DisplayData and RaceLogic.Instance.NamesAndNumbers.
    /// </summary>
    public static List<Car>             Items = new List<Car>();
    public static Effect                overrideEffect = null;
    /// <summary>
    /// Used as a length unit: a split is at least 5 of these, the garage view is pushed back 6 of
    /// them, and demo-mode skidmarks need the camera within 15 of them.
    /// </summary>
    public static float                 MaxLengthOfEveryCar = 0f;
    public static float                 LowPolyDistanceThresholdWheel = 0f;
    public static int                   NumberOfDifferentCars = 0;
    public static int                   NumberOfDifferentCarModels = 0;
    /// <summary>
    /// Stays -1 until PlayerCarIDs is assigned, so FocusOfCameraCar cannot be read before that.
    /// </summary>
    public static int                   FocusOfCameraCarID = -1;

    /// <summary>
    /// X is the first player car ID and Y the second, -1 meaning none; the constructor reads it to
    /// decide isBot, so it must be set before the cars are created.
    /// </summary>
    private static Point                playerCarIDs = new Point(-1,-1);

    /// <summary>
    /// Reset by DrawCountersStartOfFrame and summed by DrawBoneOfMainBody from the primitive count
    /// of the drawn body mesh part.
    /// </summary>
    public static int                   DrawMainBodyHighPolyCount = 0;
    public static int                   DrawMainBodyLowPolyCount = 0;

    /// <summary>
    /// Holds all physics and track-projection data of this car; Update, Reset and the collision
    /// helpers mutate it in place.
    /// </summary>
    private CarState                    State;
    public SolidTexture                 BodySolidColor;
    public Texture2D                    BodyColor
    {
      get {
        // Only the first player car takes its paint from the player color setting; every other
        // car, including the second player, uses BodySolidColor.
        return ID == PlayerCarIDs.X ? RaceLogic.Instance.SettingPlayerColor().TextureColor : BodySolidColor;
      }
    }

    public readonly int                 ID;
    public CarDebug                     Debug;

    private CarSpecifications           specs;
    private static CarSpecifications[]  AllSpecifications;
    public CarSpecifications            Specs
    {
      get {
        // The first player car reads its specification from the garage selection, so changing
        // Garage.Choice changes its handling and geometry at once; the constructor still registers
        // meshes from the specification it was given.
        return ID == PlayerCarIDs.X ? AllSpecifications[Garage.Choice] : specs;
      }
    }

    public CarBones                     Bones;

    /// <summary>
    /// Filled from outside by player input or bot code before Update; a nonzero SteerDigital
    /// replaces Steer for that frame.
    /// </summary>
    public struct WantedInputT
    {
      public float Steer;
      public float SteerDigital;
      public float Throttle;
      public float Brakes;
    }
    public WantedInputT                 WantedInput;

    public CarCollisions.CarInfo        CollisionsInfo;

    private readonly bool               isBot;
    public bool IsBot
    {
      get {
        // During a rolling start every car reports itself as a bot; IsReallyBot gives the value
        // fixed at construction.
        return RaceLogic.Instance.RollingStart || isBot;
      }
    }
    public bool IsReallyBot
    {
      get {
        return isBot;
      }
    }

    public int                          Lap;
    /// <summary>
    /// Starts equal to ID and picks the grid slot in Reset.
    /// </summary>
    public int                          Rank;
    
    /// <summary>
    /// -1 until the car completes its final lap; set once, then kept until Reset with startOfRace.
    /// </summary>
    private double                      finishTime;

    /// <summary>
    /// Net count of timing-area changes since the last lap; a lap counts only when it equals
    /// AreaCount - 1 and the car enters area 0.
    /// </summary>
    private int                         AreaChangeSum; // Used to count Laps.

    public Matrix                       ShowingResultsTransform
    {
      get
      {
        // Scales the model by 2, turns it a quarter turn about Y and places it at the track's
        // results position.
        return Matrix.CreateScale(2f) * Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(RoadTrack.Instance.ResultsPosition);
      }
    }
    private Matrix ShowingResultsTransformCar
    {
      get
      {
        // Moves the car back along the display's Backward axis by a fraction of the front-axle
        // offset: 0.4 for StockCar, 0.2 for Racing2, none otherwise.
        return ShowingResultsTransform * Matrix.CreateTranslation(ShowingResultsTransform.Backward * Specs.Offset_CenterModel_to_FrontAxisPivot
          * (MelradexGame.Id == MelradexGame.ID.StockCar ? 0.4f : MelradexGame.Id == MelradexGame.ID.Racing2 ? 0.2f : 0f)
          );
      }
    }
    public Matrix GarageTransform
    {
      get
      {
        // In the garage the view sits 6 car lengths toward -Z from GaragePosition; in the paint
        // shop it sits at GaragePosition itself.
        return Matrix.CreateScale(2f) * Matrix.CreateRotationY(0f) * Matrix.CreateTranslation(RoadTrack.Instance.GaragePosition -
          Vector3.UnitZ * (RaceLogic.Instance.GarageOrPaintShop == RaceLogic.GaragePaintShop.Garage ? MaxLengthOfEveryCar * 6f : 0f));
      }
    }
    public Matrix GarageTransformCar
    {
      get
      {
        // Shifts the car back by 0.4 of its front-axle offset and lifts it 0.003 so it rests on
        // the garage floor.
        return GarageTransform * Matrix.CreateTranslation(GarageTransform.Backward *
          Specs.Offset_CenterModel_to_FrontAxisPivot * 0.4f + Vector3.Up * 0.003f
          );
      }
    }

    public string FinishGap
    {
      get {
        // The leader shows "--"; others show the absolute difference with the car one rank ahead,
        // with three decimals, so 125.5 against 124.25 gives "+1.250".
        if (Rank == 0)
          return "--";
        int rankBefore = RaceLogic.Instance.CarAtRank(Rank - 1);
        double rankBeforeTime = Items[rankBefore].finishTime;
        return "+" + Math.Abs(finishTime - rankBeforeTime).ToString("0.000");
      }
    }

    public string DriverName
    {
      get { return RaceLogic.Instance.NamesAndNumbers[ID].Name; }
    }

    /// <summary>
    /// One timed segment of a track area, covering ratios from ratioMin up to, but not including,
    /// ratioMax; time stays -1 until the timing point crosses into it from another split.
    /// </summary>
    private struct SplitTimeInfoT
    {
      // tracks all crossed splits during this rounds
      public int area;
      public float ratioMin, ratioMax;
      public double time;

      public readonly float length;

      public SplitTimeInfoT(int area, float ratioMin, float ratioMax, float length)
      {
        this.area = area;
        this.ratioMin = ratioMin;
        this.ratioMax = ratioMax;
        this.time = -1;
        this.length = length;
      }
      /// <summary>
      /// A ratio of exactly ratioMax belongs to the next split, so a timing ratio of 1 matches no
      /// split of that area and leaves splitIndex at -1.
      /// </summary>
      public bool IsInside(int otherArea, float otherRatio)
      {
        return area == otherArea && otherRatio >= ratioMin && otherRatio < ratioMax;
      }
    }
    /// <summary>
    /// Each car gets its own copy from ResetSplitData, so split times of different cars stay
    /// independent.
    /// </summary>
    private SplitTimeInfoT[] SplitTimeInfo;

    private Skidmarks.Info      skidInfo;

    // Shared by all
    public static CarDisplayData    DisplayData;

    /// <summary>
    /// Position of the rear projection along the l0–l1 cross segment, 0 at l0 and 1 at l1, computed
    /// in Reposition.
    /// </summary>
    public float                    RatioLow
    {
      get
      {
        return State.ratioLow;
      }
    }

    public bool FinishedRacingLaps
    {
      get
      {
        // Lap starts at 0 and rises on each crossing into area 0, so with LapCount 3 this becomes
        // true when Lap reaches 4.
        return Lap > RaceLogic.Instance.LapCount;
      }
    }
    public double GetCurrentSplitTimeInfo(out int splitIndex)
    {
      splitIndex = State.splitIndex;
      // Off every split (index -1) there is no time: -1, as for a split not yet passed.
      return splitIndex < 0 ? -1 : SplitTimeInfo[splitIndex].time;
    }
    public double GetThisSplitTimeInfo(int splitIndex)
    {
      // No range check: splitIndex must lie within SplitTimeInfo; the result is -1 for a split not
      // crossed on this pass.
      return SplitTimeInfo[splitIndex].time;
    }

    public static Car FocusOfCameraCar
    {
      // Throws while FocusOfCameraCarID is still -1.
      get { return Items[FocusOfCameraCarID]; }
    }

    public static Point PlayerCarIDs
    {
      get
      {
        return playerCarIDs;
      }
      set
      {
        // Assigning the IDs also moves the camera focus to the first player car.
        playerCarIDs = value;
        FocusOfCameraCarID = value.X;
      }
    }
    public static Car PlayerCar0
    {
      get { return Items[playerCarIDs.X]; }
    }

    /// <summary>
    /// Must run before any Car is constructed, because the constructor reads DisplayData and
    /// overrideEffect, and before the first player car's Specs is read, since it reads
    /// AllSpecifications.
    /// </summary>
    public static void InitializeStatic(int numberOfDifferentCarModels, int numberOfDifferentCars, float maxLengthOfEveryCar, float lowPolyDistanceThresholdWheel
      , Effect newEffect, ModelMesh wheelMesh, ModelMesh wheelLowPolyMesh
      , CarSpecifications[] allSpecs
      )
    {
      AllSpecifications               = allSpecs;
      NumberOfDifferentCars           = numberOfDifferentCars;
      NumberOfDifferentCarModels      = numberOfDifferentCarModels;
      overrideEffect                  = newEffect;
      MaxLengthOfEveryCar             = maxLengthOfEveryCar;
      LowPolyDistanceThresholdWheel   = lowPolyDistanceThresholdWheel;
      // The mesh instance tables are sized from the model count and car count given here; the
      // constructor fills the per-model slots.
      DisplayData                     = new CarDisplayData(2, numberOfDifferentCarModels, numberOfDifferentCars, wheelMesh, wheelLowPolyMesh);
    }

    public static Texture2D PaletteTexture
    {
      get
      {
        // Reads the garniture texture of specification 0, which the constructor sets up when the
        // first car using specification ID 0 is built.
        return DisplayData.CurrentUpdate.GarnitureOfEveryModel[0].OriginalTexture;
      }
    }

    public float RPMRatio
    {
      get
      {
        // Maps rpm from the Ralenti..0.9 range onto 0..1 and clamps it: Ralenti gives 0, 0.9 or
        // more gives 1, and halfway between gives 0.5.
        return Utils.clampRatio((State.rpm - CarSpecifications.Ralenti) / (0.9f - CarSpecifications.Ralenti));
      }
    }
    public float    CollisionVibration = 0f;

    private float EngineSpeedFromVehicleSpeed(int gear, float speed)
    {
      // Speed is scaled by 1/0.014 and by the inverse of the gear ratio (gears are 1-based,
      // GearRatioInverted 0-based), then clamped to Ralenti..1; Update divides wheel torque by the
      // same 0.014.
      float result                = speed / 0.014f;
      // this equation is the opposite of the one in the engine
      result *= (1f / Specs.GearRatioInverted(gear - 1));
      return MathHelper.Clamp(result, CarSpecifications.Ralenti, 1f);
    }
    private float WheelSpeedFromEngineSpeed
    {
      get
      {
        // Wheel spin rate used by Update_Bones_and_World while skidding, so the wheels follow the
        // engine instead of the ground speed.
        return State.rpm * Specs.GearRatioInverted(State.gear - 1);
      }
    }

    /// <summary>
    /// Cuts every track area into equal splits at least five car lengths long and gives each car a
    /// fresh copy of the resulting array, ordered by area and then ratio.
    /// </summary>
    public static void ResetSplitData()
    {
      List<SplitTimeInfoT> splits = new List<SplitTimeInfoT>();
      for (int areaIndex = 0; areaIndex < RoadTrack.Instance.AreaCount; areaIndex++)
      {
        float minLengthOfASplit = MaxLengthOfEveryCar * 5f;
        float lengthMinSide     = RoadTrack.Instance.GetArea(areaIndex).LengthMinSide;
        // An area shorter than one minimum split still gets one split; for example LengthMinSide
        // 52 with a minimum of 10 gives (int)5.2 = 5 splits of 10.4, covering ratios [0,0.2),
        // [0.2,0.4) and so on.
        int numberOfSplits      = Math.Max(1, (int)(lengthMinSide / minLengthOfASplit));
        float lengthOfASplit    = lengthMinSide / numberOfSplits;
        for (int splitIndex = 0; splitIndex < numberOfSplits; splitIndex++)
        {
          splits.Add(new SplitTimeInfoT(areaIndex, (splitIndex / (float)numberOfSplits), (splitIndex + 1) / (float)numberOfSplits, lengthOfASplit));
        }
      }

      foreach (Car car in Items)
      {
        car.SplitTimeInfo = splits.ToArray();
        // Clearing the timing area makes the next track projection start its area search without a
        // hint, and makes lap counting skip that first area change, since it requires an old area
        // of 0 or more.
        if (car.State.IndexAreaSpline != null)
          car.State.IndexAreaSpline[CarState.IDTiming] = -1;
      }
    }

    // Primary Updates

    private Vector3 ComputeCenterPos
    {
      get
      {
        // Point at the pitch pivot, ahead of State.position along Forward.
        return State.position + State.orientation.Forward * Specs.Offset_CenterModel_to_PitchPivot;
      }
    }
    private Vector3 ComputeFrontAxisPos
    {
      get
      {
        return State.position + State.orientation.Forward * Specs.Offset_CenterModel_to_FrontAxisPivot;
      }
    }
    private Vector3 ComputeTimingPos
    {
      get
      {
        // Front-bumper point; split timing and lap counting are measured here.
        return State.position + State.orientation.Forward * Specs.Offset_CenterModel_to_FrontBumper;
      }
    }
    private Vector3 ComputeFrontLeftWheelPos
    {
      get
      {
        // Front wheels use the rear lateral offset as well, so both axles are treated as equally
        // wide.
        return State.position + State.orientation.Forward * Specs.Offset_CenterModel_to_FrontAxisPivot + State.orientation.Left * Specs.Offset_RearWheel_Lateral;
      }
    }
    private Vector3 ComputeFrontRightWheelPos
    {
      get
      {
        return State.position + State.orientation.Forward * Specs.Offset_CenterModel_to_FrontAxisPivot + State.orientation.Right * Specs.Offset_RearWheel_Lateral;
      }
    }
    private Vector3 ComputeRearRightWheelPos
    {
      get
      {
        // Rear wheels have no forward offset, so State.position is the middle of the rear axle.
        return State.position + State.orientation.Right * Specs.Offset_RearWheel_Lateral;
      }
    }
    private Vector3 ComputeRearLeftWheelPos
    {
      get
      {
        return State.position + State.orientation.Left * Specs.Offset_RearWheel_Lateral;
      }
    }

    public bool Skidding
    {
      get
      {
        // Any side slip above 0.001 counts as skidding; Update, wheel spin, skid audio and
        // skidmarks all branch on this.
        return Math.Abs(SideSlip) > 0.001f;
      }
    }
    public float SideSlip
    {
      get
      {
        // Velocity is brought into the car's local frame and normalized, so X is the sine of the
        // angle between velocity and Forward: 0 when driving straight, about 0.17 for a 10 degree
        // drift, positive toward the car's right.
        return (State.velocity == Vector3.Zero ? 0f : Vector3.Normalize(Vector3.Transform(State.velocity, Matrix.Invert(State.orientation))).X);
      }
    }

    public static void DrawCountersStartOfFrame()
    {
      // Must run before the frame's DrawMainBody calls so the counts cover one frame.
      DrawMainBodyHighPolyCount = 0;
      DrawMainBodyLowPolyCount = 0;
    }

    /// <summary>
    /// Uses the shared CarInfos snapshot, not live State. Only car A's ratio is checked: in its
    /// first half, B counts as near when in the previous area; in its second half, when in the next
    /// area. With 10 areas, A in area 0 at ratio 0.3 and B in area 9 gives true; a car compared
    /// with itself gives false.
    /// </summary>
    public static bool DistanceAreaLessThanOneAndAHalf(int carA, int carB)
    {
      List<CarCollisions.CarInfo> carInfos = DisplayData.CurrentUpdate.CarInfos;
      if (carA != carB)
      {
        if (carInfos[carA].areaIndex == carInfos[carB].areaIndex)
          return true;
        else
          return carInfos[carA].ratioIntoArea < 0.5f
            ? (carInfos[carA].areaIndex == ((carInfos[carB].areaIndex + 1) % RoadTrack.Instance.AreaCount))
            : (carInfos[carA].areaIndex == ((carInfos[carB].areaIndex + RoadTrack.Instance.AreaCount - 1) % RoadTrack.Instance.AreaCount));
      }
      else
        return false;
    }

    public static void GetVelocitiesOf(int carAID, int carBID, out Vector3 veloA, out Vector3 veloB)
    {
      veloA = Items[carAID].State.velocity;
      veloB = Items[carBID].State.velocity;
    }
    public float VeloRatio
    {
      get
      {
        return State.velocity.Length() / CarHandling.Current.MaxSpeed;
      }
    }
    /// <summary>
    /// Moves car A first and resolves its barrier overlap before rebuilding its matrices, then
    /// gives A and B equal and opposite linear impulses; the angular impulses have separate sizes
    /// and opposite signs.
    /// </summary>
    public static void ApplyImpulses_AndOffsetCarA(int carAID, int carBID, Vector3 offsetA, Vector3 linearImpulse,
      float angularImpulseA, float angularImpulseB)
    {
      // Writes through this reference land directly in car A's State.
      ref CarState carAState = ref Items[carAID].State;
      carAState.position += offsetA;
      Items[carAID].RepositionIfStillCollisionBarrier();
      // Passing true rebuilds the world matrices without spinning or steering the wheel bones.
      Items[carAID].Update_Bones_and_World(true);
      carAState.velocity += linearImpulse;
      Items[carBID].State.velocity -= linearImpulse;
      carAState.angularVelocityAroundOriginOfModel += angularImpulseA;
      Items[carBID].State.angularVelocityAroundOriginOfModel -= angularImpulseB;
    }

    public Car(CarSpecifications Specs, SolidTexture BodySolidColor)
      : base(Specs.Model)
    {
      // Logic Specs
      Items.Add(this);
      this.specs = Specs;
      this.BodySolidColor = BodySolidColor;
      // Valid because the car was appended just above; Rank starts equal to ID, which gives the
      // initial grid order.
      ID = Items.Count - 1;
      Rank = ID;

      // Display
      Bones = new CarBones(this, model);

      // Physics
      isBot = ID != playerCarIDs.X && ID != playerCarIDs.Y;
      // CarDebug is created only when this car is the first player car at construction time, so
      // Debug stays null on other cars.
      if (ID == playerCarIDs.X)
      {
        Debug = new CarDebug(this, MelradexGame.PathTextures);
      }

      // SharedBonesAndDisplayMatrices
      if (DisplayData.CurrentUpdate.Garniture(Specs.ID) == null)
      {
        // The first car built with a given specification ID swaps that model's effect and creates
        // the mesh instances for that model in both the update and draw buffers, each sized for
        // NumberOfDifferentCars calls.
        Drawing3D_V2.ChangeEffectUsedByModel(model, overrideEffect);
        DisplayData.CurrentUpdate.GarnitureOfEveryModel[Specs.ID]     = new MeshInstance(Bones.meshGarniture, NumberOfDifferentCars);
        DisplayData.CurrentDraw.GarnitureOfEveryModel[Specs.ID]       = new MeshInstance(Bones.meshGarniture, NumberOfDifferentCars);
        if (Bones.HasMeshLightsRear)
        {
          DisplayData.CurrentUpdate.LightsRearOfEveryModel[Specs.ID]  = new MeshInstance(Bones.meshLightsRear, NumberOfDifferentCars);
          DisplayData.CurrentDraw.LightsRearOfEveryModel[Specs.ID]    = new MeshInstance(Bones.meshLightsRear, NumberOfDifferentCars);
        }
        if (Bones.HasNotSuspended)
        {
          DisplayData.CurrentUpdate.NotSuspendeds[Specs.ID]           = new MeshInstance(Bones.meshNotSuspended, NumberOfDifferentCars);
          DisplayData.CurrentDraw.NotSuspendeds[Specs.ID]             = new MeshInstance(Bones.meshNotSuspended, NumberOfDifferentCars);
        }
        DisplayData.CurrentUpdate.GarnitureLowPolyOfEveryModel[Specs.ID]      = new MeshInstance(Bones.meshGarnitureLowPoly, NumberOfDifferentCars);
        DisplayData.CurrentDraw.GarnitureLowPolyOfEveryModel[Specs.ID]        = new MeshInstance(Bones.meshGarnitureLowPoly, NumberOfDifferentCars);
      }

      // Filled by Update_Bones_and_World once the car has a valid rear area.
      CollisionsInfo = new CarCollisions.CarInfo(null);

      skidInfo = new Skidmarks.Info(this);

      // The body mesh is checked alone, and its low-poly mesh is added with it, so each model's
      // pair is listed once.
      if (!RacingGame.MeshesWithChangingParameters.Contains(Specs.meshMainBody))
      {
        RacingGame.MeshesWithChangingParameters.Add(Specs.meshMainBody);
        RacingGame.MeshesWithChangingParameters.Add(Specs.meshMainLowPoly);
      }
    }
    /// <summary>
    /// Puts the car back on its grid slot for its current Rank. A race start also clears the lap,
    /// draft and drift indicators and finishTime; a restart only sets Lap to resetLap and keeps the
    /// finish time.
    /// </summary>
    public void Reset(bool startOfRace, int resetLap)
    {
      if (startOfRace)
      {
        Lap = 0;
        DraftCurrent = DraftMax = 0;
        DriftCurrent = DriftMax = 0;
        finishTime = -1;
      }
      else
      {
        Lap = resetLap;
      }

      Vector3 startPosition;
      Matrix startOrientation;

      // Without a track the car starts at the origin with identity orientation.
      if (RoadTrack.Instance != null)
        RoadTrack.Instance.ResetCar_StartPosOrientation(Rank, out startPosition, out startOrientation);
      else
      {
        startPosition = Vector3.Zero;
        startOrientation = Matrix.Identity;
      }

      State.Reset(startPosition, startOrientation);

      // With a speed ratio of 0 no cornering force is added, and wasSkidding false takes the
      // branch that realigns any nonzero velocity with Forward.
      Update_Angular_Velocities(0f, false);

      // sets the suspensions
      Update_PositionOrientation_AtTrackLevel(true);

      // Passing true makes the track projection set AreaChangeSum to the starting area and return,
      // so no lap can be counted during a reset.
      Update_Bones_and_World(false);

      if (RaceLogic.Instance.HasRollingStart)
      {
        // Alternate grid ranks get 0.51 and 0.515 of the maximum speed; for example, with a
        // MaxSpeed of 1, rank 0 starts at 0.51 and rank 1 at 0.515.
        State.velocity = State.orientation.Forward * CarHandling.Current.MaxSpeed * ((Rank % 2 == 0) ? 0.51f : 0.515f);
        State.gear = Math.Min(3, Specs.GearsCount);
        State.rpm = EngineSpeedFromVehicleSpeed(State.gear, State.velocity.Length());
        // Placing the previous position one velocity step behind makes Update's first measured
        // distance equal the rolling-start speed.
        State.positionPrevious = State.position - State.velocity;
      }

      skidInfo.Reset();
    }

    /// <summary>
    /// Bot helpers read the rear projection and a clamped speed ratio, unlike VeloRatio and
    /// SpeedRatio, which can exceed 1.
    /// </summary>
    public void GetBotInfo(out Vector3 position, out Vector3 orientationRight, out Vector3 velocity, out int areaIndex, out float ratioIntoArea,
      out float ratioLowTop,
      out float speedRatio
      )
    {
      position = State.position;
      orientationRight = State.orientation.Right;
      velocity = State.velocity;
      areaIndex = State.IndexAreaSpline[CarState.IDRear];
      ratioIntoArea = State.RatioIntoAreaSpline[CarState.IDRear];
      ratioLowTop = State.ratioLow;
      speedRatio = Utils.clampRatio(State.velocity.Length() / CarHandling.Current.MaxSpeed);
    }

    public void GetDraftInfo(out Vector3 centerPos, out Vector3 veloDir, out Vector3 right)
    {
      centerPos = ComputeBoxCenter;
      // A standing car reports a zero direction instead of normalizing a zero vector.
      veloDir = (State.velocity == Vector3.Zero ? Vector3.Zero : Vector3.Normalize(State.velocity));
      right = State.orientation.Right;
    }

    public void GetNetworkInfo(out Vector3 position, out Vector3 velocity, out Vector3 forward, out Vector3 up)
    {
      position = State.position;
      velocity = State.velocity;
      forward = State.orientation.Forward;
      up = State.orientation.Up;
    }

    /// <summary>
    /// Both indicators grow by three times the speed each gameplay frame while their condition
    /// lasts and drop to 0 when it stops; at a speed of 0.5 per frame they gain 1.5 per frame.
    /// </summary>
    public void UpdateGameplayIndicatorValues()
    {
      if (!MelradexGame.UpdateGameplay) return;

      float indicatorCoefficient = State.velocity.Length() * 3f;
      // State.draft is cleared in Update_Bones_and_World and raised again through the Draft
      // setter, so this reads the value set since this car's last matrix update.
      DraftCurrent = State.draft > 0 ? DraftCurrent + indicatorCoefficient : 0f;
      DraftMax = Math.Max(DraftMax, DraftCurrent);

      DriftCurrent = Math.Abs(SideSlip) > 0.03f ? DriftCurrent + indicatorCoefficient : 0f;
      DriftMax = Math.Max(DriftCurrent, DriftMax);

      previousSideSlip = Math.Abs(SideSlip);
    }

    public float Draft
    {
      set
      {
        // Keeps the strongest draft set since it was last cleared, so several cars ahead do not
        // add up.
        State.draft = Math.Max(State.draft, value);

        // The draft sound is one shared slot, capped at 0.3, and receives the value from whichever
        // car was set last.
        CarAudio.Draft.engineStates[0].Volume = Math.Min(State.draft, 0.3f);
      }
    }
    public float DraftCurrent;

    public float DraftMax;

    public float DriftCurrent;
    public float DriftMax;

    public float previousSideSlip;

    /// <summary>
    /// Rubber-banding and slipstream: every car except the first player, and every car during a
    /// rolling start, gets a drag multiplier from the square root of the player's rank over the car
    /// count; outside demo mode and rolling starts the first player gets a stronger draft effect.
    /// The result is State.drag × (1 − draft × draftPower) × multiplier, so draft 0.1 at power 4
    /// leaves 0.6 of the drag.
    /// </summary>
    public float ComputeActualDrag
    {
      get
      {
        float dragMultiplier = 1f;
        if (!Menu3DManager.Instance.ModeDemo) // rubber-banding does not make sense in a preview of the race
        {
          // first: give special treatment to the player depending on how he's doing
          if (RaceLogic.Instance.RollingStart || ID != PlayerCarIDs.X)
          {
            // Uses the player's rank, not this car's: with 20 cars and the player at rank 5,
            // rank01 = sqrt(0.25) = 0.5, giving multipliers 1.575 on easy, 1.2 on standard and
            // 0.95 on hard.
            float rank01 = PlayerCar0.Rank / (float)Items.Count;
            rank01 = (float)Math.Sqrt(rank01);
            switch (RaceLogic.Instance.SettingDifficulty.Value)
            {
              case 0: // easy
                dragMultiplier = MathHelper.Lerp(1f, 2.15f, rank01);
                break;
              case 1: // standard
                dragMultiplier = MathHelper.Lerp(1f, 1.4f, rank01); // 1.->1.4
                break;
              case 2: // hard
                dragMultiplier = MathHelper.Lerp(0.9f, 1f, rank01);	// 0.9->1.
                break;
            }
          }
        }

        // second: apply draft
        float draftPower = 1f;
        if (!Menu3DManager.Instance.ModeDemo && !RaceLogic.Instance.RollingStart && ID == PlayerCarIDs.X)
          switch (RaceLogic.Instance.SettingDifficulty.Value)
          {
            case 0: // easy
              draftPower = 6f;
              break;
            case 1: // standard
              draftPower = 4f;
              break;
            case 2: // hard
              draftPower = 2f;
              break;
          }
        if (MelradexGame.Id == MelradexGame.ID.Racing2)
          draftPower *= 2f;

        // A large enough draft times draftPower makes this negative, which then pushes along the
        // velocity instead of against it.
        return State.drag * (1f - State.draft * draftPower) * dragMultiplier;
      }
    }
    public Vector3 OrientationUp
    {
      get
      {
        return State.orientation.Up;
      }
    }
    public float SpeedRatio
    {
      get { return State.velocity.Length() / CarHandling.Current.MaxSpeed; }
    }
    /// <summary>
    /// Refuses to upshift from first gear while sliding by more than 0.02; otherwise Specs chooses
    /// the new gear, and the rpm and time at the change plus the gear-change timer drive the clutch
    /// blend in Update.
    /// </summary>
    private void Shift(bool isUp)
    {
      if (State.gear == 1 && isUp && Math.Abs(SideSlip) > 0.02f)
        return;
      if (ID == PlayerCarIDs.X && !RaceLogic.Instance.RollingStart)
        if (!Menu3DManager.Instance.ModeDemo)
          CarAudio.PlaySFX(CarAudio.SFXID.GearShift);
      if (isUp)
        State.gear = Specs.UpShift(State.gear);
      else
        State.gear = Specs.DownShift(State.gear);
      State.rpmOnGearChange = State.rpm;
      State.timeOnGearChange = (float)MelradexGame.gameTime.TotalGameTime.TotalSeconds;
      State.gearChangeTimer.Reset(MelradexGame.gameTime, CarSpecifications.GearChangeTime);
    }
    private void Update_Velo_Sens()
    {
      // Sign of the ground-plane dot product of velocity and Forward: 1 forward, -1 reversing, 1
      // when stopped, and 0 when moving exactly sideways.
      State.veloSens = (State.velocity.Length() == 0 ? 1 :
        Math.Sign
        (Vector2.Dot(
          new Vector2(State.velocity.X, State.velocity.Z)
          , new Vector2(State.orientation.Forward.X, State.orientation.Forward.Z))
        ));
    }

    // SUSPENSIONS
    public Vector3 ComputeBoxCenter
    {
      get
      {
        // Uses the suspended world matrix, so the centre follows pitch and roll.
        return Vector3.Transform(Specs.boundingBoxData.CenterWithOriginalTransform, State.worldForSuspendedBones);
      }
    }
    /// <summary>
    /// Both arrays must hold at least four entries; they are filled in place from the suspended
    /// world matrix.
    /// </summary>
    public void ComputeBoxVertices(Vector3[] bottomBoxVertices, Vector3[] cornerCollidingVertices, out Vector3 orientationSuspendedUp)
    {
      orientationSuspendedUp = State.worldForSuspendedBones.Up;

      ComputeBottomBoxVertices(bottomBoxVertices);

      ComputeCornerColliding(cornerCollidingVertices);
    }
    public void ComputeBottomBoxVertices(Vector3[] bottomBoxVertices)
    {
      for (int idx = 0; idx < 4; ++idx)
        bottomBoxVertices[idx] = Vector3.Transform(Specs.boundingBoxData.BottomBoxVertices[idx], State.worldForSuspendedBones);
    }
    public void ComputeCornerColliding(Vector3[] cornerCollidingVertices)
    {
      for (int idx = 0; idx < 4; ++idx)
        cornerCollidingVertices[idx] = Vector3.Transform(Specs.boundingBoxData.CollidingCornerVertices[idx], State.worldForSuspendedBones);
    }

    /// <summary>
    /// Restores the position saved at the start of Update and the velocity from that time, and
    /// drops this frame's acceleration.
    /// </summary>
    private void Panic(Vector3 previousVelo)
    {
      Utils.BreakDebugger();
      State.position = State.positionPrevious;
      State.velocity = previousVelo;
      State.accelerationGlobal = Vector3.Zero;
    }

    /// <summary>
    /// One physics step per frame: input smoothing, engine torque, drag, braking and friction, the
    /// acceleration cap, gear choice, pitch and roll, oversteer and yaw, barrier bounce, then move,
    /// project onto the track and rebuild matrices. When gameplay is paused only the projection and
    /// matrices are refreshed.
    /// </summary>
    public void Update()
    {
      if (!MelradexGame.UpdateGameplay)
      {
        Update_PositionOrientation_AtTrackLevel(false);
        Update_Bones_and_World(true);
        return;
      }

      // Actual distance moved last frame, which can differ from the velocity after barrier bounces
      // or track projection; it must be taken before positionPrevious is overwritten.
      float realSpeedAtStartOfFrame = Vector3.Distance(State.position, State.positionPrevious);
      State.positionPrevious = State.position;
      Vector3 veloAtStartOfFrame = State.velocity;

      float speedRatioStartOfFrame = State.velocity.Length() / CarHandling.Current.MaxSpeed;

      Update_Velo_Sens();

      if (WantedInput.SteerDigital != 0f)
        WantedInput.Steer = WantedInput.SteerDigital;
      // Keeps 85% of the previous steering each frame: from 0 with full input it goes 0.15, then
      // 0.2775, and so on.
      State.realSteer = MathHelper.Lerp(WantedInput.Steer, State.realSteer, (0.85f));
      if (Math.Abs(State.realSteer) < 0.001f)
        State.realSteer = 0;

      // as soon as a car is at maximal turn for some time, its handling degrades
      if (speedRatioStartOfFrame > 0
        && Math.Abs(State.realSteer) > 0.01f
        && Math.Abs(WantedInput.Steer) > 0.95f
        ) // the poor thing is applying full turn now but maybe it hasn't for a while
      {
        // Records the game time when full steering began and returns to -1 as soon as full
        // steering stops.
        if (State.maxSteeringStartTime < 0d)
          State.maxSteeringStartTime = MelradexGame.gameTime.TotalGameTime.TotalSeconds;
      }
      else
      {
        if (State.maxSteeringStartTime > 0d) // car ain't full turning anymore?
          State.maxSteeringStartTime = -1d;
      }
      
      // Any brake input cancels the throttle.
      State.realThrottle = (WantedInput.Brakes > 0f ? 0f : WantedInput.Throttle);
      State.realBrakes = WantedInput.Brakes;

      // If at first I don't succeed -> go in reverse!
      if (State.veloSens < 0 && State.realThrottle > 0f && !Skidding)
      {
        // While rolling backwards without skidding, throttle becomes braking and is written back
        // to WantedInput.Brakes, which also lights the rear lights in
        // ComputeInstanceObjectsMatrices.
        State.realBrakes = Math.Max(State.realBrakes, State.realThrottle);
        WantedInput.Brakes = State.realBrakes;
        State.realThrottle = 0;
      }

      // A stopped car with no input holds full brake.
      if (State.velocity == Vector3.Zero && State.realBrakes == 0f && State.realThrottle == 0f)
        State.realBrakes = 1;

      State.accelerationGlobal = Vector3.Zero;

      // The engine never drops below Ralenti before the torque lookup.
      State.rpm = Math.Max(State.rpm, CarSpecifications.Ralenti);

      State.torque = CarHandling.Current.TorqueCurve.Evaluate(State.rpm);

      // Bots in top gear, outside a rolling start, get a torque multiplier: RandomTorque[ID]
      // offline or 1 in a network session, plus 0.015 per lap the player finished in the lead,
      // scaled by 0.3 on hard. In a session, two led laps give 1.03 on standard and 1.009 on hard.
      if (ID != PlayerCarIDs.X && ID != PlayerCarIDs.Y
        && State.gear == Specs.GearsCount && !RaceLogic.Instance.RollingStart)
      {
        // slightly randomize torque for bots or else they'll stick together all through the race
        State.torque *= (
          (Melradex.Networking.Utils.SessionOK ? 1f : CarBot.RandomTorque[ID])
          + 0.015f * RaceLogic.Instance.LapsFinishedFirstByPlayer
          * (RaceLogic.Instance.SettingDifficulty.Value == 2 ? 0.3f : 1f)
          );
      }

      // The clutch value is the remaining fraction of the gear-change timer, 1 just after a shift
      // and falling toward 0.
      if (State.gearChangeTimer.Started)
        State.clutch = (float)State.gearChangeTimer.RemainingRatio(MelradexGame.gameTime);
      else
        State.clutch = 0f;

      if (State.ClutchEngaged)
        State.realThrottle = 0;
      if (State.realThrottle > 0f)
      {
        float sideSlip = SideSlip;
        // The slide factor is Lerp(1, 0.25, sideSlip) below a slip of 0.5 and 0.625 from there on,
        // so a slip of 0.2 keeps 0.85 of the torque.
        float wheelTorque = (
          CarHandling.Current.MaxTorque
          * State.torque
          * State.realThrottle
          / Specs.GearRatioInverted(State.gear - 1)
          * (sideSlip < 0.5f ? MathHelper.Lerp(1.0f, 0.25f, sideSlip) : MathHelper.Lerp(0.625f, 0.625f, (sideSlip - 0.5f) * 2f))
          );
        State.accelerationGlobal += State.orientation.Forward * wheelTorque  / 0.014f;
      }

      // During a shift rpm blends from the value at the shift (clutch 1) toward the value implied
      // by last frame's real distance (clutch 0); otherwise it follows the start-of-frame speed
      // directly.
      if (State.ClutchEngaged)
        State.rpm = MathHelper.Lerp(EngineSpeedFromVehicleSpeed(State.gear, realSpeedAtStartOfFrame), State.rpmOnGearChange, State.clutch);
      else
        State.rpm = EngineSpeedFromVehicleSpeed(State.gear, veloAtStartOfFrame.Length());

      // Each NaN check rolls the car back to its start-of-frame state through Panic, so a NaN made
      // by the step before it never reaches the position.
      if (float.IsNaN(State.accelerationGlobal.X)
        || float.IsNaN(State.velocity.X)
        || float.IsNaN(State.position.X))
        Panic(veloAtStartOfFrame);

      // Only used in branches that need nonzero speed (drag above 0 or a speed ratio above 0).
      Vector3 normVeloBefore = Vector3.Normalize(State.velocity);

      if (float.IsNaN(State.accelerationGlobal.X)
        || float.IsNaN(State.velocity.X)
        || float.IsNaN(State.position.X))
        Panic(veloAtStartOfFrame);
      

      // Drag is the square of the speed ratio, 0.25 at half speed, and applies only when moving
      // forward.
      State.drag = (float)Math.Pow(speedRatioStartOfFrame, 2);
      if (State.veloSens > 0 && State.drag > 0)
      {
        State.accelerationGlobal += normVeloBefore * -ComputeActualDrag * CarSpecifications.MaxDrag * CarHandling.Current.MaxSpeed;
        if (float.IsNaN(State.accelerationGlobal.X))
          Panic(veloAtStartOfFrame);
      }

      if (float.IsNaN(State.accelerationGlobal.X)
        || float.IsNaN(State.velocity.X)
        || float.IsNaN(State.position.X))
        Panic(veloAtStartOfFrame);

      // Braking, skid friction and steering scrub all act against the start-of-frame direction of
      // travel.
      if (speedRatioStartOfFrame > 0)
      {
        // slow down when braking or cornering
        State.accelerationGlobal -= State.realBrakes * CarSpecifications.MaxBrake * normVeloBefore;
        // Skid friction is larger with less steering (2.5 times at zero steer, 1 time at full
        // steer), grows with slip and uses at least 0.05 as the speed ratio; without a skid,
        // steering costs steer to the fourth power, so half steer gives 0.0625 of that term.
        if (Skidding)
          State.accelerationGlobal -= normVeloBefore * MathHelper.Lerp(2.5f, 1,
            Math.Abs(State.realSteer)) * Math.Abs(SideSlip) * Math.Max(0.05f, speedRatioStartOfFrame)
            * 0.0001f * CarHandling.Current.FrictionSkiddingFactor
            ;
        else if (State.realSteer != 0)
          State.accelerationGlobal -= normVeloBefore * (float)Math.Pow(Math.Abs(State.realSteer), 4) * 0.0001f * speedRatioStartOfFrame;
      }

      if (float.IsNaN(State.accelerationGlobal.X)
        || float.IsNaN(State.velocity.X)
        || float.IsNaN(State.position.X))
        Panic(veloAtStartOfFrame);

      // Bank auto slowdown when not braking, unless throttling at low speed
      if (State.realBrakes == 0)
      {
        // With the nose up, Forward.Y is positive and the car is slowed; nose down, it is pushed
        // forward. The push is skipped when throttling below a speed ratio of 0.095 so a car can
        // pull away on a slope.
        if (!(WantedInput.Throttle > 0 && speedRatioStartOfFrame < 0.095f))
          State.accelerationGlobal += State.orientation.Forward * State.orientation.Forward.Y * -1 * 0.0001f;
      }

      if (float.IsNaN(State.accelerationGlobal.X)
        || float.IsNaN(State.velocity.X)
        || float.IsNaN(State.position.X))
        Panic(veloAtStartOfFrame);

      // The acceleration is capped to velocity change: for instance, using reverse, acceleration only stops the move, doesn't
      // cause some reverse movement
      if (Vector3.Dot(veloAtStartOfFrame, State.velocity + State.accelerationGlobal) < 0f)
        State.accelerationGlobal = -State.velocity;

      if (float.IsNaN(State.accelerationGlobal.X)
        || float.IsNaN(State.velocity.X)
        || float.IsNaN(State.position.X))
        Panic(veloAtStartOfFrame);

      // During a rolling start the velocity keeps the value set in Reset, though the position
      // still advances by it below.
      if (!RaceLogic.Instance.RollingStart)
        State.velocity = State.velocity + State.accelerationGlobal;

      // Recomputed because the direction may have flipped this frame, and the gearbox and yaw
      // steps read it.
      Update_Velo_Sens();

      // At most one shift per frame, tried in the order of Utils.Directions1D. An upshift needs
      // rpm above the torque curve's MaximumIndex and a gear below the top; any other direction is
      // treated as a downshift and needs gear above 1. With throttle applied, a downshift also
      // needs at least one second since the last change.
      if (!State.ClutchEngaged)
      {
        bool isGearChange = false;
        // if in ouga, don't change gears, or you will get an angular velocity so big the car ends spinning out of control
        // during the whole race, with stupid bumps in the walls everywhere
        foreach (int direction in Utils.Directions1D)
        {
          int newGear = State.gear + direction;
          if (!isGearChange
            && (direction == 1 || State.realThrottle == 0f || Timer.Ratio(MelradexGame.gameTime, State.timeOnGearChange, 1d) >= 1f))
          {
            // do not check gearbox if player is downshifting very quickly (in order to counter slide / sharp turn out)
            // as he needs his engine speed
            if (direction == 1 ? State.rpm > CarHandling.Current.TorqueCurve.MaximumIndex && State.gear < Specs.GearsCount :
                           State.gear > 1)
            {
              // The candidate gear is judged with the rpm that last frame's real distance would
              // give in that gear.
              float rpmIfChange = EngineSpeedFromVehicleSpeed(newGear, realSpeedAtStartOfFrame);
              float torqueIfChange = CarHandling.Current.TorqueCurve.Evaluate(rpmIfChange);
              // This is the opposite of the calcula in the Throttle == 0 point
              float gearRatioIfChange = ((1 / Specs.GearRatioInverted(newGear - 1)));

              // if the torque would be best in another gear, we change gear
              if (State.torque * 1 / Specs.GearRatioInverted(State.gear - 1) < torqueIfChange * gearRatioIfChange)
              {
                // The shift happens when torque divided by the gear's inverted ratio is larger in
                // the candidate gear than in the current one.
                isGearChange = true;
                Shift(newGear > State.gear);
              }
            }
          }
        }
      }

      // Raceway displacements
      Vector3 accelerationLocal = Vector3.Transform(State.accelerationGlobal, Matrix.Invert(State.orientation));
      // In XNA the local -Z axis is forward, so forward acceleration gives a positive pitch force;
      // the force is clamped to [-1, 1].
      float forcePitch = MathHelper.Clamp(accelerationLocal.Z * -1 * CarHandling.Current.PitchFactor, -1f, 1f);
      // pitch: deceleration -> dives, accelerate -> rears up
      if (forcePitch < 0 && State.realBrakes == 0)
        forcePitch = 0;
      // Pitch and roll forces are smoothed with 15% of the new value per frame; the roll force
      // follows yaw speed, grows with speed and opposes the turn.
      State.forcePitch = MathHelper.Lerp(State.forcePitch, forcePitch, 0.15f);
      State.forceRoll = MathHelper.Lerp(State.forceRoll,
        State.angularVelocityAroundOriginOfModel * -1f * CarHandling.Current.RollFactor * MyMath.SqrtN(speedRatioStartOfFrame, 2),
        0.15f);
        
      // The state gains the force and loses a fixed step in the direction of its sign each frame,
      // then is clamped to [-1, 1]; a roll of 0.01 with a 0.02 step becomes -0.01.
      State.pitchRollState.Y += State.forceRoll;
      if (State.pitchRollState.Y != 0f) // The less the car Rolls, the stronger it comes back to Up
        State.pitchRollState.Y -= CarHandling.Current.RollBar * State.RollBarStrength * Math.Sign(State.pitchRollState.Y);
      State.pitchRollState.Y = MathHelper.Clamp(State.pitchRollState.Y, -1f, 1f);

      State.pitchRollState.X += State.forcePitch;
      if (State.pitchRollState.X != 0f) // The less the car Pitches, the stronger it comes back to Up
        State.pitchRollState.X -= CarHandling.Current.Damper * State.DamperStrength * Math.Sign(State.pitchRollState.X);
      State.pitchRollState.X = MathHelper.Clamp(State.pitchRollState.X, -1f, 1f);

      // Taken before yaw changes the velocity and passed on as wasSkidding.
      bool skidding = Skidding;

      // Oversteer
      Update_OverSteer(speedRatioStartOfFrame, skidding, speedRatioStartOfFrame);

      // Angular Velocities
      Update_Angular_Velocities(speedRatioStartOfFrame, skidding);


      // If the car is changing its heading, an imaginary plane will act on the baricade through the front left corner
      // and the rear right corner (or the contrary): the displacement resulting from the intersection of the two planes
      // is how much the car moved this frame due to barricade collision
      Vector3 veloAfterCollBarrier;
      // Tests the box at the position the car would reach with its current velocity; the suspended
      // world for that position is stored and used by RepositionIfStillCollisionBarrier before
      // Update_Bones_and_World rebuilds it.
      bool hadACollisionWithABarrier = CheckCollision_NextFrame(out veloAfterCollBarrier, out State.worldForSuspendedBones);
      if (hadACollisionWithABarrier)
      {
        // Barrier hits on the first player car give a vibration strength of at least 0.8.
        if (ID == PlayerCarIDs.X)
          CollisionVibration = Math.Max(0.8f, Utils.clampRatio(VeloRatio));
        State.velocity = veloAfterCollBarrier;
      }

      State.position += State.velocity;

      // A car with no velocity and no angular motion keeps its last projection.
      if (!Vector3.Equals(State.velocity, Vector3.Zero)
        || State.angularVelocityAroundFrontAxis != 0f
        || State.angularVelocityAroundOriginOfModel != 0f)
        Update_PositionOrientation_AtTrackLevel(false);
      // Runs after the move because the projection may still leave the box across the barrier
      // plane.
      RepositionIfStillCollisionBarrier();

      Update_Bones_and_World(false);
    }

    /// <summary>
    /// The first player car plays its engine at 0.2 volume; other cars, and every car in demo mode,
    /// are scaled by their distance to the listener, with a further 0.66 in demo. Pitch runs from
    /// -1 at rpm 0 to 0.5 at rpm 1.
    /// </summary>
    public void UpdateAudio(int soundEngineIndex)
    {
      ref Audio.EngineState engineState = ref CarAudio.Engines.engineStates[soundEngineIndex];
      engineState.Volume = 0.2f *
        (
          Menu3DManager.Instance.ModeDemo || (ID != PlayerCarIDs.X) ?
          CarAudio.VolumeRatioFromPosition(State.position) * (Menu3DManager.Instance.ModeDemo ? 0.66f : 1f) :
          1f
        );
      CarAudio.Engines.engineStates[soundEngineIndex].Pitch = MathHelper.Lerp(-1f, 0.5f, Utils.clampRatio(State.rpm));
      if (ID == PlayerCarIDs.X)
      {
        // Skid volume is four times the slip, clamped, so 0.1 slip gives 0.4, and anything from
        // 0.15 up is limited to 0.6.
        float skidVolume = (RaceLogic.Instance.RollingStart || Menu3DManager.Instance.ModeDemo) ? 0.00f : Utils.clampRatio(Math.Abs(SideSlip) * 4f);
        float skidVolumeClamped = Math.Min(skidVolume, 0.6f); // Quite annoying at 1.f

        CarAudio.Skids.engineStates[0].Volume = skidVolumeClamped;
      }
    }
    public void Update_SkidInfo()
    {
      // In a race, bots leave marks only when ranked at most two behind the player, and every car
      // needs a rank above player rank − 6; in demo mode a car needs to be visible and within 15
      // car lengths of the camera.
      bool carShouldSkid = (!Menu3DManager.Instance.ModeDemo ? 
        ((isBot ? Rank <= PlayerCar0.Rank + 2 : true) && Rank > PlayerCar0.Rank - 6) :
        DisplayData.CurrentUpdate.IsVisible[ID] ? Vector3.Distance(MelradexGame.Instance.Camera.Pos, State.position) < MaxLengthOfEveryCar * 15f : false);
      // Mark opacity is six times the slip, clamped, so 0.05 slip gives 0.3; zero opacity resets
      // the marks instead of drawing.
      float skidmarksColorAlpha = (
        !carShouldSkid || !Skidding || State.velocity == Vector3.Zero ?
        0f :
        Utils.clampRatio(Math.Abs(SideSlip) * 6f));
      if (skidmarksColorAlpha == 0f)
      {
        if (skidInfo.AnyFrameIsSet)
          skidInfo.Reset();
      }
      else
      {
        // The mark direction is perpendicular to the velocity within the car's ground plane.
        skidInfo.Set(
          State.position, State.orientation.Up
          , State.orientation.Forward, State.orientation.Right
          , Vector3.Normalize(Vector3.Cross(State.velocity, State.orientation.Up)) // velocity: force the skid to match the side slip
          , skidmarksColorAlpha
          );
      }
    }

    /// <summary>
    /// Pushes the car along the barrier normal at most four times with doubling steps of 0.001,
    /// 0.002, 0.004 and 0.008, at most 0.015 in total, recomputing the suspended world after each
    /// push so the next test sees the new position.
    /// </summary>
    private void RepositionIfStillCollisionBarrier()
    {
      Vector3 collisionNormal;
      int pushCount = 1;
      while (pushCount < 5 && IntersectsClosestBarrier_Current(State.worldForSuspendedBones, out collisionNormal))
      {
        State.position += collisionNormal * 0.0005f * (float)Math.Pow(2d, pushCount++);
        State.worldForSuspendedBones = ComputeWorldForSuspendedBones(State.position, State.orientation, State.pitchRollState, Specs.Offset_CenterModel_to_PitchPivot);
      }
    }

    private float CorneringForce
    {
      get
      {
        // Cornering strength is full up to half speed, then falls linearly: a speed ratio of 0.8
        // gives 1 − 1.5 × 0.3 = 0.55, reaching 0 at about 1.17.
        float speedRatio = State.velocity.Length() / CarHandling.Current.MaxSpeed;
        float cf = (speedRatio < 0.5f ? 1f : Utils.clampRatio(1f - 1.5f * (speedRatio - 0.5f)));
        return ((float)Math.Sin(State.realSteer * Math.Abs(CarHandling.Current.FrontWheelTurnMax)) * cf);
      }
    }

    /// <summary>
    /// Same search without the collision plane and cross position, for points that do not need
    /// them.
    /// </summary>
    private bool Reposition(
      Vector3 pos
      , out Vector3 reposition
      , int previousAreaIndex
      , out int positionAreaIndex
      , float previousRatioIntoAreaSpline
      , out float ratioIntoAreaSpline
      )
    {
      Plane unusedCollPlane;
      float unusedRatioLowTop;
      return Reposition(pos, out reposition, previousAreaIndex, out positionAreaIndex, previousRatioIntoAreaSpline, out ratioIntoAreaSpline, false, out unusedCollPlane, out unusedRatioLowTop);
    }
    /// <summary>
    /// Finds the spline area nearest to pos and the ratio along it where the cross line l0–l1
    /// passes through pos, then projects pos onto that line. Returns false, with -1 in the area and
    /// ratio, when no area is found; the collision plane is only built when requested.
    /// </summary>
    private bool Reposition(
      Vector3 pos
      , out Vector3 reposition
      , int previousAreaIndex
      , out int positionAreaIndex
      , float previousRatioIntoAreaSpline
      , out float ratioIntoAreaSpline
      , bool computeCollPlaneAndRatioLowTop, out Plane collPlane, out float ratioLowTop
      )
    {
      int areaIndex = RoadTrack.Instance == null ? -1 : RoadTrack.Instance.FindArea(pos, previousAreaIndex);
      collPlane = new Plane();
      ratioLowTop = 0f;
      if (areaIndex == -1) // RoadTrack.Instance == null
      {
        reposition = Vector3.Zero; positionAreaIndex = -1;
        ratioIntoAreaSpline = -1f;
        return false;
      }

      bool found = false, searchOver = false;
      int tryCount = 0;
      Vector3 l0, l1; float curveLength;
      float ratio = -1f;
      // In the same area the previous ratio is the starting guess; in a new area the guess is the
      // signed distance from the cross plane at ratio 0, divided by the curve length.
      if (areaIndex == previousAreaIndex)
        ratio = previousRatioIntoAreaSpline;
      else
      { // We know the closest area but it's not the same as the previous so we proceed to the next steps anyway to be sure we are on track
        RoadTrack.Instance.GetInfo(areaIndex, 0f, out l0, out l1, out curveLength);
        ratio = -(new Plane(l0, l1, l1 + Vector3.Up)).DotCoordinate(pos) / curveLength;
      }
      if (ratio < 0 || ratio > 1)
        ratio = Utils.clampRatio(ratio);
      
      Plane collideP;
      float actualDist;
      float nextRatio;
      do
      {
        // Each pass builds the vertical plane through the cross line l0–l1 at the current ratio
        // and measures pos's signed distance from it.
        RoadTrack.Instance.GetInfo(areaIndex, ratio, out l0, out l1, out curveLength);
        collideP = new Plane(l0, l1, l1 + Vector3.Up);
        actualDist = collideP.DotCoordinate(pos);
        found = Math.Abs(actualDist) < 0.0001f;
        // Stops after 10 corrections or when the distance is under 0.0001.
        searchOver = tryCount >= 10 || ratio < 0 || ratio > 1;
        if (!searchOver && !found)
        {
          // A half Newton step: ratio 0.4, distance 0.02 and curve length 0.1 give nextRatio 0.2
          // and a new ratio of 0.3. A step past 1 moves 95% of the way to 1, and a step below 0
          // shrinks the ratio to 5% of its value.
          nextRatio = ratio - actualDist / curveLength;
          if (nextRatio > 1f)
            ratio = MathHelper.Lerp(ratio, 1f, 0.95f);
          else if (nextRatio < 0)
            ratio *= 0.05f;
          else
            ratio = (ratio + nextRatio) / 2;
          ++tryCount;
        }
      } while (!searchOver && !found);

      if (ratio < 0 || ratio > 1)
        ratio = Utils.clampRatio(ratio);

      // The projected point lies on the cross line at the final ratio and becomes the car's new
      // track position.
      reposition = Line3D.ProjectPoint(l0, l1, pos);
      ratioIntoAreaSpline = ratio;
      positionAreaIndex = areaIndex;

      if (computeCollPlaneAndRatioLowTop)
      { // We don't need this step each time, only when we are going to draw the cars (supensions), or detect collisions
        // The plane is built at whichever end of the cross line is nearer, from the barrier
        // tangent there and a third point from its cross product with the cross-line direction,
        // flipped by side; the barrier tests use this plane.
        bool closerToL0 = (reposition - l0).Length() < (reposition - l1).Length();
        Vector3 refPoint = closerToL0 ? l0 : l1;
        Vector3 tangentPoint = refPoint + RoadTrack.Instance.BarrierTangente(areaIndex, ratio, closerToL0);
        Vector3 thirdPlanePoint = refPoint + Vector3.Cross(tangentPoint - refPoint, (l0 - l1) * (closerToL0 ? 1 : -1));
        collPlane = new Plane(refPoint, tangentPoint, thirdPlanePoint);
        // Position across the track, for example 0.5 when the projected point is halfway between
        // l0 and l1.
        ratioLowTop = (reposition - l0).Length() / (l1 - l0).Length();
      }

      return true;
    }
    /// <summary>
    /// Projects the rear centre and both front wheels onto the track and, when all three succeed,
    /// rebuilds the orientation from them; then projects the timing point to update split times and
    /// laps. Each point keeps its own area and ratio in State, which serve as the next frame's
    /// search hints.
    /// </summary>
    private void Update_PositionOrientation_AtTrackLevel(bool isRaceRestart)
    {
      int oldAreaTiming = State.IndexAreaSpline[CarState.IDTiming];

      Vector3 newPosition, projFL, projFR;
      // The && evaluation stops at the first failed projection, and then the previous orientation
      // is kept.
      if (Reposition(State.position, out newPosition, State.IndexAreaSpline[CarState.IDRear], out State.IndexAreaSpline[CarState.IDRear], State.RatioIntoAreaSpline[CarState.IDRear], out State.RatioIntoAreaSpline[CarState.IDRear],
          true, out State.VirtualBarrierPlane, out State.ratioLow)
        && Reposition(ComputeFrontLeftWheelPos, out projFL, State.IndexAreaSpline[CarState.IDFrontLeft], out State.IndexAreaSpline[CarState.IDFrontLeft], State.RatioIntoAreaSpline[CarState.IDFrontLeft], out State.RatioIntoAreaSpline[CarState.IDFrontLeft])
        && Reposition(ComputeFrontRightWheelPos, out projFR, State.IndexAreaSpline[CarState.IDFrontRight], out State.IndexAreaSpline[CarState.IDFrontRight], State.RatioIntoAreaSpline[CarState.IDFrontRight], out State.RatioIntoAreaSpline[CarState.IDFrontRight])
        )
      {
        // Forward runs from the rear projection to the midpoint of the front projections; Up is
        // flipped if needed so it points upward, and Right is rebuilt from both.
        Vector3 forward = Vector3.Normalize((projFL + projFR) / 2 - newPosition);
        Vector3 right = projFR - projFL;
        State.orientation.Forward = forward;
        State.orientation.Up      = Vector3.Normalize(Vector3.Cross(forward, right * -1));
        if (State.orientation.Up.Y < 0)
          State.orientation.Up *= -1;
        State.orientation.Right   = Vector3.Normalize(Vector3.Cross(forward, State.orientation.Up));

        State.position = newPosition;

        // Speed is kept while the velocity direction follows the new Up through
        // MyMath.VectorProjection.
        if (State.velocity != Vector3.Zero)
          State.velocity = State.velocity.Length() * Vector3.Normalize(MyMath.VectorProjection(State.orientation.Up, State.velocity));
      }

      Vector3 projTiming;
      int oldSplitIndex = State.splitIndex;
      if (!Reposition(ComputeTimingPos, out projTiming, State.IndexAreaSpline[CarState.IDTiming], out State.IndexAreaSpline[CarState.IDTiming], State.RatioIntoAreaSpline[CarState.IDTiming], out State.RatioIntoAreaSpline[CarState.IDTiming]))
        Utils.BreakDebugger();
      int splitOffset = 0;
      int timingArea = State.IndexAreaSpline[CarState.IDTiming];
      float timingRatio = State.RatioIntoAreaSpline[CarState.IDTiming];
      // Clearing splitIndex first means the candidates are scanned from index 0 upward until one
      // contains the timing point.
      State.splitIndex = -1;
      int candidateSplit;
      while (splitOffset < SplitTimeInfo.Length && State.splitIndex == -1)
      {
        candidateSplit = (splitOffset + (State.splitIndex < 0 ? 0 : State.splitIndex)) % SplitTimeInfo.Length;
        if (SplitTimeInfo[candidateSplit].IsInside(timingArea, timingRatio))
          State.splitIndex = candidateSplit;
        else
          splitOffset++;
      }
      // Entering a split from outside every split clears its time; moving from one split into
      // another stamps the new one with the current time minus a random amount of up to 0.016 s.
      if (oldSplitIndex == -1 && State.splitIndex != -1)
        SplitTimeInfo[State.splitIndex].time = -1;
      if (oldSplitIndex != -1 && State.splitIndex != -1 && oldSplitIndex != State.splitIndex)
      {
        SplitTimeInfo[State.splitIndex].time = MelradexGame.gameTime.TotalGameTime.TotalSeconds
          - MathHelper.Lerp(0f, 0.016f, Utils.RandomRatio);
      }

      // counting laps
      int newArea = State.IndexAreaSpline[CarState.IDTiming];
      // On a reset the counter starts at the current area, so a grid slot in area AreaCount − 1
      // completes its first lap on entering area 0.
      if (isRaceRestart)
      {
        AreaChangeSum = newArea;
        return;
      }
      if (oldAreaTiming >= 0 && oldAreaTiming != newArea)
      {
        // With 10 areas, a car whose count reaches 9 and which enters area 0 completes a lap. The
        // count returns to 0 even when the caution flag blocks the lap.
        if (AreaChangeSum == RoadTrack.Instance.AreaCount - 1 && newArea == 0)
        {
          if (!RaceLogic.Instance.CautionFlagOut)
          {
            Lap++;

            // A player car that completes a lap while ranked first adds to
            // LapsFinishedFirstByPlayer, which raises the bots' top-gear torque in Update.
            if (ID == PlayerCarIDs.X || ID == PlayerCarIDs.Y)
            {
              if (Rank == 0)
                RaceLogic.Instance.LapsFinishedFirstByPlayer++;
            }
            // Stamped once, on the first lap beyond LapCount, with a random extra of up to 0.0166
            // s.
            if (FinishedRacingLaps && finishTime < 0)
              finishTime = MelradexGame.gameTime.TotalGameTime.TotalSeconds + MathHelper.Lerp(0f, 0.0166f, Utils.RandomRatio);
          }
          AreaChangeSum = 0;
        }
        else
        {
          // Neighbouring areas add or remove one; any other jump counts as a wrap, -1 when leaving
          // area 0 and +1 otherwise.
          if (Math.Abs(newArea - oldAreaTiming) == 1)
            AreaChangeSum += (newArea > oldAreaTiming ? 1 : -1);
          else // backward moving
            AreaChangeSum += (oldAreaTiming == 0 ? -1 : 1);
        }
      }
    }
    /// <summary>
    /// Throttling hard in a tight turn adds yaw around the front axle against the steering
    /// direction, three times as much while that yaw is nearly zero. Steering then turns the car
    /// around the front axle: steer 0.5 with a control factor of 1 and the usual 1.5 gives
    /// -0.00375. A stopped car turns only at full throttle.
    /// </summary>
    private void Update_OverSteer(float speedRatioStartOfFrame, bool wasSkidding, float veloRatio)
    {
      if (WantedInput.Throttle > 0.5f && Math.Abs(State.realSteer) > 0.2f)
      { // Make the oversteer increase when throttling on full turn
        State.angularVelocityAroundFrontAxis += Math.Sign(State.realSteer) * -0.001f
          * (Math.Abs(State.angularVelocityAroundFrontAxis) < 0.001f ? 3 : 1);
      }

      TurnAroundFrontAxis(-State.realSteer * 0.005f * CarHandling.Current.OversteerControlFactor
        * (CarHandling.Current.SpecialCaseFirstGearBurnout && State.gear == 1 ? (8 + 10f * (1 - Math.Abs(SideSlip)) * Math.Abs(State.realSteer)) : 1.5f)
        * (State.velocity == Vector3.Zero && State.realThrottle != 1f ? 0 : 1));
    }
    /// <summary>
    /// Steering adds yaw above a speed ratio of 0.003. The yaw rotates Forward about Up, reversed
    /// when rolling backwards without a skid, and is halved each frame; below 0.001, or when
    /// stopped, it is dropped. Without a skid, or when the slip changes side, velocity snaps to
    /// Forward; otherwise it turns toward Forward by a fixed angle per frame.
    /// </summary>
    private void Update_Angular_Velocities(float speedRatioStartOfFrame, bool wasSkidding)
    {
      float sidePrevious = SideSlip;

      // ORIENTATION
      if (speedRatioStartOfFrame > 0.003f)
      {
        State.angularVelocityAroundOriginOfModel -= CarHandling.Current.TyreCorneringPerformance * CorneringForce;
      }
      if (State.velocity != Vector3.Zero && Math.Abs(State.angularVelocityAroundOriginOfModel) >= 0.001f)
      {
        State.orientationOffsetThisFrame = State.angularVelocityAroundOriginOfModel * (Skidding ? 1f : State.veloSens);
        Matrix rm = MyMath.MatrixRotationAxisCenter(Vector3.Zero, State.orientation.Up, State.orientationOffsetThisFrame);
        State.orientation.Forward = Vector3.Transform(State.orientation.Forward, rm);
        // Up is unchanged by a rotation about itself, so only Right needs rebuilding.
        State.orientation.Right = Vector3.Cross(State.orientation.Forward, State.orientation.Up);

        State.angularVelocityAroundOriginOfModel *= 0.5f;
      }
      else
      {
        State.orientationOffsetThisFrame = 0f;
        State.angularVelocityAroundOriginOfModel = 0f;
      }

      // VELOCITY: did the orientation offset had an effect this frame?
      if (!wasSkidding || Math.Sign(sidePrevious) != Math.Sign(SideSlip))
      {
        if (State.velocity != Vector3.Zero)
          State.velocity = State.orientation.Forward * State.velocity.Length() * State.veloSens;
      }
      else
      {
        // The first-gear burnout case turns the velocity by 0.053 per frame; Racing2 raises the
        // angle by up to double with the slip.
        float veloOffset = Math.Sign(SideSlip) * (CarHandling.Current.SpecialCaseFirstGearBurnout && State.gear == 1 ? 0.053f : CarHandling.Current.VeloConvergeToOrientationFactor);
        if (MelradexGame.Id == MelradexGame.ID.Racing2)
          veloOffset *= 1 + Utils.clampRatio(Math.Abs(SideSlip));
        State.velocity = Vector3.Transform(State.velocity
          , Matrix.CreateFromAxisAngle(State.orientation.Up, veloOffset)
          );
      }

      // "t slides":
      //   Angular velocity + input from front wheels --> around the front axle (doesn't change its position)
      if (Math.Abs(State.angularVelocityAroundFrontAxis) > 0.00001f)
      {
        // Make the input wheel turn keep longer on t-slides
        State.angularVelocityAroundFrontAxis = MathHelper.Clamp(State.angularVelocityAroundFrontAxis, -0.4f, 0.4f);

        // Front-axle yaw is clamped to ±0.4, applied, then reduced by
        // Utils.ScalarDecreaseRangeLinear with a step of 0.002.
        TurnAroundFrontAxis(State.angularVelocityAroundFrontAxis);

        State.angularVelocityAroundFrontAxis = Utils.ScalarDecreaseRangeLinear(State.angularVelocityAroundFrontAxis, 0.002f);
      }
      else
        State.angularVelocityAroundFrontAxis = 0;
    }
    /// <summary>
    /// Rotates the position about the front axle point, so the front axle stays in place and the
    /// rear swings; Forward turns by the same angle.
    /// </summary>
    private void TurnAroundFrontAxis(float angularVelocity)
    {
      Vector3 frontAxis = State.position + State.orientation.Forward * Specs.Offset_CenterModel_to_FrontAxisPivot;
      State.position = Vector3.Transform(State.position, MyMath.MatrixRotationAxisCenter(frontAxis, State.orientation.Up, angularVelocity));
      State.orientation.Forward = Vector3.Transform(State.orientation.Forward, MyMath.MatrixRotationAxisCenter(Vector3.Zero, State.orientation.Up, angularVelocity));
      State.orientation.Right = Vector3.Cross(State.orientation.Forward, State.orientation.Up);
    }
    /// <summary>
    /// On a hit, velocity moving into the plane gets Reflect(v, n) − v, which is −2(v·n)n, and
    /// keeps 0.6 of that plus the old velocity, then 0.9 of the result. With n = (1,0,0) and v =
    /// (−0.1,0,−0.5): offset (0.2,0,0), then (0.02,0,−0.5), then (0.018,0,−0.45).
    /// </summary>
    private bool CheckCollision_NextFrame(out Vector3 veloAfterCollBarrier, out Matrix worldSuspendedNext)
    {
      // The impulse
      worldSuspendedNext = ComputeWorldForSuspendedBones(State.position + State.velocity, State.orientation, State.pitchRollState, Specs.Offset_CenterModel_to_PitchPivot);
      Vector3 collisionNormal;
      if (IntersectsClosestBarrier_Next(worldSuspendedNext, out collisionNormal))
      {
        State.lastCollisionFrame = MelradexGame.CurrentFrame;
        // A velocity offset proving the visual effect of "car bounces off barrier"
        Vector3 veloOffset = (Vector3.Dot(State.velocity, collisionNormal) > 0f ? Vector3.Zero : Vector3.Reflect(State.velocity, collisionNormal) - State.velocity);

        // Computing angular velocity towards the right directton
        // SOMEWHAT: I found which barrier collides with the car, but not where to apply oversteering
        bool foundCorner = false;
        int cornerIndex = -1;
        // The first touching corner box decides the yaw: corners 0 and 3 turn one way, 1 and 2 the
        // other; corners 0 and 1 scale by side slip, 2 and 3 by the bounce size.
        for (int corner = 0; corner < 4 && !foundCorner; corner++)
        {
          BoundingBox box = Specs.boundingBoxData.BoxesForCornersAlongZ[corner];
          Vector3 newCollisionNormal;
          foundCorner = IntersectsBarrier(State.VirtualBarrierPlane, box, Specs.boundingBoxData.OriginalTransform, worldSuspendedNext, out newCollisionNormal);
          if (foundCorner)
            cornerIndex = corner;
        }
        if (foundCorner)
        {
          float rotationSense = ((cornerIndex % 2 == 0) ? 1 : -1) * ((cornerIndex < 2) ? -1 : 1);
          State.angularVelocityAroundFrontAxis += rotationSense
            * (cornerIndex < 2 ? Math.Abs(SideSlip) * 0.067f : veloOffset.Length());
        }
        else Utils.DebugOut("!!! Angular Velocity : No Corner FOUND !!!");

        veloAfterCollBarrier = State.velocity + veloOffset * 0.6f;
        veloAfterCollBarrier *= 0.9f; // Brakes a little when colliding

        return true;
      }
      veloAfterCollBarrier = Vector3.Zero;
      return false;
    }
    /// <summary>
    /// A car off every area has no barrier plane, so it reports no contact.
    /// </summary>
    public bool IntersectsClosestBarrier_Next(Matrix worldSuspended, out Vector3 collisionNormal)
    {
      if (State.IndexAreaSpline[CarState.IDRear] == -1)
      {
        collisionNormal = Vector3.Zero;
        return false;
      }

      return IntersectsClosestBarrier(State.VirtualBarrierPlane, Specs.boundingBoxData
        , worldSuspended
        , out collisionNormal);
    }
    public bool IntersectsClosestBarrier_Current(Matrix worldSuspended, out Vector3 collisionNormal)
    {
      if (State.IndexAreaSpline[CarState.IDRear] == -1)
      {
        collisionNormal = Vector3.Zero;
        return false;
      }

      return IntersectsClosestBarrier(State.VirtualBarrierPlane, Specs.boundingBoxData
        , worldSuspended
        , out collisionNormal);
    }
    // Static too for sequential version
    public static bool IntersectsClosestBarrier(
      Plane barrierCollPlane,
      Drawing3D_V2.BoundingBoxTransformable boundingBoxData,
      Matrix worldSuspended,
      out Vector3 collisionNormal)
    {
      return IntersectsBarrier(
          barrierCollPlane
          , boundingBoxData.OriginalBox, boundingBoxData.OriginalTransform
          , worldSuspended, out collisionNormal);
    }
    /// <summary>
    /// Moves the plane into the box's own space and counts only a box crossing the plane; a box
    /// wholly on either side returns false. The normal returned is the plane's world-space normal.
    /// </summary>
    public static bool IntersectsBarrier(
      Plane barrierCollPlane,
      BoundingBox originalBox, Matrix boxOriginalTransform,
      Matrix worldSuspended,
      out Vector3 collisionNormal)
    {
      collisionNormal = Vector3.Zero;

      Matrix worldToBoxLocal = Matrix.Invert(boxOriginalTransform * worldSuspended);
      Plane newPlane = Plane.Transform(barrierCollPlane, worldToBoxLocal);
      PlaneIntersectionType intersection = originalBox.Intersects(newPlane);

      if (intersection == PlaneIntersectionType.Intersecting)
      {
        collisionNormal = barrierCollPlane.Normal;
        return true;
      }
      else return false;
    }

    /// <summary>
    /// Turns the wheel bones and rebuilds the world matrices; collision repositioning passes true
    /// so the wheels do not turn twice in one frame.
    /// </summary>
    private void Update_Bones_and_World(bool isCollisionReposition)
    {
      if (!isCollisionReposition) // Updates wheels carving when colliding a wall
      {
        // Wheels turn by distance over radius: a speed of 0.02 and a diameter of 0.5 add 0.08
        // radians, reversed when rolling backwards, and follow the engine when skidding.
        float rotationSense = State.veloSens * (Skidding ? WheelSpeedFromEngineSpeed : State.velocity.Length());
        Vector3 rotationFront = Vector3.UnitY * rotationSense * 2f / Specs.FrontWheelDiameter;
        Vector3 rotationRear = Vector3.UnitY * rotationSense * 2f / Specs.RearWheelDiameter;
        AddRotation(Bones.boneRearLeftWheel, rotationRear);
        AddRotation(Bones.boneRearRightWheel, rotationRear);
        AddRotation(Bones.boneFRWheel, rotationFront);
        AddRotation(Bones.boneFLWheel, rotationFront);

        float steering = CarHandling.Current.FrontWheelTurnMax * State.WheelTurnRotation;
        SetRotationZ(Bones.boneFRWheel, steering);
        SetRotationZ(Bones.boneFLWheel, steering);
      }

      // The plain world matrix has no pitch or roll; the suspended one adds them for the body and
      // the collision box.
      State.world = State.orientation;
      State.world *= Matrix.CreateTranslation(State.position);
      State.worldForSuspendedBones = ComputeWorldForSuspendedBones(State.position, State.orientation, State.pitchRollState, Specs.Offset_CenterModel_to_PitchPivot);

      // Collision info and draft clearing only happen with a track and a valid rear area; the
      // draft starts again from 0 for the next frame's Draft setter calls.
      if (RoadTrack.Instance != null && State.IndexAreaSpline[CarState.IDRear] >= 0)
      {
        CollisionsInfo.areaIndex = State.IndexAreaSpline[CarState.IDRear];
        CollisionsInfo.ratioIntoArea = State.RatioIntoAreaSpline[CarState.IDRear];
        CollisionsInfo.timingArea = State.IndexAreaSpline[CarState.IDTiming];
        CollisionsInfo.timingRatio = State.RatioIntoAreaSpline[CarState.IDTiming];

        State.draft = 0f;
      }
    }
    private Matrix ComputeRoll(Vector2 pitchRollState)
    {
      return Matrix.CreateRotationZ(pitchRollState.Y * Specs.RollMaxAngle);
    }
    private Matrix ComputePitch(Vector2 pitchRollState, float Offset_CenterModel_to_PitchPivot)
    {
      return MyMath.MatrixRotationAxisCenter(Vector3.UnitZ * -1 * Offset_CenterModel_to_PitchPivot, Vector3.UnitX, pitchRollState.X * Specs.PitchMaxAngle);
    }
    public Matrix ComputeWorldForSuspendedBones(Vector3 position, Matrix orientation, Vector2 pitchRollState, float Offset_CenterModel_to_PitchPivot)
    {
      // XNA multiplies row vectors, so roll about Z comes first, then pitch about X through the
      // pivot at −Offset along Z, then orientation and translation; states in [−1, 1] are scaled
      // by the maximum angles.
      return ComputeRoll(pitchRollState) * ComputePitch(pitchRollState, Offset_CenterModel_to_PitchPivot) * orientation * Matrix.CreateTranslation(position);
    }

    // RENDERING

    public bool IsVisibleByUpdateCamera(out float distanceToUpdateCamera)
    {
      // The sphere is tested in the free camera's frustum when QuakeCam is enabled and in the
      // update camera's otherwise; a missing frustum counts as not visible, and the distance is 0
      // when hidden.
      BoundingSphere bs               = Specs.boundingSphere.Transform(State.worldForSuspendedBones);

      BoundingFrustum cameraFrustum   = (QuakeCam.Enabled ? QuakeCam.Instance.Frustum : DisplayData.CurrentUpdate.CamInfo.Frustum);
      if (cameraFrustum != null && cameraFrustum.Contains(bs) != ContainmentType.Disjoint)
      {
        distanceToUpdateCamera = Vector3.Distance((QuakeCam.Enabled ? QuakeCam.Instance.Pos : DisplayData.CurrentUpdate.CamInfo.Pos), Vector3.Transform(Specs.boundingSphere.Center, State.worldForSuspendedBones));
        return true;
      }
      distanceToUpdateCamera = 0f;
      return false;
    }
    /// <summary>
    /// Records visibility and detail level, then queues instance matrices for the current update
    /// buffer. The first player car on the results screen or in the paint shop uses its display
    /// transform with full-detail meshes; every other case uses the car's world matrices, with
    /// low-poly wheels and garniture when far away.
    /// </summary>
    public void ComputeInstanceObjectsMatrices(bool isVisible, bool isLowPoly)
    {
      DisplayData.CurrentUpdate.IsVisible[ID] = isVisible;
      DisplayData.CurrentUpdate.IsFarAwayLowPoly[ID] = isLowPoly;

      if (DisplayData.CurrentUpdate.IsVisible[ID])
      {
        if (RaceLogic.Instance.ShowingResults && ID == PlayerCarIDs.X)
        {
          Matrix world = ShowingResultsTransformCar;

          DisplayData.CurrentUpdate.Wheel.AddCall(transforms[Bones.meshFLWheel.ParentBone.Index] * world);
          DisplayData.CurrentUpdate.Wheel.AddCall(transforms[Bones.meshRLWheel.ParentBone.Index] * world);
          // Right-hand wheels use the same wheel mesh turned half a turn about Z.
          DisplayData.CurrentUpdate.Wheel.AddCall(Matrix.CreateRotationZ(MathHelper.Pi) * transforms[Bones.meshFRWheel.ParentBone.Index] * world);
          DisplayData.CurrentUpdate.Wheel.AddCall(Matrix.CreateRotationZ(MathHelper.Pi) * transforms[Bones.meshRRWheel.ParentBone.Index] * world);

          DisplayData.CurrentUpdate.Garniture(Specs.ID).AddCall(transforms[Bones.meshGarniture.ParentBone.Index] * world);
          DisplayData.CurrentUpdate.Suspended(Specs.ID).AddCall(transforms[Bones.meshNotSuspended.ParentBone.Index] * world);
        }
        else if (RaceLogic.Instance.GarageOrPaintShop == RaceLogic.GaragePaintShop.PaintShop && ID == PlayerCarIDs.X)
        {
          Matrix world = GarageTransformCar;

          DisplayData.CurrentUpdate.Wheel.AddCall(transforms[Bones.meshFLWheel.ParentBone.Index] * world);
          DisplayData.CurrentUpdate.Wheel.AddCall(transforms[Bones.meshRLWheel.ParentBone.Index] * world);
          DisplayData.CurrentUpdate.Wheel.AddCall(Matrix.CreateRotationZ(MathHelper.Pi) * transforms[Bones.meshFRWheel.ParentBone.Index] * world);
          DisplayData.CurrentUpdate.Wheel.AddCall(Matrix.CreateRotationZ(MathHelper.Pi) * transforms[Bones.meshRRWheel.ParentBone.Index] * world);

          DisplayData.CurrentUpdate.Garniture(Specs.ID).AddCall(transforms[Bones.meshGarniture.ParentBone.Index] * world);
          DisplayData.CurrentUpdate.Suspended(Specs.ID).AddCall(transforms[Bones.meshNotSuspended.ParentBone.Index] * world);
        }
        else // LOW POLY
        {
          MeshInstance wheelIMesh = DisplayData.CurrentUpdate.IsFarAwayLowPoly[ID] ? DisplayData.CurrentUpdate.WheelLowPoly : DisplayData.CurrentUpdate.Wheel;
          wheelIMesh.AddCall(transforms[Bones.meshFLWheel.ParentBone.Index] * State.world);
          wheelIMesh.AddCall(transforms[Bones.meshRLWheel.ParentBone.Index] * State.world);
          wheelIMesh.AddCall(Matrix.CreateRotationZ(MathHelper.Pi) * transforms[Bones.meshFRWheel.ParentBone.Index] * State.world);
          wheelIMesh.AddCall(Matrix.CreateRotationZ(MathHelper.Pi) * transforms[Bones.meshRRWheel.ParentBone.Index] * State.world);

          // Near cars draw the unsuspended parts with the plain world and the garniture and rear
          // lights with the suspended one; rear lights appear only while braking.
          if (!DisplayData.CurrentUpdate.IsFarAwayLowPoly[ID])
          {
            DisplayData.CurrentUpdate.Suspended(Specs.ID).AddCall(transforms[Bones.meshNotSuspended.ParentBone.Index] * State.world);
            DisplayData.CurrentUpdate.Garniture(Specs.ID).AddCall(transforms[Bones.meshGarniture.ParentBone.Index] * State.worldForSuspendedBones);
            if (WantedInput.Brakes > 0f && Bones.HasMeshLightsRear)
              DisplayData.CurrentUpdate.LightsRear(Specs.ID).AddCall(transforms[Bones.meshLightsRear.ParentBone.Index] * State.worldForSuspendedBones);
          }
          else
          {
            DisplayData.CurrentUpdate.GarnitureLowPoly(Specs.ID).AddCall(transforms[Bones.meshGarniture.ParentBone.Index] * State.worldForSuspendedBones);
          }
        }
      }
    }
    /// <summary>
    /// Copies the four matrices and positions into this car's slots in the update buffer through
    /// references.
    /// </summary>
    public void FlushStateIntoDisplayData()
    {
      ref Matrix orientationRef = ref DisplayData.CurrentUpdate.Orientations[ID];
      orientationRef = State.orientation;

      ref Matrix worldSuspRef = ref DisplayData.CurrentUpdate.WorldSuspended[ID];
      worldSuspRef = State.worldForSuspendedBones;

      ref Matrix worldRef = ref DisplayData.CurrentUpdate.WorldNotSuspended[ID];
      worldRef = State.world;

      ref Vector3 positionRef = ref DisplayData.CurrentUpdate.Positions[ID];
      positionRef = State.position;
    }

    /// <summary>
    /// Draws one garage car directly with the body mesh's first effect, applying pass 0 after each
    /// parameter change. In the color pass the number, roof decal and shadow are alpha blended, the
    /// shadow lifted 0.001, and blending is set back to Opaque afterwards.
    /// </summary>
    public void DrawGarageCar(Matrix world, int SpecsID, bool isColorPass, string techniqueName)
    {
      Effect      carEffect           = Specs.meshMainBody.Effects[0]; // all effects are the same

      carEffect.Parameters["World"]   .SetValue(transforms[Specs.meshMainBody.ParentBone.Index] * world);
      carEffect.Parameters["View"]    .SetValue(MelradexGame.Instance.Camera.View);
      carEffect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);
      carEffect.CurrentTechnique      = carEffect.Techniques[techniqueName];
      carEffect.Parameters["Texture"] .SetValue(RaceLogic.Instance.GarageColor(SpecsID));
      carEffect.CurrentTechnique.Passes[0].Apply();
      Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(Specs.meshMainBody.MeshParts[0]); // main body

      if (isColorPass)
      {
        MelradexGame.Draw2D.Device.BlendState = BlendState.AlphaBlend;
        carEffect.Parameters["Texture"].SetValue(RaceLogic.Instance.GarageNumber(SpecsID));
        carEffect.CurrentTechnique.Passes[0].Apply();
        Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(Specs.meshDoors.MeshParts[0]); // doors (number)
        carEffect.Parameters["Texture"].SetValue(RaceLogic.Instance.GarageDecalTop(SpecsID));
        carEffect.CurrentTechnique.Passes[0].Apply();
        Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(Specs.meshTop.MeshParts[0]); // top (decal)
      }

      carEffect.Parameters["Texture"] .SetValue(PaletteTexture);
      if (isColorPass)
      {
        carEffect.Parameters["World"].SetValue(transforms[Specs.meshShadow.ParentBone.Index] * world * Matrix.CreateTranslation(Vector3.Up * 0.001f));
        carEffect.CurrentTechnique.Passes[0].Apply();
        Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(Specs.meshShadow.MeshParts[0]); // shadow
        MelradexGame.Draw2D.Device.BlendState = BlendState.Opaque;
      }

      carEffect.Parameters["World"] .SetValue(transforms[Bones.meshGarniture.ParentBone.Index] * world);
      carEffect.CurrentTechnique.Passes[0].Apply();
      Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(Bones.meshGarniture.MeshParts[0]); // garniture

      for (int wheelIndex = 0; wheelIndex < 4; wheelIndex++)
      {
        ModelMesh wheel = Bones.meshesWheel[wheelIndex];
        // Odd wheel indices are turned half a turn about Z, and every wheel uses the shared wheel
        // mesh from the draw buffer.
        carEffect.Parameters["World"].SetValue(
          (wheelIndex % 2 == 1 ? Matrix.CreateRotationZ(MathHelper.Pi) : Matrix.Identity)
          * transforms[wheel.ParentBone.Index] * world);
        carEffect.CurrentTechnique.Passes[0].Apply();
        Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(DisplayData.CurrentDraw.Wheel.mesh.MeshParts[0]); // wheel
      }

      if (Bones.HasNotSuspended)
      {
        carEffect.Parameters["World"].SetValue(transforms[Bones.meshNotSuspended.ParentBone.Index] * world);
        carEffect.CurrentTechnique.Passes[0].Apply();
        Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(DisplayData.CurrentDraw.Suspended(Specs.ID).mesh.MeshParts[0]); // not suspended
      }
    }

    /// <summary>
    /// Branches in order: results view, paint shop, garage (which hands all drawing to
    /// Garage.DrawAllGarageCars and skips the shadow), then a visible car from the draw buffer with
    /// low-poly choice; a hidden car draws nothing.
    /// </summary>
    public void DrawMainBody(bool isColorPass, string techniqueName)
    {
      if (RaceLogic.Instance.ShowingResults && ID == PlayerCarIDs.X)
        DrawBoneOfMainBody(Specs.meshMainBody, ShowingResultsTransformCar, isColorPass, techniqueName);
      else if (RaceLogic.Instance.GarageOrPaintShop == RaceLogic.GaragePaintShop.PaintShop && ID == PlayerCarIDs.X)
        DrawBoneOfMainBody(Specs.meshMainBody, GarageTransformCar, isColorPass, techniqueName);
      else if (RaceLogic.Instance.GarageOrPaintShop == RaceLogic.GaragePaintShop.Garage && ID == PlayerCarIDs.X)
      {
        Garage.DrawAllGarageCars(isColorPass, techniqueName);
        return;
      }
      else if (DisplayData.CurrentDraw.IsVisible[ID])
      { // LOW POLY
        DrawBoneOfMainBody(
          DisplayData.CurrentDraw.IsFarAwayLowPoly[ID] ? Specs.meshMainLowPoly : Specs.meshMainBody,
          DisplayData.CurrentDraw.WorldSuspended[ID], isColorPass, techniqueName
        );
      }
      else
        return;

      if (isColorPass)
      {
        Effect carEffect = Specs.meshShadow.Effects[0];
        carEffect.CurrentTechnique = carEffect.Techniques[techniqueName];
        // The shadow is lifted 0.005 on the results screen and 0.002 along the suspended Up in a
        // race; blending is left at AlphaBlend, which DrawBoneOfMainBody sets back to Opaque on
        // the next body.
        carEffect.Parameters["World"].SetValue(transforms[Specs.meshShadow.ParentBone.Index] *
          (RaceLogic.Instance.ShowingGarageOrPaintShop && ID == PlayerCarIDs.X ? Matrix.CreateTranslation(0f, 0f, 0f) * GarageTransformCar :
           RaceLogic.Instance.ShowingResults && ID == PlayerCarIDs.X ? Matrix.CreateTranslation(0f, 0.005f, 0f) * ShowingResultsTransformCar :
            DisplayData.CurrentDraw.WorldNotSuspended[ID] * Matrix.CreateTranslation(DisplayData.CurrentDraw.WorldSuspended[ID].Up * 0.002f)
          ));
        carEffect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
        carEffect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);
        carEffect.Parameters["Texture"].SetValue(PaletteTexture);
        MelradexGame.Draw2D.Device.BlendState = BlendState.AlphaBlend;
        Specs.meshShadow.Draw();
      }
    }

    /// <summary>
    /// Draws a small preview from the main body's first effect with a fixed light direction of (0,
    /// 2, 1): body in BodyColor, garniture in the palette, doors with the driver number, then two
    /// wheels placed from the front-axle and wheel-bone offsets along the world axes.
    /// </summary>
    public void DrawIcon(string techniqueName, Matrix world, Matrix view, Matrix proj)
    {
      world *= Specs.IconTransform;
      Effect carEffect = Specs.meshMainBody.Effects[0];
      carEffect.Parameters["View"].SetValue(view);
      carEffect.Parameters["Projection"].SetValue(proj);
      carEffect.Parameters["LightDirection"].SetValue(Vector3.Left * 0 + Vector3.Up * 2 + Vector3.Backward);

      // Draw main body ---------------------------------------------------------------
      carEffect.CurrentTechnique = carEffect.Techniques[techniqueName];
      carEffect.Parameters["World"].SetValue(world);
      carEffect.Parameters["Texture"].SetValue(BodyColor);
      carEffect.CurrentTechnique.Passes[0].Apply();
      Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(Specs.meshMainBody.MeshParts[0]);

      carEffect.Parameters["Texture"].SetValue(PaletteTexture);

      // Draw interior
      carEffect.CurrentTechnique.Passes[0].Apply();
      Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(Specs.meshGarniture.MeshParts[0]);

      // Draw the driver Number
      carEffect.Parameters["Texture"].SetValue(CarNumber.Textures[DriverNumber]);
      carEffect.CurrentTechnique.Passes[0].Apply();
      Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(Specs.meshDoors.MeshParts[0]);

      carEffect.Parameters["Texture"].SetValue(PaletteTexture);
      carEffect.Parameters["World"].SetValue(world * Matrix.CreateTranslation(world.Right * Specs.Offset_CenterModel_to_FrontAxisPivot
        + world.Up * Specs.Offset_Lateral_Wheel.X
        + world.Backward * Bones.meshFLWheel.ParentBone.Transform.Translation.Y
        ));
      carEffect.CurrentTechnique.Passes[0].Apply();
      Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(DisplayData.CurrentDraw.Wheel.mesh.MeshParts[0]);

      carEffect.Parameters["World"].SetValue(world * Matrix.CreateTranslation(world.Up * Specs.Offset_Lateral_Wheel.X
        + world.Backward * Bones.meshFLWheel.ParentBone.Transform.Translation.Y
        ));
      carEffect.CurrentTechnique.Passes[0].Apply();
      Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(DisplayData.CurrentDraw.Wheel.mesh.MeshParts[0]);
    }

    /// <summary>
    /// Configures every effect of the mesh for the technique and camera, applying the body color
    /// only in the color pass. On the results screen or in the paint shop the color pass then adds
    /// the number and decals at the same world matrix.
    /// </summary>
    private void DrawBoneOfMainBody(ModelMesh boneMesh, Matrix worldParam, bool isColorPass, string techniqueName)
    {
      MelradexGame.Draw2D.Device.BlendState = BlendState.Opaque;

      foreach (Effect carEffect in boneMesh.Effects)
      {
        carEffect.CurrentTechnique = carEffect.Techniques[techniqueName];
        carEffect.Parameters["World"].SetValue(transforms[boneMesh.ParentBone.Index] * worldParam);
        carEffect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
        carEffect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);
        if (isColorPass) 
          carEffect.Parameters["Texture"].SetValue(BodyColor);
      }
      if (boneMesh == Specs.meshMainBody)
        DrawMainBodyHighPolyCount += boneMesh.MeshParts[0].PrimitiveCount; // XNA model has only one mesh part
      else if (boneMesh == Specs.meshMainLowPoly)
        DrawMainBodyLowPolyCount += boneMesh.MeshParts[0].PrimitiveCount;
      boneMesh.Draw();
      
      if (RaceLogic.Instance.ShowingResults || RaceLogic.Instance.GarageOrPaintShop == RaceLogic.GaragePaintShop.PaintShop)
      {
        if (isColorPass)
        {
          DrawNumberAndDecals(worldParam, techniqueName);
        }
      }
    }

    /// <summary>
    /// Reads the light direction currently set on the body's first effect and passes it on;
    /// DrawDecal normalizes it and writes it back. A roof decal ID of 0 draws no roof decal, and a
    /// remote player's customisation replaces the ID.
    /// </summary>
    public void DrawNumberAndDecals(Matrix worldParam, string techniqueName)
    {
      Vector3 lightDir = Specs.meshMainBody.Effects[0].Parameters["LightDirection"].GetValueVector3();

      MelradexGame.Draw2D.Device.BlendState = BlendState.AlphaBlend;
      DrawDecal(Specs.meshDoors, CarNumber.Textures[DriverNumber], worldParam, techniqueName, lightDir);
      int decalID = (ID == PlayerCarIDs.X ? RaceLogic.Instance.SettingDecalRoof().Value : RaceLogic.Instance.NamesAndNumbers[ID].DecalRoof);
      if (RemoteGamerCustomisation != null)
        decalID = RemoteGamerCustomisation.Decal;
      if (decalID != 0)
        DrawDecal(Specs.meshTop, Decals.TexturesTop[decalID], worldParam, techniqueName, lightDir);
    }

    /// <summary>
    /// A remote player's customisation comes first, then the table number for every car but the
    /// first player, then the player's number setting.
    /// </summary>
    public int DriverNumber
    {
      get
      {
        if (RemoteGamerCustomisation != null)
          return RemoteGamerCustomisation.Number;
        if (ID != PlayerCarIDs.X)
          return RaceLogic.Instance.NamesAndNumbers[ID].Number;
        return RaceLogic.Instance.SettingPlayerNumber().Value;
      }
    }

    private CarNetwork.PlayerInfo RemoteGamerCustomisation;
    /// <summary>
    /// A non-null customisation replaces BodySolidColor with the color its ratio selects; null
    /// removes the override but keeps the color already set. The first player car still shows the
    /// player color setting.
    /// </summary>
    public void SetRemoteGamerCustomisation(CarNetwork.PlayerInfo customisation)
    {
      RemoteGamerCustomisation = customisation;
      if (RemoteGamerCustomisation != null)
        BodySolidColor = new SolidTexture(RaceLogic.Instance.SettingPlayerColor().ColorByRatio(RemoteGamerCustomisation.Color));
    }
    /// <summary>
    /// Every decal mesh is drawn with the main body's first effect, with all parameters set and
    /// pass 0 applied before the single mesh part is drawn.
    /// </summary>
    private void DrawDecal(ModelMesh mesh, Texture2D texture, Matrix worldParam, string techniqueName, Vector3 lightDir)
    {
      Effect carEffect = Specs.meshMainBody.Effects[0]; // all effects are the same
      carEffect.CurrentTechnique = carEffect.Techniques[techniqueName];
      carEffect.Parameters["LightDirection"].SetValue(Vector3.Normalize(lightDir));
      carEffect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index] * worldParam);
      carEffect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
      carEffect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);
      carEffect.Parameters["Texture"].SetValue(texture);
      carEffect.CurrentTechnique.Passes[0].Apply();
      Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(mesh.MeshParts[0]);
    }

    public void DrawDebug()
    {
      // Debug exists only on the car that was the first player car at construction.
      Debug.Draw(State);
    }

    public void DrawDebugBoundingSphere()
    {
      // Uses the draw buffer's suspended world so the sphere matches what is drawn.
      DebugDraw.Instance.DrawWireSphereDetails(Specs.boundingSphere.Transform(DisplayData.CurrentDraw.WorldSuspended[ID]), Color.White, 30);
    }
  };
}
