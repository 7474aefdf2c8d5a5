/*
 * Turns one Track's low and top edge loops into drivable areas and GPU meshes, and answers
 * position queries along them. Each control point starts one AreaSpline, a Catmull-Rom segment
 * built from a four-point window. Those segments feed the road triangle strip, the barrier mesh,
 * the crowd stands and the start arch. LoadContent must run first: it sets the shared texture,
 * effect and spacing values and allocates Instances, which each constructor then fills by number.
 * SwitchCurrent picks which instance Instance returns and rebuilds the camera path, crowd, split
 * data and skidmarks from it. Queries locate a car as an (area index, ratio in 0..1) pair through
 * FindArea and sample the splines with GetInfo, GetBotRacingLine or GetTrackInfoAheadOfUs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelradexDataTypes;

namespace Melradex.Racing
{
	/// <summary>
	/// One instance per loaded track; drawing goes through the ObjDrawUpdate base, and Update does
	/// nothing.
	/// </summary>
	public class RoadTrack : ObjDrawUpdate
	{
		// common data
		private static Vector2 UVBarrierLight;
		private static Vector2 UVBarrierDark;
		private static Texture2D roadTex;
		private static Effect effect;
		/// <summary>
		/// Target spacing between barrier steps along an area; areaLen below is the same for road
		/// strip steps, and gradinLen for crowd stands.
		/// </summary>
		private static float barrierLen;
		private static float areaLen;
		private static float startTextureLength;
		private static float gradinLen;
		/// <summary>
		/// Technique that DrawInstanceAsMenu switches the effect to.
		/// </summary>
		private static string menuDrawTechnique;

		public static List<string> TrackNames;
		/// <summary>
		/// Same order as TrackNames; only the name "INTERMEDIATE" gets " TRACK" appended.
		/// </summary>
		public static List<string> TrackNamesUsableInSentences;
		public static int TrackCount { get { return TrackNames.Count; } }
		/// <summary>
		/// When not empty, Draw and DrawBarrierVertices switch the shared effect to the technique
		/// with this name before drawing.
		/// </summary>
		public static string overrideEffectTechnique = "";

		// instance data, read only
		private VertexBuffer BarrierVertexBuffer;
		private VertexBuffer TrackVertexBuffer;
		private IndexBuffer BarrierIndexBuffer;
		/// <summary>
		/// Number of triangles in the road strip, which is its vertex count minus two.
		/// </summary>
		private int TrackPrimitivesCount;
		private int BarrierVerticesCount;
		private int BarrierPrimitivesCount;
		public float TotalLength;
		public float WidthMean;
		/// <summary>
		/// One entry per low-edge control point; area i runs from control point i to control point
		/// i+1, and the last area wraps back to point 0.
		/// </summary>
		private AreaSpline[] Areas;
		public int AreaCount;

		public AreaSpline GetArea(int aI)
		{
			return Areas[aI];
		}

		/// <summary>
		/// Allocated by LoadContent; each constructor stores itself at the index it is given.
		/// </summary>
		public static RoadTrack[] Instances;
		public int DebugNextSector { set { } }
		/// <summary>
		/// Cars stand three per row. Row 0 is at ratio 0 of area 0, or of the last area on a
		/// rolling start, and each further row steps back by distance along LengthMinSide, crossing
		/// into earlier areas when needed.
		/// </summary>
		public void ResetCar_StartPosOrientation(int Rank, out Vector3 pos, out Matrix orientation)
		{
			int row = Rank / 3;  //3 cars per row   
			int index = (RaceLogic.Instance.HasRollingStart ? AreaCount - 1 : 0);

			// The gap grows with rank, from 1.2 × MaxLengthOfEveryCar for rank 0 to 1.4 × for the
			// last car.
			float distance = Car.MaxLengthOfEveryCar * (1.1f + MathHelper.Lerp(0.1f, 0.3f, (float)Rank / (float)(Car.Items.Count - 1)));

			float ratio = 0;
			// Example: distance 2 and area lengths of 10. The first step finds ratio 0, not above
			// 0.2, so it moves to the previous area with ratio 1 - 2/10 = 0.8. The next step just
			// subtracts, giving 0.6.
			for (int i = 0; i < row; i++)
			{
				float ratioSize = distance / Areas[index].LengthMinSide;
				if (ratio > ratioSize) { ratio -= ratioSize; }
				else
				{
					float traveledDistance = ratio * Areas[index].LengthMinSide;
					index--;
					if (index < 0) { index = AreaCount - 1; }
					ratio = 1 - (distance - traveledDistance) / Areas[index].LengthMinSide;
				}
			}

			Vector3 lowPos = Areas[index].splineLow.GetByRatio(ratio);
			Vector3 toppos = Areas[index].splineTop.GetByRatio(ratio);
			Vector3 tangent = Areas[index].splineLow.Tangente(ratio, 0.001f);

			orientation = Matrix.Identity;
			orientation.Forward = Vector3.Normalize(tangent);
			orientation.Right = Vector3.Normalize(toppos - lowPos);
			// Cross(Forward, Left) gives Up. Right is then rebuilt from Forward × Up, so the basis
			// stays orthogonal even when the road edge isn't square to the tangent.
			orientation.Up = Vector3.Normalize(Vector3.Cross(orientation.Forward, orientation.Left));

			orientation.Right = Vector3.Normalize(Vector3.Cross(orientation.Forward, orientation.Up));
			// The three cars in a row sit at 0.35, 0.55 and 0.75 of the way from the low edge to
			// the top edge.
			pos = Utils.LerpVector3(lowPos, toppos, 0.35f + ((Rank % 3) * 0.2f));
		}

		/// <summary>
		/// Must run before any RoadTrack is constructed. The constructor reads roadTex, areaLen,
		/// barrierLen and startTextureLength and writes into Instances; calling this again discards
		/// every instance.
		/// </summary>
		public static void LoadContent (List<Track> trackData, Texture2D roadTexValue, float barrierLenValue,
			float areaLenValue, float startTextureLengthValue, float gradinLengthValue, Vector2 UVWhiteValue, Vector2 UVBlackValue, 
			Effect effectValue, string menuDrawTechniqueValue)
        {
			Instances = new RoadTrack[trackData.Count];

			TrackNames = new List<string>();
			TrackNamesUsableInSentences = new List<string>();
			foreach (Track trackItem in trackData)
			{
				TrackNames.Add(trackItem.Name);
				TrackNamesUsableInSentences.Add(trackItem.Name + ((trackItem.Name == "INTERMEDIATE") ? " TRACK" : ""));
			}

			// passed parameters
			UVBarrierLight = UVWhiteValue;
			UVBarrierDark = UVBlackValue;
			roadTex = roadTexValue;
			effect = effectValue;
			barrierLen = barrierLenValue; ;
			areaLen = areaLenValue;
			startTextureLength = startTextureLengthValue;
			gradinLen = gradinLengthValue;
			menuDrawTechnique = menuDrawTechniqueValue;		
		}

		/// <summary>
		/// Stays -1 until the first SwitchCurrent, so Instance can't be used before that.
		/// </summary>
		private static int trackIndex = -1;
		/// <summary>
		/// The work runs only when the index changes, so calling this again for the same track
		/// keeps the crowd, camera path, splits and skidmarks.
		/// </summary>
		public static void SwitchCurrent(int newTrackIndex)
		{
			if (trackIndex != newTrackIndex)
			{
				trackIndex = newTrackIndex;
				AvatarCrowd.SetPositions(CrowdVerticesForOneGradin, Instance.GradinPositionsRotations);
				CameraPath.Reset();
				// The path gets the last area, then every area, then areas 0 and 1. The N+3 start
				// points give the wrap-around its neighbours on both sides, and this needs at
				// least two areas.
				CameraPath.Add(Instance.Areas[Instance.AreaCount - 1]);
				foreach (AreaSpline area in Instance.Areas)
				{
					CameraPath.Add(area);
				}
				CameraPath.Add(Instance.Areas[0]);
				CameraPath.Add(Instance.Areas[1]);
				CameraPath.Finish(Instance.Areas);
				Car.ResetSplitData();
				Skidmarks.Reset();
			}
		}
		public static int TrackIndex { get { return trackIndex; } }
		public static RoadTrack Instance { get { return Instances[trackIndex]; } }


        /// <summary>
        /// Rotating by -90° about X maps (x, y, 0) to (x, 0, -y), so the second component becomes
        /// depth on the ground plane. Racing2 uses the same point for results and garage.
        /// </summary>
        public Vector3 ResultsPosition =
				Vector3.Transform(MelradexGame.Id == MelradexGame.ID.Racing2 ? new Vector3(-3.6098f, 0.1995f, 0f) : new Vector3(4.643f, 0.826f, 0f), 
				Matrix.CreateRotationX(-MathHelper.PiOver2));
		public Vector3 GaragePosition =
				Vector3.Transform(MelradexGame.Id == MelradexGame.ID.Racing2 ? new Vector3(-3.6098f, 0.1995f, 0f) : new Vector3(-0.996f, -10.166f, 0f), 
				Matrix.CreateRotationX(-MathHelper.PiOver2));
		public Matrix StartArchTransform;
		/// <summary>
		/// xyz is a stand position and w its yaw in radians. It is filled by InitializeGradins and
		/// handed to AvatarCrowd in SwitchCurrent.
		/// </summary>
		public List<Vector4> GradinPositionsRotations = new List<Vector4>();
 
		public readonly ModelTransformsOnly infield;
		
		public RoadTrack(int number, Track trackData, ModelTransformsOnly infield, bool useAutoDraw) : base(false, useAutoDraw)
		{
			Instances[number] = this;
			this.infield = infield;
            // The texture's height/width ratio makes the road texture repeat at its own aspect
            // along the track.
            Initialize(trackData, areaLen, barrierLen, ((float)roadTex.Height / (float)roadTex.Width), startTextureLength);
		}

		public override void Update(GameTime gameTime)
		{

		}

		public int DebugCurrentAreaSplineIndex = -1; //positive if the Car is inside the Area, -1 otherwise
		public int DebugCurrentCollisionAreaIndex = -1; //positive if the Car is inside the Area, -2 if outside , -1 if unknown

		public int FindArea(Vector3 pos, int previousAreaIndex)
		{
			// The hint is clamped into range, so -1 from an unknown previous area becomes 0.
			previousAreaIndex = Math.Max(0, previousAreaIndex);
			previousAreaIndex = Math.Min(previousAreaIndex, AreaCount - 1);
			if (Areas[previousAreaIndex].Contains(pos))
			{
				return previousAreaIndex;
			}

			// The search tries the neighbours of the hint, nearest first, and wraps around the
			// loop. It returns only on a match. Example with 10 areas and hint 0: delta 2 gives (0
			// - 1 + 10) % 10 = 9.
			for (int delta = 1; true; delta++)
			{
				//1 -1 2 -2 3 -3 4 -4  : start by the closest areas
				int deltaEven = (delta % 2 == 0) ? -1 : 1;
				int deltaWithSign = deltaEven * ((delta + 1) / 2);

				//watch out for positive modulo 
				int next = (previousAreaIndex + deltaWithSign + Areas.Length) % Areas.Length;
				if (Areas[next].Contains(pos))
				{
					return next;
				}
			}
		}

		#region InfoExtraction

		/// <summary>
		/// The short overloads all forward to the full one below. Their flags skip the length and
		/// tangent work that the caller does not want.
		/// </summary>
		public void GetInfo(int aIndex, float aRatio, out Vector3 lowX, out Vector3 topX)
		{
			Vector3 tangente;
			float myLength;
			GetInfo(aIndex, aRatio, out lowX, out topX, /*computeLength:*/ false, out myLength, /*computeTangente:*/ false, out tangente);
		}

		public void GetInfo(int aIndex, float aRatio, out Vector3 lowX, out Vector3 topX, out float myLength)
		{
			Vector3 tangente;
			GetInfo(aIndex, aRatio, out lowX, out topX, /*computeLength:*/ true, out myLength, false, out tangente);
		}

		public void GetInfo(int aIndex, float aRatio, out Vector3 lowX, out Vector3 topX, out Vector3 tangente)
		{
			float myLength;
			GetInfo(aIndex, aRatio, out lowX, out topX, /*computeLength:*/ false, out myLength, /*computeTangente:*/ true, out tangente);
		}

		public void GetInfo(int aIndex, float aRatio, out Vector3 lowX, out Vector3 topX, bool computeLength, out float myLength, bool computeTangente, out Vector3 tangente)
		{
			lowX = Areas[aIndex].splineLow.GetByRatio(aRatio);
			topX = Areas[aIndex].splineTop.GetByRatio(aRatio);
			myLength = computeLength ? Areas[aIndex].LengthMinSide : 0;
			tangente = computeTangente ? Areas[aIndex].splineLow.Tangente(aRatio, 0.01f) : Vector3.Zero;
		}

		/// <summary>
		/// Moves forward along the loop, measuring each area by LengthMinSide and wrapping past the
		/// last area. Example: ratio 0.5 in a length-10 area with 8 ahead. 5 fits, leaving 3; in a
		/// next area of length 6 the loop stops and the ratio becomes 3/6 = 0.5.
		/// </summary>
		private void AdvanceIndexRatio(ref int aIndex, ref float aRatio, float distanceAhead)
		{
			while ((1 - aRatio) * Areas[aIndex].LengthMinSide < distanceAhead)
			{
				distanceAhead -= (1 - aRatio) * Areas[aIndex].LengthMinSide;
				aIndex = (aIndex + 1) % AreaCount;
				aRatio = 0;
			}
			aRatio += distanceAhead / Areas[aIndex].LengthMinSide;
		}

		public Vector3 Tangente(int aIndex, float aRatio, bool isLow)
		{
			return (isLow ? Areas[aIndex].splineLow : Areas[aIndex].splineTop).Tangente(aRatio, 0.001f);
		}

		/// <summary>
		/// Needs the bot line arrays, which are null when the track data had no bot line points. It
		/// evaluates Catmull-Rom over the area's four-point window at the advanced ratio.
		/// </summary>
		public void GetBotRacingLine(int aIndex, float aRatio, float distanceAhead, out Vector3 lowX, out Vector3 topX)
		{
			AdvanceIndexRatio(ref aIndex, ref aRatio, distanceAhead);

			lowX = Utils.CatmullRom3D(Areas[aIndex].BotLineLow[0], Areas[aIndex].BotLineLow[1], Areas[aIndex].BotLineLow[2], Areas[aIndex].BotLineLow[3],
				aRatio);
			topX = Utils.CatmullRom3D(Areas[aIndex].BotLineTop[0], Areas[aIndex].BotLineTop[1], Areas[aIndex].BotLineTop[2], Areas[aIndex].BotLineTop[3],
				aRatio);
		}

        /// <summary>
        ///  The area can advance but not this tracks heights, assumed flat for now
        /// </summary>
        public void GetTrackInfoAheadOfUs(int aIndex, float aRatio, float distanceAhead, out Vector3 lowX, out Vector3 topX, out float signedAngle_TurnSharpness)
		{
			try
			{
				// The StockCar branch repeats the forward walk inline. It measures the turn from
				// the low points of the previous and next areas at the same ratio. Other games
				// interpolate the per-area start sharpness over areas aIndex-1 to aIndex+2.
				if (MelradexGame.Id == MelradexGame.ID.StockCar) {
					while ((1 - aRatio) * Areas[aIndex].LengthMinSide < distanceAhead)
					{
						distanceAhead -= (1 - aRatio) * Areas[aIndex].LengthMinSide;
						aIndex = (aIndex + 1) % AreaCount;
						aRatio = 0;
					}
					aRatio += distanceAhead / Areas[aIndex].LengthMinSide;
					this.GetInfo(aIndex, aRatio, out lowX, out topX);
						
					//compute SIGNED angle : ( + ) turns to the right; ( - ) turns to the left
					Vector3 pPrevPoint, pNextPoint, throwaway;
					GetInfo((aIndex - 1 + this.AreaCount) % this.AreaCount, aRatio, out pPrevPoint, out throwaway);
					GetInfo((aIndex + 1) % this.AreaCount, aRatio, out pNextPoint, out throwaway);

					signedAngle_TurnSharpness = MyMath.DotProducts_MultipliedByPiOver2_BetweenVectors(pNextPoint - lowX, lowX - pPrevPoint);
				} else {
					AdvanceIndexRatio(ref aIndex, ref aRatio, distanceAhead);
					this.GetInfo(aIndex, aRatio, out lowX, out topX);
						
					signedAngle_TurnSharpness = MathHelper.CatmullRom(
						this.SharpnessAtStartOfArea((aIndex - 1 + this.AreaCount) % this.AreaCount),
						this.SharpnessAtStartOfArea(aIndex),
						this.SharpnessAtStartOfArea((aIndex + 1) % this.AreaCount),
						this.SharpnessAtStartOfArea((aIndex + 2) % this.AreaCount), aRatio);
				}
		
			}
			catch (Exception e)
			{
				// Logs and breaks into the debugger, then rethrows the exception to the caller.
				Utils.DebugOut(e);
				Utils.BreakDebugger();
				throw e;
			}
		}

		/// <summary>
		/// Signed angle about Up between this area's start tangent and the next area's start
		/// tangent, which is how much the heading changes across this area.
		/// </summary>
		public float SharpnessAtStartOfArea(int aIndex)
		{
			return MyMath.AngleRadSigned_BetweenVectors(
				Areas[(aIndex + 1) % AreaCount].splineLow.Tangente(0, 0.001f), 
                Areas[aIndex].splineLow.Tangente(0, 0.001f), 
				Vector3.Up);
		}

		public Vector3 BarrierTangente(int aIndex, float aRatio, bool isLow)
		{
			return Areas[aIndex].Spline(isLow).Tangente(aRatio, 0.001f);
		}
		#endregion
		#region Gradin

		/// <summary>
		/// Builds a new list on every read, and the random offsets differ per call. Passes 18, 16,
		/// …, 0 give 10 rows of 12 vertices each, 120 in all, as a triangle list. The rows are
		/// emitted from the back row forward.
		/// </summary>
		public static List<VertexPositionNormalTexture> CrowdVerticesForOneGradin
		{
			get
			{
				List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();

				Vector3 norm = Vector3.UnitZ;
				float distance_between_rows_for_firstLastPass = 0.1f;
				float areaPerpendicularSpacing
					= 3.686f * GameSpecifics.Data.GradinLengthFactor //empirical, size is mysterious here
					;
				
				Vector2 size = (Vector2.UnitX * 2f * areaPerpendicularSpacing);
				// Row width is twice the spacing; row height follows AvatarCrowd.RowRatio, divided
				// by the length factor.
				size.Y = size.X / AvatarCrowd.RowRatio / GameSpecifics.Data.GradinLengthFactor;

				Vector3 A = new Vector3(-areaPerpendicularSpacing, 0.271f, -0.116f);
				Vector3 B = new Vector3(areaPerpendicularSpacing, 0.271f, -0.116f);
				Vector3 C = new Vector3(-areaPerpendicularSpacing, 0.271f + size.Y, -0.116f);
				Vector3 D = new Vector3(areaPerpendicularSpacing, 0.271f + size.Y, -0.116f);

				for (int pass = 18; pass >= 0; pass -= 2)
				{
					// Each row is shifted up and back by 0.1 per pass step, so pass 18 sits at (0,
					// 1.8, -1.8).
					Vector3 dist = new Vector3(0, distance_between_rows_for_firstLastPass, -distance_between_rows_for_firstLastPass) * pass;

					int perimeter = (int)(AvatarCrowd.AvatarGroupsPerRowCount * GameSpecifics.Data.GradinLengthFactor);
					// A random split point, chosen among perimeter discrete steps, in [0, 1).
					float UVprogress = (float)Utils.Random.Next(perimeter) / (float)perimeter;

					Vector3 A2 = Vector3.Lerp(A, B, UVprogress);
					Vector3 B2 = Vector3.Lerp(C, D, UVprogress);

					// The quad is cut at UVprogress. The left piece maps U from 1-UVprogress to 1
					// and the right piece from 0 to 1-UVprogress, so the crowd texture wraps with
					// a random shift and rows don't line up.
					VertexPositionNormalTexture a = new VertexPositionNormalTexture(A + dist, norm, new Vector2(1 - UVprogress, 1));
					VertexPositionNormalTexture b = new VertexPositionNormalTexture(B + dist, norm, new Vector2(1 - UVprogress, 1));
					VertexPositionNormalTexture c = new VertexPositionNormalTexture(C + dist, norm, new Vector2(1 - UVprogress, 0));
					VertexPositionNormalTexture d = new VertexPositionNormalTexture(D + dist, norm, new Vector2(1 - UVprogress, 0));

					VertexPositionNormalTexture a2 = new VertexPositionNormalTexture(A2 + dist, norm, new Vector2(1, 1));
					VertexPositionNormalTexture b2 = new VertexPositionNormalTexture(B2 + dist, norm, new Vector2(1, 0));

					vertices.Add(a);
					vertices.Add(a2);
					vertices.Add(c);
					vertices.Add(a2);
					vertices.Add(c);
					vertices.Add(b2);

					a2.TextureCoordinate = new Vector2(0f, 1);
					b2.TextureCoordinate = new Vector2(0f, 0);

					vertices.Add(a2);
					vertices.Add(b);
					vertices.Add(b2);
					vertices.Add(b);
					vertices.Add(b2);
					vertices.Add(d);
				}
				return vertices;
			}
		}

		/// <summary>
		/// Walks along the top edge from area 0, ratio 0, trying a stand every gradinLen of
		/// top-spline length. After a refused spot it retries 0.1 × gradinLen later. It stops when
		/// it runs past the last area, or when what is left of the loop is no longer than one
		/// spacing. Example: gradinLen 10 and top lengths 8 then 15. Area 0 has only 8, so 2 remain
		/// into area 1, where the next stand lands at ratio 2/15 ≈ 0.13.
		/// </summary>
		private void InitializeGradins(string trackName)
		{
			GradinPositionsRotations.Clear();

			float lengthFilled = gradinLen * 1f;
			float remainingLength = lengthFilled;

			float currentAreaRatio = 0;
			int currentAreasIndex = 0;
			
			AddGradin(currentAreasIndex, currentAreaRatio);
			
			while (remainingLength > 0)
			{				
				float remainingAreaRatio = 1 - currentAreaRatio;
				float currentAreaRemainingTopLength = Areas[currentAreasIndex].splineTop.Length * remainingAreaRatio;

				//fill in the remaining length of this area
				if (currentAreaRemainingTopLength > remainingLength)
				{
					currentAreaRatio += remainingLength / Areas[currentAreasIndex].splineTop.Length;
					
					float remainingCircuitTopLength = Areas[currentAreasIndex].splineTop.Length * (1 - currentAreaRatio);
					for (int i = currentAreasIndex + 1; i < AreaCount; i++)
					{
						remainingCircuitTopLength += Areas[i].splineTop.Length;
					}

                    if (remainingCircuitTopLength > lengthFilled) //if we can continue
                    {
						bool added = AddGradin(currentAreasIndex, currentAreaRatio);
                        remainingLength = lengthFilled * (added?1: 0.1f);
                    }
                    else
                    {
						remainingLength = -1;
					}
				}
				//not enough length, go to next area
				else
				{
					currentAreasIndex++;
					if (currentAreasIndex >= AreaCount)
					{
						 remainingLength = -1;
					}
					else
					{
						currentAreaRatio = 0;
						remainingLength -= currentAreaRemainingTopLength;
					}
				}
			}


			// Removals shift later entries down, so VIRGINIA's RemoveAt(2) then RemoveAt(3) drop
			// the entries that were originally at 2 and 4.
			if (MelradexGame.Id == MelradexGame.ID.Racing2)
            {
				if (trackName == "ARIZONA")
				{
					GradinPositionsRotations.RemoveAt(3);
				}
                else if (trackName == "CALIFORNIA")
                {
					GradinPositionsRotations.RemoveAt(5);
				}
				else if (trackName == "FLORIDA")
				{
					GradinPositionsRotations.RemoveAt(3);
				}
				else if (trackName == "VIRGINIA")
				{
					GradinPositionsRotations.RemoveAt(2);
					GradinPositionsRotations.RemoveAt(3);
				}
			
            }
		}

		/// <summary>
		/// Refuses the spot when the top edge has turned more than 5° in the positive signed
		/// direction since the area's start. A turn in the negative direction passes.
		/// </summary>
		private bool AddGradin(int areaI, float areaRatio)
        {
			Vector3 tangentAtRatio = Areas[areaI].splineTop.Tangente(areaRatio, 0.001f);
			Vector3 tangentAtAreaStart = Areas[areaI].splineTop.Tangente(0, 0.001f);
			float signedRotation = MyMath.AngleRadSigned_BetweenVectors(tangentAtAreaStart, tangentAtRatio, Vector3.Up);
			if (signedRotation > MathHelper.ToRadians(5.0f)){
				return false;
			}

			Vector3 topPoint = Areas[areaI].splineTop.GetByRatio(areaRatio);
			
			// The stand's height is scaled to 0.8. Tangent × Up points to the right of the top
			// edge's direction of travel, and the stand is pushed 0.52 that way. W is π minus the
			// tangent's heading on the XZ plane.
			GradinPositionsRotations.Add(new Vector4(topPoint * new Vector3(1,0.8f,1) + Vector3.Normalize(Vector3.Cross(tangentAtRatio, Vector3.Up)) * 0.52f, 
				(float)(Math.PI - MyMath.AngleRadFromVectorNorm(Vector2.Normalize(new Vector2(tangentAtRatio.X, tangentAtRatio.Z)))))
			);
			return true;
		}

		#endregion
		#region BuildGeometry

		/// <summary>
		/// Area i uses control points i-1, i, i+1 and i+2 modulo the count, so consecutive areas
		/// share points and the last one closes the loop. The bot lines are indexed with the low
		/// edge's count, and empty lists give null arrays.
		/// </summary>
		private void Initialize(Track trackData, float areaLen, float barrierLen, float roadTexHWratio, float startTextureLength)
		{
			List<Vector3> controlPointsLow = trackData.low;
			List<Vector3> controlPointsTop = trackData.top;

			this.AreaCount = controlPointsLow.Count;

			this.Areas = new AreaSpline[this.AreaCount];

			for (int i = 0; i < this.AreaCount; i++)
			{
				this.Areas[i] = new AreaSpline(
					new List<Vector3> { 
						controlPointsLow[Utils.Modulo(i - 1, AreaCount)], 
						controlPointsLow[i], 
						controlPointsLow[Utils.Modulo(i + 1, AreaCount)],
						controlPointsLow[Utils.Modulo(i + 2, AreaCount)] },
					new List<Vector3> { 
						controlPointsTop[Utils.Modulo(i - 1, AreaCount)], 
						controlPointsTop[i], 
						controlPointsTop[Utils.Modulo(i + 1, AreaCount)],
						controlPointsTop[Utils.Modulo(i + 2, AreaCount)] }, 

					(trackData.botlinelow.Count != 0) ? new Vector3[4] {
						trackData.botlinelow[Utils.Modulo(i - 1, AreaCount)], 
						trackData.botlinelow[Utils.Modulo(i, AreaCount)],
						trackData.botlinelow[Utils.Modulo(i + 1, AreaCount)],
						trackData.botlinelow[Utils.Modulo(i + 2, AreaCount)] } : null ,

					(trackData.botlinetop.Count != 0) ? new Vector3[4] {
						trackData.botlinetop[Utils.Modulo(i - 1, AreaCount)], 
						trackData.botlinetop[Utils.Modulo(i, AreaCount)],
						trackData.botlinetop[Utils.Modulo(i + 1, AreaCount)],
						trackData.botlinetop[Utils.Modulo(i + 2, AreaCount)] } : null
				);
			}

			this.TotalLength = 0;
			this.WidthMean = 0;
			foreach (AreaSpline Area in this.Areas)
			{
				this.TotalLength += Area.LengthMinSide;
				// WidthMean averages the width of every area's start line; TotalLength sums
				// LengthMinSide.
				this.WidthMean += Vector3.Distance(Area.splineLow.GetByRatio(0), Area.splineTop.GetByRatio(0));
			}
			this.WidthMean /= this.AreaCount;

			List<VertexPositionNormalTexture> roadVertices = new List<VertexPositionNormalTexture>();
			List<VertexPositionNormalTexture> barrierVertices = new List<VertexPositionNormalTexture>();
			List<int> barrierIndices = new List<int>();

			float roadLength = 0;

			// Make vertices
			float trackWidth = Vector3.Distance(this.Areas[0].splineLow.GetByRatio(0), this.Areas[0].splineTop.GetByRatio(0)) * roadTexHWratio;
			foreach (AreaSpline Area in this.Areas)
			{
				// The step count is truncated, so an area shorter than areaLen adds no road
				// vertices. Example: length 2.5 with areaLen 1 gives 2 steps at p = 0 and 0.5, and
				// roadLength advances 1.25 each.
				int areaStepsCount = (int)(Area.LengthMinSide / areaLen);
				float ratioPerStep = 1f / areaStepsCount;
				for (int i = 0; i < areaStepsCount; i++)
				{
					float p = i * ratioPerStep;
					Vector3 lowerPoint = Area.splineLow.GetByRatio(p);
					Vector3 upperPoint = Area.splineTop.GetByRatio(p);

					Vector3 track01Normal = Vector3.Normalize(Vector3.Cross(Area.splineLow.Tangente(p, 0.001f), lowerPoint - upperPoint));

					float u = roadLength / trackWidth;
					// Each step adds only its start pair (top, low) to the triangle strip. The
					// next area's first pair, or the closing pair below, ends the last strip quad.
					roadVertices.Add(new VertexPositionNormalTexture(upperPoint, track01Normal, new Vector2(1, u)));
					roadVertices.Add(new VertexPositionNormalTexture(lowerPoint, track01Normal, new Vector2(0, u)));

					roadLength += Area.LengthMinSide * ratioPerStep;
				}

				// Place barriers by steps
				int barrierStepsCount = (int)(Area.LengthMinSide / barrierLen);
				// Runs to barrierStepsCount inclusive, so p reaches 1 and repeats the next area's
				// p = 0 position. Each step emits 12 vertices per side.
				for (int i = 0; i <= barrierStepsCount; i++)
				{
					float p = (float)i / (float)barrierStepsCount;
					Vector3 lowerLineProj = Area.splineLow.GetByRatio(p);
					Vector3 upperLineProj = Area.splineTop.GetByRatio(p);
					Vector3 lowerTangente = Area.splineLow.Tangente(p, 0.001f);
					Vector3 upperTangente = Area.splineTop.Tangente(p, 0.001f);

					// Each edge point is offset 0.04 along the road normal; this segment becomes
					// the barrier's height.
					Vector3 lowerLine = lowerLineProj + Vector3.Normalize(Vector3.Cross(lowerTangente, lowerLineProj - upperLineProj)) * 0.04f;
					Vector3 upperLine = upperLineProj + Vector3.Normalize(Vector3.Cross(upperTangente, lowerLineProj - upperLineProj)) * 0.04f;

					BuildBarrierVerticesIndices(lowerLineProj, lowerLine, lowerTangente, barrierVertices, barrierIndices, false);
					BuildBarrierVerticesIndices(upperLineProj, upperLine, upperTangente, barrierVertices, barrierIndices, true);
				}
			}

			{ //final empty case for smooth continuity
				// Repeats area 0's start pair so the strip closes the loop and the last quad gets
				// a continuous V.
				Vector3 vLow0 = this.Areas[0].splineLow.GetByRatio(0);
				Vector3 vTop0 = this.Areas[0].splineTop.GetByRatio(0);
				Vector3 track01NormalLast = Vector3.Normalize(Vector3.Cross(this.Areas[0].splineLow.Tangente(0, 0.001f), vLow0 - vTop0));
				float u = roadLength / trackWidth;
				roadVertices.Add(new VertexPositionNormalTexture(vTop0, track01NormalLast, new Vector2(1, u)));
				roadVertices.Add(new VertexPositionNormalTexture(vLow0, track01NormalLast, new Vector2(0, u)));
			}

			//back sides
			int verticesPerBarrierStep = 12 * 2;
			// Counted before the wall vertices are appended, so it covers barrier steps only.
			int barrierStepCount = barrierVertices.Count / verticesPerBarrierStep;
			{
				for (int i = 1; i < barrierStepCount; i++)
				{
					// verticesPerBarrierStep - 1 + k * verticesPerBarrierStep is the last vertex of step k's top barrier.
					// Flattening y to 0 drops a wall from it down to the ground.
					Vector3 A = barrierVertices[verticesPerBarrierStep - 1 + (i - 1) * verticesPerBarrierStep].Position;
					Vector3 A2 = A * new Vector3(1, 0, 1);
					Vector3 B = barrierVertices[verticesPerBarrierStep - 1 + i * verticesPerBarrierStep].Position;
					Vector3 B2 = B * new Vector3(1, 0, 1);

					// Walls run from each step's last barrier vertex down to y = 0, forming a quad
					// with the next step.
					Vector3 norm = -Vector3.Normalize(Vector3.Cross(A2 - B2, Vector3.Up));

					barrierVertices.Add(new VertexPositionNormalTexture(A2, norm, UVBarrierDark));
					barrierVertices.Add(new VertexPositionNormalTexture(A, norm, UVBarrierDark));
					barrierVertices.Add(new VertexPositionNormalTexture(B2, norm, UVBarrierDark));
					barrierVertices.Add(new VertexPositionNormalTexture(B, norm, UVBarrierDark));

					barrierIndices.Add(barrierVertices.Count - 4);
					barrierIndices.Add(barrierVertices.Count - 3);
					barrierIndices.Add(barrierVertices.Count - 2);

					barrierIndices.Add(barrierVertices.Count - 3);
					barrierIndices.Add(barrierVertices.Count - 1);
					barrierIndices.Add(barrierVertices.Count - 2);
				}

				// inside
				for (int i = 1; i < barrierStepCount; i++)
				{
					// verticesPerBarrierStep / 2 - 1 + k * verticesPerBarrierStep is the last vertex of step k's low barrier.
					// The triangle winding is reversed compared with the top wall.
					Vector3 A = barrierVertices[verticesPerBarrierStep / 2 - 1 + (i - 1) * verticesPerBarrierStep].Position;
					Vector3 A2 = A * new Vector3(1, 0, 1);
					Vector3 B = barrierVertices[verticesPerBarrierStep / 2 - 1 + i * verticesPerBarrierStep].Position;
					Vector3 B2 = B * new Vector3(1, 0, 1);
					Vector3 norm = Vector3.Normalize(Vector3.Cross(A2 - B2, Vector3.Up));

					barrierVertices.Add(new VertexPositionNormalTexture(A2, norm, UVBarrierDark));
					barrierVertices.Add(new VertexPositionNormalTexture(A, norm, UVBarrierDark));
					barrierVertices.Add(new VertexPositionNormalTexture(B2, norm, UVBarrierDark));
					barrierVertices.Add(new VertexPositionNormalTexture(B, norm, UVBarrierDark));

					barrierIndices.Add(barrierVertices.Count - 4);
					barrierIndices.Add(barrierVertices.Count - 2);
					barrierIndices.Add(barrierVertices.Count - 3);

					barrierIndices.Add(barrierVertices.Count - 3);
					barrierIndices.Add(barrierVertices.Count - 2);
					barrierIndices.Add(barrierVertices.Count - 1);
				}
			}

			//Initialize Buffers
			this.TrackVertexBuffer = new VertexBuffer(MelradexGame.Draw2D.Device, typeof(VertexPositionNormalTexture), roadVertices.Count, BufferUsage.None);
			TrackVertexBuffer.SetData<VertexPositionNormalTexture>(roadVertices.ToArray());

			this.BarrierVertexBuffer = new VertexBuffer(MelradexGame.Draw2D.Device, typeof(VertexPositionNormalTexture), barrierVertices.Count, BufferUsage.None);
			this.BarrierVertexBuffer.SetData<VertexPositionNormalTexture>(barrierVertices.ToArray());

			this.BarrierIndexBuffer = new IndexBuffer(MelradexGame.Draw2D.Device, IndexElementSize.ThirtyTwoBits, barrierIndices.Count, BufferUsage.None);
			this.BarrierIndexBuffer.SetData<int>(barrierIndices.ToArray());

			this.BarrierVerticesCount = barrierVertices.Count;
			this.BarrierPrimitivesCount = barrierIndices.Count / 3;
			this.TrackPrimitivesCount = roadVertices.Count - 2;

			// Must follow the Areas construction, since the stands are placed along the top
			// splines.
			InitializeGradins(trackData.Name);

			//Start arche
			{
				Vector3 lowPos = Areas[0].splineLow.GetByRatio(0);
				Vector3 toppos = Areas[0].splineTop.GetByRatio(0);
				Vector3 translation = (lowPos + toppos) * 0.5f;
				Vector3 forwardUnormalized = toppos - lowPos;
				// startTextureLength / LengthMinSide is the finite-difference step passed to
				// Tangente.
				Vector3 forward = Vector3.Normalize(Areas[0].splineLow.Tangente(0, startTextureLength / Areas[0].LengthMinSide));
				Vector3 up = Vector3.Normalize(Vector3.Cross(forward, -forwardUnormalized));
				this.StartArchTransform = Matrix.Identity;

				this.StartArchTransform.Forward = forward;
				// Right is left unnormalized and scaled 1.02, so the arch model spans the start
				// line's full width plus 2%.
				this.StartArchTransform.Right = forwardUnormalized * 1.02f;
				this.StartArchTransform.Up = up;
				this.StartArchTransform.Translation = translation + up * 0.0001f; //raise above the ground

				if (MelradexGame.Id == MelradexGame.ID.Racing2 && trackData.Name == "VIRGINIA")
				{
					StartArchTransform.Translation += up * 0.003f;
				}
			}
		}

		/// <summary>
		/// Emits one barrier cross-section of six connected faces, each starting where the last
		/// ended. They follow the edge's height, step 0.009 sideways, run down 0.4 of the height,
		/// back up, step sideways again, then drop the full height.
		/// </summary>
		private static void BuildBarrierVerticesIndices(Vector3 vertex0, Vector3 vertex1, Vector3 forward,
			List<VertexPositionNormalTexture> barrierVertices, List<int> barrierIndices, bool isTop)
		{
			Vector3 start = vertex0;
			Vector3 end = vertex1;
			Vector3 height = end - start;
			Vector3 firstNormal;
			Vector3 normal;

			BuildBarrierFace(start, end, forward, UVBarrierLight, barrierVertices, barrierIndices, isTop, out normal);
			firstNormal = normal;

			start = end;
			end += normal * 0.009f;
			BuildBarrierFace(start, end, forward, UVBarrierLight, barrierVertices, barrierIndices, isTop, out normal);

			start = end;
			end = start - height * 0.4f + firstNormal * 0.009f;
			BuildBarrierFace(start, end, forward, UVBarrierLight, barrierVertices, barrierIndices, isTop, out normal);

			start = end;
			end = start + height * 0.4f + firstNormal * 0.009f;
			BuildBarrierFace(start, end, forward, UVBarrierLight, barrierVertices, barrierIndices, isTop, out normal);

			start = end;
			end += firstNormal * 0.009f;
			BuildBarrierFace(start, end, forward, UVBarrierLight, barrierVertices, barrierIndices, isTop, out normal);

			start = end;
			end -= height;
			BuildBarrierFace(start, end, forward, UVBarrierLight, barrierVertices, barrierIndices, isTop, out normal);
		}

		private static void BuildBarrierFace(Vector3 V0, Vector3 V1, Vector3 forward, Vector2 UV,
			List<VertexPositionNormalTexture> barrierVertices, List<int> barrierIndices, bool isTop, out Vector3 NORM)
		{
			// The normal is flipped for the low side so both barriers face consistently; the
			// vertices store its negation.
			NORM = Vector3.Normalize(Vector3.Cross(forward, V1 - V0)) * (isTop ? 1 : -1);
			barrierVertices.Add(new VertexPositionNormalTexture(V0, -NORM, UV));
			barrierVertices.Add(new VertexPositionNormalTexture(V1, -NORM, UV));

			// link with the same face of the previous barrier step
			if (barrierVertices.Count > 24)
			{
				int last = barrierVertices.Count - 1;
				int previous = last - 24 - 1;
				if (isTop)
				{
					barrierIndices.Add(previous);
					barrierIndices.Add(last - 1);
					barrierIndices.Add(previous + 1);

					barrierIndices.Add(previous + 1);
					barrierIndices.Add(last - 1);
					barrierIndices.Add(last);
				}
				else
				{
					barrierIndices.Add(previous);
					barrierIndices.Add(previous + 1);
					barrierIndices.Add(last - 1);

					barrierIndices.Add(previous + 1);
					barrierIndices.Add(last);
					barrierIndices.Add(last - 1);
				}
			}
		}

		/// <summary>
		/// Call Reset, then Add, then Finish in that order; Add appends to the lists that Reset
		/// creates. Each Add takes an area's start points on both edges.
		/// </summary>
		public class CameraPath
		{
			static List<Vector3> PointsTop;
			static List<Vector3> PointsLow;
			public static SplineTraj SplinePointsTop;
			public static SplineTraj SplinePointsLow;
			public static void Reset()
			{
				PointsTop = new List<Vector3>();
				PointsLow = new List<Vector3>();
			}
			public static void Add(AreaSpline area)
			{
				PointsTop.Add(area.splineTop.GetByRatio(0));
				PointsLow.Add(area.splineLow.GetByRatio(0));

			}
			public static void Finish(AreaSpline[] Areas)
			{
				SplinePointsTop = new SplineTraj(PointsTop);
				SplinePointsLow = new SplineTraj(PointsLow);
			}
		}

		public class AreaSpline
		{
			public readonly SplineTraj splineLow;
			public readonly SplineTraj splineTop;
			readonly Vector3 Low0;
			readonly Vector3 Low1;
			readonly Vector3 Top0;
			readonly Vector3 Top1;
			readonly Plane planeStartLine;
			readonly Plane planeEndLine;
			public readonly float LengthMinSide;

			public readonly Vector3[] BotLineLow;
			public readonly Vector3[] BotLineTop;

			public SplineTraj Spline(bool isLow) { return isLow ? splineLow : splineTop; }

			public AreaSpline(List<Vector3> splinePointsLow, List<Vector3> splinePointsTop, Vector3[] botLinelow, Vector3[] botLinetop)
			{
				BotLineLow = botLinelow;
				BotLineTop = botLinetop;

				splineLow = new SplineTraj(splinePointsLow);
				splineTop = new SplineTraj(splinePointsTop);

				// Window entries 1 and 2 are the segment's ends; entries 0 and 3 only shape the
				// curve.
				Low0 = splinePointsLow[1];
				Low1 = splinePointsLow[2];
				Top0 = splinePointsTop[1];
				Top1 = splinePointsTop[2];

				// Vertical planes through the start line and the end line. Both are built with the
				// same point order, so a point between them gives opposite signs.
				planeStartLine = new Plane(Low0, Top0, Top0 + Vector3.Up);
				planeEndLine = new Plane(Low1, Top1, Top1 + Vector3.Up);
				// The shorter side is the length all ratio and distance conversions use.
				LengthMinSide = Math.Min(splineLow.Length, splineTop.Length);
			}

			public bool Contains(Vector3 pos)
			{
				//We cannot use the perimeter to find where the pos is exactly, on curved track, the difference betwene the side lengths is significant
				float dA = planeStartLine.DotCoordinate(pos);
				float dB = planeEndLine.DotCoordinate(pos);
				// A point on a start line (a front-row grid slot) belongs to the area it starts.
				return dA <= 0 && dB > 0;
			}
		}

        #endregion
        #region Rendering
		/// <summary>
		/// Draws only the road strip; barriers come from DrawBarrierVertices. CurrentTechnique is
		/// shared: DrawInstanceAsMenu leaves it on the menu technique, so with no override Draw
		/// uses whatever was last set.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			effect.Parameters["World"].SetValue(Matrix.Identity);
			effect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
			effect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);

			if (overrideEffectTechnique != "")
			{
				effect.CurrentTechnique = effect.Techniques[overrideEffectTechnique];
				effect.Parameters["Texture"].SetValue(roadTex);
			}

			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();

				MelradexGame.Draw2D.Device.SetVertexBuffer(this.TrackVertexBuffer);
				MelradexGame.Draw2D.Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, this.TrackPrimitivesCount);
			}
		}
		public void DrawBarrierVertices()
		{
			effect.Parameters["World"].SetValue(Matrix.Identity);
			effect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
			effect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);
			effect.Parameters["TextureEnabled"].SetValue(true);

			if (overrideEffectTechnique != "")
			{
				effect.CurrentTechnique = effect.Techniques[overrideEffectTechnique];
			}

			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				MelradexGame.Draw2D.Device.SetVertexBuffer(this.BarrierVertexBuffer);
				MelradexGame.Draw2D.Device.Indices = this.BarrierIndexBuffer;
				MelradexGame.Draw2D.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
					this.BarrierVerticesCount, 0, this.BarrierPrimitivesCount);
			}
		}

		/// <summary>
		/// Requires LoadContent and the constructor to have filled Instances[index].
		/// </summary>
		public static void DrawAsMenu(int index, float parentTransition, float itemTransition, Vector3 selectedColor)
		{
			Instances[index].DrawInstanceAsMenu(index, parentTransition, itemTransition, selectedColor);
		}

		/// <summary>
		/// Depth testing is switched off, and the depth state and ambient light are restored at the
		/// end.
		/// </summary>
		private void DrawInstanceAsMenu(int index, float parentTransition, float itemTransition, Vector3 selectedColor)
		{
			DepthStencilState depthStencilStateBackup = MelradexGame.Draw2D.Device.DepthStencilState;
			MelradexGame.Draw2D.Device.DepthStencilState = DepthStencilState.None;

			Matrix preMatrix = Matrix.CreateRotationX(MathHelper.PiOver4);
			Vector3 ambientLightBackup = effect.Parameters["AmbientLight"].GetValueVector3();

			effect.Parameters["AmbientLight"].SetValue(Vector3.Lerp(Vector3.One, selectedColor, itemTransition));
			// The track is scaled by the transitions and tilted 45° about X. It spins about its
			// tilted Y axis once every 6 seconds and is placed 30 units before the camera. Tracks
			// are stacked 17 units apart around the centre; with 4 tracks, index 0 sits (0.5 - 2)
			// × 17 = -25.5 along Down.
			effect.Parameters["World"].SetValue(
				 Matrix.CreateScale(parentTransition * (0.6f + itemTransition * 0.15f)) * preMatrix *
				MyMath.MatrixRotationAxisCenter(Vector3.Zero,
						Vector3.Transform(Vector3.UnitY, preMatrix),
					(float)MelradexGame.gameTime.TotalGameTime.TotalSeconds / 6f * MathHelper.TwoPi
				)
				* MelradexGame.Instance.Camera.OrientationMatrix * Matrix.CreateTranslation(
					-MelradexGame.Instance.Camera.OrientationMatrix.Translation + MelradexGame.Instance.Camera.Pos
					+ MelradexGame.Instance.Camera.OrientationMatrix.Right * (17.5f + 18 * (1-parentTransition) + (MelradexGame.Id == MelradexGame.ID.Racing2 ? -3 : 0))
					+ MelradexGame.Instance.Camera.OrientationMatrix.Down * ((index + 0.5f) - TrackCount / 2f) * 17.0f
					+ MelradexGame.Instance.Camera.OrientationMatrix.Forward * 30f
				)
		);

			effect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
			effect.Parameters["Projection"].SetValue(Matrix.CreateOrthographic(60.0f, 60f * 16 / 9, 1, 50.0f)); 

			effect.Parameters["Texture"].SetValue(MelradexGame.Draw2D.BlankTex);
			effect.CurrentTechnique = effect.Techniques[menuDrawTechnique];
			effect.CurrentTechnique.Passes[0].Apply();

			MelradexGame.Draw2D.Device.SetVertexBuffer(this.TrackVertexBuffer);
			// The road vertices are drawn as a line strip with TrackPrimitivesCount segments,
			// giving an outline instead of filled quads.
			MelradexGame.Draw2D.Device.DrawPrimitives(PrimitiveType.LineStrip, 0, this.TrackPrimitivesCount);

			//BARRIERS
			MelradexGame.Draw2D.Device.SetVertexBuffer(this.BarrierVertexBuffer);
			MelradexGame.Draw2D.Device.Indices = this.BarrierIndexBuffer;
			MelradexGame.Draw2D.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
				this.BarrierVerticesCount, 0, this.BarrierPrimitivesCount);

			MelradexGame.Draw2D.Device.DepthStencilState = depthStencilStateBackup;
			effect.Parameters["AmbientLight"].SetValue(ambientLightBackup);
		}
		#endregion
	}
}
