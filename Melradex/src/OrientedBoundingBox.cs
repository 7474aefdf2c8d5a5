using Microsoft.Xna.Framework;

namespace Melradex
{
	/// <summary>
	/// A box given by its centre, its half sizes along its own axes and the turn of those axes.
	/// </summary>
	public class OrientedBoundingBox
	{
		OrientedBoundingBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
		{
			Center = center;
			HalfExtents = halfExtents;
			Orientation = orientation;
		}

		public Vector3 Center { get; }
		public Vector3 HalfExtents { get; }
		public Quaternion Orientation { get; }

		public static OrientedBoundingBox CreateFromBoundingBox(BoundingBox box)
		{
			return new OrientedBoundingBox((box.Min + box.Max) / 2, (box.Max - box.Min) / 2, Quaternion.Identity);
		}
	}
}
