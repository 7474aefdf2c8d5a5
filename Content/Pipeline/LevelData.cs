/*
 * Reads a .level file through SourceLine into LevelDataContent and serializes it for the runtime
 * LevelData type. Statements may come in any order: start, end and world keep their last value,
 * and each floor line appends its own edges. LevelDataWriter writes fields in a fixed order that
 * the named runtime reader has to read back the same way.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Melradex.ContentPipeline
{
	/// <summary>Pipeline side of MonsterDataTypes.LevelData.</summary>
	public class LevelDataContent
	{
		public Vector2 StartPos, EndPos, WorldSize;
		public readonly List<EdgeContent> Edges = new List<EdgeContent>();

		public class EdgeContent
		{
			/// <summary>
			/// The importer never sets Type, so every edge is written as 0.
			/// </summary>
			public byte Type;
			public Vector2 P0, P1, NormalP0, NormalP1, NormalEdge;
		}
	}

	/// <summary>
	/// A monster level. Source lines:
	///   start X Y, end X Y, world WIDTH HEIGHT
	///   floor X0 Y0 X1 Y1 ...   a floor polyline, left to right, giving edges of type 0
	/// Edge normals are the unit perpendiculars pointing up; a vertex normal is the mean of the
	/// normals of the polyline's edges meeting there.
	/// </summary>
	[ContentImporter(".level", DisplayName = "Level - Melradex", DefaultProcessor = "PassThroughProcessor")]
	public class LevelImporter : ContentImporter<LevelDataContent>
	{
		public override LevelDataContent Import(string filename, ContentImporterContext context)
		{
			var level = new LevelDataContent();
			foreach (SourceLine line in SourceLine.Read(filename))
			{
				switch (line.Words[0])
				{
					case "start": line.Expect(3); level.StartPos = line.Vector2(1); break;
					case "end": line.Expect(3); level.EndPos = line.Vector2(1); break;
					case "world": line.Expect(3); level.WorldSize = line.Vector2(1); break;
					case "floor":
						// The word count must be odd and at least 5, the keyword plus two or more
						// X Y pairs: 7 words give 3 points.
						if (line.Words.Length < 5 || line.Words.Length % 2 == 0)
							throw line.Error("floor needs two or more X Y points");
						AddFloor(level, line);
						break;
					default: throw line.Error("unknown statement " + line.Words[0]);
				}
			}
			return level;
		}

		static void AddFloor(LevelDataContent level, SourceLine line)
		{
			// For 'floor 0 0 10 0 20 5', count is 3 and the loop makes edges (0,0)-(10,0) and
			// (10,0)-(20,5).
			int count = (line.Words.Length - 1) / 2;
			var edges = new List<LevelDataContent.EdgeContent>();
			for (int i = 0; i + 1 < count; i++)
			{
				Vector2 p0 = line.Vector2(1 + 2 * i), p1 = line.Vector2(3 + 2 * i);
				if (p0 == p1)
					throw line.Error("point " + (i + 2) + " repeats the one before");
				// (p0.Y - p1.Y, p1.X - p0.X) is perpendicular to the edge: (0,0)-(10,0) gives
				// (0,10), normalised to (0,1). A vertical edge gives Y = 0, is never flipped, and
				// its sign follows the point order.
				Vector2 normal = Vector2.Normalize(new Vector2(p0.Y - p1.Y, p1.X - p0.X));
				if (normal.Y < 0)
					normal = -normal;
				edges.Add(new LevelDataContent.EdgeContent { P0 = p0, P1 = p1, NormalEdge = normal, NormalP0 = normal, NormalP1 = normal });
			}
			// Only points shared by two edges of one line get the normalised sum of both normals.
			// In the example, (10,0) gets (0,1) plus (-0.447,0.894), about (-0.23,0.97). End
			// points keep their edge's normal, and separate floor lines are never joined.
			for (int i = 0; i + 1 < edges.Count; i++)
				edges[i].NormalP1 = edges[i + 1].NormalP0 = Vector2.Normalize(edges[i].NormalEdge + edges[i + 1].NormalEdge);
			level.Edges.AddRange(edges);
		}
	}

	[ContentTypeWriter]
	public class LevelDataWriter : ContentTypeWriter<LevelDataContent>
	{
		protected override void Write(ContentWriter output, LevelDataContent value)
		{
			output.Write(value.StartPos);
			output.Write(value.EndPos);
			output.Write(value.WorldSize);
			// The count goes first so the reader knows how many edge records follow.
			output.Write(value.Edges.Count);
			foreach (LevelDataContent.EdgeContent edge in value.Edges)
			{
				output.Write(edge.Type);
				output.Write(edge.P0);
				output.Write(edge.P1);
				output.Write(edge.NormalP0);
				output.Write(edge.NormalP1);
				output.Write(edge.NormalEdge);
			}
		}

		public override string GetRuntimeReader(TargetPlatform targetPlatform)
		{
			return "MonsterDataTypes.LevelReader, MonsterDataTypes";
		}

		public override string GetRuntimeType(TargetPlatform targetPlatform)
		{
			return "MonsterDataTypes.LevelData, MonsterDataTypes";
		}
	}
}
