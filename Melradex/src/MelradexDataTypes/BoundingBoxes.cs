using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MelradexDataTypes
{
	/// <summary>
	/// Tag of a model mesh, written by the content pipeline's model processor.
	/// BBoxOriginal is in mesh-local space (before the bone transform), BBoxTransformed in model space.
	/// </summary>
	public class BoundingBoxes
	{
		public BoundingBox BBoxOriginal;
		public BoundingBox BBoxTransformed;
	}

	/// <summary>
	/// Payload: 6 floats (Min.xyz, Max.xyz) for BBoxOriginal, then 6 floats for BBoxTransformed.
	/// </summary>
	public class BoundingBoxesReader : ContentTypeReader<BoundingBoxes>
	{
		protected override BoundingBoxes Read(ContentReader input, BoundingBoxes existingInstance)
		{
			BoundingBoxes boxes = new BoundingBoxes();
			boxes.BBoxOriginal = new BoundingBox(input.ReadVector3(), input.ReadVector3());
			boxes.BBoxTransformed = new BoundingBox(input.ReadVector3(), input.ReadVector3());
			return boxes;
		}
	}
}
