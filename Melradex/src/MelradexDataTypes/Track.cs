using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MelradexDataTypes
{
	/// <summary>
	/// Track data: the low and top road edges (closed Catmull-Rom loops, in driving order) and the
	/// bots' racing line between botlinelow and botlinetop.
	/// </summary>
	public class Track
	{
		public string Name;
		public List<Vector3> low;
		public List<Vector3> top;
		public List<Vector3> botlinelow;
		public List<Vector3> botlinetop;
	}

	/// <summary>
	/// Payload: string Name, then for each of low, top, botlinelow, botlinetop: int32 count and
	/// count Vector3 (3 floats).
	/// </summary>
	public class TrackReader : ContentTypeReader<Track>
	{
		protected override Track Read(ContentReader input, Track existingInstance)
		{
			Track track = new Track();
			track.Name = input.ReadString();
			track.low = ReadPoints(input);
			track.top = ReadPoints(input);
			track.botlinelow = ReadPoints(input);
			track.botlinetop = ReadPoints(input);
			return track;
		}

		static List<Vector3> ReadPoints(ContentReader input)
		{
			int count = input.ReadInt32();
			List<Vector3> points = new List<Vector3>(count);
			for (int i = 0; i < count; i++)
				points.Add(input.ReadVector3());
			return points;
		}
	}
}
