/*
 * Computes the racing camera's position, look-at point and up vector on each Update, from the game
 * state and a selectable camera type. Init creates the ratio helper and picks the starting type,
 * and must run before Switch because SwitchTo writes to CamRatio. Update checks its cases in a
 * fixed order: garage or paint shop orbit, Monster delegation, results orbit, menu demo, then the
 * per-type views around the focus car. The nested Demo class keeps its own clock and averages a
 * group of cars chosen by rank.
 */
using Melradex.Menus3D;
using Melradex.Racing.Monster;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace Melradex.Racing {
    public class CameraRacing {
        static readonly Vector3 FixedZoomPos = Vector3.UnitY * 1.65f;
        static Type type;
        public enum Type { Chase1, CarShoulder, LookAroundMyCarManual, LookAroundMyCarAutomatic, FixedZoom, ChaseHigh, TrackTop, Monster };
        /// <summary>
        /// Read only by Chase1 and ChaseHigh as the swing around the car; 0 keeps the camera
        /// straight behind.
        /// </summary>
        public static float CameraControlValue = 0;
        static RatioAutoUpdate CamRatio;
        public static void Init() {
            CamRatio = new RatioAutoUpdate(15);
            var t = (RacingGame.IsThereActuallyRacing ? Type.Chase1 : Type.Monster);
            SwitchTo(t);
            MelradexGame.Instance.Camera.Control = Camera3D.ControlMode.Custom;
        }
        public class Demo {
            static double StartTime = -1;
            static double TotalTime;
            /// <summary>
            /// Only Start writes StartTime, so once started this stays true and later demo frames
            /// keep adding to the same TotalTime.
            /// </summary>
            public static bool Started { get { return StartTime >= 0; } }
            public static void Start() {
                StartTime = MelradexGame.gameTime.TotalGameTime.TotalSeconds;
                TotalTime = 0;
            }
            /// <summary>
            /// An 8-second sine cycle mapped into 0..1 and inverted: 0.5 at 0 s, 0 at 2 s, 1 at 6
            /// s.
            /// </summary>
            public static float RatioLeft {
                get {
                    var ratioRightCalc = TotalTime / 8d;
                    ratioRightCalc %= 1d;
                    var sinNum = Math.Sin(ratioRightCalc * MathHelper.TwoPi);
                    sinNum++; sinNum /= 2;
                    return 1 - (float)sinNum;
                }
            }
            /// <summary>
            /// Time accumulates only while UpdateGameplay is true, so demo motion halts when
            /// gameplay updates stop.
            /// </summary>
            public static void Update() {
                if (MelradexGame.UpdateGameplay)
                    TotalTime += MelradexGame.gameTime.ElapsedGameTime.TotalSeconds;
            }
            /// <summary>
            /// Loops 0..1 over a lap lasting 15/42 s per top spline point, started 18 points back;
            /// with 42 points a lap takes 15 s and the ratio begins at 1 − 18/42 ≈ 0.571.
            /// </summary>
            public static float Ratio {
                get {
                    var startOffsetRatio = 18f / RoadTrack.CameraPath.SplinePointsTop.Length;
                    var totalTimeOneRound = (15f / 42) * RoadTrack.CameraPath.SplinePointsTop.Length;
                    var ratio = ((float)TotalTime / totalTimeOneRound + 1 - startOffsetRatio) % 1;
                    return ratio;
                }
            }

            /// <summary>
            /// The outer loop rescans Car.Items until some car has the requested Rank, so the call
            /// returns only with that car's ID.
            /// </summary>
            public static int FindCarIdAtRank(int rank) {
                while (true) foreach (var x in Car.Items) if (x.Rank == rank) return x.ID;
            }
        }
        /// <summary>
        /// Past Monster, the last value, the increment gives 8, which is not defined, so the cycle
        /// wraps to Chase1 and includes Monster.
        /// </summary>
        public static void Switch() {
            type++;
            if (!Enum.IsDefined(typeof(Type), type)) type = Type.Chase1;
            SwitchTo(type);
        }
        static void SwitchTo(Type newType) {
            type = newType;
            // Only LookAroundMyCarAutomatic reads CamRatio.Ratio, so every other type sets
            // SkipInstance.
            CamRatio.SkipInstance = (type != Type.LookAroundMyCarAutomatic);
            if (type == Type.LookAroundMyCarManual) {
                // Manual look-around gets 0.65 and 20 times the focus car's bounding-sphere
                // radius; other types return to custom control with zero vectors.
                MelradexGame.Instance.Camera.EnableLookAround(Car.FocusOfCameraCar.Specs.BoundingSphereRadius * 0.65f, Car.FocusOfCameraCar.Specs.BoundingSphereRadius * 10f * 2);
            } else {
                MelradexGame.Instance.Camera.EnableCustom(Vector3.Zero, Vector3.Zero);
            }
        }
        public static string Current {
            get {
                switch (type) {
                    case Type.Chase1: return "Chase 1";
                    case Type.FixedZoom: return "Fixed Zoom";
                    case Type.LookAroundMyCarManual: return "Look Around Manual";
                    case Type.LookAroundMyCarAutomatic: return "Look Around Automatic";
                    case Type.ChaseHigh: return "Chase High";
                    case Type.CarShoulder: return "Car Shoulder";
                    case Type.Monster: return "Monster";
                    case Type.TrackTop: return "TRACK TOP";
                    default: throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// Repeats every 15 seconds of game time: 7.5 s gives 0.5, 15 s wraps to 0.
        /// </summary>
        public static float CamResultsRotRatio { get { return (float)(MelradexGame.gameTime.TotalGameTime.TotalSeconds / 15) % 1f; } }
        public static Camera3D.PosLookAtUp Update() {
            // Checked first, so the garage orbit also applies to the monster-truck game before
            // Monster delegation.
            if (RaceLogic.Instance.ShowingGarageOrPaintShop) {
                float distance = MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck ?
                    Monster.Car.MainBodyBoundingBox.Max.Z * 1.3f
                    : Car.MaxLengthOfEveryCar;
                // sin swings the circle parameter between 0.35 and −0.25 over the 15-second cycle;
                // horzSin adds a separate 10-second rise of up to 0.3 units.
                float sin = (float)Math.Sin(CamResultsRotRatio * MathHelper.TwoPi);
                sin++; sin /= 2;
                var p = Utils.MoveInCircle(MathHelper.Lerp(0.35f, -0.25f, sin)) * distance * 2.2f;
                float horzSin = ((float)MelradexGame.gameTime.TotalGameTime.TotalSeconds / 10) % 1f;
                horzSin = (float)Math.Sin(horzSin * MathHelper.TwoPi);
                horzSin++; horzSin /= 2;
                var garageTransform = RacingGame.IsThereActuallyRacing ?
                    Car.PlayerCar0.GarageTransform
                    : Monster.Logic.GarageTransform;
                var lookAt = garageTransform.Translation + Vector3.Up * distance * 0.5f
                    * (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck ? 1.3f : 1);
                var camPos = lookAt + Vector3.Normalize(garageTransform.Forward) * p.X + Vector3.Normalize(garageTransform.Right) * p.Y
                    + Vector3.Up * (distance * 0.05f * (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck ? 12 : 1) + horzSin * 0.3f);
                // vec is horizontal and perpendicular to the view: for a view delta (dx, dy, dz)
                // it is (dz, 0, −dx). Moving the target along it by half the distance puts the car
                // off the screen centre.
                var vec = new Vector3((lookAt - camPos).Z, 0, (camPos - lookAt).X);
                lookAt += Vector3.Normalize(vec) * distance * 0.5f;
                return new Camera3D.PosLookAtUp(camPos, lookAt);
            }
            // Returning here means the results orbit and demo below never run for the Monster
            // type.
            if (type == Type.Monster) return Monster.Camera.Update();

            if (RaceLogic.Instance.ShowingResults) {
                float sin = (float)Math.Sin(CamResultsRotRatio * MathHelper.TwoPi);
                sin++; sin /= 2;
                // Orbit at 3.5 car lengths, one car length above the target, with the circle
                // parameter between −0.2 and 0.025; the target then shifts opposite to the garage
                // view, by 1.75 car lengths.
                var p = Utils.MoveInCircle(MathHelper.Lerp(-0.2f, 0.025f, sin)) * Car.MaxLengthOfEveryCar * 3.5f;
                var lookAt = Car.PlayerCar0.ShowingResultsTransform.Translation + Vector3.Up * Car.MaxLengthOfEveryCar * 0.33f;
                var camPos = lookAt + Vector3.Normalize(Car.PlayerCar0.ShowingResultsTransform.Forward) * p.X + Vector3.Normalize(Car.PlayerCar0.ShowingResultsTransform.Right) * p.Y
                    + Vector3.UnitY * Car.MaxLengthOfEveryCar * 1;
                var vec = new Vector3((lookAt - camPos).Z, 0, (camPos - lookAt).X);
                lookAt -= Vector3.Normalize(vec) * Car.MaxLengthOfEveryCar * 1.75f;
                return new Camera3D.PosLookAtUp(camPos, lookAt);
            }

            if (Menu3DManager.Instance.ModeDemo) {
                if (!Demo.Started) Demo.Start();
                Demo.Update();
                var pLookAt = Vector3.Zero; var pPos = Vector3.Zero; var vUp = Vector3.Zero; var ratioLowAverage = 0f;
                var totalRatioInFront = 0f; int count = 0;
                const int numberOfCars = 20;
                var countUsable = Math.Min(Car.Items.Count, numberOfCars);
                // Up to 20 cars, starting from the rank that centres them on the middle of the
                // field.
                int rank = Math.Max(0, (Car.Items.Count / 2) - (countUsable / 2));
                while (count < countUsable) {
                    // Weights fall linearly from 1 at the middle rank: with 20 cars, rank 10
                    // weighs 1, rank 0 weighs 0, rank 19 weighs 0.1. With one usable car,
                    // countUsable / 2 is integer 0 and 0/0 gives NaN, so the weight is forced to
                    // 1.
                    float currRatio = 1f - ((float)Math.Abs((Car.Items.Count / 2) - rank) / (countUsable / 2));
                    if (countUsable <= 1) currRatio = 1;
                    totalRatioInFront += currRatio;
                    var id = Demo.FindCarIdAtRank(rank);
                    pLookAt += Car.DisplayData.CurrentUpdate.Positions[id];
                    pPos += Car.DisplayData.CurrentUpdate.WorldNotSuspended[id].Forward * currRatio;
                    vUp += Car.DisplayData.CurrentUpdate.WorldNotSuspended[id].Up * currRatio;
                    ratioLowAverage += Car.Items[id].RatioLow * currRatio;
                    count++; rank++;
                }
                // Positions get a plain average, while forward, up and RatioLow are weighted
                // averages divided by the total weight.
                pLookAt /= count;
                ratioLowAverage /= totalRatioInFront;
                pPos /= totalRatioInFront;
                vUp /= totalRatioInFront;
                pPos.Normalize();
                vUp.Normalize();
                var sideDir = Vector3.Normalize(Vector3.Cross(pPos, vUp));
                // The target is lifted 0.2 units and pushed sideways by up to 0.85 of the track
                // width at area 0, measured between its low and top splines at ratio 0, scaled by
                // 1 − RatioLeft.
                pLookAt += vUp * 0.2f;
                // (0.5 - ratioLowAverage + 0.5) equals 1 - ratioLowAverage.
                pLookAt += sideDir * (1-Demo.RatioLeft) * 0.85f * (0.5f - ratioLowAverage + 0.5f) * Vector3.Distance(RoadTrack.Instance.GetArea(0).splineLow.GetByRatio(0), RoadTrack.Instance.GetArea(0).splineTop.GetByRatio(0));
                // The camera sits one unit behind the target along the averaged forward, looking
                // at a point 1.5 to 0.6 units to the side as RatioLeft rises, and one car length
                // down.
                return new Camera3D.PosLookAtUp(pLookAt - pPos, pLookAt - sideDir * 1.5f * MathHelper.Lerp(1f, 0.4f, Demo.RatioLeft) - vUp * Car.MaxLengthOfEveryCar * 1f, vUp);
            }
            int id0 = Car.FocusOfCameraCar.ID;
            var playerCarPos = Car.DisplayData.CurrentUpdate.Positions[id0];
            // The pitch centre lies ahead of the model position by the pitch-pivot offset; both
            // look-around views centre on it.
            var playerCarPitchCenter = playerCarPos + Car.DisplayData.CurrentUpdate.WorldNotSuspended[id0].Forward * Car.Items[id0].Specs.Offset_CenterModel_to_PitchPivot;
            var transform = Car.DisplayData.CurrentUpdate.WorldNotSuspended[id0];
            var forward = transform.Forward;
            switch (type) {
                case Type.CarShoulder:
                    // 0.40 car lengths right, 0.35 up and 0.40 back, looking forward with a slight
                    // left bias.
                    var carShoulderPos = playerCarPos + transform.Right * Car.MaxLengthOfEveryCar * 0.40f + transform.Up * Car.MaxLengthOfEveryCar * 0.35f
                        + forward * Car.MaxLengthOfEveryCar * -0.40f;
                    return new Camera3D.PosLookAtUp(carShoulderPos, carShoulderPos + transform.Forward + (transform.Left * 0.2f), transform.Up);
                case Type.Chase1:
                case Type.ChaseHigh:
                    var posRatio = CameraControlValue;
                    var chase1Pos = Car.FocusOfCameraCar.Specs.CamChase1Pos;
                    if (type == Type.ChaseHigh) chase1Pos *= new Vector3(5, 5, 2);
                    var center = playerCarPos + transform.Up * chase1Pos.Y;
                    // posRatio turns the chase offset about the car's up axis by 153° per unit and
                    // stretches it by 1 + 1.5·posRatio², so at 1 the camera is 2.5 times as far.
                    // ChaseHigh first scales the offset by 5 on X and Y and 2 on Z.
                    var dir = Vector3.Transform(forward * chase1Pos.Z, Matrix.CreateFromAxisAngle(transform.Up, MathHelper.PiOver2 * 1.7f * posRatio)) * (1+(float)Math.Pow(Math.Abs(posRatio), 2) * 1.5f);
                    return new Camera3D.PosLookAtUp(center - dir + transform.Up * Math.Abs(posRatio) * 0.03f,
                        center + transform.Down * (type == Type.ChaseHigh ? 0.2f : 0.01f), transform.Up);
                case Type.FixedZoom:
                    // The camera sits 0.3 units from the car toward the point (0, 1, 0).
                    return new Camera3D.PosLookAtUp(playerCarPos + Vector3.Normalize(Vector3.UnitY * 1f - playerCarPos) * 0.3f, playerCarPos);
                case Type.LookAroundMyCarManual:
                    return MelradexGame.Instance.Camera.UpdateLookAroundPosition(playerCarPitchCenter, Vector3.Forward, Vector3.Right, Vector3.Up);
                case Type.LookAroundMyCarAutomatic:
                    var mvCircle = Utils.MoveInCircle(CamRatio.Ratio);
                    // Orbits at 3 bounding-sphere radii along the normalised mix of 0.6 up and the
                    // circle point in the car's right/forward plane.
                    return new Camera3D.PosLookAtUp(playerCarPitchCenter + Car.FocusOfCameraCar.Specs.BoundingSphereRadius * 3f
                        * Vector3.Normalize(transform.Up * 0.6f + ((transform.Right * mvCircle.X + transform.Forward * mvCircle.Y) * 1)), playerCarPitchCenter, transform.Up);
                case Type.TrackTop:
                    // Top-down view from 12 units up, with +Z as screen up.
                    return new Camera3D.PosLookAtUp(Vector3.UnitY * 12f, new Vector3(0.0001f, 0, 0), Vector3.UnitZ);
                default: throw new NotImplementedException();
            }
        }
    }
}
