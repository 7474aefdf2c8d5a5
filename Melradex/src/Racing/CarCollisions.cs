/*
 * Resolves overlaps between cars once per update. Update first copies each car's collision info
 * into the display data, then tests every unordered pair of cars in three steps: a cheap area
 * test, a bounding-sphere test, then a corner-in-box test. The corner-in-box test finds the
 * deepest corner, the edge of the other car it crossed, a push-back offset, and linear and angular
 * impulses. Cars that get pushed back are collected and rechecked against every car for at most
 * two further passes. The vertex arrays are shared scratch space that is reused for each pair.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Linq;
namespace Melradex.Racing
{
    // Car-car collisions between all cars: detection on box corners, then repositioning and impulses
    public class CarCollisions
    {
        public static CarCollisions Instance; // Only created once


        #region Variables and class constructor
        public struct CarInfo // Current & past for smooth movements
        {
            public float ratioIntoArea, timingRatio;
            public int areaIndex, timingArea;
            public CarInfo(object nothing)
            {
                areaIndex = 0; ratioIntoArea = 0;
                timingArea = 0; timingRatio = 0;
            }
        }

        Vector2 trackSize;
        List<int> RepositionedCarsPrevious;
        List<int> RepositionedCarsNext;
        List<int> AllCarIndexes;
        public bool DataReady;

        /// <summary>
        /// Four-vertex buffers that ComputeBoxVertices fills for the two cars of the current pair;
        /// they are reused for every pair, so no arrays are allocated per test.
        /// </summary>
        Vector3[] carA_BottomBoxVertices, carA_CornerCollidingVertices,
                  carB_BottomBoxVertices, carB_CornerCollidingVertices;

        public CarCollisions()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                throw new InvalidOperationException(); // Two instances - Not supposed to happen yet
            }

            carA_BottomBoxVertices = new Vector3[4];
            carA_CornerCollidingVertices = new Vector3[4];
            carB_BottomBoxVertices = new Vector3[4];
            carB_CornerCollidingVertices = new Vector3[4];

            RepositionedCarsPrevious = new List<int>();
            RepositionedCarsNext = new List<int>();
            AllCarIndexes = new List<int>();
            // The index list is built from Car.Items.Count at construction, so the set of cars
            // checked is fixed for this instance.
            for (int C = 0; C < Car.Items.Count; C++)
            {
                AllCarIndexes.Add(C);
            }
            Reset();
        }
        public void Reset()
        {
            // The second component is ten times the longest car length.
            trackSize = new Vector2(RoadTrack.Instance.TotalLength, Car.MaxLengthOfEveryCar * 10);
        }
        #endregion


        public void Update()
        {
            // BuildData runs before any repositioning in this update.
            BuildData();
            CheckCarCollisions3D(true, AllCarIndexes, RepositionedCarsPrevious);
            // Up to two recheck passes follow, ending early when a pass moves no car. For example,
            // if pass one moves car 2, pass two tests car 2 against all cars, and only the cars it
            // moves get a third pass.
            for (int T = 0; RepositionedCarsPrevious.Count > 0 && T < 2; T++)
            {
                CheckCarCollisions3D(false, RepositionedCarsPrevious, RepositionedCarsNext); // Only cars repositioned will be rechecked in following loops
                RepositionedCarsPrevious.Clear();
                // The lists are copied instead of swapping references; the next pass clears
                // RepositionedCarsNext at its start, so the two lists must stay distinct.
                foreach (int Next in RepositionedCarsNext) { RepositionedCarsPrevious.Add(Next); }
            }
        }

        public void BuildData()
        {
            Car.DisplayData.CurrentUpdate.CarInfos.Clear();
            for (int C = 0; C < Car.Items.Count; C++)
            {
                Car.DisplayData.CurrentUpdate.CarInfos.Add(Car.Items[C].CollisionsInfo);
            }
            DataReady = true;
        }


        // http://gamedev.stackexchange.com/questions/54072/car-car-collision-physics-resolution
        private void CheckCarCollisions3D(bool isFirstLoopOnAllCars, List<int> carsToCheck, List<int> repositionedCars)
        {
            repositionedCars.Clear();

            foreach (int CarID1 in carsToCheck)
            {
                // In the first pass each car only tests higher indices, so each pair is seen once:
                // with 4 cars, car 0 tests 1, 2 and 3, and car 3 tests none. Later passes test
                // each listed car against every car.
                int TestsCount = isFirstLoopOnAllCars ? AllCarIndexes.Count - 1 - CarID1 : AllCarIndexes.Count;

                for (int Test2 = 0; Test2 < TestsCount; Test2++)
                {
                    int CarID2 = isFirstLoopOnAllCars ? CarID1 + 1 + Test2 : Test2;
                    // Only reachable in recheck passes, where CarID2 runs over all indices,
                    // including CarID1.
                    if (CarID2 == CarID1) continue;
                    // Quick test
                    bool ClosePoints = Car.DistanceAreaLessThanOneAndAHalf(CarID1, CarID2);
                    if (ClosePoints)
                    {
                        Vector3 Car1Location = Car.Items[CarID1].ComputeBoxCenter;
                        Vector3 Car2Location = Car.Items[CarID2].ComputeBoxCenter;

                        // Final distance test
                        if (Vector3.Distance(Car1Location, Car2Location) < Car.Items[CarID1].Specs.BoundingSphereRadius + Car.Items[CarID2].Specs.BoundingSphereRadius)
                        {
                            int RepositionedCarID = CheckAndApply_These2CloseCars(CarID1, Car1Location, CarID2, Car2Location);
                            // -1 means no correction was made; a car moved by several pairs is
                            // listed once.
                            if (RepositionedCarID != -1 && !repositionedCars.Contains(RepositionedCarID))
                            {
                                repositionedCars.Add(RepositionedCarID);
                            }
                        }
                    }
                }
            }
        }


        int CheckAndApply_These2CloseCars(int carA, Vector3 carACenter, int carB, Vector3 carBCenter)
        {
            // Compute box corners (3D box)
            Vector3 carAUp;
            // Both cars' vertices go into the shared scratch arrays; their up vectors are kept for
            // the edge planes and the impulse axes.
            Car.Items[carA].ComputeBoxVertices(carA_BottomBoxVertices, carA_CornerCollidingVertices, out carAUp);
            Vector3 carBUp;
            Car.Items[carB].ComputeBoxVertices(carB_BottomBoxVertices, carB_CornerCollidingVertices, out carBUp);

            // Check for collision (cars can only collide on their corners) - note: never perfect (could superpose segments)
            float LowestDistance = -1;
            int closestCornerIndex = -1;
            for (int Test = 0; Test < 8; Test++) // 2 cars tested
            {
                bool IsCarA = Test < 4; // First corner array is for car1, second for car2
                // Tests 0 to 3 take car A's corners against car B's bottom box, and tests 4 to 7
                // take car B's corners against car A's box; for example, Test 5 is B's corner 1
                // checked inside A's box.
                Vector3 SupposedCollidingCorner = (IsCarA ? carA_CornerCollidingVertices : carB_CornerCollidingVertices)[Test % 4];
                int CarID2 = IsCarA ? carB : carA;
                bool DoesContainCornerVertex = QuickTest_CarContainsVertex(IsCarA ? carB_BottomBoxVertices : carA_BottomBoxVertices, SupposedCollidingCorner, CarID2);

                if (DoesContainCornerVertex)
                {
                    // We compute distance to center of the other body here
                    float TestDistance = Vector3.Distance(SupposedCollidingCorner, IsCarA ? carBCenter : carACenter);
                    // Among the corners inside the other box, the one nearest the other car's
                    // center wins, as the deepest penetration.
                    if (closestCornerIndex == -1 || TestDistance < LowestDistance)
                    {
                        closestCornerIndex = Test;
                        LowestDistance = TestDistance;
                    }
                }
            }


            if (closestCornerIndex != -1)
            {
                // From here on, car1 owns the chosen corner and car2 is the car whose box contains
                // it.
                bool IsCarA = closestCornerIndex < 4;
                // Then this is our collision, we repair it in several steps:
                // A - find which edge is being overlapped if any (find a plane containing "edge+bodyBox delta" vector that is intersected by the "bodyCenter->collisionPoint between bodies" ray)
                // B - compute the normal vector of that edge
                // C - compute reposition delta along the normal and update both bodies

                Car car1 = Car.Items[IsCarA ? carA : carB];
                Car car2 = Car.Items[IsCarA ? carB : carA];

                // Ray going from car2 that intersects with the collision vertex that is on car1
                Vector3 C1 = (IsCarA ? carA_CornerCollidingVertices : carB_CornerCollidingVertices)[closestCornerIndex % 4];
                Vector3 C2 = (IsCarA ? carA_CornerCollidingVertices : carB_CornerCollidingVertices)[(closestCornerIndex + 2) % 4];// Bottom box rear corners are opposites

                Vector3 car2Up = IsCarA ? carBUp : carAUp;
                Vector3[] Car2BottomBoxCorners = IsCarA ? carB_BottomBoxVertices : carA_BottomBoxVertices;
                Vector3? planeNormalIntersectingRay = null, pushBackOffset = null;
                // The ray starts at the opposite corner C2 and points at C1, so a distance along
                // it below CarBodyBoxLength lies between the two corners.
                Ray rayComingFromCar2ToCollideWithCar1 = new Ray(C2, Vector3.Normalize(C1 - C2));
                float CarBodyBoxLength = Vector3.Distance(C1, C2);

                for (int P = 0; P < 4; P++)
                {
                    // Find the normal & test in case it is the one closest to body of car2
                    if (!planeNormalIntersectingRay.HasValue)
                    {
                        // A vertical plane through edge P to P+1 of car2's box, built from a
                        // corner, the same corner raised along car2's up vector, and the next
                        // corner.
                        Plane CollidingPlane = new Plane(Car2BottomBoxCorners[P], Car2BottomBoxCorners[P] + car2Up, Car2BottomBoxCorners[(P + 1) % 4]);
                        float? RayLengthUntilIntersection = rayComingFromCar2ToCollideWithCar1.Intersects(CollidingPlane);
                        // Only the first edge found is kept. It must be crossed before reaching
                        // C1, and a point a tenth of the way further toward C1 must still be
                        // inside car2; with a crossing at 3 on a length of 4, that point is at
                        // 3.1.
                        if (RayLengthUntilIntersection.HasValue
                            && RayLengthUntilIntersection < CarBodyBoxLength // Require the point to be touching the segment
                            && QuickTest_CarContainsVertex(IsCarA ? carB_BottomBoxVertices : carA_BottomBoxVertices // Still needed on corners
                                , rayComingFromCar2ToCollideWithCar1.Position + rayComingFromCar2ToCollideWithCar1.Direction * MathHelper.Lerp(RayLengthUntilIntersection.Value, CarBodyBoxLength, 0.1f)
                                , car2.ID))
                        {
                            planeNormalIntersectingRay = CollidingPlane.Normal;
                            // The offset runs from C1 back toward C2 by the depth past the edge,
                            // slightly enlarged: a crossing at 3 on a length of 4 gives 1.0001
                            // units.
                            pushBackOffset = rayComingFromCar2ToCollideWithCar1.Direction * (CarBodyBoxLength - RayLengthUntilIntersection) * -1 * 1.0001f;
                        }
                    }
                }

                if (!planeNormalIntersectingRay.HasValue)
                {
                    // Collision was discarded
                    return -1;
                }

                // D - Calculate an impulse to resolve the collision

                Vector3 N = planeNormalIntersectingRay.Value;
                // Velocities come back in car1, car2 order, so A names the corner owner and B the
                // penetrated car from here on.
                Car.GetVelocitiesOf(car1.ID, car2.ID, out Vector3 VelocityA, out Vector3 VelocityB);
                Vector3 PA = IsCarA ? carACenter : carBCenter;
                Vector3 PB = IsCarA ? carBCenter : carACenter;
                Vector3 CarAYAxis = IsCarA ? carAUp : carBUp;
                Vector3 CarBYAxis = IsCarA ? carBUp : carAUp;
                Vector3 CarAVectorCoordinatesCalculation = C1 - PA;
                // Each lever arm, from a car's center to the contact corner C1, is turned 90
                // degrees about that car's up axis; its dot product with the impulse gives that
                // car's turning amount.
                Vector3 CarAVector = Vector3.Transform(CarAVectorCoordinatesCalculation, Matrix.CreateFromAxisAngle(CarAYAxis, MathHelper.PiOver2));
                Vector3 CarBVectorCoordinatesCalculation = C1 - PB;
                Vector3 CarBVector = Vector3.Transform(CarBVectorCoordinatesCalculation, Matrix.CreateFromAxisAngle(CarBYAxis, MathHelper.PiOver2));
                Vector3 ActualVelocityForBoth = VelocityA - VelocityB;
                // The denominator is twice N's squared length, so for a unit normal and a relative
                // velocity of 8 along N, the magnitude is -0.5*8/2 = -2.
                float ImpulseMagnitude = Vector3.Dot(-0.5f * ActualVelocityForBoth, N) / Vector3.Dot(N, N * 2);

                float QuickIngameFactor = 500;
                // Angular impulses are scaled by 500, while the linear impulse is scaled by 1.
                float angularImpulseA = QuickIngameFactor * Vector3.Dot(CarAVector, ImpulseMagnitude * N);
                float angularImpulseB = QuickIngameFactor * Vector3.Dot(CarBVector, ImpulseMagnitude * N);

                float QuickIngameFactor_Pos = 1;
                // Car1, the corner owner, is passed first, together with the push-back offset and
                // the impulse along N.
                Car.ApplyImpulses_AndOffsetCarA(car1.ID, car2.ID, pushBackOffset.Value, N * ImpulseMagnitude * QuickIngameFactor_Pos, angularImpulseA, angularImpulseB);


                // Vibration is set when either car of the pair matches Car.PlayerCarIDs.X, using
                // PlayerCar0's velocity ratio clamped to a ratio.
                if (carA == Car.PlayerCarIDs.X || carB == Car.PlayerCarIDs.X)
                {
                    Car.PlayerCar0.CollisionVibration = Utils.clampRatio( Car.PlayerCar0.VeloRatio );
                }
                // The corner owner is reported as repositioned, so it is the car rechecked in the
                // next pass.
                return car1.ID;
            }
            else
            {
                return -1;
            }
        }


        // should help distinguish the desired face on lookup
        bool QuickTest_CarContainsVertex(Vector3[] bottomBoxVertices, Vector3 collidingCornerVertex, int car2ID)
        {
            // Corner 1 is the origin, edge 1-2 is the length and edge 1-0 is the width. A dot
            // product with an unnormalized edge grows with that edge's length: for a length edge
            // of 4, a point 3 along it gives 12, and the far end gives 16.
            Vector3 lengthEdge = bottomBoxVertices[2] - bottomBoxVertices[1];
            Vector3 widthEdge = bottomBoxVertices[0] - bottomBoxVertices[1];
            Vector3 Car1CornerRelativeToCar2 = collidingCornerVertex - bottomBoxVertices[1];

            float dotAlongLength = Vector3.Dot(Car1CornerRelativeToCar2, lengthEdge);
            float dotAlongWidth = Vector3.Dot(Car1CornerRelativeToCar2, widthEdge);

            // Strict bounds exclude points lying on the box faces; only the two edge directions
            // are tested, so height is not checked.
            bool QuickTest = dotAlongLength > 0 && dotAlongLength < Car.Items[car2ID].Specs.LengthPower2
                          && dotAlongWidth > 0 && dotAlongWidth < Car.Items[car2ID].Specs.WidthPower2;
            return QuickTest;
        }
    }
}
