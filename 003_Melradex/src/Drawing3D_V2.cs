using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex
{
	public static class Drawing3D_V2
	{
		public static void ChangeEffectUsedByModel(Model model, Effect effect) { throw new NotImplementedException(); }
		public static void DrawModelMesh_CustomEffect(Effect effect, ModelMesh mesh, Matrix world, string techniqueName) { throw new NotImplementedException(); }
		public static void DrawModelMesh_NormalEffect(ModelMesh mesh, Matrix world, string techniqueName) { throw new NotImplementedException(); }
		public static void DrawModelMeshPart_EffectAlreadyApplied(ModelMeshPart part) { throw new NotImplementedException(); }
		public static Model LoadModelWithEffect(string assetName, Effect effect) { throw new NotImplementedException(); }
		public static BasicEffect NewDefaultEffect { get; set; }
		public static RenderTarget2D NewRenderTarget(int width, int height) { throw new NotImplementedException(); }
		public class BoundingBoxTransformable
		{
			public BoundingBoxTransformable(ModelMesh mesh, Vector3 scale) { }
			public Vector3[] BottomBoxVertices { get; set; }
			public BoundingBox[] BoxesForCornersAlongZ { get; set; }
			public Vector3 CenterWithOriginalTransform { get; set; }
			public Vector3[] CollidingCornerVertices { get; set; }
			public BoundingBox OriginalBox { get; set; }
			public Matrix OriginalTransform { get; set; }
		}
	}
}
