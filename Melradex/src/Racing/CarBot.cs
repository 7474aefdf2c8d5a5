/*
 * Drives AI cars each frame. Every car gets a target ratio across the track, each car is paired
 * with at most one close neighbour for a dodge, and throttle and steering are derived from the
 * resulting target point. UpdateAll runs these steps in order, sharing the static CollInfos array
 * indexed by car ID. Dodge records sit in a fixed pool and are sorted before being applied.
 * LoadContent must run before Reset or UpdateAll, since it allocates every array they use. Dodging
 * is skipped during a rolling start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Melradex.Menus3D;
using Melradex.Networking;

namespace Melradex.Racing {
	public class CarBot {
		/// <summary>
		/// One entry per car, indexed by car ID; rebuilt at the start of every UpdateAll.
		/// </summary>
		public static CollInfo[] CollInfos;
		public static void UpdateAll() {
			Dodge.Reset();
			foreach(Car car in Car.Items) {
				// A ref alias, so the write lands in the array element rather than in a copy of
				// the struct.
				ref CollInfo bot = ref CollInfos[car.ID];
				// NotBot is true only for cars that are not bots, outside demo mode.
				bot.NotBot = !Menu3DManager.Instance.ModeDemo && !car.IsBot;
				ComputeIdealRacingLine(car);
			}
			if(!RaceLogic.Instance.RollingStart) {
				for(int i = 0; i < Car.Items.Count - 1; i++) {
					// The i == 0 test short-circuits before Current is read, because no slot
					// exists yet. A new slot is taken only when the previous car found a partner;
					// otherwise the empty slot (distance -1) is reused for car i.
					if(i == 0 || Dodge.Current.Distance_CenterA_CornerB >= 0) { Dodge.NextCar(); }
					for(int j = i+1; j < Car.Items.Count; j++) {
						// Each call may replace the slot's pair with a closer one, so afterwards
						// the slot holds car i's nearest qualifying partner among higher-indexed
						// cars.
						ComputeDodging(i, j);
					}
					if(Dodge.Current.Distance_CenterA_CornerB >= 0) { Dodge.RegisterCurrent(); }
				}
				for(int i = 0; i < Car.Items.Count; i++) {
					// Only cars with NotBot false that were not flagged as dodging a non-bot car
					// this frame pass their DodgePlayerOffset through the 0.005 decay step.
					if(CollInfos[i].NotBot || CollInfos[i].DodgingPlayer) { continue; }
					CollInfos[i].DodgePlayerOffset = Utils.ScalarDecreaseRangeLinear(CollInfos[i].DodgePlayerOffset, 0.005f);
				}
				Dodge.ApplyAll();
			}
			foreach(Car car in Car.Items) {
				// Inputs are computed for bots, for every car in demo mode, and for any car while
				// a network session is up and either the menu is open or the game window is
				// inactive.
				if(Menu3DManager.Instance.ModeDemo || car.IsBot || (Networking.Utils.SessionOK && (Menu3DManager.Instance.Active || !MelradexGame.Instance.IsActive))) {
					UpdateWantedInput(car);
				}
			}
		}
		public static void LoadContent() {
			// Sized to the current car count; calling this again drops all state.
			CollInfos = new CollInfo[Car.Items.Count];
			bottomBoxes_A = new Vector3[4];
			cornerColliding_B = new Vector3[4];
			Dodge.LoadContent();
			RandomTorque = new float[Car.Items.Count];
		}
		public static void Reset() {
			Utils.RandomReset();
			for(int i = 0; i < Car.Items.Count; i++) {
				// Per-car torque factor between 0.98 and 1.02, redrawn on each Reset after the
				// random source is reset.
				RandomTorque[i] = MathHelper.Lerp(0.98f, 1.02f, Utils.RandomRatio);
				CollInfos[i].DodgePlayerOffset = 0;
			}
		}
		/// <summary>
		/// Fills the car's CollInfo with its pose, the low and top track points ahead, and the
		/// wanted ratio between them, then clears the per-frame dodge flags.
		/// </summary>
		private static void ComputeIdealRacingLine(Car car) {
			float ratio, ratioLowTop, speedRatio;
			int areaIndex;
			Vector3 velocity;
			car.GetBotInfo(out CollInfos[car.ID].Position, out CollInfos[car.ID].OrientationRight, out velocity, out areaIndex, out ratio, out ratioLowTop, out speedRatio);
			// Look-ahead in car lengths: 3 at speedRatio 0, 10 at 1. At 0.5 that is 6.5,
			// or 3.9 on track 1 after *0.6.
			float aheadRatio = MathHelper.Lerp(3, 10, speedRatio);
			if(MelradexGame.Id == MelradexGame.ID.Racing2) {
				// In Racing2 the look-ahead runs from 0 to 15 car lengths instead.
				aheadRatio = MathHelper.Lerp(0, 10, speedRatio) * 1.5f;
			}
			float angleDiff;
			Vector3 wantedPosLowPoint, wantedPosTopPoint;
			if(MelradexGame.Id == MelradexGame.ID.StockCar) {
				RoadTrack.Instance.GetTrackInfoAheadOfUs(areaIndex, ratio, aheadRatio * Car.MaxLengthOfEveryCar, out wantedPosLowPoint, out wantedPosTopPoint, out angleDiff);
			}
			else {
				// Other modes shorten the look-ahead on tracks 1 and 2. There angleDiff stays 0,
				// so the racing line callback receives 0.
				switch(RoadTrack.TrackIndex) {
					case 1:
						aheadRatio *= 0.6f;
						break;
					case 2:
						aheadRatio *= 0.5f;
						break;
				}
				angleDiff = 0;
				RoadTrack.Instance.GetBotRacingLine(areaIndex, ratio, aheadRatio * Car.MaxLengthOfEveryCar, out wantedPosLowPoint, out wantedPosTopPoint);
			}
			float ratio_wanted = 0;
			if(RaceLogic.Instance.RollingStart) {
				if(MelradexGame.Id == MelradexGame.ID.Racing2) {
					// Spreads a rolling start over three lanes by rank: Rank % 3 of 0, 1 and 2
					// gives 0.35, 0.55 and 0.75.
					ratio_wanted = 0.35f + car.Rank % 3 * 0.20f;
				}
				else {
					ratio_wanted = car.Rank%2 == 0 ? RaceLogic.Instance.RollRatioLow : RaceLogic.Instance.RollRatioHigh;
				}
			}
			else {
				ratio_wanted = GameSpecifics.Data.BotRacingLineCallback(angleDiff, car.ID);
				float offset;
				// The clamp overflow is discarded here; only the clamped ratio is kept.
				ratio_wanted = ClampWantedRatio(ratio_wanted, out offset);
			}
			CollInfos[car.ID].WantedRatio = ratio_wanted;
			CollInfos[car.ID].WantedRatio_LowPoint = wantedPosLowPoint;
			CollInfos[car.ID].WantedRatio_TopPoint = wantedPosTopPoint;
			CollInfos[car.ID].RatioLowTop = ratioLowTop;
			CollInfos[car.ID].OrientationDifferenceToBarrier = MyMath.AngleRadSigned_BetweenVectors(velocity, RoadTrack.Instance.Tangente(areaIndex, ratio, ratioLowTop < 0.5f), Vector3.Up);
			CollInfos[car.ID].AlreadyDodging_SensLeft = null;
			// Distance to the nearer edge as a ratio: a ratioLowTop of 0.2 gives 0.2, and 0.7
			// gives 0.3.
			CollInfos[car.ID].MinDistanceToBarrier = Math.Min(ratioLowTop, 1 - ratioLowTop);
			CollInfos[car.ID].DodgingPlayer = false;
		}
		/// <summary>
		/// Clamps to [0.13, 0.80] in StockCar and to [0, 1] elsewhere. The offset reports the
		/// push-back with the opposite sign to the overflow: 0.9 in StockCar returns 0.80 with
		/// offset -0.1.
		/// </summary>
		private static float ClampWantedRatio(float ratio, out float offset) {
			float ratioMin = 0.13f;
			float ratioMax = 0.80f;
			if(MelradexGame.Id != MelradexGame.ID.StockCar) {
				ratioMin = 0.0f;
				ratioMax = 1.00f;
			}
			if(ratio < ratioMin) {
				offset = ratioMin - ratio;
				return ratioMin;
			}
			if(ratio > ratioMax) {
				offset = ratioMax - ratio;
				return ratioMax;
			}
			offset = 0;
			return ratio;
		}
		/// <summary>
		/// If the pair is close enough, writes it into the current Dodge slot when its corner
		/// distance beats the slot's current pair. It also flags a bot as dodging a non-bot car.
		/// </summary>
		private static void ComputeDodging(int carA, int carB) {
			Car CarA = Car.Items[carA];
			Car CarB = Car.Items[carB];
			Vector3 centerA = CarA.ComputeBoxCenter;
			Vector3 centerB = CarB.ComputeBoxCenter;
			// A cheap reject before the corner math, for centers farther apart than twice the
			// summed bounding radii.
			if(Vector3.Distance(centerA, centerB) > (CarA.Specs.BoundingSphereRadius + CarB.Specs.BoundingSphereRadius) * 2) { return; }
			bool sensLeft;
			float distanceLateral, distanceLongitudinal, dCenterA_CornerB;
			ComputeOrthoDistances(CarA, CarB, out sensLeft, out distanceLateral, out distanceLongitudinal, out dCenterA_CornerB);
			bool hitSomeoneNormal = !CarA.IsBot || !CarB.IsBot;
			// Pairs that include a non-bot car use a shorter longitudinal window: 1.6 car lengths
			// against 1.9.
			float distanceLongitudinalMax = hitSomeoneNormal ? 1.6f : 1.9f;
			float distanceLateralMax = hitSomeoneNormal ? 0.2f : 0.2f;
			float distanceLateralRatio = Utils.clampRatio(distanceLateral / (Car.MaxLengthOfEveryCar * distanceLateralMax));
			float distanceLongitudinalRatio = Utils.clampRatio(distanceLongitudinal / (Car.MaxLengthOfEveryCar * distanceLongitudinalMax));
			if(distanceLateralRatio >= 1 || distanceLongitudinalRatio >= 1) {
				return;
			}
			// A slot distance of -1 means empty. Otherwise only the pair whose B corner is nearest
			// A's center is kept.
			if(Dodge.Current.Distance_CenterA_CornerB >= 0 && Dodge.Current.Distance_CenterA_CornerB < dCenterA_CornerB) { return; }
			// see how much they should dodge
			float halfOfTwoWidths = (CarA.Specs.Width/2 + CarB.Specs.Width/2)/2;
			float minDistanceToBarrier = Math.Min(CollInfos[carA].MinDistanceToBarrier, CollInfos[carB].MinDistanceToBarrier);
			Dodge.Current.Set(carA, carB, sensLeft, halfOfTwoWidths, minDistanceToBarrier, distanceLateralRatio, distanceLongitudinalRatio, dCenterA_CornerB);
			if(!CarA.IsBot) { CollInfos[carB].DodgingPlayer = true; }
			if(!CarB.IsBot) { CollInfos[carA].DodgingPlayer = true; }
		}
		/// <summary>
		/// A pool of dodge records, one slot per car. count is the number of slots in use and
		/// Current is the last one, so NextCar must run before Current is read.
		/// </summary>
		private class Dodge {
			public int carA, carB;
			private float halfOfTwoWidths;
			private float MinDistanceToBarrier, DistanceLateralRatio, DistanceLongitudinalRatio;
			private bool sens;
			public float Distance_CenterA_CornerB;
			private static int count;
			private static Dodge[] Dodges;
			private static List<Dodge> DodgesSorted;
			public void Set(int carA, int carB, bool sensLeft, float halfOfTwoWidths, float minDistanceToBarrier, float dLatR, float dLongR, float d_CenterA_CornerB) {
				this.carA = carA;
				this.carB = carB;
				this.sens = sensLeft;
				this.halfOfTwoWidths = halfOfTwoWidths;
				this.MinDistanceToBarrier = minDistanceToBarrier;
				this.DistanceLateralRatio = dLatR;
				this.DistanceLongitudinalRatio = dLongR;
				this.Distance_CenterA_CornerB = d_CenterA_CornerB;
			}
			private void Apply() {
				// When both cars have NotBot false, each moves toward the opposite side. Whatever
				// one could not take (the clamp overflow, or a penalty for reversing an earlier
				// dodge) is pushed onto the other car's ratio.
				if(!CollInfos[carA].NotBot && !CollInfos[carB].NotBot) {
					float offsetA = CollInfos[carA].Dodge(this.sens, this.halfOfTwoWidths);
					float offsetB = CollInfos[carB].Dodge(!this.sens, this.halfOfTwoWidths);
					if(Math.Abs(offsetA) > 0) { CollInfos[carB].DodgeMore(offsetA); }
					if(Math.Abs(offsetB) > 0) { CollInfos[carA].DodgeMore(offsetB); }
				}
				else {
					// botIndex receives the car whose NotBot is true and playerIndex the one whose
					// NotBot is false. When both are true, playerIndex stays -1 and nothing is
					// applied.
					int botIndex = CollInfos[carA].NotBot ? carA : CollInfos[carB].NotBot ? carB : -1;
					int playerIndex = !CollInfos[carA].NotBot ? carA : !CollInfos[carB].NotBot ? carB : -1;
					if(botIndex != -1 && playerIndex != -1) {
						bool sensLeft = botIndex == carA ? !this.sens : this.sens;
						bool playerOnTheLeft = Vector3.Dot(Vector3.Cross(CollInfos[playerIndex].OrientationRight * -1, Vector3.Up), CollInfos[botIndex].OrientationRight) < 0;
						// Adjusts only when the side test agrees with the dodge direction.
						if(playerOnTheLeft != sensLeft) { return; }
						// The unsigned angle divided by pi: 0 for parallel orientations, 1 for
						// opposite ones.
						float angleDiff = MyMath.AngleRadUnsigned_BetweenVectors(CollInfos[botIndex].OrientationRight, CollInfos[playerIndex].OrientationRight)/MathHelper.Pi;
						float offsetRight = 1 - this.DistanceLateralRatio;
						float distanceClosenessRatio = Utils.clampRatio(Vector3.Distance(CollInfos[playerIndex].Position, CollInfos[playerIndex].WantedPos) / 2);
						float OFFSET_MAX_INFLUENCE = 0.15f;
						angleDiff = Math.Sign(angleDiff) * MyMath.SqrtN(Math.Abs(angleDiff), 1);
						// Scaled by OFFSET_MAX_INFLUENCE. The shift builds up over frames in
						// DodgePlayerOffset.
						CollInfos[playerIndex].DodgePlayerOffset += (sensLeft ? 1 : -1) * angleDiff * offsetRight * distanceClosenessRatio * OFFSET_MAX_INFLUENCE;
					}
				}
			}
			public static void LoadContent() {
				Dodges = new Dodge[Car.Items.Count];
				for(int i = 0; i < Dodges.Length; i++) {
					Dodges[i] = new Dodge();
				}
				DodgesSorted = new List<Dodge>();
			}
			public static void Reset() {
				count = 0;
				DodgesSorted.Clear();
			}
			public static Dodge Get(int index) {
				return Dodges[index];
			}
			/// <summary>
			/// Pairs of two NotBot-false cars go before the first entry whose MinDistanceToBarrier
			/// is equal or larger, so the pair nearer a barrier is applied earlier. Other pairs go
			/// to the front.
			/// </summary>
			public static void RegisterCurrent() {
				int i = 0;
				if(!CollInfos[Dodge.Current.carA].NotBot && !CollInfos[Dodge.Current.carB].NotBot) {
					while(i < DodgesSorted.Count && DodgesSorted[i].MinDistanceToBarrier < Dodge.Current.MinDistanceToBarrier) {
						i++;
					}
				}
				DodgesSorted.Insert(i, Dodges[count-1]);
			}
			/// <summary>
			/// Opens a new slot and marks it empty with distance -1.
			/// </summary>
			public static void NextCar() { count++; Dodge.Current.Distance_CenterA_CornerB = -1; }
			public static Dodge Current { get { return Dodges[count-1]; } }
			public static void ApplyAll() {
				foreach(Dodge D in DodgesSorted) {
					D.Apply();
				}
			}
		}
		/// <summary>
		/// For each of B's four collision corners, measures offsets from the center of A's bottom
		/// box along two of its edges. Returns the values for the corner nearest that center.
		/// Shares the static scratch arrays, which each call overwrites.
		/// </summary>
		private static void ComputeOrthoDistances(Car CarA, Car CarB, out bool sensLeft, out float distanceLateral, out float distanceLongitudinal, out float distanceCenterCorner) {
			CarA.ComputeBottomBoxVertices(bottomBoxes_A);
			CarB.ComputeCornerColliding(cornerColliding_B);
			float dMin = -1, dOrthoMin = -1, dLongitudinalMin = -1, dCenterCorner = -1, CarALength = CarA.Specs.Length, CarAWidth = CarA.Specs.Width;
			bool sLeft = false;
			for(int i = 0; i < 4; i++) {
				Vector3 vA = bottomBoxes_A[2] - bottomBoxes_A[1];
				Vector3 vB = bottomBoxes_A[0] - bottomBoxes_A[1];
				Vector3 center = (bottomBoxes_A[0] + bottomBoxes_A[1] + bottomBoxes_A[2] + bottomBoxes_A[3]) / 4;
				Vector3 vAB = cornerColliding_B[i] - center;
				float dist = vAB.Length();
				float dot = Vector3.Dot(vAB, vB/2f);
				float dotLongitudinal = Vector3.Dot(vAB, vA/2f);
				float ratioDot = dot / (CarAWidth/2);
				float ratioDotLongitudinal = dotLongitudinal / (CarALength/2);
				float dotOrthoValue = Math.Abs(ratioDot) - CarAWidth/2;
				float dotLongitudinalValue = Math.Abs(ratioDotLongitudinal) - CarALength/2;
				if(dMin < 0 || dist < dMin) {
					dMin = dist;
					dCenterCorner = dist;
					dOrthoMin = dotOrthoValue;
					dLongitudinalMin = dotLongitudinalValue;
					sLeft = dot < 0;
				}
			}
			sensLeft = sLeft;
			distanceLateral = dOrthoMin;
			distanceLongitudinal = dLongitudinalMin;
			distanceCenterCorner = dCenterCorner;
		}
		/// <summary>
		/// Steers toward the car's WantedPos. Brakes are always 0 and digital steer is cleared.
		/// </summary>
		private static void UpdateWantedInput(Car car) {
			float throttle = 0, brakes = 0, steer = 0;
			// StockCar cars that have finished their laps coast at 0.1 outside demo mode. The
			// first player car, when driven here outside demo mode, is held at 0.6.
			throttle = MelradexGame.Id == MelradexGame.ID.StockCar && car.FinishedRacingLaps && !Menu3DManager.Instance.ModeDemo ? 0.1f : 1;
			if(car.ID == Car.PlayerCar0.ID && !Menu3DManager.Instance.ModeDemo) {
				throttle = 0.6f;
			}
			Vector3 wantedPos = CollInfos[car.ID].WantedPos;
			float rot = Vector3.Dot(Vector3.Normalize(wantedPos - CollInfos[car.ID].Position), CollInfos[car.ID].OrientationRight);
			// asin of the target direction's component along OrientationRight, divided by pi/2.
			// Example: a component of 0.174 gives 0.111, so steer is 0.78 in StockCar, while 1.94
			// elsewhere clamps to 1.
			float rot_sgn = (float)Math.Sign(rot) * (float)Math.Abs(Math.Asin(rot));
			rot_sgn = rot_sgn / MathHelper.PiOver2;
			steer = 7 * rot_sgn;
			if(MelradexGame.Id != MelradexGame.ID.StockCar) {
				steer *= 2.5f;
			}
			car.WantedInput.Throttle = Utils.clampRatio(throttle);
			car.WantedInput.Brakes = Utils.clampRatio(brakes);
			car.WantedInput.Steer = MathHelper.Clamp(steer, -1, 1);
			car.WantedInput.SteerDigital = 0;
		}
		private static Vector3[] bottomBoxes_A;
		private static Vector3[] cornerColliding_B;
		public static float[] RandomTorque;
		/// <summary>
		/// The array holds these by value, so Dodge and DodgeMore must be called on CollInfos[i]
		/// directly for their writes to stick.
		/// </summary>
		public struct CollInfo {
			public Vector3 Position, OrientationRight, WantedRatio_LowPoint, WantedRatio_TopPoint, VeloDirectionOrthoRight;
			public float WantedRatio, MinDistanceToBarrier, DodgePlayerOffset, RatioLowTop, OrientationDifferenceToBarrier;
			public bool NotBot, DodgingPlayer;
			public bool? AlreadyDodging_SensLeft;
			public Vector3 WantedPos {
				// Capped at 0.92 on the high side only: WantedRatio 0.85 plus an offset of 0.1
				// yields 0.92.
				get { return Vector3.Lerp(this.WantedRatio_LowPoint, this.WantedRatio_TopPoint, Math.Min(0.92f, this.WantedRatio + this.DodgePlayerOffset)); }
			}
			/// <summary>
			/// Shifts WantedRatio by twice the pair's half-widths over the mean track width (for
			/// example 1.1 / 11 * 2 = 0.2, or 0.6 outside StockCar) and returns the clamp overflow.
			/// A second call this frame on the same side returns 0; on the other side it returns
			/// three times the reversed offset and changes nothing here.
			/// </summary>
			public float Dodge(bool sensLeft, float halfOfTwoWidths) {
				float offset = (sensLeft ? 1 : -1) * (halfOfTwoWidths/RoadTrack.Instance.WidthMean * 2);
				if(MelradexGame.Id != MelradexGame.ID.StockCar) {
					offset *= 3f;
				}
				if(this.AlreadyDodging_SensLeft != null) {
					return this.AlreadyDodging_SensLeft == sensLeft ? 0 : 3 * -offset;
				}
				this.AlreadyDodging_SensLeft = sensLeft;
				this.WantedRatio += offset;
				float newOffset;
				this.WantedRatio = ClampWantedRatio(this.WantedRatio, out newOffset);
				return newOffset;
			}
			/// <summary>
			/// Added without clamping.
			/// </summary>
			public void DodgeMore(float additionalRatio) { this.WantedRatio += additionalRatio; }
		}
	}
}
