using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Melradex.ContentPipeline
{
	/// <summary>
	/// Placeholder geometry made of boxes. Source lines:
	///   texture FILE                         the texture of every mesh, relative to the source file
	///   box NAME PARENT cx cy cz sx sy sz [rx ry rz]
	///                                        a mesh and bone NAME under PARENT ('-' = root), centred
	///                                        on (cx,cy,cz) in model space, sizes along its bone's X, Y
	///                                        and Z, which are the model's axes turned rx, ry, rz degrees
	///                                        about X, then Y, then Z (none given: not turned)
	///   quad NAME PARENT cx cy cz sx sz      a one-sided box face in the bone's XZ plane, facing -Y,
	///                                        u along +X, v = 0 at +Z, its vertices centred on
	///                                        (cx,cy,cz) of its own space (menus draw a mesh part
	///                                        without its bone)
	/// A box's vertices are centred on its own origin; its bone carries the offset from the parent.
	/// </summary>
	[ContentImporter(".boxes", DisplayName = "Box Model - Melradex", DefaultProcessor = nameof(BoxModelProcessor))]
	public class BoxModelImporter : ContentImporter<NodeContent>
	{
		public override NodeContent Import(string filename, ContentImporterContext context)
		{
			var identity = new ContentIdentity(filename);
			var root = new NodeContent { Name = Path.GetFileNameWithoutExtension(filename), Identity = identity };
			var nodes = new Dictionary<string, NodeContent> { { "-", root } };
			string texture = null;

			foreach (SourceLine line in SourceLine.Read(filename))
			{
				if (line.Words[0] == "texture")
				{
					line.Expect(2);
					texture = Path.Combine(Path.GetDirectoryName(filename), line.Words[1]);
				}
				else if (line.Words[0] == "box" || line.Words[0] == "quad")
				{
					bool quad = line.Words[0] == "quad";
					if (quad || line.Words.Length != 12)
						line.Expect(quad ? 8 : 9);
					string name = line.Words[1], parent = line.Words[2];
					if (texture == null)
						throw line.Error("a texture line must come before the first box");
					if (!nodes.ContainsKey(parent))
						throw line.Error("unknown parent " + parent);
					if (nodes.ContainsKey(name))
						throw line.Error("duplicate name " + name);
					Vector3 centre = line.Vector3(3);
					Vector3 size = quad ? new Vector3(line.Float(6), 0, line.Float(7)) : line.Vector3(6);
					if (size.X <= 0 || (size.Y <= 0 && !quad) || size.Z <= 0)
						throw line.Error("sizes must be positive");
					Matrix rotation = Matrix.Identity;
					if (line.Words.Length == 12)
					{
						Vector3 r = line.Vector3(9) * MathHelper.Pi / 180;
						rotation = Matrix.CreateRotationX(r.X) * Matrix.CreateRotationY(r.Y) * Matrix.CreateRotationZ(r.Z);
					}

					var material = new BasicMaterialContent { Name = name };
					material.Texture = new ExternalReference<TextureContent>(texture, identity);
					MeshContent mesh = BuildBox(name, quad ? centre : Vector3.Zero, size, material, quad ? FacesQuad : FacesBox);
					mesh.Identity = identity;
					mesh.Transform = rotation * Matrix.CreateTranslation(quad ? Vector3.Zero : centre) * Matrix.Invert(nodes[parent].AbsoluteTransform);
					nodes[parent].Children.Add(mesh);
					nodes[name] = mesh;
				}
				else
					throw line.Error("unknown statement " + line.Words[0]);
			}
			return root;
		}

		/// <summary>Face numbers: 2 × axis + (0 for the + side, 1 for the - side); a quad is the -Y face.</summary>
		static readonly int[] FacesBox = { 0, 1, 2, 3, 4, 5 }, FacesQuad = { 3 };

		/// <summary>4 vertices per face (own normal) and 2 clockwise triangles per face.</summary>
		static MeshContent BuildBox(string name, Vector3 centre, Vector3 size, MaterialContent material, int[] faces)
		{
			MeshBuilder builder = MeshBuilder.StartMesh(name);
			int normalChannel = builder.CreateVertexChannel<Vector3>(VertexChannelNames.Normal());
			int uvChannel = builder.CreateVertexChannel<Vector2>(VertexChannelNames.TextureCoordinate(0));
			builder.SetMaterial(material);
			Vector3 half = size / 2;
			Vector3[] axes = { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
			Vector2[] uvs = { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
			int[] order = { 0, 2, 1, 0, 3, 2 };

			// MeshBuilder wants every position before the first triangle.
			var normals = new Vector3[6];
			var corners = new int[6, 4];
			foreach (int face in faces)
			{
				// u x v equals the outward normal, so corners in u,v order wind counter-clockwise
				// seen from outside; 'order' reverses them into XNA's clockwise front faces.
				int a = face / 2, sign = face % 2 == 0 ? 1 : -1;
				normals[face] = axes[a] * sign;
				Vector3 u = sign > 0 ? axes[(a + 1) % 3] : axes[(a + 2) % 3];
				Vector3 v = sign > 0 ? axes[(a + 2) % 3] : axes[(a + 1) % 3];
				for (int c = 0; c < 4; c++)
				{
					float du = (c == 1 || c == 2) ? 1 : -1, dv = c >= 2 ? 1 : -1;
					corners[face, c] = builder.CreatePosition(centre + (normals[face] + u * du + v * dv) * half);
				}
			}
			foreach (int face in faces)
				foreach (int c in order)
				{
					builder.SetVertexChannelData(normalChannel, normals[face]);
					builder.SetVertexChannelData(uvChannel, uvs[c]);
					builder.AddTriangleVertex(corners[face, c]);
				}
			return builder.FinishMesh();
		}
	}

	/// <summary>
	/// The stock model processor (textures kept as plain colour) that also tags every mesh with
	/// its BoundingBoxes.
	/// </summary>
	[ContentProcessor(DisplayName = "Box Model - Melradex")]
	public class BoxModelProcessor : ModelProcessor
	{
		public BoxModelProcessor()
		{
			TextureFormat = TextureProcessorOutputFormat.Color;
		}

		public override ModelContent Process(NodeContent input, ContentProcessorContext context)
		{
			ModelContent model = base.Process(input, context);
			foreach (ModelMeshContent mesh in model.Meshes)
				mesh.Tag = BoundingBoxesContent.Of(mesh.SourceMesh);
			return model;
		}
	}

	/// <summary>Pipeline side of MelradexDataTypes.BoundingBoxes.</summary>
	public class BoundingBoxesContent
	{
		/// <summary>Mesh-local box, before the mesh's bone transform.</summary>
		public BoundingBox BBoxOriginal;
		/// <summary>The same box in model space (through every parent bone).</summary>
		public BoundingBox BBoxTransformed;

		public static BoundingBoxesContent Of(MeshContent mesh)
		{
			BoundingBox original = BoundingBox.CreateFromPoints(mesh.Positions);
			Vector3[] corners = original.GetCorners();
			Matrix toModel = mesh.AbsoluteTransform;
			Vector3.Transform(corners, ref toModel, corners);
			return new BoundingBoxesContent { BBoxOriginal = original, BBoxTransformed = BoundingBox.CreateFromPoints(corners) };
		}
	}

	[ContentTypeWriter]
	public class BoundingBoxesWriter : ContentTypeWriter<BoundingBoxesContent>
	{
		protected override void Write(ContentWriter output, BoundingBoxesContent value)
		{
			output.Write(value.BBoxOriginal.Min);
			output.Write(value.BBoxOriginal.Max);
			output.Write(value.BBoxTransformed.Min);
			output.Write(value.BBoxTransformed.Max);
		}

		public override string GetRuntimeReader(TargetPlatform targetPlatform)
		{
			return "MelradexDataTypes.BoundingBoxesReader, Melradex";
		}

		public override string GetRuntimeType(TargetPlatform targetPlatform)
		{
			return "MelradexDataTypes.BoundingBoxes, Melradex";
		}
	}
}
