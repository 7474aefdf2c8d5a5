/*
 * Draws a waving flag by rendering a textured grid mesh through the FlagWave effect into an
 * off-screen target. That target is then shown in 2D while a timed show/hide transition is above
 * zero. The mesh, index buffer and effect are static: the first instance builds them and sets the
 * camera and projection. Every later instance reuses them, including the aspect ratio taken from
 * the first instance's Width and Height. Render feeds the current texture and wave ratio each time
 * it runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing
{
	/// <summary>
	/// Flag unrolling based on coming closer / stay stable mode / going away.
	/// Update () an the Draw2D(centerPos) are running on different intervals
	/// </summary>
	public class FlagAnimated : PreRenderTarget
	{
		static private VertexBuffer vertices = null;
		static private IndexBuffer indices;
		static private Effect effect = null;

		static private int primitiveCount = -1;

		private RatioAutoUpdate waveRatio;

		private Texture2D flagTex;

		private ObjDrawUpdateWithTransitionAutoHide Transition;


		/// <summary>
		/// Rendering continues while the flag is shown and also while the transition is still above
		/// 0, so the flag can fade out. Setting this also shows or hides the transition.
		/// </summary>
		public override bool RenderThisFrame { get { return Transition.Shown || Transition.Transition > 0; } set { base.RenderThisFrame = value; Transition.Shown = value; } }

		/// <summary>
		/// This is overridable so a subclass can supply a different texture to Render.
		/// </summary>
		protected virtual Texture2D FlagTex { get { return flagTex; } }


		public FlagAnimated(Texture2D flagTex, double lifetime, int Width, int Height) : base(Width, Height)
		{
			Transition = new ObjDrawUpdateWithTransitionAutoHide(0.25f, lifetime, false, true, false);
			waveRatio = new RatioAutoUpdate(1f);
			this.flagTex = flagTex;

			if (vertices == null)
			{
                int resolution = 100;

				VertexPositionNormalTexture[] verticesTemp = new VertexPositionNormalTexture[resolution * resolution];
				int vertexCount = 0;
				int index = 0;
				
				vertices = new VertexBuffer(MelradexGame.Draw2D.Device, typeof(VertexPositionNormalTexture), resolution * resolution, BufferUsage.None);
				// 58806 = 99 * 99 grid cells times 6 indices, with two triangles per cell, which
				// gives a primitiveCount of 19602.
				indices = new IndexBuffer(MelradexGame.Draw2D.Device, IndexElementSize.ThirtyTwoBits, 58806, BufferUsage.None);
				int[] indicesTemp = new int[indices.IndexCount];
				primitiveCount = indices.IndexCount / 3;
				

				for (int x = 0; x < resolution; x++)
				{
					for (int y = 0; y < resolution; y++)
					{
						// The vertex index is x * 100 + y. Positions span -10 to 9.8 on X and Y,
						// and UVs span 0 to 1.
						verticesTemp[vertexCount++] = new VertexPositionNormalTexture(new Vector3(x-resolution/2, y-resolution/2, 0)/5, Vector3.Forward, new Vector2(x / (float)(resolution - 1), y / (float)(resolution - 1)));
						
						if (x > 0 && y > 0)
						{
							// At grid point (x, y), the cell uses vertices (x, y), (x-1, y), (x-1,
							// y-1) and (x, y-1), split into two triangles that share the diagonal.
							indicesTemp[index++] = vertexCount - 1;
							indicesTemp[index++] = vertexCount - 1 - resolution;
							indicesTemp[index++] = vertexCount - 1 - resolution - 1;

							indicesTemp[index++] = vertexCount - 1;
							indicesTemp[index++] = vertexCount - 1 - 1;
							indicesTemp[index++] = vertexCount - 1 - resolution - 1;
						}
					}
				}

				indices.SetData(indicesTemp);
				vertices.SetData(verticesTemp);

				effect = MelradexGame.ContentManager.Load<Effect>("Effects/FlagWave");
				// The grid length along X is (49 - (-50)) / 5 = 19.8.
				effect.Parameters["FlagLength"].SetValue(verticesTemp[verticesTemp.Length - 1].Position.X - verticesTemp[0].Position.X);

				Vector3 flagCenter = Vector3.Forward * 21 / 2 + Vector3.Right * 3;

				effect.Parameters["View"].SetValue(Matrix.CreateLookAt(Vector3.Zero, flagCenter * new Vector3(0.5f, 1.0f, 1.0f), Vector3.Up));
				effect.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, Width / (float)Height, 1, 50.0f));
				effect.Parameters["World"].SetValue(Matrix.CreateTranslation(flagCenter * 1.1f));

				effect.Parameters["LightDirection"].SetValue(Vector3.Forward);
			}
		}

		public void Draw2D(Vector2 centerPos)
		{
			if (Transition.Transition > 0)
				Draw2D(centerPos, Transition.Transition);
		}

		/// <summary>
		/// Render the flag animation to the texture (taken out for readability)
		/// </summary>
		protected override void Render()
		{
			// Culling is turned off so both faces of the waving sheet show; the last line restores
			// counter-clockwise culling.
			MelradexGame.Draw2D.Device.RasterizerState = RasterizerState.CullNone;
			MelradexGame.Draw2D.Device.BlendState = BlendState.Opaque;
			MelradexGame.Draw2D.Device.Clear(Color.Transparent);


			effect.Parameters["Texture"].SetValue(FlagTex);
			effect.Parameters["WaveRatio"].SetValue(waveRatio.Ratio);

			MelradexGame.Draw2D.Device.SetVertexBuffer(vertices);
			MelradexGame.Draw2D.Device.Indices = indices;

			effect.CurrentTechnique.Passes[0].Apply();

			MelradexGame.Draw2D.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertices.VertexCount, 0, primitiveCount);

			MelradexGame.Draw2D.Device.RasterizerState = RasterizerState.CullCounterClockwise;
		}

		public void Reset()
		{
			RenderThisFrame = false;
			Transition.ForceResetWithoutTransition(false);
		}
	}
}
