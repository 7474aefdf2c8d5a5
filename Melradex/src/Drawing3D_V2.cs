using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelradexDataTypes;

namespace Melradex
{
	/// <summary>
	/// Model and effect helpers. The View and Projection used are those of MelradexGame's camera.
	/// </summary>
	public static class Drawing3D_V2
	{
		static GraphicsDevice Device { get { return MelradexGame.Draw2D.Device; } }

		/// <summary>
		/// Gives every part of the model (as loaded, with BasicEffects) its own clone of the effect,
		/// carrying over the part's texture and texture flag.
		/// </summary>
		public static void ChangeEffectUsedByModel(Model model, Effect effect)
		{
			foreach (ModelMesh mesh in model.Meshes)
				foreach (ModelMeshPart part in mesh.MeshParts)
				{
					BasicEffect basic = (BasicEffect)part.Effect;
					Effect clone = effect.Clone();
					clone.Parameters["Texture"].SetValue(basic.Texture);
					clone.Parameters["TextureEnabled"].SetValue(basic.TextureEnabled);
					part.Effect = clone;
				}
		}

		public static Model LoadModelWithEffect(string assetName, Effect effect)
		{
			Model model = MelradexGame.ContentManager.Load<Model>(assetName);
			ChangeEffectUsedByModel(model, effect);
			return model;
		}

		public static BasicEffect NewDefaultEffect
		{
			get { return new BasicEffect(Device); }
		}

		/// <summary>
		/// A colour target with a depth buffer, keeping its contents when another target is set.
		/// </summary>
		public static RenderTarget2D NewRenderTarget(int width, int height)
		{
			return new RenderTarget2D(Device, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
		}

		/// <summary>
		/// Draws every part of the mesh with the given effect as it is set (texture included).
		/// </summary>
		public static void DrawModelMesh_CustomEffect(Effect effect, ModelMesh mesh, Matrix world, string techniqueName)
		{
			foreach (ModelMeshPart part in mesh.MeshParts)
				DrawPart(effect, part, world, techniqueName);
		}

		/// <summary>
		/// Draws every part of the mesh with the part's own effect.
		/// </summary>
		public static void DrawModelMesh_NormalEffect(ModelMesh mesh, Matrix world, string techniqueName)
		{
			foreach (ModelMeshPart part in mesh.MeshParts)
				DrawPart(part.Effect, part, world, techniqueName);
		}

		static void DrawPart(Effect effect, ModelMeshPart part, Matrix world, string techniqueName)
		{
			effect.CurrentTechnique = effect.Techniques[techniqueName];
			effect.Parameters["World"].SetValue(world);
			effect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
			effect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);
			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				DrawModelMeshPart_EffectAlreadyApplied(part);
			}
		}

		/// <summary>
		/// Draws the part's triangles with whatever effect pass was applied last.
		/// </summary>
		public static void DrawModelMeshPart_EffectAlreadyApplied(ModelMeshPart part)
		{
			Device.SetVertexBuffer(part.VertexBuffer);
			Device.Indices = part.IndexBuffer;
			Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, part.StartIndex, part.PrimitiveCount);
		}

		/// <summary>
		/// A car's collision box: a mesh's BoundingBoxes.BBoxOriginal (mesh-local) scaled about its
		/// centre, with the mesh's bone transform that takes it into car space (where -Z is forward,
		/// +X right and +Y up).
		/// </summary>
		public class BoundingBoxTransformable
		{
			public readonly BoundingBox OriginalBox;
			public readonly Matrix OriginalTransform;
			/// <summary>Box centre in car space.</summary>
			public readonly Vector3 CenterWithOriginalTransform;
			/// <summary>
			/// The bottom rectangle in car space, in loop order: [1]-&gt;[2] runs along the car's length
			/// and [1]-&gt;[0] across its width (towards +X).
			/// </summary>
			public readonly Vector3[] BottomBoxVertices;
			/// <summary>
			/// The same rectangle at mid height: the corners tested against other cars; [i + 2] is
			/// opposite [i].
			/// </summary>
			public readonly Vector3[] CollidingCornerVertices;
			/// <summary>
			/// The box cut in four vertical quarters, in mesh-local space like OriginalBox: front left,
			/// front right, rear left, rear right.
			/// </summary>
			public readonly BoundingBox[] BoxesForCornersAlongZ;

			public BoundingBoxTransformable(ModelMesh mesh, Vector3 scale)
			{
				BoundingBox box = ((BoundingBoxes)mesh.Tag).BBoxOriginal;
				Vector3 center = (box.Min + box.Max) / 2f, halfSize = (box.Max - box.Min) / 2f * scale;
				OriginalBox = new BoundingBox(center - halfSize, center + halfSize);
				OriginalTransform = mesh.ParentBone.Transform;
				CenterWithOriginalTransform = Vector3.Transform(center, OriginalTransform);

				BoundingBox carBox = Utils.BoundingBoxTransformed(OriginalBox, OriginalTransform);
				Vector3 min = carBox.Min, max = carBox.Max, mid = (min + max) / 2f;
				BottomBoxVertices = RectangleCorners(min, max, min.Y);
				CollidingCornerVertices = RectangleCorners(min, max, mid.Y);

				Matrix toLocal = Matrix.Invert(OriginalTransform);
				BoxesForCornersAlongZ = new BoundingBox[4];
				for (int i = 0; i < 4; i++)
				{
					bool front = i < 2, left = i % 2 == 0;
					BoundingBox quarter = new BoundingBox(
						new Vector3(left ? min.X : mid.X, min.Y, front ? min.Z : mid.Z),
						new Vector3(left ? mid.X : max.X, max.Y, front ? mid.Z : max.Z));
					BoxesForCornersAlongZ[i] = Utils.BoundingBoxTransformed(quarter, toLocal);
				}
			}

			static Vector3[] RectangleCorners(Vector3 min, Vector3 max, float y)
			{
				return new Vector3[]
				{
					new Vector3(max.X, y, max.Z),
					new Vector3(min.X, y, max.Z),
					new Vector3(min.X, y, min.Z),
					new Vector3(max.X, y, min.Z),
				};
			}
		}
	}
}
