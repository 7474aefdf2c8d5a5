using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex
{
	/// <summary>
	/// One instance of a shared Model with its own bone animation: rotations are kept per instance
	/// (the Model's bones are never changed) and transforms holds the resulting bone transforms,
	/// recomputed at each change.
	/// </summary>
	public class ModelInstance
	{
		protected Model model;
		/// <summary>
		/// Absolute bone transforms relative to the model root: the root's own transform is left out,
		/// since each instance is placed by its own world matrix.
		/// </summary>
		protected Matrix[] transforms;

		Matrix[] bindTransforms;
		Vector3[] rotations;

		public ModelInstance(Model model)
		{
			ResetModel(model);
		}

		/// <summary>
		/// Takes the model's current bone transforms as the rest pose and clears every rotation.
		/// </summary>
		public void ResetModel(Model model)
		{
			this.model = model;
			bindTransforms = new Matrix[model.Bones.Count];
			model.CopyBoneTransformsTo(bindTransforms);
			rotations = new Vector3[model.Bones.Count];
			transforms = new Matrix[model.Bones.Count];
			UpdateTransforms();
		}

		public int FindBoneIndex(string boneName)
		{
			return model.Bones[boneName].Index;
		}

		/// <summary>
		/// Adds angles (radians, about the bone's own X, Y and Z axes) to the bone's rotation.
		/// </summary>
		protected void AddRotation(int boneIndex, Vector3 rotation)
		{
			Vector3 r = rotations[boneIndex] + rotation;
			rotations[boneIndex] = new Vector3(MathHelper.WrapAngle(r.X), MathHelper.WrapAngle(r.Y), MathHelper.WrapAngle(r.Z));
			UpdateTransforms();
		}

		protected void SetRotationZ(int boneIndex, float angle)
		{
			rotations[boneIndex].Z = angle;
			UpdateTransforms();
		}

		/// <summary>
		/// A bone's local transform is its rest transform turned about X, then Y, then Z (so a wheel
		/// spins about its axle before it steers). Bones come parents first.
		/// </summary>
		void UpdateTransforms()
		{
			for (int i = 0; i < transforms.Length; i++)
			{
				ModelBone parent = model.Bones[i].Parent;
				if (parent == null)
				{
					transforms[i] = Matrix.Identity;
					continue;
				}
				Vector3 r = rotations[i];
				Matrix local = r == Vector3.Zero ? bindTransforms[i] :
					Matrix.CreateRotationX(r.X) * Matrix.CreateRotationY(r.Y) * Matrix.CreateRotationZ(r.Z) * bindTransforms[i];
				transforms[i] = local * transforms[parent.Index];
			}
		}
	}
}
