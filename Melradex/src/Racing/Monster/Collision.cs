/*
 * Tests car wheels and the car body against the 2D collision segments in Level.CollObjects. For a
 * wheel circle, it finds the closest penetrating segment endpoint or segment interior. It then
 * returns false with a contact normal on the side the wheel came from, and optionally the
 * penetration depth. For the body, two bounding boxes are tested by casting each segment as a ray
 * in box space and summing hit normals. CheckPosAvailableForMainBody merges both box results into
 * one direction.
 */
using Melradex;
using MonsterDataTypes;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Melradex.Racing.Monster
{
    public class Collision
    {

        /// <summary>
        /// Asks for the depth as well; distanceInsideNormal is non-null only when the closest
        /// contact is a segment interior.
        /// </summary>
        public static bool CheckPosAvailableForWheel(Vector2 previousWheelPos, Vector2 currentWheelPos, float Radius, out Vector2 contactDirection, out float? distanceInsideNormal)
        {
            return CheckPosAvailableForWheel(previousWheelPos, currentWheelPos, Radius, out contactDirection, true, out distanceInsideNormal);
        }
        public static bool CheckPosAvailableForWheel(Vector2 previousWheelPos, Vector2 currentWheelPos, float Radius, out Vector2 contactDirection)
        {
            float? distanceInsideNormal;
            return CheckPosAvailableForWheel(previousWheelPos, currentWheelPos, Radius, out contactDirection, false, out distanceInsideNormal);
        }
        /// <summary>
        /// Returns true when no endpoint or segment interior is closer than Radius. Otherwise
        /// contactDirection and the wall type come from the single closest contact.
        /// </summary>
        public static bool CheckPosAvailableForWheel(Vector2 previousWheelPos, Vector2 currentWheelPos, float Radius, out Vector2 contactDirection, bool computeRepositionInfo, out float? distanceInsideNormal)
        {
            // -1 marks that no contact has been found yet, since real distances are never
            // negative.
            float minDistanceInToOneWall = -1f;
            contactDirection = Vector2.Zero;
            distanceInsideNormal = null;

            LevelData.Edge.Type typeOfWallBeingTouched = 0;

            foreach (CollObject o in Level.CollObjects)
            {
                // A cheap square prefilter; the square contains the circle, so no real contact is
                // rejected before the Euclidean check.
                if (WheelCloseEnoughForCollCheck(currentWheelPos, o.P0, Radius))
                {
                    float distance = Vector2.Distance(currentWheelPos, o.P0);
                    if (distance < Radius)
                    {
                        // The strict comparison keeps the first of equal distances. Endpoints are
                        // scanned first, so an endpoint wins a tie with a segment interior.
                        if (minDistanceInToOneWall < 0 || distance < minDistanceInToOneWall)
                        {
                            minDistanceInToOneWall = distance;
                            contactDirection = o.NormalP0;
                            typeOfWallBeingTouched = o.type;
                        }
                    }
                }

                if (WheelCloseEnoughForCollCheck(currentWheelPos, o.P1, Radius))
                {
                    float distance = Vector2.Distance(currentWheelPos, o.P1);
                    if (distance < Radius)
                    {
                        if (minDistanceInToOneWall < 0 || distance < minDistanceInToOneWall)
                        {
                            minDistanceInToOneWall = distance;
                            contactDirection = o.NormalP1;
                            typeOfWallBeingTouched = o.type;
                        }
                    }
                }
            }

            foreach (CollObject o in Level.CollObjects)
            {
                Vector2 FromP0;
                float distanceAlongEdge;

                FromP0 = currentWheelPos - o.P0;
                distanceAlongEdge = Vector2.Dot(FromP0, o.EdgeDirection);

                // Only projections strictly between the ends use the perpendicular distance;
                // points beyond the ends are covered by the endpoint pass.
                if (distanceAlongEdge > 0 && distanceAlongEdge < o.Length)
                {
                    // Example: with P0 (0,0), EdgeDirection (1,0), Length 2, NormalEdge (0,1), a
                    // wheel at (1, 0.3) and Radius 0.5, the projection is 1 and the perpendicular
                    // distance is 0.3. That is a contact with distanceInsideNormal 0.2.
                    float ShortestDistanceToMiddle = Math.Abs(Vector2.Dot(FromP0, o.NormalEdge));
                    if (ShortestDistanceToMiddle < Radius)
                    {
                        if (minDistanceInToOneWall < 0 || ShortestDistanceToMiddle < minDistanceInToOneWall)
                        {
                            // The sign comes from the previous position, so the normal faces the
                            // side the wheel approached from even after its centre has crossed the
                            // line.
                            int signNormal = Math.Sign(Vector2.Dot(previousWheelPos - o.P0, o.NormalEdge));
                            if (signNormal == 0)
                                Utils.BreakDebugger();

                            minDistanceInToOneWall = ShortestDistanceToMiddle;
                            contactDirection = o.NormalEdge * signNormal;
                            typeOfWallBeingTouched = o.type;
                            if (computeRepositionInfo)
                                distanceInsideNormal = Radius - ShortestDistanceToMiddle;
                        }
                    }
                }
            }
            if (minDistanceInToOneWall >= 0)
            {
                // Only the wall type of the closest contact is checked.
                if (typeOfWallBeingTouched == LevelData.Edge.Type.Invert)
                {
                    Car.Instance.TouchingInvertedEdgeOnFrame = MelradexGame.CurrentFrame;
                }
                return false;
            }
            return true;
        }
        static private bool WheelCloseEnoughForCollCheck(Vector2 wheelPos, Vector2 vertexPos, float Radius)
        {
            return (Math.Abs(wheelPos.X - vertexPos.X) < Radius && Math.Abs(wheelPos.Y - vertexPos.Y) < Radius);
        }

        static public bool CheckPosAvailableForMainBody(out Vector2 contactDir) 
        {
            contactDir = Vector2.Zero;

            Vector2 ContactSide;
            Vector2 ContactTop;
            bool AvailableSide = CheckPosAvailableForBox(Car.MainBodyBoundingBox, Car.Instance.FinalTransform, out ContactSide);
            bool AvailableTop = CheckPosAvailableForBox(Car.MainBodyBoundingBoxTop, Car.Instance.FinalTransform, out ContactTop);

            // A side contact counts twice as much as a top contact. For example, side (1,0) and
            // top (0,1) sum to (2,1), which normalizes to about (0.894, 0.447).
            if (AvailableSide == false)
                contactDir += 2*ContactSide;
            
            if (AvailableTop == false)
                contactDir += ContactTop;


            // Returns true, with a zero direction, only when both boxes are free.
            if (AvailableSide == true && AvailableTop == true)
            {
                return true;
            }

            contactDir.Normalize();

            return false;
        }

        static private bool CheckPosAvailableForBox(BoundingBox box ,Matrix transform, out Vector2 contactDir)
        {
            Vector2? contactDirTmp = null;


            // The box centre is moved to world space and flattened to 2D as (-Z, Y), so it can be
            // compared with segment points and normals.
            Vector3 transformed = Vector3.Transform((box.Max + box.Min) / 2, transform);
            Vector2 transformedXY = new Vector2(-transformed.Z, transformed.Y);

            foreach(CollObject o in Level.CollObjects)
            {
                Matrix Inverse = Matrix.Invert(transform);

                // Each segment is moved into the box's local space so the axis-aligned box works
                // with Ray.Intersects; the ray runs from P0 toward P1.
                Vector3 rayOriginLocationSpace = Vector3.Transform(CollObject.Convert3D(o.P0), Inverse);
                Vector3 p1_locationSpace = Vector3.Transform(CollObject.Convert3D(o.P1), Inverse);
                Ray ray = new Ray(rayOriginLocationSpace, Vector3.Normalize(p1_locationSpace - rayOriginLocationSpace));

                float? distance = ray.Intersects(box);

                // Requiring a hit distance below Length limits the test to the segment rather than
                // the whole ray. A ray that starts inside the box reports 0 and still counts.
                if (distance.HasValue && distance.Value < o.Length)
                {
                    if (!contactDirTmp.HasValue)
                    {
                        contactDirTmp = Vector2.Zero;
                    }

                    // Each hit normal is flipped toward the box centre's side, and all hits are
                    // summed.
                    int signNormal = Math.Sign(Vector2.Dot(transformedXY - o.P0, o.NormalEdge));
                    if (signNormal == 0)
                        Utils.BreakDebugger();

                    contactDirTmp = contactDirTmp + o.NormalEdge * signNormal;

                    Car.DebugCheckIntegrityOfThisScalar(contactDirTmp.Value.X);
                }
            }
            // Normals that cancel to zero are treated as no contact.
            if (!contactDirTmp.HasValue || contactDirTmp.Value == Vector2.Zero)
            {
                contactDir = Vector2.Zero;
                return true;
            }
            contactDir = Vector2.Normalize(contactDirTmp.Value);
            Car.DebugCheckIntegrityOfThisScalar(contactDir.X);
            return false;
        }
    }
}
