/*
 * Formats seven lines from the car and the given state and draws them in yellow down from (60,
 * 260), one font line apart. It begins and ends its own SpriteBatch, so Draw must be called
 * outside any other Begin/End on Draw2D's batch.
 */
using Microsoft.Xna.Framework;

namespace Melradex.Racing
{
	/// <summary>
	/// Text overlay of the player car's physics state, drawn with Draw2D's font.
	/// </summary>
	public class CarDebug
	{
		static readonly Vector2 TopLeft = new Vector2(60, 260);

		readonly Car car;

		/// <summary>
		/// The overlay is text only, so nothing is loaded from pathTextures.
		/// </summary>
		public CarDebug(Car car, string pathTextures)
		{
			this.car = car;
		}

		public void Draw(CarState state)
		{
			// Rank is shown plus one, so rank 0 reads as RANK 1; the area and timing values come
			// from the rear and timing slots of the state's spline arrays.
			string[] lines =
			{
				string.Format("CAR {0}  LAP {1}  RANK {2}", car.ID, car.Lap, car.Rank + 1),
				string.Format("SPEED {0:0.000}  GEAR {1}  RPM {2:0.000}  TORQUE {3:0.000}", car.SpeedRatio, state.gear, state.rpm, state.torque),
				string.Format("THROTTLE {0:0.00}  BRAKES {1:0.00}  STEER {2:0.00}  CLUTCH {3:0.00}", state.realThrottle, state.realBrakes, state.realSteer, state.clutch),
				string.Format("DRAG {0:0.000}  DRAFT {1:0.000}  SLIP {2:0.000}", state.drag, state.draft, car.SideSlip),
				string.Format("PITCH {0:0.00}  ROLL {1:0.00}  YAW V {2:0.0000}  FRONT AXIS V {3:0.0000}", state.pitchRollState.X, state.pitchRollState.Y, state.angularVelocityAroundOriginOfModel, state.angularVelocityAroundFrontAxis),
				string.Format("AREA {0} {1:0.000}  TIMING {2} {3:0.000}  SPLIT {4}  LOW {5:0.00}", state.IndexAreaSpline[CarState.IDRear], state.RatioIntoAreaSpline[CarState.IDRear], state.IndexAreaSpline[CarState.IDTiming], state.RatioIntoAreaSpline[CarState.IDTiming], state.splitIndex, state.ratioLow),
				string.Format("POS {0:0.00} {1:0.00} {2:0.00}  LAST HIT FRAME {3}", state.position.X, state.position.Y, state.position.Z, state.lastCollisionFrame),
			};
			Drawing2D draw2D = MelradexGame.Draw2D;
			draw2D.SpriteBatch.Begin();
			for (int i = 0; i < lines.Length; i++)
				draw2D.DrawString(lines[i], TopLeft + Vector2.UnitY * i * draw2D.Font.LineSpacing, Color.Yellow);
			draw2D.SpriteBatch.End();
		}
	}
}
