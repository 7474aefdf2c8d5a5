/*
 * Loads the built effects from the Content folder beside the test assembly, draws them into a 32
 * by 32 render target, and checks chosen pixels. WithDevice makes a HiDef device with culling off.
 * Render clears to white, runs one draw and reads the target back, and Near compares colours with
 * a small tolerance. Pixels are stored row by row, so pixels[y * Size + x] is column x of row y
 * counted from the top.
 */
using System;
using System.IO;
using System.Linq;
using Melradex.Racing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

/// <summary>
/// The effects built from Content/Effects/*.glfx (read from the test output's Content folder), drawn as the
/// game code draws them; a GLSL compile or link error would throw at the draw.
/// </summary>
[Collection("Graphics")]
public class EffectTests
{
	const int Size = 32;

	static void WithDevice(Action<GraphicsDevice, ContentManager> work)
	{
		using (var game = new Game())
		{
			// HiDef allows the 32-bit index buffers and the instanced draw used below.
			var gdm = new GraphicsDeviceManager(game) { GraphicsProfile = GraphicsProfile.HiDef };
			((IGraphicsDeviceManager)gdm).CreateDevice();
			// With culling off, triangles show whatever their winding.
			game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
			work(game.GraphicsDevice, new ContentManager(game.Services, Path.Combine(AppContext.BaseDirectory, "Content")));
		}
	}

	static Color[] Render(GraphicsDevice device, Action draw)
	{
		using (var target = new RenderTarget2D(device, Size, Size, false, SurfaceFormat.Color, DepthFormat.Depth24))
		{
			device.SetRenderTarget(target);
			device.Clear(Color.White);
			draw();
			// The target is unbound before its data is read back.
			device.SetRenderTarget(null);
			var pixels = new Color[Size * Size];
			target.GetData(pixels);
			return pixels;
		}
	}

	/// <summary>
	/// The four channel differences must sum to under 8, which leaves room for rounding in blending
	/// and filtering.
	/// </summary>
	static void Near(Color expected, Color actual) =>
		Assert.True(Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) + Math.Abs(expected.B - actual.B) + Math.Abs(expected.A - actual.A) < 8, expected + " != " + actual);

	/// <summary>
	/// The pixel function gets the linear index, so i % width is x and i / width is y.
	/// </summary>
	static Texture2D Filled(GraphicsDevice device, int width, Func<int, Color> pixel)
	{
		var texture = new Texture2D(device, width, width);
		texture.SetData(Enumerable.Range(0, width * width).Select(pixel).ToArray());
		return texture;
	}

	static void SetCamera(Effect effect)
	{
		// The camera sits at z = 2 looking at the origin, with a 2 by 2 orthographic box from
		// depth 1 to 3. So the z = 0 plane lies midway in depth, and x and y in -1..1 fill the
		// target.
		effect.Parameters["View"].SetValue(Matrix.CreateLookAt(Vector3.Backward * 2, Vector3.Zero, Vector3.Up));
		effect.Parameters["Projection"].SetValue(Matrix.CreateOrthographic(2, 2, 1, 3));
	}

	[Fact]
	public void CartoonTechniquesShadeTheTextureOrWriteNormalDepth_PlainAndInstanced()
	{
		WithDevice((device, content) =>
		{
			var effect = content.Load<Effect>("Effects/CartoonEffect");
			// The plain technique is expected first, so the default CurrentTechnique draws without
			// instancing.
			Assert.DoesNotContain("HWInstancing", effect.Techniques[0].Name);
			effect.Parameters["World"].SetValue(Matrix.Identity);
			SetCamera(effect);
			effect.Parameters["LightDirection"].SetValue(Vector3.Backward * 2);
			effect.Parameters["AmbientLight"].SetValue(new Vector3(0.5f));
			effect.Parameters["DiffuseLight"].SetValue(new Vector3(0.5f));
			effect.Parameters["TextureEnabled"].SetValue(true);
			effect.Parameters["Texture"].SetValue(Filled(device, 1, i => new Color(200, 100, 40)));
			// A quad on the lower half of the screen, which the instance matrix lifts to the upper half.
			var quad = new VertexBuffer(device, typeof(VertexPositionNormalTexture), 4, BufferUsage.None);
			// The quad covers y from -1 to 0, which is rows 16 to 31 of the target; lifted by +1
			// in y it covers rows 0 to 15.
			quad.SetData(new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 0), new Vector2(1, 0) }
				.Select(p => new VertexPositionNormalTexture(new Vector3(p, 0), Vector3.Backward, Vector2.Zero)).ToArray());
			var indices = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, 6, BufferUsage.None);
			indices.SetData(new[] { 0, 1, 2, 2, 1, 3 });
			// One instance matrix is laid out as four Vector4 elements with usage BlendWeight and
			// indices 0 to 3, 64 bytes per instance.
			var instances = new VertexBuffer(device, new VertexDeclaration(Enumerable.Range(0, 4).Select(i =>
				new VertexElement(i * 16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, i)).ToArray()), 1, BufferUsage.None);
			instances.SetData(new[] { Matrix.CreateTranslation(0, 1, 0) });
			// The index buffer is set once and serves both the indexed and the instanced draws.
			device.Indices = indices;
			foreach (string technique in new[] { "Toon", "Lambert", "NormalDepth" })
				foreach (bool instanced in new[] { false, true })
				{
					effect.CurrentTechnique = effect.Techniques[technique + (instanced ? "HWInstancing" : "")];
					Color[] pixels = Render(device, () =>
					{
						effect.CurrentTechnique.Passes[0].Apply();
						if (instanced)
						{
							device.SetVertexBuffers(new VertexBufferBinding(quad), new VertexBufferBinding(instances, 0, 1));
							// 4 vertices, 2 triangles from index 0, and 1 instance.
							device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2, 1);
						}
						else
						{
							device.SetVertexBuffer(quad);
							device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 2);
						}
					});
					// Toon and Lambert are expected to show the texture colour, with the light
					// facing the quad. NormalDepth is expected to give the normal (0,0,1) as
					// 128,128,255, and alpha 128 for a surface midway between the near and far
					// planes.
					Color lit = technique == "NormalDepth" ? new Color(128, 128, 255, 128) : new Color(200, 100, 40);
					// Row 24 lies in the plain quad and row 8 in the lifted one; the other row
					// must keep the white clear colour.
					Near(lit, pixels[(instanced ? 8 : 24) * Size + 16]);
					Near(Color.White, pixels[(instanced ? 24 : 8) * Size + 16]);
				}
		});
	}

	[Fact]
	public void EdgeDetectDarkensNormalAndDepthSteps()
	{
		WithDevice((device, content) =>
		{
			var effect = content.Load<Effect>("Effects/PostProcessEdgesEffect");
			// Normals change between the left and right halves, depth between the top and bottom halves.
			Texture2D normalDepth = Filled(device, Size, i => new Color(i % Size < 16 ? 128 : 255, 128, i % Size < 16 ? 255 : 128, i / Size < 16 ? 50 : 200));
			// In normalDepth, columns below 16 hold (128,128,255) and the rest (255,128,128); rows
			// below 16 hold alpha 50 and the rest 200.
			effect.Parameters["EdgeWidth"].SetValue(1f);
			effect.Parameters["ScreenResolution"].SetValue(new Vector2(Size, Size));
			effect.Parameters["NormalDepthTexture"].SetValue(normalDepth);
			effect.Parameters["NormalSensitivity"].SetValue(15f);
			effect.Parameters["DepthSensitivity"].SetValue(5f);
			effect.Parameters["DepthThreshold"].SetValue(0.1f);
			effect.CurrentTechnique = effect.Techniques["EdgeDetect"];
			var spriteBatch = new SpriteBatch(device);
			Color[] pixels = Render(device, () =>
			{
				// SpriteBatch draws the texture at full size over the whole target with the edge
				// effect applied.
				spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, effect);
				spriteBatch.Draw(normalDepth, Vector2.Zero, Color.White);
				spriteBatch.End();
			});
			// (4,4) lies inside a flat region and stays white; (16,4) sits on the normal step and
			// (4,16) on the depth step, so both go dark.
			Near(Color.White, pixels[4 * Size + 4]);
			Near(Color.Black, pixels[4 * Size + 16]);
			Near(Color.Black, pixels[16 * Size + 4]);
		});
	}

	[Fact]
	public void FlagWaveMovesTheClothWithWaveRatio()
	{
		WithDevice((device, content) =>
		{
			var effect = content.Load<Effect>("Effects/FlagWave");
			// The flag grid as FlagAnimated builds it, coarser: x and y from -10 to 9.8, facing Forward.
			const int n = 34;
			var grid = new VertexBuffer(device, typeof(VertexPositionNormalTexture), n * n, BufferUsage.None);
			// Vertex i takes x from i / n and y from i % n: i / n = 33 gives 33 * 19.8 / 33 - 10 =
			// 9.8, and 0 gives -10. Texture coordinates run from 0 to 1.
			grid.SetData(Enumerable.Range(0, n * n).Select(i => new VertexPositionNormalTexture(
				new Vector3(i / n * 19.8f / (n - 1) - 10, i % n * 19.8f / (n - 1) - 10, 0), Vector3.Forward, new Vector2(i / n, i % n) / (n - 1))).ToArray());
			var indices = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, (n - 1) * (n - 1) * 6, BufferUsage.None);
			// Cell c has corner v = row * n + column and is split into triangles (v, v+n, v+1) and
			// (v+1, v+n, v+n+1).
			indices.SetData(Enumerable.Range(0, (n - 1) * (n - 1)).SelectMany(c => { int v = c / (n - 1) * n + c % (n - 1); return new[] { v, v + n, v + 1, v + 1, v + n, v + n + 1 }; }).ToArray());
			Vector3 flagCenter = Vector3.Forward * 21 / 2 + Vector3.Right * 3;
			effect.Parameters["FlagLength"].SetValue(19.8f);
			// The camera at the origin looks toward the flag centre with x halved, while World
			// places the flag at 1.1 times that centre.
			effect.Parameters["View"].SetValue(Matrix.CreateLookAt(Vector3.Zero, flagCenter * new Vector3(0.5f, 1.0f, 1.0f), Vector3.Up));
			effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1, 1, 50.0f));
			effect.Parameters["World"].SetValue(Matrix.CreateTranslation(flagCenter * 1.1f));
			effect.Parameters["LightDirection"].SetValue(Vector3.Forward);
			effect.Parameters["Texture"].SetValue(Filled(device, 1, i => Color.Red));
			Func<float, Color[]> draw = ratio => Render(device, () =>
			{
				effect.Parameters["WaveRatio"].SetValue(ratio);
				effect.CurrentTechnique.Passes[0].Apply();
				device.SetVertexBuffer(grid);
				device.Indices = indices;
				device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, (n - 1) * (n - 1) * 2);
			});
			// The same setup is drawn at WaveRatio 0 and 0.25: the centre must be red, and the two
			// images must differ somewhere.
			Color[] still = draw(0), moved = draw(0.25f);
			Assert.True(still[16 * Size + 16].R > 100 && still[16 * Size + 16].G < 20, "cloth lit red at the centre");
			Assert.NotEqual(still, moved);
		});
	}

	[Fact]
	public void SkidmarkDrawsItsColourWithTheVertexAlpha()
	{
		WithDevice((device, content) =>
		{
			var effect = content.Load<Effect>("Effects/Skidmark");
			effect.Parameters["DepthFactor"].SetValue(0.0002f);
			effect.Parameters["Color"].SetValue(new Vector3(0.2f, 0.4f, 0.6f));
			SetCamera(effect);
			// AlphaBlend is set before Render, so it holds for the draw inside it.
			device.BlendState = BlendState.AlphaBlend;
			Color[] pixels = Render(device, () =>
			{
				effect.CurrentTechnique.Passes[0].Apply();
				// The first triangle covers the upper half with alpha 1; the second covers a strip
				// along the bottom, y from -1 to -0.1, with alpha 0.5.
				device.DrawUserPrimitives(PrimitiveType.TriangleList, new[] {
					new Skidmarks.VertexSkid(new Vector3(-1, 0, 0), 1), new Skidmarks.VertexSkid(new Vector3(3, 0, 0), 1), new Skidmarks.VertexSkid(new Vector3(-1, 4, 0), 1),
					new Skidmarks.VertexSkid(new Vector3(-1, -1, 0), 0.5f), new Skidmarks.VertexSkid(new Vector3(3, -1, 0), 0.5f), new Skidmarks.VertexSkid(new Vector3(-1, -0.1f, 0), 0.5f) }, 0, 2);
			});
			// Row 8, column 8 lies in the opaque triangle, so the colour comes out exact.
			Near(new Color(0.2f, 0.4f, 0.6f), pixels[8 * Size + 8]);
			// Half alpha over white at column 2, row 30: 0.2 * 0.5 + 0.5 = 0.6, 0.4 * 0.5 + 0.5 =
			// 0.7, 0.6 * 0.5 + 0.5 = 0.8.
			Near(new Color(0.6f, 0.7f, 0.8f), pixels[30 * Size + 2]);
		});
	}
}
