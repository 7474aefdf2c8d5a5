using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace Melradex.ContentPipeline
{
	/// <summary>
	/// A developer ghost of a monster level, as GhostReplay loads it (byte[]: uint32 frameCount,
	/// uint32 raceEndIndex, then per frame pos.X, pos.Y, dampers.X, dampers.Y, rotationBody,
	/// rotationWheel, sens). The truck rests on its dampers on the level's floor and drives it at
	/// constant speed from StartPos.X, reaching EndPos.X at raceEndIndex (Seconds), then drives on
	/// for the 5 s that recording goes on past the finish.
	/// </summary>
	[ContentProcessor(DisplayName = "Developer Ghost - Melradex")]
	public class DeveloperGhostProcessor : ContentProcessor<LevelDataContent, byte[]>
	{
		/// <summary>Run time from the start to the finish.</summary>
		public float Seconds { get; set; }

		// One sample a frame at Racing3's fixed step (RacingGame's TargetElapsedTime).
		const double FrameSeconds = 0.0333667, TailSeconds = 5;
		// Cars/car_main at rest, measured in the game: the dampers' DrawRatio, and Position2D's
		// height above the floor (the damper's 1.5 × CompressionRatioMax 0.5 × -DrawRatio).
		const float RestDamper = -0.185f, RestHeight = 0.139f;
		// Cars/car_main: wheel radius (Car.AxleHeight) and the axles at 3.5 either side.
		const float WheelRadius = 1.6f, HalfWheelBase = 3.5f;
		// Where the live truck comes to a stop against the world's end.
		const float StopBeforeWorldEnd = 8.4f;

		public override byte[] Process(LevelDataContent input, ContentProcessorContext context)
		{
			int raceEndIndex = (int)Math.Round(Seconds / FrameSeconds);
			if (raceEndIndex < 1)
				throw new InvalidContentException("Seconds must be positive");
			int frameCount = raceEndIndex + (int)Math.Ceiling(TailSeconds / FrameSeconds);
			float speed = (input.EndPos.X - input.StartPos.X) / raceEndIndex;

			var stream = new MemoryStream();
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write((uint)frameCount);
				writer.Write((uint)raceEndIndex);
				Vector2 previous = Vector2.Zero;
				float wheel = 0;
				for (int i = 0; i < frameCount; i++)
				{
					float x = Math.Min(input.StartPos.X + speed * i, input.WorldSize.X - StopBeforeWorldEnd);
					var pos = new Vector2(x, FloorHeight(input, x) + RestHeight);
					// Car.WheelForwardRotation: distance rolled over the radius, in [0, 2π).
					if (i > 0)
						wheel = (wheel + Vector2.Distance(pos, previous) / WheelRadius) % MathHelper.TwoPi;
					previous = pos;
					float slope = (FloorHeight(input, x + HalfWheelBase) - FloorHeight(input, x - HalfWheelBase)) / (2 * HalfWheelBase);

					writer.Write(pos.X);
					writer.Write(pos.Y);
					writer.Write(RestDamper);
					writer.Write(RestDamper);
					// Car.Orientation1D: a fraction of a turn, nose up positive.
					writer.Write((float)(Math.Atan(slope) / MathHelper.TwoPi));
					writer.Write(wheel);
					// Sens.TransitionForGhostRecording of a truck facing forward.
					writer.Write(0f);
				}
			}
			return stream.ToArray();
		}

		/// <summary>Height of the highest floor edge spanning x.</summary>
		static float FloorHeight(LevelDataContent level, float x)
		{
			float? height = null;
			foreach (LevelDataContent.EdgeContent edge in level.Edges)
			{
				if (edge.P0.X < edge.P1.X && edge.P0.X <= x && x <= edge.P1.X)
				{
					float y = MathHelper.Lerp(edge.P0.Y, edge.P1.Y, (x - edge.P0.X) / (edge.P1.X - edge.P0.X));
					height = Math.Max(height ?? y, y);
				}
			}
			return height ?? throw new InvalidContentException("no floor under x = " + x);
		}
	}
}
