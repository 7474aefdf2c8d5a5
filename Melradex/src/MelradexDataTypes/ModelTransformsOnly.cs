using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MelradexDataTypes
{
	/// <summary>
	/// Bone transforms of a model without its geometry (the infield placements of a track).
	/// </summary>
	public class ModelTransformsOnly
	{
		public Matrix[] BoneTransforms;
	}

	/// <summary>
	/// Payload: int32 count, then count matrices of 16 floats (M11, M12, ..., M44).
	/// </summary>
	public class ModelTransformsOnlyReader : ContentTypeReader<ModelTransformsOnly>
	{
		protected override ModelTransformsOnly Read(ContentReader input, ModelTransformsOnly existingInstance)
		{
			ModelTransformsOnly transforms = new ModelTransformsOnly();
			transforms.BoneTransforms = new Matrix[input.ReadInt32()];
			for (int i = 0; i < transforms.BoneTransforms.Length; i++)
				transforms.BoneTransforms[i] = input.ReadMatrix();
			return transforms;
		}
	}
}
