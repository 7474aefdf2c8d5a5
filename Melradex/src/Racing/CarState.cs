/*
 * Holds a car's mutable per-frame driving state: motion, engine and gear, driver inputs,
 * suspension pitch and roll, transforms and track-spline progress. Reset puts a car back at a
 * given position and orientation, and a few read-only properties derive values from the fields.
 * Because the struct holds arrays, copies of it share the same IndexAreaSpline and
 * RatioIntoAreaSpline arrays.
 */
using System;
using Microsoft.Xna.Framework;

namespace Melradex.Racing
{
    public struct CarState
    {
        public const int IDRear = 0;
        public const int IDFrontLeft = 1;
        public const int IDFrontRight = 2;
        public const int IDTiming = 3;


        public Vector3 velocity;
        public Vector3 accelerationGlobal;
        public Vector3 position;
        public Vector3 positionPrevious;

        public Timer gearChangeTimer;

        public int gear;
        public int lastCollisionFrame;
        public int splitIndex;

        public float rpm;
        public float rpmOnGearChange;
        public float timeOnGearChange;
        public float torque;
        public float realSteer;
        public float realThrottle;
        public float realBrakes;
        public float forcePitch;
        public float forceRoll;
        public float clutch;

        public float angularVelocityAroundOriginOfModel;  
        public float angularVelocityAroundFrontAxis;  

        public float veloSens;
        public float drag;
        public float orientationOffsetThisFrame;
        public float ratioLow;
        public float draft;

        public double maxSteeringStartTime;

        public Vector2 pitchRollState;

        public Matrix orientation;
        public Matrix world;
        public Matrix worldForSuspendedBones;

        /// <summary>
        /// You can get rid of these but maintains compatibility with an earlier version
        /// </summary>
        public float DamperStrength { get { return Math.Abs(pitchRollState.X) * MathHelper.Lerp(0.5f, 1, Math.Abs(forcePitch)); } }
        /// <summary>
        /// This and DamperStrength take the absolute pitchRollState component times a factor that
        /// lerps from 0.5 at force 0 to 1 at absolute force 1. For example, Y 0.4 with forceRoll
        /// 0.5 gives 0.4 * 0.75 = 0.3.
        /// </summary>
        public float RollBarStrength { get { return Math.Abs(pitchRollState.Y) * MathHelper.Lerp(0.5f, 1, Math.Abs(forceRoll)); } }

        public float WheelTurnRotation { get { return realSteer; } }
        public float SteeringWheelTurnRotation { get { return realSteer; } }

        /// <summary>
        /// Any positive clutch value counts as engaged; Reset sets it to 0.
        /// </summary>
        public bool ClutchEngaged { get { return clutch > 0; } }

        public Plane VirtualBarrierPlane;

        public int[] IndexAreaSpline;
        public float[] RatioIntoAreaSpline;

        /// <summary>
        /// Returns motion, engine, inputs and counters to start values, with gear 1 and ratioLow
        /// 0.5. world, worldForSuspendedBones, veloSens, drag, rpmOnGearChange and
        /// VirtualBarrierPlane keep whatever they held. As a struct method, it changes only the
        /// instance it is called on.
        /// </summary>
        public void Reset(Vector3 resetPos, Matrix resetOrientation)
        {
            pitchRollState = Vector2.Zero;
            angularVelocityAroundOriginOfModel = 0;
            angularVelocityAroundFrontAxis = 0;
            velocity = Vector3.Zero;
            accelerationGlobal = Vector3.Zero;

            orientation = resetOrientation;
            orientationOffsetThisFrame = 0;
            rpm = 0;
            torque = 0;
            gear = 1;
            realSteer = 0;
            realThrottle = 0;
            realBrakes = 0;
            forcePitch = 0;
            forceRoll = 0;
            clutch = 0;
            lastCollisionFrame = -1;

            // A fresh timer is stopped at once, so no gear change is in progress after a reset.
            gearChangeTimer = new Timer(0f, 0f);
            gearChangeTimer.Stop();

            position = resetPos;
            ratioLow = 0.5f;

            timeOnGearChange = 0;
            maxSteeringStartTime = -1;

            // This is set after position, so the first frame after a reset sees no displacement.
            positionPrevious = position;

            draft = 0;
            splitIndex = -1;

            // Track position on areaSpline
            if (IndexAreaSpline == null)
            {
                IndexAreaSpline = new int[4];
                RatioIntoAreaSpline = new float[4];
            }
            for (int i = 0; i < IndexAreaSpline.Length; i++)
            {
                IndexAreaSpline[i] = -1;
                RatioIntoAreaSpline[i] = -1;
            }
        }
    }
}
