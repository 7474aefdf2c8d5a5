using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;


namespace Melradex.Racing
{
    /// <summary>
    /// Immutable handling settings. The two presets are built once in the static constructor.
    /// </summary>
    public class CarHandling
    {
        /// <summary>
        /// Starts null, and nothing in this class assigns it.
        /// </summary>
        public static CarHandling Current = null;

        
        /// <summary>
        /// Factor of the suspension, for pitch and vertical displacements
        /// </summary>
        public readonly float Damper;

        public readonly float PitchFactor;

        /// <summary>
        /// Factor for the torque induced by the suspension
        /// </summary>
        public readonly float RollBar;

        /// <summary>
        /// Higher factor will make the car slide as it can when cornering at certain speeds.
        /// If the car is, then it will still be on the right trajectory.
        /// </summary>
        public readonly float RollFactor;

        /// <summary>
        /// Radians
        /// </summary>
        public readonly float FrontWheelTurnMax;

        /// <summary>
        /// Grip. The amount of tyre skidding.
        /// m/s
        /// </summary>
        public readonly float TyreCorneringPerformance;


        public readonly float CamChaseAngle;

        #region Movment Variables
        /// <summary>
        /// See Units class
        /// </summary>
        public readonly float MaxSpeed;

        /// <summary>
        /// Maximum Torque for the engine (Pushing the car foward)
        /// </summary>
        public readonly float MaxTorque;

        /// <summary>
        /// Within the inertia code, this is to make the car's moving direction
        /// conform to where it is actually pointing, so the car will be in complete
        /// control at all speeds. ( 1 is an effective value)
        /// </summary>
        public readonly float VeloConvergeToOrientationFactor;
        /// <summary>
        /// This resists oversteering due to too much Torque
        /// ( 1 is an effective value (the greater, the less oversteering)
        /// </summary>
        public readonly float OversteerControlFactor;
        #endregion

        /// <summary>
        /// The constructor keeps the caller's list rather than a copy, so readonly fixes only the
        /// reference. The presets' gear lists can still be edited through it.
        /// </summary>
        public readonly List<float> gearRatiosInverted;

        public readonly CurveRelationship TorqueCurve;

        public readonly bool SpecialCaseFirstGearBurnout;

        public readonly float FrictionSkiddingFactor;

        /// <summary>
        /// Stores every argument as given, with no range checks. The last four parameters are easy
        /// to swap at call sites, because they sit next to each other and three of them are floats.
        /// </summary>
        public CarHandling(float damper,
            float pitchFactor,
            float rollBar,
            float rollFactor,
            float frontWheelTurnMax,
            float tyreCorneringPerformance,
            float camChaseAngle,
            float maxSpeed, float maxTorque,
            List<float> gearsInverted,
            CurveRelationship torqueCurve,
            bool SpecialCaseFirstGearBurnout,
            float VeloConvergeToOrientationFactor,
            float OversteerControlFactor,
            float FrictionSkiddingFactor)
        {
            this.Damper = damper;
            this.PitchFactor = pitchFactor;
            this.RollBar = rollBar;
            this.RollFactor = rollFactor;
            this.FrontWheelTurnMax = frontWheelTurnMax;
            this.TyreCorneringPerformance = tyreCorneringPerformance;

            this.CamChaseAngle = camChaseAngle;

            this.MaxSpeed = maxSpeed;
            this.MaxTorque = maxTorque;

            this.gearRatiosInverted = gearsInverted;

            this.TorqueCurve = torqueCurve;
            this.SpecialCaseFirstGearBurnout = SpecialCaseFirstGearBurnout;
            this.VeloConvergeToOrientationFactor = VeloConvergeToOrientationFactor;
            this.OversteerControlFactor = OversteerControlFactor;
            this.FrictionSkiddingFactor = FrictionSkiddingFactor;
        }

        /// <summary>
        /// Takes a normalized rpm. Torque peaks at 1 when rpmParameter is 0.27, then falls with the
        /// fifth power to 0 at 1.0. For example, at 0.635, (0.365/0.73)^5 = 0.03125, giving
        /// 0.96875. Above 1 the result goes negative.
        /// </summary>
        static float TorqueCurveStockCar(float rpmParameter)
        {
            if (rpmParameter < 0.27f)
                return MathHelper.Lerp(0.5f, 1f, MyMath.SqrtN(rpmParameter / 0.27f, 1));

            // after 110
            return MathHelper.Lerp(1, 0f, (float)Math.Pow((rpmParameter - 0.27f) / 0.73f, 5f));
        }

        public static readonly CarHandling StockCarHandling;
        public static readonly CarHandling DirtHandling;
        /// <summary>
        /// The inner blocks let both presets reuse the same local names. The presets differ only in
        /// steering lock, gear count, and the last four constructor arguments.
        /// </summary>
        static CarHandling()
        {
            {
                float damper = 0.36f;
                float pitchFactor = 573.42816f;
                float rollBar = 0.36f;
                float rollFactor = 30f;

                // Minus 45 degrees (pi/4). The dirt preset uses minus 22.5 degrees (pi/8).
                float frontWheelTurnMax = -MathHelper.PiOver2 / 2;

                float TyreCorneringPerformance = 0.009424779f;
                float camChaseAngle = MathHelper.ToRadians(-10f);
                // 212 mph is about 0.0622 game units per 1/60 s (see Units).
                float MaxSpeed = Units.MPH2GameSpeed(212);
                // Same value as the dirt preset's 1e-6f * 8.
                float MaxTorque = 8f * (float)Math.Pow(10, -6);

                List<float> gears = new List<float>();
                gears.Add(1.1f);
                gears.Add(2.5f);
                gears.Add(3.9f);
                gears.Add(4.85f);

                // Trailing arguments: burnout flag true, velocity convergence 0.007, oversteer
                // control 1, friction skidding 1.
                StockCarHandling = new CarHandling(damper, pitchFactor, rollBar, rollFactor,
                    frontWheelTurnMax, TyreCorneringPerformance, camChaseAngle,
                    MaxSpeed,
                    MaxTorque,
                    gears,
                    new CurveRelationship(TorqueCurveStockCar, 0.02f),
                    true,
                    0.007f,
                    1f,
                    1f); ;
            }

            {
                float damper = 0.36f;
                float pitchFactor = 573.42816f;
                float rollBar = 0.36f;
                float rollFactor = 30f;

                float frontWheelTurnMax = -MathHelper.PiOver4 / 2;

                float TyreCorneringPerformance = 0.009424779f;
                float camChaseAngle = MathHelper.ToRadians(-10f);
                float MaxSpeed = Units.MPH2GameSpeed(212);
                float MaxTorque = 1e-6f * 8;

                List<float> gears = new List<float>();
                gears.Add(1.1f);
                gears.Add(2.5f);
                gears.Add(3.9f);

                // Trailing arguments: burnout flag false, velocity convergence 0.013, oversteer
                // control 3.5, friction skidding 3.0. This preset also uses the stock torque
                // curve.
                DirtHandling = new CarHandling(damper, pitchFactor, rollBar, rollFactor,
                    frontWheelTurnMax, TyreCorneringPerformance, camChaseAngle,
                    MaxSpeed,
                    MaxTorque,
                    gears,
                    new CurveRelationship(TorqueCurveStockCar, 0.02f),
                    false,
                    0.013f,
                    3.5f,
                    3.0f); ;
            }
        }
    }
}
