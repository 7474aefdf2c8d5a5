/*
 * Simulates a monster truck in a side-on 2D plane and renders it from one shared model, mapping 2D
 * x to 3D forward (negative Z) and 2D y to up. Each frame Update strips velocity that would drive
 * a fully compressed wheel into the ground, builds acceleration from per-axle thrust, brakes and
 * friction, suspension push and gravity, and integrates velocity and position. It then lets each
 * Axle probe the level and settle its compression, updates the pitch, and pushes the wheels and
 * then the main body out of geometry. If a push-out runs past its step limit, the pre-update
 * position and orientation come back. Sens, Axle and the draw helpers all reach the car through
 * the static Instance, so Constructor must run before them. The constructor loads meshes on demand
 * through LoadModel.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using MelradexDataTypes;

namespace Melradex.Racing.Monster
{
    /// <summary>
    /// Holds the car's 2D physics state, its two suspension axles and the draw code, all sharing
    /// mesh data held in static fields.
    /// </summary>
    public class Car : ModelInstance
    {
        /// <summary>
        /// Assigned only by Constructor. Sens.Switch, Axle.EmitDirt, Axle.Draw and
        /// ComputeOrientationNoSens read it, so it must be set before any of them run.
        /// </summary>
        public static Car Instance;

        /// <summary>
        /// Read in LoadContent from the Texture parameter of the main body's first mesh part; Draw
        /// uses it for the garniture and both axles.
        /// </summary>
        public static Texture2D Palette;



        /// <summary>
        /// A per-frame velocity change pointing down the 2D y axis; Update adds it once per frame,
        /// at 10% strength shortly after TouchingInvertedEdgeOnFrame.
        /// </summary>
        static readonly Vector2 Gravity = -Vector2.UnitY * 0.026f;
        public static bool SlowMo = false;

        /// <summary>
        /// Per-frame acceleration at full thrust input; ApplyThrustAndBrakesAndFriction scales it
        /// by the input and a speed factor, and other code divides by it to normalise
        /// accelerations.
        /// </summary>
        public static readonly float MaxThrust = 0.02f;
        public static readonly float MaxBrakes = 0.0175f;
        /// <summary>
        /// Used as the brake input when neither thrust nor brakes are pressed, so an idle car rolls
        /// to a stop with at most 0.0175 * 0.0125 = 0.00021875 deceleration per frame per axle.
        /// </summary>
        public static readonly float FrictionAsFactorOfMaxBrakes = 0.0125f;
        /// <summary>
        /// Works out to 1 / 0.02 * 0.00006 = 0.003; Update_Angular_Velocity multiplies the
        /// front-minus-rear suspension power by it.
        /// </summary>
        public static readonly float MaxDamper = 1.0f / MaxThrust * 0.00006f;




        static Model staticModel;
        /// <summary>
        /// Oriented and axis-aligned versions of the body's collision boxes, taken in LoadContent
        /// from the tags of the MAINBODY_COLLBOX and MAINBODY_COLLBOX_TOP meshes.
        /// </summary>
        public static OrientedBoundingBox MainBodyBoundingBoxOriented;
        public static OrientedBoundingBox MainBodyBoundingBoxTopOriented;
        public static BoundingBox MainBodyBoundingBox;
        public static BoundingBox MainBodyBoundingBoxTop;


        /// <summary>
        /// The direction the car faces: Shown is the normal facing, and hidden means the body is
        /// turned half a turn about the vertical axis. Collisions see the turn at once, while the
        /// display eases through it as Transition advances.
        /// </summary>
        public class Sens : ObjDrawUpdateWithTransition
        {
            public float SignedFactor
            {
                get
                {
                    // Multiplies contact-derived drive directions and every change of
                    // orientation1D, so controls and pitch keep their sense after the car turns
                    // around.
                    return (this.Shown ? 1 : -1);
                }
            }

            /// <summary>
            /// Holds the frame of the last Switch; JustChanged compares it with the current frame.
            /// </summary>
            private int lastChangeOnFrame = -1;

            public Sens()
                : base(0.2f, true, true, false)
            {
                this.PauseWithGameplay = true;
            }

            /// <summary>
            /// Recomputes the car's transform straight away so the collision rotation of 0 or pi
            /// applies in the same frame. It also stamps the frame so Update knows to swap the
            /// axles' previous wheel positions.
            /// </summary>
            public void Switch()
            {
                this.Shown = !this.Shown;
                Car.Instance.finalTransform = Car.Instance.ComputeFinalTransform;
                this.lastChangeOnFrame = MelradexGame.CurrentFrame;
            }

            public bool JustChanged
            {
                get
                {
                    // True only during the frame in which Switch ran. After a half turn about Y,
                    // the front wheel sits where the rear wheel was, so Update pairs each axle
                    // with the other axle's position.
                    return (MelradexGame.CurrentFrame == this.lastChangeOnFrame);
                }
            }

            public float RotationRadiansCollisions
            {
                get
                {
                    // Snaps straight to 0 or pi, with no easing, because ComputeOrientation feeds
                    // it to the wheel and body collision probes.
                    return (this.Shown ? 0 : MathHelper.Pi);
                }
            }

            public float RotationRadiansDisplay
            {
                get
                {                                        
                    // When shown, it eases from -pi to 0 as Transition goes from 0 to 1; when
                    // hidden, from 0 to pi. Either way it ends on the same angle
                    // RotationRadiansCollisions reports.
                    return (this.Shown ? MathHelper.SmoothStep(-MathHelper.Pi, 0, this.Transition) : MathHelper.SmoothStep(0, MathHelper.Pi, this.Transition));
                }
            }

            public float TransitionForGhostRecording
            {
                get
                {
                    // Always uses the shown-side curve whatever Shown is, so the recorded value is
                    // a transition progress mapped onto -pi..0 rather than the facing itself.
                    return MathHelper.SmoothStep(-MathHelper.Pi, 0, this.Transition);
                }
            }
        }


        /// <summary>
        /// One suspension unit: a wheel pair, its axle, shaft and damper meshes, and a compression
        /// ratio that Update settles each frame by probing the level collision.
        /// </summary>
        private class Axle
        {
            /// <summary>
            /// Fraction of the damper's height the wheel can travel. WheelPosition3D and Draw both
            /// multiply DamperSizeY by it, and Car's MaxVelo is DamperSizeY times this value.
            /// </summary>
            public static readonly float CompressionRatioMax = 0.5f;

            /// <summary>
            /// Set from the vertical centre of the wheel mesh's bounding box, and also used as the
            /// wheel radius for collision probes.
            /// </summary>
            public readonly float Height;
            /// <summary>
            /// Centre of the wheel mesh along model Z; WheelPosition3D offsets along Forward by its
            /// negative, which lands on that same Z.
            /// </summary>
            public readonly float PosForward;
            public readonly float DamperSizeY;

            readonly ModelMesh meshWheels;
            readonly ModelMesh meshAxle;
            readonly ModelMesh meshAxleShaft;
            readonly ModelMesh meshDamper;

            /// <summary>
            /// Zero at rest and one when fully compressed; both Update and AddCompression clamp it
            /// through Utils.clampRatio.
            /// </summary>
            float compressionRatio;
            bool touchesGround;
            Vector2 directionContactForce;

            public float Radius { get { return this.Height; } }
            public bool TouchesGround { get { return this.touchesGround; } }

            float ReturnForcePower { get { return MyMath.SqrtN(this.compressionRatio, 1); } }

            /// <summary>
            /// Zero while airborne, so an axle that is off the ground adds neither suspension push
            /// nor pitch torque in Update and Update_Angular_Velocity.
            /// </summary>
            public float AccelerationForcePower { get { if (!(TouchesGround)) { return 0; } else { return ReturnForcePower; } } }

            // returns the absolute 2D position of the wheel
            // meaning car.positionXZ + proper offset from wheel position relative to car
            public Vector2 WheelPosition(Matrix carTransform) { return WheelPosition(carTransform, this.DrawRatio); }
            public Vector3 WheelPosition3D(Matrix carTransform) { return WheelPosition3D(carTransform, this.DrawRatio); }

            /// <summary>
            /// The wheel centre is the body origin, moved by PosForward along the body axis, up by
            /// Height, then up by DamperSizeY * parameter * 0.5. With parameter = DrawRatio, a
            /// compression of 0 gives -0.25 * DamperSizeY and a compression of 1 gives +0.5 *
            /// DamperSizeY, so compressing raises the wheel toward the body.
            /// </summary>
            public Vector3 WheelPosition3D(Matrix carTransform, float compressionRatioParameter) { return carTransform.Translation + carTransform.Forward * -this.PosForward + carTransform.Up * this.Height + carTransform.Up * this.DamperSizeY * compressionRatioParameter * CompressionRatioMax; }

            public Vector2 WheelPosition(Matrix carTransform, float compressionRatioParameter)
            {
                // note: for 2d collision transforms vec.x <=> 3d.z, i.e. the 2d x value is derived from the 3d z value
                return Convert2D(WheelPosition3D(carTransform, compressionRatioParameter));
            }

            public float CompressionRatio { get { return this.compressionRatio; } }
            public void CompressToMax() { compressionRatio = 1f; }
            /// <summary>
            /// Adds to the compression and clamps the result through Utils.clampRatio.
            /// </summary>
            public void AddCompression(float value) { compressionRatio = Utils.clampRatio(compressionRatio + value); }
            public Vector2 DirectionContactForce { get { return this.directionContactForce; } }

            public Axle(
                ModelMesh meshWheels, ModelMesh meshAxle, ModelMesh meshAxleShaft, ModelMesh meshDamper,
                float Height, float PosForward, float DamperSizeY)
            {
                this.meshWheels = meshWheels;
                this.meshAxle = meshAxle;
                this.meshAxleShaft = meshAxleShaft;
                this.meshDamper = meshDamper;

                this.Height = Height;
                this.PosForward = PosForward;
                this.DamperSizeY = DamperSizeY;

                // Starts uncompressed; touchesGround and directionContactForce keep their defaults
                // until the first Update.
                Reset();
            }

            public void Reset()
            {
                this.compressionRatio = 0;
            }

            /// <summary>
            /// Compresses while the wheel overlaps geometry and extends while it is free.
            /// previousWheelPos is last frame's wheel centre, passed to every collision probe along
            /// with the candidate position.
            /// </summary>
            public void Update(Matrix finalTransform, Vector2 previousWheelPos)
            {
                float compressionRatioVariationPerIncrement = 0.005f;
                bool previousTouchesGround = this.touchesGround;
                this.touchesGround = false;
                Vector2 contactForceDirection = Vector2.Zero;
                // Wheel centre without the damper term; the loop below adds the damper term at the
                // current DrawRatio on each probe.
                Vector2 myWheelPos = Convert2D(finalTransform.Translation + finalTransform.Forward * -PosForward + finalTransform.Up * Height);
                Vector2 myWheelVariationPerCompressionRatio = Convert2D(finalTransform.Up * this.DamperSizeY * CompressionRatioMax);
                int count = 0;
                // Every blocked probe adds 0.005 compression, which raises DrawRatio by 0.0075 and
                // lifts the wheel by 0.00375 * DamperSizeY. Going from 0 to full compression takes
                // up to 200 probes, and the loop stops at 1 even if the wheel is still blocked.
                while (!Collision.CheckPosAvailableForWheel(previousWheelPos, myWheelPos + myWheelVariationPerCompressionRatio * this.DrawRatio, this.Radius, out contactForceDirection))
                {
                    this.directionContactForce = contactForceDirection;
                    this.touchesGround = true;
                    this.compressionRatio += compressionRatioVariationPerIncrement;
                    count++;
                    if (this.compressionRatio >= 1)
                    {
                        this.compressionRatio = 1;
                        break;
                    }
                }

                if (!(this.touchesGround))
                {
                    // Just left the ground: the wheel extends 0.01 at a time while its spot stays
                    // free. It stops at the first blocked position, or when compression reaches 0,
                    // so it follows a dropping surface instead of snapping out.
                    if (previousTouchesGround)
                    {
                        // if we use a rapid back transition we would push the thing now above the ground for a few frames
                        // so we hybrid
                        do
                        {
                            this.compressionRatio -= 0.01f;
                        }
                        while ((this.compressionRatio > 0) && Collision.CheckPosAvailableForWheel(previousWheelPos, this.WheelPosition(finalTransform), this.Radius, out contactForceDirection));
                        this.compressionRatio = Utils.clampRatio(this.compressionRatio);
                        // Counts as touching only if the extension ended against geometry before
                        // reaching zero compression.
                        this.touchesGround = (this.compressionRatio > 0);
                        // A zero probe direction would wipe the stored normal, so the last known
                        // contact direction is kept in that case.
                        if (this.touchesGround && (contactForceDirection != Vector2.Zero))
                        {
                            this.directionContactForce = contactForceDirection;
                        }
                    }
                    else
                    {
                        // Already airborne for more than a frame, so the wheel relaxes 0.0125 per
                        // frame with no probing; the final clamp stops it at zero.
                        this.compressionRatio -= 0.0125f;
                    }
                }
                this.compressionRatio = Utils.clampRatio(this.compressionRatio);
            }

            /// <summary>
            /// Emits one particle per side of the wheel pair, at ±WheelLateralPos, and only while
            /// the wheel touches the ground.
            /// </summary>
            public void EmitDirt(float dirtRatio, Vector2 velo, Vector3 posOffset)
            {
                if (this.touchesGround)
                {
                    // The contact direction points from the surface toward the wheel, so stepping
                    // back by one radius places the spawn point on the ground under the wheel.
                    // posOffset spreads emissions along the frame's motion.
                    Vector3 posWheel = this.WheelPosition3D(Car.Instance.FinalTransform) - CollObject.Convert3D(this.directionContactForce) * this.Radius + posOffset;
                    // Adds 30% of the incoming speed along the contact normal, so the dirt kicks
                    // up away from the surface.
                    velo += this.directionContactForce * velo.Length() * 0.3f;
                    Environment.Dirt.Add(posWheel + Vector3.Left * Car.Instance.WheelLateralPos, velo, dirtRatio);
                    Environment.Dirt.Add(posWheel + Vector3.Right * Car.Instance.WheelLateralPos, velo, dirtRatio);
                }
            }

            /// <summary>
            /// Maps compression 0..1 onto -0.5..1; for example, compression 0.5 gives 0.25, so an
            /// uncompressed wheel hangs below its rest height.
            /// </summary>
            public float DrawRatio { get { return MathHelper.Lerp(-0.5f, 1f, this.compressionRatio); } }

            /// <summary>
            /// Inverse of DrawRatio: a draw ratio of 0.25 gives (0.25 + 0.5) / 1.5 = 0.5.
            /// </summary>
            public static float DrawRatioInverse(float r) { return (r + 0.5f) / 1.5f; }

            public void DebugSetWidthDrawRatio(float dRatio)
            {
                this.compressionRatio = DrawRatioInverse(dRatio);
            }

            public void Draw(bool isColorPass, Matrix finalTransform, float drawRatio, Matrix rotationWheels, string techniqueName, string shadingTechniqueLambert)
            {
                this.Draw(isColorPass, finalTransform, drawRatio, rotationWheels, null, techniqueName, shadingTechniqueLambert);
            }

            /// <summary>
            /// Uses drawRatio as given rather than the axle's own state, so ghosts and recorded
            /// snapshots can be drawn with stored values. Only the wheels are shaded with
            /// shadingTechniqueLambert.
            /// </summary>
            public void Draw(bool isColorPass, Matrix finalTransform, float drawRatio, Matrix rotationWheels, Texture2D overrideTexture, string techniqueName, string shadingTechniqueLambert)
            {
                // Vertical wheel travel for this draw ratio, the same offset WheelPosition3D adds,
                // so the drawn wheel matches the probed one.
                float sizeChangeCurrent = drawRatio * CompressionRatioMax * this.DamperSizeY;
                Matrix transformUpOffset = Matrix.CreateTranslation(sizeChangeCurrent * finalTransform.Up);

                Car.Instance.DrawSubMesh(this.meshWheels, rotationWheels, finalTransform * transformUpOffset, overrideTexture, isColorPass, shadingTechniqueLambert);
                // The damper is not lifted but shortened along model Z: a draw ratio of 1 scales
                // it to 0.5, and -0.5 stretches it to 1.25.
                Car.Instance.DrawSubMesh(this.meshDamper, Matrix.CreateScale(1f, 1f, 1f - drawRatio * CompressionRatioMax), finalTransform, overrideTexture, isColorPass, techniqueName);
                Car.Instance.DrawSubMesh(this.meshAxle, null, finalTransform * transformUpOffset, overrideTexture, isColorPass, techniqueName);
                // Tilts the shaft about the axle's rest centre in model space by atan(rise /
                // PosForward), so it keeps reaching the raised wheel.
                double angle = Math.Atan(sizeChangeCurrent / this.PosForward);
                Car.Instance.DrawSubMesh(this.meshAxleShaft, null, MyMath.MatrixRotationAxisCenter(
                    Vector3.Up * this.Height - Vector3.Forward * this.PosForward,
                    Vector3.Left,
                    (float)angle) * finalTransform * transformUpOffset, overrideTexture, isColorPass, techniqueName);
            }
        }



        Vector2 position2D; // with z = 0
        Vector2 velocity2D; // with z = 0
        Vector2 acceleration2D; // with z = 0
        /// <summary>
        /// Turns are applied about the model's Right axis through half the body height, so 0.25
        /// means a quarter turn of pitch.
        /// </summary>
        float orientation1D; // fraction of a full turn around the lateral axis
        /// <summary>
        /// Change of orientation1D per frame, kept within ±0.008 in Update_Angular_Velocity and
        /// applied with the sens sign.
        /// </summary>
        float angularVelocity;
        /// <summary>
        /// Forward component of the frame's thrust, brake and friction acceleration; it stays 0
        /// when there was no input, so idle friction does not pitch the car or throw dirt.
        /// </summary>
        public float accelerationFromThrustAndBrakes;
        /// <summary>
        /// Share of the intended thrust that did not end up in the final acceleration, in units of
        /// MaxThrust and never negative; UpdateParticles sets it, and UpdateBones uses it to spin
        /// the wheels a little faster.
        /// </summary>
        public float accelerationLost = 0;
        Vector2 accelerationFromThrustAndBrakes_Real;

        /// <summary>
        /// Collision-space transform built from position2D, orientation1D and the snapped sens
        /// rotation. Every wheel probe reads it, so it is rebuilt after each change to position or
        /// orientation.
        /// </summary>
        Matrix finalTransform;

        public float WantedThrust;
        public float WantedBrakes;
        /// <summary>
        /// Read by Update_User_Rotation; a non-zero value also turns off the horizontal-alignment
        /// friction in RepositionMainBody.
        /// </summary>
        public float WantedRotation;
        /// <summary>
        /// Frame on which braking brought the forward speed exactly to zero; thrust is ignored for
        /// 20 frames after it.
        /// </summary>
        int JustStoppedOnFrame;
        bool mainBodyTouchesGround;

        BoundingBox BBoxMainBody;
        public readonly float TotalHeight;
        public readonly float AxleHeight;
        public readonly float WheelLateralPos;
        public readonly float WheelWidth;
        public readonly float WheelHalfCircumference;
        public readonly float MaxVelo;
        public readonly float BodyLength;
        /// <summary>
        /// False from Reset until either axle first touches the ground; Spawning reports its
        /// inverse.
        /// </summary>
        public bool hasTouchedGroundSinceReset;
        /// <summary>
        /// Gravity drops to 10% for the first 5 frames after this frame number.
        /// </summary>
        public int TouchingInvertedEdgeOnFrame;
        Axle DamperFront, DamperRear;
        static ModelMesh meshMainBody;
        static ModelMesh meshGarniture;
        static ModelMesh meshDecalNumber;
        static ModelMesh meshAxleFront;
        static ModelMesh meshAxleRear;
        static ModelMesh meshAxleShaftFront;
        static ModelMesh meshAxleShaftRear;
        static ModelMesh meshDamperFront;
        static ModelMesh meshDamperRear;
        static ModelMesh meshWheelsFront;
        static ModelMesh meshWheelsRear;

        public int ResetOnFrame;
        /// <summary>
        /// Eased 10% per frame toward 1 while thrusting on the ground, or toward 0 otherwise; it
        /// scales engine smoke from 1 to 4.
        /// </summary>
        float engineSmokeScaleFactor;

        /// <summary>
        /// Null right after Reset, which makes the first frame's smoke path length zero instead of
        /// a jump from an old position.
        /// </summary>
        Vector3? engineSmokePosPrevious = null;
        /// <summary>
        /// Set by Remove_VelocityIn_WheelContactDirection_IfFullyCompressed and consumed in the
        /// same Update.
        /// </summary>
        Vector2? ReboundAcceleration = null;

        public Sens sens = new Sens();

        public float WheelForwardRotation;

        public Vector3 Position3D
        {
            get
            {
                // X stays 0: the 2D x axis runs along Vector3.Forward, that is negative Z, which
                // Convert2D maps back to positive x.
                return Vector3.Forward * this.position2D.X + Vector3.Up * this.position2D.Y;
            }
        }

        public Vector2 Position2D
        {
            get
            {
                return this.position2D;
            }
        }

        public Vector3 PositionOfCameraFocus
        {
            get
            {
                // Midpoint of the two wheel centres, taken from the collision transform.
                Vector2 wheelAveragePos = (this.DamperFront.WheelPosition(this.finalTransform) + this.DamperRear.WheelPosition(this.finalTransform)) / 2;
                // Shifted down by the axle height along the body's Down axis, so the camera
                // follows the line under the wheels rather than the body origin.
                return Vector3.Forward * wheelAveragePos.X + Vector3.Up * wheelAveragePos.Y + this.FinalTransform.Down * this.DamperFront.Height;
            }
        }

        public Vector2 SuspensionsCompressionsDrawRatios { get { return new Vector2(this.DamperFront.DrawRatio, this.DamperRear.DrawRatio); } }
        public Vector2 SuspensionsCompressions { get { return new Vector2(this.DamperFront.CompressionRatio, this.DamperRear.CompressionRatio); } }

        public float Orientation1D { get { return this.orientation1D; } }

        public Vector3 WheelDirectionOrtho { get { return Vector3.Normalize(MyMath.Vector3OrthX(this.DamperFront.WheelPosition3D(finalTransform) - this.DamperRear.WheelPosition3D(finalTransform))); } }

        public Vector3 Velocity3D
        {
            get { return Vector3.Forward * this.velocity2D.X + Vector3.Up * this.velocity2D.Y; }
        }

        public bool Spawning { get { return (!(hasTouchedGroundSinceReset)); } }

        public Matrix FinalTransform
        {
            get
            {
                // In the garage or paint shop the car is shown at a fixed spot 0.55 below the
                // origin, whatever its physics state.
                if (RaceLogic.Instance.ShowingGarageOrPaintShop)
                {
                    return Matrix.CreateTranslation(Vector3.Up * -0.55f);
                }
                return this.finalTransform;
            }
        }

        Matrix ComputeFinalTransform
        {
            get
            {
                // Order matters: the sens turn about Y, then the pitch about the body centre, then
                // the translation.
                return this.ComputeOrientation(this.orientation1D) * Matrix.CreateTranslation(this.Position3D);
            }
        }

        public Matrix ComputeOrientation(float orientation1D)
        {
            return Matrix.CreateRotationY(this.sens.RotationRadiansCollisions) * ComputeOrientationNoSens(orientation1D);
        }

        /// <summary>
        /// The pitch pivot is at half TotalHeight on the model's up axis; orientation1D is scaled
        /// by 2π, so 0.0125 tilts the body 4.5 degrees.
        /// </summary>
        public static Matrix ComputeOrientationNoSens(float orientation1D)
        {
            return MyMath.MatrixRotationAxisCenter(Vector3.Up * Car.Instance.TotalHeight / 2f, Vector3.Right, orientation1D * MathHelper.TwoPi);
        }

        public Vector2 ComputeWheelsForwardDirection
        {
            get
            {
                // Unit 2D vector from rear wheel to front wheel; Update projects velocity and
                // acceleration onto it.
                return Vector2.Normalize(this.DamperFront.WheelPosition(this.finalTransform) - this.DamperRear.WheelPosition(this.finalTransform));
            }
        }

        // yx => xy because this are translation matrices hence x and y are inversed
        public static Vector2 Convert2D(Vector3 v3) { return new Vector2(-v3.Z, v3.Y); }

        /// <summary>
        /// The new car is reachable only through Instance; the return value is null.
        /// </summary>
        public static Melradex.Racing.Car Constructor()
        {
            Instance = new Car();
            return null;
        }

        /// <summary>
        /// Loads the shared model once, switches its meshes to the shared override effect, and
        /// caches each part by mesh name. The collision boxes come from the BoundingBoxes objects
        /// stored in the mesh tags.
        /// </summary>
        public static void LoadContent()
        {
            staticModel = MelradexGame.ContentManager.Load<Model>("Cars/car_main");
            Drawing3D_V2.ChangeEffectUsedByModel(staticModel, EnvironmentObjects.overrideEffect);
            meshMainBody = staticModel.Meshes["MAINBODY"];
            meshGarniture = staticModel.Meshes["GARNITURE"];
            meshDecalNumber = staticModel.Meshes["DECALNUMBER"];
            Palette = meshMainBody.MeshParts[0].Effect.Parameters["Texture"].GetValueTexture2D();
            meshAxleFront = staticModel.Meshes["AXLE_FRONT"];
            meshAxleRear = staticModel.Meshes["AXLE_REAR"];
            meshAxleShaftFront = staticModel.Meshes["AXLE_SHAFT_FRONT"];
            meshAxleShaftRear = staticModel.Meshes["AXLE_SHAFT_REAR"];
            meshDamperFront = staticModel.Meshes["DAMPER_FRONT"];
            meshDamperRear = staticModel.Meshes["DAMPER_REAR"];
            meshWheelsFront = staticModel.Meshes["WHEELS_FRONT"];
            meshWheelsRear = staticModel.Meshes["WHEELS_REAR"];
            MainBodyBoundingBoxOriented = OrientedBoundingBox.CreateFromBoundingBox(((BoundingBoxes)staticModel.Meshes["MAINBODY_COLLBOX"].Tag).BBoxTransformed);
            MainBodyBoundingBoxTopOriented = OrientedBoundingBox.CreateFromBoundingBox(((BoundingBoxes)staticModel.Meshes["MAINBODY_COLLBOX_TOP"].Tag).BBoxTransformed);
            MainBodyBoundingBox = ((BoundingBoxes)staticModel.Meshes["MAINBODY_COLLBOX"].Tag).BBoxTransformed;
            MainBodyBoundingBoxTop = ((BoundingBoxes)staticModel.Meshes["MAINBODY_COLLBOX_TOP"].Tag).BBoxTransformed;

            UIBox.Initialize(MelradexGame.Draw2D);
        }

        /// <summary>
        /// Loads on first access, so the constructor's base call works even if LoadContent has not
        /// run yet.
        /// </summary>
        static Model LoadModel { get { if (staticModel == null) LoadContent(); return staticModel; } }

                
        /// <summary>
        /// Derives the car's dimensions from mesh bounding boxes rather than fixed values. Both
        /// axles share one height, which also serves as the wheel radius, and one damper height.
        /// </summary>
        public Car()
            : base(LoadModel)
        {
            this.BBoxMainBody = ((BoundingBoxes)meshMainBody.Tag).BBoxTransformed;
            this.TotalHeight = this.BBoxMainBody.Max.Y;
            this.BodyLength = this.BBoxMainBody.Max.Z - this.BBoxMainBody.Min.Z;
            BoundingBox BBoxWheelsFront = ((BoundingBoxes)meshWheelsFront.Tag).BBoxTransformed;
            this.AxleHeight = (BBoxWheelsFront.Min.Y + BBoxWheelsFront.Max.Y) / 2f;
            this.WheelLateralPos = 3.28416f;
            this.WheelWidth = 2.1f;
            float posForwardAxleFront = (BBoxWheelsFront.Min.Z + BBoxWheelsFront.Max.Z) / 2f;
            BoundingBox BBoxWheelsRear = ((BoundingBoxes)meshWheelsRear.Tag).BBoxTransformed;
            float posForwardAxleRear = (BBoxWheelsRear.Min.Z + BBoxWheelsRear.Max.Z) / 2f;
            // Half the circumference of a wheel whose radius is AxleHeight; UpdateBones divides
            // distance by it to get wheel spin.
            WheelHalfCircumference = MathHelper.Pi * AxleHeight;
            BoundingBox BBoxDamperFront = ((BoundingBoxes)meshDamperFront.Tag).BBoxTransformed;
            float damperSizeY = BBoxDamperFront.Max.Y - BBoxDamperFront.Min.Y;
            // Caps speed at the full damper travel per frame: a damper 4 units tall gives MaxVelo
            // = 2. Many thresholds elsewhere are fractions of this value.
            MaxVelo = (damperSizeY * Axle.CompressionRatioMax);
            this.DamperFront = new Axle(meshWheelsFront, meshAxleFront, meshAxleShaftFront, meshDamperFront, this.AxleHeight, posForwardAxleFront, damperSizeY);
            this.DamperRear = new Axle(meshWheelsRear, meshAxleRear, meshAxleShaftRear, meshDamperRear, this.AxleHeight, posForwardAxleRear, damperSizeY);
        }
        
        /// <summary>
        /// Returns the car to its spawn state. The menu level spawns at (0, 10), and every other
        /// level spawns at Level.StartPos. It also clears camera smoothing and g-forces, and starts
        /// ghost recording for non-negative level indices.
        /// </summary>
        public void Reset()
        {
            this.ResetOnFrame = MelradexGame.CurrentFrame;
            if (Level.CurrentIndex >= 0)
            {
                UI.Menus.MonsterTargetItem.RenderThisFrame = true;
            }
            if (Level.CurrentIndex == Level.MenuIndex)
            {
                this.position2D = Vector2.UnitY * 10;
            }
            else
            {
                this.position2D = Level.StartPos;
            }
            this.velocity2D = Vector2.Zero;
            this.acceleration2D = Vector2.Zero;
            this.orientation1D = 0;
            this.angularVelocity = 0;
            this.accelerationFromThrustAndBrakes = 0;
            this.accelerationLost = 0;
            this.accelerationFromThrustAndBrakes_Real = Vector2.Zero;
            // Far enough in the past that the reduced-gravity window (under 5 frames) cannot apply
            // right after a reset.
            this.TouchingInvertedEdgeOnFrame = -1000;
            this.ReboundAcceleration = null;
            this.engineSmokePosPrevious = null;
            this.WantedThrust = 0;
            this.WantedBrakes = 0;
            this.WantedRotation = 0;
            // Far enough in the past that the 20-frame thrust hold-off in
            // ApplyThrustAndBrakesAndFriction cannot trigger after a reset.
            this.JustStoppedOnFrame = -100;
            // Rebuilt before the sens reset, and the sens reset does not rebuild it.
            this.finalTransform = ComputeFinalTransform;
            this.mainBodyTouchesGround = false;
            this.sens.ForceResetWithoutTransition(true);
            this.frictionMainBodyAngularAcceleration = null;
            this.hasTouchedGroundSinceReset = false;

            Camera.FocusSmoothedPos = null;
            Camera.PreviousPos = null;
            Camera.ResetMeanVelo();

            this.DamperFront.Reset();
            this.DamperRear.Reset();
            Logic.ReachedEndLevel = false;
            Logic.EngineRPM = 0;
            AvatarCam.Instance.GForces = Vector2.Zero;

            if (Level.CurrentIndex >= 0) GhostReplay.StartRecording();
        }
        
        /// <summary>
        /// Pitch acceleration from the body scraping the ground, set by RepositionMainBody while
        /// the body touches and null otherwise; Update_Angular_Velocity adds 1% of it.
        /// </summary>
        float? frictionMainBodyAngularAcceleration = null;

        /// <summary>
        /// Order matters throughout: wheel positions are sampled before movement, the axles settle
        /// after integration, and repositioning runs last. The repositioning steps run one after
        /// another and stop at the first failure.
        /// </summary>
        public void Update()
        {
            // Last frame's wheel centres, used as the "previous" position in every probe this
            // frame; on a facing flip they are swapped to match the turned body.
            Vector2 wheelsFirstToCalculated = (sens.JustChanged ? DamperRear : DamperFront).WheelPosition(this.finalTransform);
            Vector2 wheelsSecondToCalculated = (sens.JustChanged ? DamperFront : DamperRear).WheelPosition(this.finalTransform);

            Vector2 positionBeforeUpdate = this.position2D;
            bool mainBodyTouchesGroundPrevious = this.mainBodyTouchesGround;
            bool dampeningTouchesGroundPrevious = this.DamperFront.TouchesGround || this.DamperRear.TouchesGround;

            this.ReboundAcceleration = null;
            MelradexGame.Debug_TimeRuler_BeginMark(1, "UPD RemoveVelo", Color.White);
            float veloInWheelsDirections;
            // If moving would drive a fully compressed wheel into the ground, the velocity into
            // the contact is removed and a rebound proportional to the square of the impact speed
            // is added.
            if (this.Remove_VelocityIn_WheelContactDirection_IfFullyCompressed(wheelsFirstToCalculated, wheelsSecondToCalculated, out veloInWheelsDirections) && (this.ReboundAcceleration.HasValue)) velocity2D += this.ReboundAcceleration.Value;
            MelradexGame.Debug_TimeRuler_EndMark(1, "UPD RemoveVelo");

            this.acceleration2D = Vector2.Zero;
            Vector2 wheelsForward = ComputeWheelsForwardDirection;

            float forwardScalar = Vector2.Dot(this.velocity2D, wheelsForward);

            bool hasThrustedOrBrakedFront = false;
            bool hasThrustedOrBrakedRear = false;

            // Each grounded axle drives along the tangent of its own contact normal, with the sign
            // flipped when the car faces the other way.
            if (this.DamperFront.TouchesGround)
                this.acceleration2D += this.ApplyThrustAndBrakesAndFriction(MyMath.Vector2Orthogonal(this.DamperFront.DirectionContactForce * this.sens.SignedFactor), out hasThrustedOrBrakedFront);
            if (this.DamperRear.TouchesGround)
                this.acceleration2D += this.ApplyThrustAndBrakesAndFriction(MyMath.Vector2Orthogonal(this.DamperRear.DirectionContactForce * this.sens.SignedFactor), out hasThrustedOrBrakedRear);

            // Counts only frames with input; a frame with friction alone reports 0 even though
            // friction did change acceleration2D.
            this.accelerationFromThrustAndBrakes = ((hasThrustedOrBrakedFront || hasThrustedOrBrakedRear) ? Vector2.Dot(this.acceleration2D, wheelsForward) : 0);
            this.accelerationFromThrustAndBrakes_Real = this.acceleration2D;

            // Detects braking that exactly cancels forward speed; with two grounded axles each
            // removing half, the sum lands exactly on zero. The stamp then holds off thrust for 20
            // frames.
            if ((forwardScalar != 0) && (Vector2.Dot(this.velocity2D + this.acceleration2D, wheelsForward) == 0))
            {
                this.JustStoppedOnFrame = MelradexGame.CurrentFrame;
            }

            float powerDampers = Utils.clampRatio(this.DamperFront.AccelerationForcePower + this.DamperRear.AccelerationForcePower);
            // Hackische move: (Real amount of gravity acting on the car lessens  when a suspension gets compressed)
            float accelerationForce = powerDampers * 1.04f * Gravity.Length(); // + 4% so that the suspensions can slightly compress for a bit of feeling

            Vector2 suspExtendForceDirection2;
            // The contact directions of the axles touching the ground are added.
            suspExtendForceDirection2 = (this.DamperFront.TouchesGround ? this.DamperFront.DirectionContactForce : Vector2.Zero) + (this.DamperRear.TouchesGround ? this.DamperRear.DirectionContactForce : Vector2.Zero);
            // Pushes along the normalised sum of the contact normals. On flat ground at full power
            // the push is 1.04 * 0.026 = 0.02704 upward, slightly more than gravity.
            if (suspExtendForceDirection2 != Vector2.Zero) suspExtendForceDirection2 = Vector2.Normalize(suspExtendForceDirection2) * accelerationForce;
            this.acceleration2D += suspExtendForceDirection2;

            DebugCheckIntegrity();

            this.acceleration2D += Gravity * ((MelradexGame.CurrentFrame - this.TouchingInvertedEdgeOnFrame < 5) ? 0.1f : 1);

            // Dampen the vertical velocity when both suspensions sit near their characteristic compression
            float characteristicSquished = (float)Math.Pow(0.48076924840374170807747319964363, 2);
            // Needs both axles grounded and either compression within 0.03 of
            // characteristicSquished; vertical speed then loses 20% each such frame.
            if ((this.DamperFront.TouchesGround) && (this.DamperRear.TouchesGround) && (((Math.Abs(DamperFront.CompressionRatio - characteristicSquished) < 0.03f) || (Math.Abs(DamperRear.CompressionRatio - characteristicSquished) < 0.03f))))
            {
                this.velocity2D.Y *= 0.8f;
            }
            
            
            this.velocity2D += this.acceleration2D;

            DebugCheckIntegrity();

            // the next line is needed because I'm afraid to adjust the friction force because it is hardcoded in several places (all hardcoded)
            this.velocity2D = Utils.ClampVector(this.velocity2D, this.MaxVelo);

            // Position moves by the clamped velocity, and the transform is rebuilt because the
            // axle probes that follow read it.
            this.position2D += this.velocity2D;
            this.finalTransform = ComputeFinalTransform;
            DebugCheckIntegrity();

            MelradexGame.Debug_TimeRuler_BeginMark(1, "UPD Dampers", Color.Gold);
            // Each axle probes from its new position against the previous position sampled at the
            // start, settling compression and contact state for the next frame's forces.
            DamperFront.Update(this.finalTransform, wheelsFirstToCalculated);
            DamperRear.Update(this.finalTransform, wheelsSecondToCalculated);
            MelradexGame.Debug_TimeRuler_EndMark(1, "UPD Dampers");

            DebugCheckIntegrity();

            if (!(hasTouchedGroundSinceReset) && (this.DamperFront.TouchesGround || this.DamperRear.TouchesGround))
            {
                this.hasTouchedGroundSinceReset = true;
            }

            DebugCheckIntegrity();


            // Recomputed because the axles changed their compression, and wheel positions depend
            // on it.
            wheelsForward = ComputeWheelsForwardDirection;
            float previousOrientation = this.orientation1D;
            Update_Angular_Velocity(wheelsForward);

            DebugCheckIntegrity();


            #region COLLISION HANDLING
            MelradexGame.Debug_TimeRuler_BeginMark(1, "UPD REPO1", Color.Red);

            // A negative result means the wheels could not be freed within the step limit; the
            // handler then discards this frame's move.
            int reposOutcome = RepositionIfNotAvailableAndComputeFinalTransform(wheelsFirstToCalculated, wheelsSecondToCalculated);
            // if it's -1 it's a hardcoded (i.e. obsolete) "too big error", so we need to handle it
            if (reposOutcome < 0)
            {
                RepositionExceptionHandler(positionBeforeUpdate, previousOrientation);
            }

            MelradexGame.Debug_TimeRuler_EndMark(1, "UPD REPO1");

            if (reposOutcome >= 0)
            {
                // performance-wise we could check for this only when needed, but i don't want to play with fire so I just call it all the time ;)
                Update_User_Rotation(this.WantedRotation);

                MelradexGame.Debug_TimeRuler_BeginMark(1, "UPD REPO2", Color.DarkRed);
                // performance-wise we could also check for this only when needed
                reposOutcome = RepositionIfNotAvailableAndComputeFinalTransform(wheelsFirstToCalculated, wheelsSecondToCalculated);
                if (reposOutcome < 0)
                {
                    RepositionExceptionHandler(positionBeforeUpdate, previousOrientation);
                }

                MelradexGame.Debug_TimeRuler_EndMark(1, "UPD REPO2");
                DebugCheckIntegrity();

                if (reposOutcome >= 0)
                {
                    MelradexGame.Debug_TimeRuler_BeginMark(1, "UPD RepoMainBody", Color.Violet);
                    // The body is pushed out last, after the wheels have settled; it receives the
                    // already-integrated velocity for its friction.
                    reposOutcome = RepositionMainBody(this.velocity2D);
                    if (reposOutcome < 0)
                    {
                        RepositionExceptionHandler(positionBeforeUpdate, previousOrientation);
                    }
                    MelradexGame.Debug_TimeRuler_EndMark(1, "UPD RepoMainBody");
                }
            }
            #endregion


            DebugCheckIntegrity();

            UpdateBones();
            UpdateParticles();

            // if you make a wheelie make your own rotation aswell
            // this also helps keeping the car stable on slopes
            Vector2 contactForce = (this.DamperFront.TouchesGround ? this.DamperFront.DirectionContactForce : Vector2.Zero) + (this.DamperRear.TouchesGround ? this.DamperRear.DirectionContactForce : Vector2.Zero);
            Vector2 lateralForceDir = MyMath.Vector2Orthogonal(Vector2.Normalize(this.velocity2D));
            // factor is the cosine between the contact normal and the velocity's normal. It stays
            // 1 when nothing touches or speed is below 20% of MaxVelo, so slow or airborne frames
            // do not trigger the impulse.
            float factor = ((contactForce == Vector2.Zero) || (this.velocity2D.Length() / this.MaxVelo < 0.2f)) ? 1 : Vector2.Dot(Vector2.Normalize(contactForce), lateralForceDir);

            // Triggers a lateral g-force impulse when the body lands, when an axle lands after
            // both were airborne, or when the contact is strongly off-axis to the motion.
            if ((!(mainBodyTouchesGroundPrevious) && this.mainBodyTouchesGround) || !(dampeningTouchesGroundPrevious) && (DamperFront.TouchesGround || DamperRear.TouchesGround) || (Math.Abs(factor) < 0.75f))
            {
                AvatarCam.Instance.GForceImpulseLateral();
            }
        }

        /// <summary>
        /// Skipped in the garage and paint shop. Particles are spread over the path travelled since
        /// the last frame so fast motion leaves an unbroken trail.
        /// </summary>
        public void UpdateParticles()
        {
            if (RaceLogic.Instance.ShowingGarageOrPaintShop) return;
            
            // engine smoke
            Vector3 engineSmokePos = this.FinalTransform.Translation + this.TransformWithSens.Forward * -2.17053f + this.TransformWithSens.Up * 6.7417f;
            Vector2 back = Convert2D(this.FinalTransform.Backward) * 0.02f;
            this.engineSmokeScaleFactor = MathHelper.Lerp(this.engineSmokeScaleFactor, (this.WantedThrust > 0 && (DamperFront.TouchesGround || DamperRear.TouchesGround)) ? 1 : 0, 0.1f);
            float baseScale = 1 + MathHelper.Lerp(0, 3, this.engineSmokeScaleFactor);
            Vector3 delta = (engineSmokePosPrevious == null) ? Vector3.Zero : (engineSmokePos - (Vector3)engineSmokePosPrevious);
            this.engineSmokePosPrevious = engineSmokePos;
            // One particle plus ten per MaxVelo of movement: moving a full MaxVelo in one frame
            // emits 11 particles along the segment.
            int subincrements = 1 + (int)(delta.Length() / MaxVelo * 10);
            for (int i = 0; i < subincrements; i++)
            {
                Environment.EngineSmoke.Add(
                    engineSmokePos + Vector3.Right * 2.63623f - delta * i / (float)subincrements,
                    back,
                    baseScale);
            }


            // Loss of acceleration angle

            this.accelerationLost = (this.accelerationFromThrustAndBrakes > 0) ? (this.accelerationFromThrustAndBrakes_Real.Length() - Vector2.Dot(this.acceleration2D, Vector2.Normalize(this.accelerationFromThrustAndBrakes_Real))) / MaxThrust : 0;
            this.accelerationLost = Math.Max(0, this.accelerationLost);


            // Wheel dirt
            float dirtRatio = Utils.clampRatio(Math.Abs(this.accelerationFromThrustAndBrakes) / 0.01f);
            dirtRatio += this.accelerationLost; // for wheelies (the other 3 wheels may not touch the ground and thus can't throw up dirt)
            
            // Dirt needs enough drive, or lost drive, and movement above 5% of MaxVelo, which also
            // keeps Normalize away from a zero delta.
            if ((dirtRatio > 0.05f)
                && (delta.Length() / this.MaxVelo > 0.05f))
            {
                Vector2 velo2 = Vector2.Normalize(Convert2D(delta)) * -0.1f;
                // Once emission is allowed, every particle uses a fixed strength of 2, whatever
                // ratio was computed.
                dirtRatio = 2;
                for (int i = 0; i < subincrements; i++)
                {
                    // do this instead of this.EmitDirt so the dirt particles are added in such a way that the tail is drawed correctly
                    this.DamperFront.EmitDirt(dirtRatio, velo2, -delta * i / (float)subincrements);
                    this.DamperRear.EmitDirt(dirtRatio, velo2, -delta * i / (float)subincrements);
                }
            }
        }


        #region COLLISION AND REPOSITIONING HANDLING
        /// <summary>
        /// Called when a push-out hits its step limit: restores the pre-update position and
        /// orientation and keeps the velocity as integrated. It nudges the pitch by one
        /// user-rotation step of 0.0125 of a turn in the sens direction, so the next frame tries a
        /// slightly different pose.
        /// </summary>
        void RepositionExceptionHandler(Vector2 previousPos, float previousOrientation)
        {
            this.position2D = previousPos;
            this.orientation1D = previousOrientation;
            Update_User_Rotation(-this.sens.SignedFactor);
            this.finalTransform = ComputeFinalTransform;
        }

        public static void DebugCheckIntegrityOfThisScalar(float s)
        {
        }

        /// <summary>
        /// Meant for debugging purposes only
        /// </summary>
        void DebugCheckIntegrity()
        {
        }

        /// <summary>
        /// Moves the body out of geometry in steps of 0.01 times the running sum of contact
        /// normals, so each step grows while contact persists. It gives up at MaxVelo / 0.01
        /// probes, on a zero normal, or when a normal exactly reverses the previous one. It then
        /// removes velocity along the push-out and sets body friction and pitch effects.
        /// </summary>
        int RepositionMainBody(Vector2 originalVelo)
        {
            bool outcomeWasPos;
            // The probe count starts at 1 and is checked after each probe, so MaxVelo = 2 allows
            // 199 push steps before returning -1.
            int maxCount = (int)(this.MaxVelo / 0.01f);
            int currentCount = 1;

            this.mainBodyTouchesGround = false;

            Vector2 contactSum = Vector2.Zero;
            Vector2 contactForceMain = Vector2.Zero;
            do
            {
                Vector2 contactForceMainPrev = contactForceMain;
                outcomeWasPos = Collision.CheckPosAvailableForMainBody(out contactForceMain);

                if (currentCount == maxCount)
                {
                    return -1;
                }

                if (!(outcomeWasPos))
                {
                    this.mainBodyTouchesGround = true;
                    // this if should never come, but if it does I want to know (since it is a kind of a hack)
                    if ((contactForceMain == Vector2.Zero)
                        || (contactForceMain + contactForceMainPrev == Vector2.Zero))
                    {
                        return -1;
                    }

                    contactSum += contactForceMain;

                    this.position2D += contactSum * 0.01f;

                    currentCount++;

                    this.finalTransform = ComputeFinalTransform;
                }
            }
            while (!(outcomeWasPos));

            if (contactSum != Vector2.Zero)
            {
                contactSum.Normalize();
                // Removes the whole velocity component along the push direction, whatever its
                // sign, leaving only motion along the surface.
                this.velocity2D -= (-contactSum) * Vector2.Dot(this.velocity2D, -contactSum);
            }

            if (this.mainBodyTouchesGround)
            {
                Vector2 orthoForce = MyMath.Vector2Orthogonal(contactSum);
                float veloInFrictionDir = Vector2.Dot(this.velocity2D, orthoForce);
                // Fast sliding loses 5% of its tangential speed per frame. Slower sliding keeps
                // only the normal component, which the removal above has just set to zero, so the
                // car stops.
                if (Math.Abs(veloInFrictionDir) > 0.1f)
                {
                    this.velocity2D -= orthoForce * veloInFrictionDir * 0.05f;
                }
                else
                {
                    this.velocity2D = contactSum * Vector2.Dot(this.velocity2D, contactSum);
                }

                // friction calc
                this.frictionMainBodyAngularAcceleration = 0;
                // Scraping speed along the surface, taken from the velocity before repositioning,
                // drives pitch: 1.5 per unit, signed by facing.
                float frictionVelocityMain = Vector2.Dot(originalVelo, -orthoForce);

                this.frictionMainBodyAngularAcceleration += frictionVelocityMain * this.sens.SignedFactor * 1.5f;
                DebugCheckIntegrity();

                if (this.WantedRotation == 0)
                {
                    // friction for horizontal alignment
                    float angularForceHalignment = Vector2.Dot(Convert2D(this.finalTransform.Down), orthoForce) * 1.05f;
                    if (Math.Abs(angularForceHalignment) > 0.002f)
                    {
                        this.frictionMainBodyAngularAcceleration += (float)Math.Sqrt(Math.Abs(angularForceHalignment)) * Math.Sign(angularForceHalignment) * this.sens.SignedFactor;
                        DebugCheckIntegrity();
                    }
                }
            }
            else
            {
                this.frictionMainBodyAngularAcceleration = null;
            }

            return 0;
        }

	    /// <summary>
	    /// Builds pitch from drive and from the difference between front and rear suspension push,
	    /// clamps it, and applies it. Body friction is added after the orientation step, so it
	    /// takes effect on the next frame.
	    /// </summary>
	    void Update_Angular_Velocity(Vector2 wheelsForward)
        {
            float angularVelocityNew = 0;

            // this is the main thrust for changing the angle
            if (this.accelerationFromThrustAndBrakes != 0)
            {
                // Drive pitches the body: an acceleration of 0.02 adds 0.0032, and braking or
                // reversing uses the stronger 0.00375 rate.
                angularVelocityNew += this.accelerationFromThrustAndBrakes / MaxThrust * ((this.accelerationFromThrustAndBrakes > 0) ? 0.0032f : 0.00375f);
            }
            
            // A front axle pushing harder than the rear one tips the body; full power on one axle
            // adds ±0.003.
            angularVelocityNew += (DamperFront.AccelerationForcePower - DamperRear.AccelerationForcePower) * MaxDamper * 1.0f;

            this.angularVelocity += angularVelocityNew;

            DebugCheckIntegrity();

	        this.angularVelocity = Math.Max(-0.008f, Math.Min(0.008f, angularVelocity));

            DebugCheckIntegrity();


	        // apply angular force

            this.orientation1D += this.angularVelocity * this.sens.SignedFactor;

            ClampOrientation();

            // Decays the stored angular velocity by 0.001 per frame after it has been applied.
            this.angularVelocity = Utils.ScalarDecreaseRangeLinear(this.angularVelocity, 0.001f);

	        // friction against gravity when it takes the damper too far out
            if (this.frictionMainBodyAngularAcceleration != null)
            {
                this.angularVelocity += (float)this.frictionMainBodyAngularAcceleration * 0.01f;

                DebugCheckIntegrity();
            }
        }

        void ClampOrientation()
        {
        }

	    /// <summary>
	    /// Direct pitch control with no momentum: orientation changes by -input * 0.0125 of a turn
	    /// per call, so an input of 1 turns 4.5 degrees backward each frame.
	    /// </summary>
	    void Update_User_Rotation(float wantedRotationParameter)
        {
            float orientationForce = (wantedRotationParameter / MaxThrust) * -1 * 0.0001f * 2.5f;

            if (orientationForce == 0) return;

            this.orientation1D += orientationForce;
            ClampOrientation();
        }

        /// <summary>
        /// Moves the car 0.01 at a time along the normalised sum of the wheel contact normals until
        /// both wheels probe free. The step limit covers one wheel radius plus 10, so a radius of 3
        /// gives 310.
        /// </summary>
        int RepositionIfNotAvailableAndComputeFinalTransform(Vector2 previousWheelPosFront, Vector2 previousWheelPosRear)
        {
            bool outcomeIsPos;
            int maxCount = (int)(this.DamperFront.Radius / 0.01f) + 10; // the maximum count is the number of repositions we need to get out of the circle (Radius) + a safety boundary (10)
            int currentCount = 1;
            Vector2 contactSum = Vector2.Zero;
            do
            {
                this.finalTransform = ComputeFinalTransform;
                Vector2 contactForceFront;
                Vector2 contactForceRear = Vector2.Zero;
                // The rear wheel is only probed when the front is free. If the front is blocked,
                // contactForceRear stays zero and the push follows the front normal alone.
                outcomeIsPos = Collision.CheckPosAvailableForWheel(previousWheelPosFront, this.DamperFront.WheelPosition(this.finalTransform), this.DamperFront.Radius, out contactForceFront)
                    && Collision.CheckPosAvailableForWheel(previousWheelPosRear, this.DamperRear.WheelPosition(this.finalTransform), this.DamperRear.Radius, out contactForceRear);

                if (currentCount == maxCount)
                {
                    return -1;
                }

                if (!(outcomeIsPos))
                {
                    contactSum = Vector2.Normalize(contactForceFront + contactForceRear);
                    Utils.assertStatic(contactSum != Vector2.Zero, "sum of dampers contact directions = ZERO");

                    this.position2D += contactSum * 0.01f;

                    currentCount++;
                }
            }
            while (!(outcomeIsPos));

            return 0;
        }
        #endregion


        void UpdateBones()
        {
            // Wheels stop spinning while braking harder than idle friction below half MaxVelo,
            // which shows them locked.
            if (!((this.velocity2D.Length() / this.MaxVelo < 0.5f) && (this.WantedBrakes > FrictionAsFactorOfMaxBrakes)))
            {
	            // move wheels
	            float veloForward = Vector2.Dot(this.velocity2D, Convert2D(this.finalTransform.Forward)) * (1 + this.accelerationLost * 0.1f); // up to 10%
                // Travel divided by the wheel radius gives the spin angle; WheelForwardRotation
                // wraps it into 0..2π for Draw, and the shaft bones receive the same increment.
                float rotationAngle = veloForward * MathHelper.Pi / (this.WheelHalfCircumference);
                WheelForwardRotation = (WheelForwardRotation + rotationAngle) % MathHelper.TwoPi;
                AddRotation(meshAxleShaftFront.ParentBone.Index, Vector3.UnitY * rotationAngle);
                AddRotation(meshAxleShaftRear.ParentBone.Index, Vector3.UnitY * rotationAngle);
            }
        }

        /// <summary>
        /// Runs only when the velocity has a component along the body's Down axis. It probes each
        /// wheel at next frame's position with the damper fully compressed, and any wheel that
        /// would hit is set to full compression. The velocity into the combined contact is then
        /// removed and ReboundAcceleration is set. Returns whether any wheel hit.
        /// </summary>
        bool Remove_VelocityIn_WheelContactDirection_IfFullyCompressed(Vector2 previousWheelPosFront, Vector2 previousWheelPosRear, out float veloInsideSuspDir)
        {
            Matrix ft = ComputeOrientation(this.orientation1D);
            veloInsideSuspDir = Vector2.Dot(this.velocity2D, Convert2D(ft.Down));
            if (veloInsideSuspDir > 0)
            {
                float? frontCRbackup = null, rearCRbackup = null;
                Vector2 contactForceFrontTmp, contactForceRearTmp;
                if (!(Collision.CheckPosAvailableForWheel(previousWheelPosFront, this.DamperFront.WheelPosition(ft * Matrix.CreateTranslation(this.Position3D + this.Velocity3D), 1f), this.DamperFront.Radius, out contactForceFrontTmp)))
                    frontCRbackup = this.DamperFront.CompressionRatio;
                if (!(Collision.CheckPosAvailableForWheel(previousWheelPosRear, this.DamperRear.WheelPosition(ft * Matrix.CreateTranslation(this.Position3D + this.Velocity3D), 1f), this.DamperRear.Radius, out contactForceRearTmp)))
                    rearCRbackup = this.DamperRear.CompressionRatio;
                if (frontCRbackup.HasValue || rearCRbackup.HasValue)
                {
                    if (frontCRbackup.HasValue) this.DamperFront.CompressToMax();
                    if (rearCRbackup.HasValue) this.DamperRear.CompressToMax();

                    Vector2 contactForceNetBackup = Vector2.Zero;
                    if (frontCRbackup.HasValue) contactForceNetBackup += contactForceFrontTmp;
                    if (rearCRbackup.HasValue) contactForceNetBackup += contactForceRearTmp;
                    // Negated, so this vector points into the surface, and a positive dot with the
                    // velocity means moving into the ground.
                    contactForceNetBackup = -Vector2.Normalize(contactForceNetBackup);

                    float length = this.velocity2D.Length();
                    Vector2 veloOrig = this.velocity2D;
                    // new velo is old velo without the part of the velocity that is contained in the rebound-direction
                    this.velocity2D -= contactForceNetBackup * Vector2.Dot(this.velocity2D, contactForceNetBackup);

                    // Rebound grows with the square of the inward speed relative to MaxVelo:
                    // hitting at half MaxVelo gives 0.25 * 0.745, about 0.186, along the contact
                    // normal.
                    float velFactorForResultingRepulsion = (Vector2.Dot(veloOrig, contactForceNetBackup) / MaxVelo);
                    velFactorForResultingRepulsion = (float)Math.Pow(velFactorForResultingRepulsion, 2);
                    this.ReboundAcceleration =  -contactForceNetBackup * 0.745f * velFactorForResultingRepulsion;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns one axle's share of drive along the given surface tangent. Brakes take priority
        /// over thrust, and no input at all counts as light braking. hasThrustedOrBraked reports
        /// input even when the thrust hold-off returns zero.
        /// </summary>
        Vector2 ApplyThrustAndBrakesAndFriction(Vector2 wheelForceDirection, out bool hasThrustedOrBraked)
        {
            float wantedBrakes = WantedBrakes;
            float wantedThrust = WantedThrust;

            bool hasNoInput = ((wantedBrakes == 0) && (wantedThrust == 0));
            if (hasNoInput)
            {
                wantedBrakes = FrictionAsFactorOfMaxBrakes;
            }

            hasThrustedOrBraked = !(hasNoInput);

            if (wantedBrakes > 0)
            {
                float frictionAcceleration = Vector2.Dot(velocity2D, wheelForceDirection);
                if (Math.Abs(frictionAcceleration) < MaxBrakes * wantedBrakes)
                {
                    // Speed along the tangent is small enough to stop outright. Each axle removes
                    // half of it, so two grounded axles together cancel it.
                    return (frictionAcceleration / 2 * (-wheelForceDirection));
                }
                else
                {
                    // Otherwise deceleration is capped at MaxBrakes times the brake input, against
                    // the direction of motion.
                    return MaxBrakes * wantedBrakes * -wheelForceDirection * Math.Sign(frictionAcceleration);
                }
            }
            else if (wantedThrust > 0)
            {
                if (MelradexGame.CurrentFrame - this.JustStoppedOnFrame > 20)
                {
                    float speedRatio = this.velocity2D.Length() / this.MaxVelo;
                    // Thrust fades with speed: at rest the factor is 1.5 (0.03 at full input), at
                    // half MaxVelo it is 0.75, and at MaxVelo or above it is zero.
                    float thrustFactor = Utils.clampRatio(1 - speedRatio) * 1.5f;
                    return wheelForceDirection * wantedThrust * MaxThrust * thrustFactor;
                }
            }
            return Vector2.Zero;
        }

        static Color[] ghostBodyColor = new Color[1];
        /// <summary>
        /// A shared 1x1 texture created when the type initialises, so the graphics device must
        /// already exist by the first use of Car.
        /// </summary>
        static Texture2D ghostBodyTexture = new Texture2D(MelradexGame.Draw2D.Device, 1, 1);
        /// <summary>
        /// Draws a recorded ghost from the values passed in, not from this car's state. Here sens
        /// is a Y rotation in radians, and offsetLeft shifts the ghost sideways along Left. Every
        /// mesh, wheels included, is tinted with the one-pixel texture at up to 50% alpha.
        /// </summary>
        public void DrawGhost(bool isColorPass, string techniqueName,
            float alpha, Vector3 color, float offsetLeft, Vector2 pos, Vector2 dampers, float rotationBody, float rotationWheels, float sens)
        {
            Matrix matTransform = Matrix.CreateRotationY(sens) * ComputeOrientationNoSens(rotationBody) * Matrix.CreateTranslation(CollObject.Convert3D(pos) + Vector3.Left * offsetLeft);
            if (isColorPass) MelradexGame.Draw2D.Device.BlendState = BlendState.NonPremultiplied; // we need the alpha for the texture to be effective

            ghostBodyColor[0] = new Color(color.X, color.Y, color.Z, MathHelper.Lerp(0, 0.5f, alpha));
            // The pixel is rewritten on each call, so ghosts drawn one after another can each use
            // their own colour on the shared texture.
            ghostBodyTexture.SetData<Color>(ghostBodyColor);
            DrawSubMesh(meshMainBody, null, matTransform, ghostBodyTexture, isColorPass, techniqueName);
            DrawSubMesh(meshGarniture, null, matTransform, ghostBodyTexture, isColorPass, techniqueName);

            Matrix rotationWheelsMatrix = Matrix.CreateRotationX(-rotationWheels);
            DamperFront.Draw(isColorPass, matTransform, dampers.X, rotationWheelsMatrix, ghostBodyTexture, techniqueName, techniqueName);
            DamperRear.Draw(isColorPass, matTransform, dampers.Y, rotationWheelsMatrix, ghostBodyTexture, techniqueName, techniqueName);
        }

        /// <summary>
        /// Draws from the snapshot in Logic.drawInfo rather than the live physics fields. The
        /// non-colour pass swaps every technique for the normal and depth one and sets no textures.
        /// </summary>
        public void Draw(bool isColorPass)
        {
            MelradexGame.Draw2D.Device.RasterizerState = RasterizerState.CullNone;

            Vector3 spawnLight = Vector3.One * 0;
            // spawnLight is zero, so ambient light is off and diffuse light is at full strength.
            EnvironmentObjects.overrideEffect.Parameters["AmbientLight"].SetValue(spawnLight);
            EnvironmentObjects.overrideEffect.Parameters["DiffuseLight"].SetValue(Vector3.One - spawnLight);
            
            string shadingTechniqueToon = isColorPass ? RacingGame.TechniqueToon : RacingGame.TechniqueNormalDepth;
            string shadingTechniqueLambert = isColorPass ? RacingGame.TechniqueLambert : RacingGame.TechniqueNormalDepth;
            
            DrawSubMesh(meshMainBody, null, Logic.drawInfo.carTransform, RaceLogic.Instance.SettingPlayerColor().TextureColor, isColorPass, shadingTechniqueToon);
            if (isColorPass)
            {
                MelradexGame.Draw2D.Device.BlendState = BlendState.AlphaBlend;
                // The number decal gets its own light direction just for this draw, then the
                // shared value and opaque blending are put back.
                meshDecalNumber.Effects[0].Parameters["LightDirection"].SetValue(Vector3.Normalize(Vector3.Right * 0.5f + Vector3.Up * 1f));
                DrawSubMesh(meshDecalNumber, null, Logic.drawInfo.carTransform, RaceLogic.Instance.SettingPlayerNumber().Textures[RaceLogic.Instance.SettingPlayerNumber().Value], isColorPass, shadingTechniqueToon);
                meshDecalNumber.Effects[0].Parameters["LightDirection"].SetValue(GameSpecifics.Data.LightDir);
                MelradexGame.Draw2D.Device.BlendState = BlendState.Opaque;
            }

            DrawSubMesh(meshGarniture, null, Logic.drawInfo.carTransform, Palette, isColorPass, shadingTechniqueToon);

            Matrix rotationWheelsMatrix = Matrix.CreateRotationX(-WheelForwardRotation);
            DamperFront.Draw(isColorPass, Logic.drawInfo.carTransform, Logic.drawInfo.carSuspensions.X, rotationWheelsMatrix, Palette, shadingTechniqueToon, shadingTechniqueLambert);
            DamperRear.Draw(isColorPass, Logic.drawInfo.carTransform, Logic.drawInfo.carSuspensions.Y, rotationWheelsMatrix, Palette, shadingTechniqueToon, shadingTechniqueLambert);
        }

        public Matrix TransformWithSens
        {
            get
            {
                // Same as the collision transform but with the eased display rotation, so visual
                // effects track the animated turn.
                return Matrix.CreateRotationY(this.sens.RotationRadiansDisplay) * finalTransform;
            }
        }

        public void DrawSubMesh(ModelMesh boneMesh, Matrix? transformPreOriginalTransform, Matrix transformPostOriginalTransform,
            bool isColorPass, string techniqueName)
        {
            DrawSubMesh(boneMesh, transformPreOriginalTransform, transformPostOriginalTransform, null, isColorPass, techniqueName);
        }

        /// <summary>
        /// Combines the mesh's bone transform from the model with an optional local transform
        /// applied first, then the world transform. The override texture is written to the mesh's
        /// shared effect and stays set there after the call.
        /// </summary>
        public void DrawSubMesh(ModelMesh boneMesh, Matrix? transformPreOriginalTransform, Matrix transformPostOriginalTransform, Texture2D overrideTexture,
            bool isColorPass, string techniqueName)
        {
            Matrix transformOriginal = transforms[boneMesh.ParentBone.Index];
            if (transformPreOriginalTransform.HasValue) transformOriginal = transformPreOriginalTransform.Value * transformOriginal;

            if (isColorPass && (overrideTexture != null)) boneMesh.Effects[0].Parameters["Texture"].SetValue(overrideTexture);

            Drawing3D_V2.DrawModelMesh_NormalEffect(boneMesh, transformOriginal * transformPostOriginalTransform, techniqueName);
        }

        public void DrawIcon(string techniqueName, Matrix world, Matrix view, Matrix proj)
        {
        }
    }
}
