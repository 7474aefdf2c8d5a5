using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing
{
	/// <summary>
	/// The speed gauge of the racing HUD: a dial with ticks (the top fifth in red) and a needle
	/// sweeping 270 degrees clockwise as Value goes from 0 to 1. Built from generated flat geometry
	/// and drawn with the toon effect into its own targets, one per pass, like CounterTower.
	/// </summary>
	public class Tachometer
	{
		public static Tachometer Instance { get; private set; }

		/// <summary>Speed as a ratio of the maximum speed; set each frame.</summary>
		public float Value { get; set; }
		public RenderTarget2D RenderScene { get; private set; }
		public RenderTarget2D RenderNormalDepth { get; private set; }

		const int TickCount = 21, RedTicksFrom = 17, CircleSegments = 64;
		static readonly float StartAngle = MathHelper.ToRadians(225), SweepAngle = MathHelper.ToRadians(270);
		static readonly Vector3 FaceColor = new Vector3(0.15f), TickColor = Vector3.One, RedColor = new Vector3(0.9f, 0.1f, 0.05f);

		readonly Effect effect;
		readonly Matrix view, proj;
		readonly VertexBuffer vertexBuffer;
		readonly IndexBuffer indexBuffer;

		/// <summary>A run of triangles in the index buffer.</summary>
		struct Part
		{
			public int StartIndex, PrimitiveCount;
		}
		readonly Part face, ticks, redTicks, needle, hub;

		public static void LoadContent(Effect effect)
		{
			Instance = new Tachometer(effect);
		}

		Tachometer(Effect effect)
		{
			this.effect = effect;
			RenderNormalDepth = Drawing3D_V2.NewRenderTarget(512, 512);
			RenderScene = Drawing3D_V2.NewRenderTarget(512, 512);
			view = Matrix.CreateLookAt(Vector3.Backward * 3f, Vector3.Zero, Vector3.Up);
			proj = Matrix.CreateOrthographic(2.2f, 2.2f, 0.1f, 10f);

			List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
			List<int> indices = new List<int>();
			face = AddDisc(vertices, indices, 1f, 0f);
			ticks = AddTicks(vertices, indices, 0, RedTicksFrom);
			redTicks = AddTicks(vertices, indices, RedTicksFrom, TickCount);
			// Along +X; the draw turns it to the value's angle.
			needle = AddQuad(vertices, indices, new Vector2(-0.15f, 0f), new Vector2(0.85f, 0f), 0.035f, 0.01f, 0.03f);
			hub = AddDisc(vertices, indices, 0.1f, 0.05f);

			GraphicsDevice device = MelradexGame.Draw2D.Device;
			vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertices.Count, BufferUsage.WriteOnly);
			vertexBuffer.SetData(vertices.ToArray());
			indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, indices.Count, BufferUsage.WriteOnly);
			indexBuffer.SetData(indices.ToArray());
		}

		/// <summary>Angle from +X, counter-clockwise, of the dial at a value 0..1.</summary>
		static float AngleOf(float value)
		{
			return StartAngle - SweepAngle * value;
		}

		static Part AddDisc(List<VertexPositionNormalTexture> vertices, List<int> indices, float radius, float z)
		{
			Part part = new Part { StartIndex = indices.Count, PrimitiveCount = CircleSegments };
			int center = vertices.Count;
			vertices.Add(new VertexPositionNormalTexture(new Vector3(0, 0, z), Vector3.Backward, Vector2.Zero));
			for (int i = 0; i < CircleSegments; i++)
			{
				float a = MathHelper.TwoPi * i / CircleSegments;
				vertices.Add(new VertexPositionNormalTexture(new Vector3((float)Math.Cos(a) * radius, (float)Math.Sin(a) * radius, z), Vector3.Backward, Vector2.Zero));
				indices.Add(center);
				indices.Add(center + 1 + i);
				indices.Add(center + 1 + (i + 1) % CircleSegments);
			}
			return part;
		}

		/// <summary>Ticks from index first to last - 1; every other tick is longer.</summary>
		static Part AddTicks(List<VertexPositionNormalTexture> vertices, List<int> indices, int first, int last)
		{
			Part part = new Part { StartIndex = indices.Count, PrimitiveCount = 2 * (last - first) };
			for (int i = first; i < last; i++)
			{
				float a = AngleOf(i / (float)(TickCount - 1));
				Vector2 direction = new Vector2((float)Math.Cos(a), (float)Math.Sin(a));
				AddQuad(vertices, indices, direction * (i % 2 == 0 ? 0.7f : 0.8f), direction * 0.92f, 0.025f, 0.025f, 0.01f);
			}
			return part;
		}

		/// <summary>A quad from a to b, halfWidthA wide at a and halfWidthB at b.</summary>
		static Part AddQuad(List<VertexPositionNormalTexture> vertices, List<int> indices, Vector2 a, Vector2 b, float halfWidthA, float halfWidthB, float z)
		{
			Part part = new Part { StartIndex = indices.Count, PrimitiveCount = 2 };
			Vector2 side = Vector2.Normalize(b - a);
			side = new Vector2(-side.Y, side.X);
			int first = vertices.Count;
			foreach (Vector2 p in new[] { a - side * halfWidthA, a + side * halfWidthA, b + side * halfWidthB, b - side * halfWidthB })
				vertices.Add(new VertexPositionNormalTexture(new Vector3(p, z), Vector3.Backward, Vector2.Zero));
			indices.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
			return part;
		}

		/// <summary>
		/// Draws the gauge into RenderScene (colour pass) or RenderNormalDepth, which stays the
		/// render target afterwards. The effect's texture and lights are given back as they were.
		/// </summary>
		public void Render(bool isColorPass, string techniqueName)
		{
			GraphicsDevice device = MelradexGame.Draw2D.Device;
			device.SetRenderTarget(isColorPass ? RenderScene : RenderNormalDepth);
			device.RasterizerState = RasterizerState.CullNone;
			device.BlendState = BlendState.Opaque;
			device.DepthStencilState = DepthStencilState.Default;
			device.Clear(Color.Transparent);

			Texture2D texture = effect.Parameters["Texture"].GetValueTexture2D();
			Vector3 ambient = effect.Parameters["AmbientLight"].GetValueVector3();
			Vector3 diffuse = effect.Parameters["DiffuseLight"].GetValueVector3();
			effect.CurrentTechnique = effect.Techniques[techniqueName];
			effect.Parameters["View"].SetValue(view);
			effect.Parameters["Projection"].SetValue(proj);
			effect.Parameters["LightDirection"].SetValue(Vector3.Backward);
			effect.Parameters["Texture"].SetValue(MelradexGame.Draw2D.BlankTex);
			device.SetVertexBuffer(vertexBuffer);
			device.Indices = indexBuffer;

			DrawPart(face, Matrix.Identity, FaceColor);
			DrawPart(ticks, Matrix.Identity, TickColor);
			DrawPart(redTicks, Matrix.Identity, RedColor);
			DrawPart(needle, Matrix.CreateRotationZ(AngleOf(Utils.clampRatio(Value))), RedColor);
			DrawPart(hub, Matrix.Identity, TickColor);

			effect.Parameters["Texture"].SetValue(texture);
			effect.Parameters["AmbientLight"].SetValue(ambient);
			effect.Parameters["DiffuseLight"].SetValue(diffuse);
		}

		void DrawPart(Part part, Matrix world, Vector3 color)
		{
			effect.Parameters["World"].SetValue(world);
			effect.Parameters["AmbientLight"].SetValue(color * 0.6f);
			effect.Parameters["DiffuseLight"].SetValue(color * 0.4f);
			effect.CurrentTechnique.Passes[0].Apply();
			MelradexGame.Draw2D.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, part.StartIndex, part.PrimitiveCount);
		}
	}
}
