/*
 * Imports two line formats through SourceLine and writes them for runtime types: a track made of
 * four point lists, and a list of bone translation matrices. Each importer appends in source
 * order, which is the order its writer emits, so list positions survive as indices. Each writer
 * names a runtime reader that has to read the same sequence.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Melradex.ContentPipeline
{
	/// <summary>Pipeline side of MelradexDataTypes.Track.</summary>
	public class TrackContent
	{
		public string Name;
		public readonly List<Vector3> Low = new List<Vector3>(), Top = new List<Vector3>(),
			BotLineLow = new List<Vector3>(), BotLineTop = new List<Vector3>();
	}

	/// <summary>
	/// A racing track. Source lines: "name NAME", then one control point per line, in driving
	/// order: "low X Y Z", "top X Y Z" (the two road edges), "botlow X Y Z", "bottop X Y Z"
	/// (the bots' racing band).
	/// </summary>
	[ContentImporter(".track", DisplayName = "Track - Melradex", DefaultProcessor = "PassThroughProcessor")]
	public class TrackImporter : ContentImporter<TrackContent>
	{
		public override TrackContent Import(string filename, ContentImporterContext context)
		{
			var track = new TrackContent();
			foreach (SourceLine line in SourceLine.Read(filename))
			{
				// The name line is handled before the word-count check because it has two words,
				// not four; a later name line replaces an earlier one.
				if (line.Words[0] == "name")
				{
					line.Expect(2);
					track.Name = line.Words[1];
					continue;
				}
				// Every other statement needs exactly four words, checked before the keyword, so
				// an unknown keyword with the wrong count reports the count.
				line.Expect(4);
				switch (line.Words[0])
				{
					case "low": track.Low.Add(line.Vector3(1)); break;
					case "top": track.Top.Add(line.Vector3(1)); break;
					case "botlow": track.BotLineLow.Add(line.Vector3(1)); break;
					case "bottop": track.BotLineTop.Add(line.Vector3(1)); break;
					default: throw line.Error("unknown statement " + line.Words[0]);
				}
			}
			// Only the name and the Low/Top pairing are checked; the bot lists may have any
			// length, including zero. The error has no line number because it concerns the whole
			// file.
			if (track.Name == null || track.Low.Count != track.Top.Count)
				throw new InvalidContentException("a track needs a name and as many low as top points", new ContentIdentity(filename));
			return track;
		}
	}

	[ContentTypeWriter]
	public class TrackWriter : ContentTypeWriter<TrackContent>
	{
		protected override void Write(ContentWriter output, TrackContent value)
		{
			output.Write(value.Name);
			// Each list is written as its count followed by its points, always in the order Low,
			// Top, BotLineLow, BotLineTop.
			foreach (List<Vector3> points in new[] { value.Low, value.Top, value.BotLineLow, value.BotLineTop })
			{
				output.Write(points.Count);
				foreach (Vector3 point in points)
					output.Write(point);
			}
		}

		public override string GetRuntimeReader(TargetPlatform targetPlatform)
		{
			return "MelradexDataTypes.TrackReader, Melradex";
		}

		public override string GetRuntimeType(TargetPlatform targetPlatform)
		{
			return "MelradexDataTypes.Track, Melradex";
		}
	}

	/// <summary>Pipeline side of MelradexDataTypes.ModelTransformsOnly.</summary>
	public class ModelTransformsOnlyContent
	{
		public readonly List<Matrix> BoneTransforms = new List<Matrix>();
	}

	/// <summary>
	/// Bone transforms, one per line in bone index order: "translation X Y Z".
	/// </summary>
	[ContentImporter(".bones", DisplayName = "Bone Transforms - Melradex", DefaultProcessor = "PassThroughProcessor")]
	public class ModelTransformsOnlyImporter : ContentImporter<ModelTransformsOnlyContent>
	{
		public override ModelTransformsOnlyContent Import(string filename, ContentImporterContext context)
		{
			var transforms = new ModelTransformsOnlyContent();
			foreach (SourceLine line in SourceLine.Read(filename))
			{
				// Line order is bone index order, and each line gives a pure translation:
				// 'translation 0 2 0' gives Matrix.CreateTranslation(0, 2, 0).
				if (line.Words[0] != "translation")
					throw line.Error("unknown statement " + line.Words[0]);
				line.Expect(4);
				transforms.BoneTransforms.Add(Matrix.CreateTranslation(line.Vector3(1)));
			}
			return transforms;
		}
	}

	[ContentTypeWriter]
	public class ModelTransformsOnlyWriter : ContentTypeWriter<ModelTransformsOnlyContent>
	{
		protected override void Write(ContentWriter output, ModelTransformsOnlyContent value)
		{
			// The count first, then each matrix in bone order.
			output.Write(value.BoneTransforms.Count);
			foreach (Matrix transform in value.BoneTransforms)
				output.Write(transform);
		}

		public override string GetRuntimeReader(TargetPlatform targetPlatform)
		{
			return "MelradexDataTypes.ModelTransformsOnlyReader, Melradex";
		}

		public override string GetRuntimeType(TargetPlatform targetPlatform)
		{
			return "MelradexDataTypes.ModelTransformsOnly, Melradex";
		}
	}
}
