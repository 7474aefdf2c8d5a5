/*
 * Renders a tower display into offscreen targets. It draws the 3D tower model, the current and
 * total lap counts, and a column of ranks beside the driver numbers of the cars holding them, with
 * the player's entries lit red. LoadContent stores the shared effect and then builds the single
 * instance, whose constructor needs that effect. Callers set LapCount, PlayerRank and
 * SortedIndexes before Draw, which runs once per pass, color or normal/depth, and puts the
 * effect's light parameters back as it found them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Melradex.Racing {
	public class CounterTower {
		private const int maxItemsForModel = 22;
		public static CounterTower Instance;

		private static Effect effect;
		private ModelMesh meshTower;
		private MeshInstance[] digitsArial, digitsPixel;
		private RenderTarget2D targetNormalDepth, targetScene;
		public readonly Texture2D Background;
		private readonly Matrix view, proj;
		private static readonly Matrix rotMat = Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateRotationY(-0.23561947f);
		/// <summary>
		/// Capped at 22 rows, the number of slots the model lays out.
		/// </summary>
		private readonly int maxItems = Math.Min(GameSpecifics.Data.CarCountMax, maxItemsForModel);

		public static void LoadContent(Effect effectToUse) {
			effect = effectToUse;
			Instance = new CounterTower();
		}
		public RenderTarget2D TargetNormalDepth { get { return targetNormalDepth; } }
		public RenderTarget2D TargetScene { get { return targetScene; } }

		public CounterTower() {
			Model model = MelradexGame.ContentManager.Load<Model>("Models/Environment/tower");
			Drawing3D_V2.ChangeEffectUsedByModel(model, effect);
			Background = MelradexGame.ContentManager.Load<Texture2D>("Textures/towerBG");
			this.meshTower = model.Meshes["TOWER"];
			this.digitsArial = new MeshInstance[10];
			this.digitsPixel = new MeshInstance[10];
			for(int i = 0; i < 10; i++) {
				// Digit meshes A0-A9 and P0-P9, each with room for four instances per displayed
				// row.
				this.digitsArial[i] = new MeshInstance(model.Meshes["A"+i.ToString("0")], maxItems * 4);
				this.digitsPixel[i] = new MeshInstance(model.Meshes["P"+i.ToString("0")], maxItems * 4);
			}
			this.targetNormalDepth = Drawing3D_V2.NewRenderTarget(600, 2160);
			this.targetScene = Drawing3D_V2.NewRenderTarget(this.targetNormalDepth.Width, this.targetNormalDepth.Height);
			// The aspect ratio follows the 600 by 2160 target. The camera sits 2.5 units along
			// Vector3.Backward, with near and far planes at 1 and 10.
			this.proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), (float)this.targetScene.Width / this.targetScene.Height, 1, 10);
			this.view = Matrix.CreateLookAt(Vector3.Backward * 2.5f, Vector3.Zero, Vector3.Up);
			VertexPositionNormalTexture[] towerVertices = new VertexPositionNormalTexture[this.meshTower.MeshParts[0].NumVertices];
			this.meshTower.MeshParts[0].VertexBuffer.GetData(towerVertices);
			// Holds car indices in rank order; Draw reads slot rank - 1 for each displayed rank.
			this.SortedIndexes = new int[Car.Items.Count];
		}

		public void Draw(bool isColorPass, string techniqueTower, string techniqueDigits) {
			if(isColorPass) {
				MelradexGame.Draw2D.Device.SetRenderTarget(this.TargetScene);
			}
			else {
				MelradexGame.Draw2D.Device.SetRenderTarget(this.TargetNormalDepth);
			}
			MelradexGame.Draw2D.Device.RasterizerState = RasterizerState.CullCounterClockwise;
			MelradexGame.Draw2D.Device.BlendState = BlendState.NonPremultiplied;
			MelradexGame.Draw2D.Device.DepthStencilState = DepthStencilState.Default;
			MelradexGame.Draw2D.Device.Clear(Color.Transparent);
			effect.CurrentTechnique = effect.Techniques[techniqueTower];
			effect.Parameters["View"].SetValue(view);
			effect.Parameters["Projection"].SetValue(proj);
			// Saved here and restored at the end, so other draws using the shared effect keep
			// their light direction.
			Vector3 lightDirOriginal = effect.Parameters["LightDirection"].GetValueVector3();
			Vector3 lightDir = Vector3.Backward * 1;
			effect.Parameters["LightDirection"].SetValue(lightDir);
			DrawMesh(meshTower, rotMat);
			Matrix rot = Matrix.CreateRotationY(-0.23561947f);
			Matrix scaleArial = Matrix.CreateScale(1.85f);
			Matrix scalePixel = Matrix.CreateScale(1.4f);
			float tZ = -0.124f;
			float tX = -0.585f;
			float tSep = 0.044f;
			int totalLapCount = RaceLogic.Instance.LapCount;
			// The ones digit is always drawn and the tens digit only from 10 on. The total lap
			// count uses the same digit meshes at scale 1.4.
			this.DrawMesh(this.digitsArial[this.lapCount % 10].mesh, scaleArial * rot * Matrix.CreateTranslation(rotMat.Left * 0.06f + rotMat.Forward * -0.745f + rotMat.Up * -0.218f));
			if(this.lapCount >= 10) {
				this.DrawMesh(this.digitsArial[this.lapCount / 10].mesh, scaleArial * rot * Matrix.CreateTranslation(rotMat.Left * 0.125f + rotMat.Forward * -0.745f + rotMat.Up * -0.218f));
			}
			this.DrawMesh(this.digitsArial[totalLapCount % 10].mesh, scalePixel * rot * Matrix.CreateTranslation(rotMat.Left * -0.13f + rotMat.Forward * -0.745f + rotMat.Up * -0.218f));
			if(totalLapCount >= 10) {
				this.DrawMesh(this.digitsArial[totalLapCount / 10].mesh, scalePixel * rot * Matrix.CreateTranslation(rotMat.Left * -0.07f + rotMat.Forward * -0.745f + rotMat.Up * -0.218f));
			}
			foreach(MeshInstance meshInstance in this.digitsArial) {
				meshInstance.StartFrame();
			}
			foreach(MeshInstance meshInstance in this.digitsPixel) {
				meshInstance.StartFrame();
			}
			// The first displayed rank sits ten above the player but no later than the last full
			// window. With 30 cars and 22 rows, playerRank 15 gives 5 (ranks 5 to 26) and
			// playerRank 25 gives 9 (ranks 9 to 30).
			int carRankTop = Math.Min(Car.Items.Count - this.maxItems + 1, Math.Max(1, this.playerRank - 10));
			Vector3 ambient = effect.Parameters["AmbientLight"].GetValueVector3();
			Vector3 diffuse = effect.Parameters["DiffuseLight"].GetValueVector3();
			Vector3 ambientBigScreen = new Vector3(0, 150, 255) * 0.2f;
			for(int i = 1; i <= this.maxItems; i++) {
				int rank = carRankTop - 1 + i;
				// Each row sits 0.07 further along rotMat.Forward.
				Matrix trMat = Matrix.CreateTranslation(rotMat.Left * (tSep - 0.02f) + rotMat.Forward * (tX + (i-1) * 0.07f) + rotMat.Up * tZ);
				trMat *= this.OffsetIfFewerThanMax;
				Matrix modelMatrix = rot * trMat;
				Matrix modelMatrix_TensDigit = rot * trMat * Matrix.CreateTranslation(rotMat.Left * 0.05f);
				// playerRank is compared with rank - 1, so it counts from 0 while the displayed
				// ranks count from 1.
				if(this.playerRank == rank - 1) {
					effect.Parameters["AmbientLight"].SetValue(Color.Red.ToVector3());
					effect.Parameters["DiffuseLight"].SetValue(Color.Red.ToVector3());
					DrawMesh(this.digitsPixel[rank % 10].mesh, modelMatrix);
					if(rank >= 10) {
						DrawMesh(this.digitsPixel[rank/10].mesh, modelMatrix_TensDigit);
					}
					effect.Parameters["AmbientLight"].SetValue(ambient);
					effect.Parameters["DiffuseLight"].SetValue(diffuse);
				}
				else {
					// not the player
					DrawMesh(this.digitsPixel[rank % 10].mesh, modelMatrix);
					if(rank >= 10) {
						DrawMesh(this.digitsPixel[rank/10].mesh, modelMatrix_TensDigit);
					}
				}
			}
			// The driver column uses a dim blue ambient, (0, 150, 255) scaled by 0.2. After a red
			// player row it returns to this blue, not to the saved ambient.
			effect.Parameters["AmbientLight"].SetValue(ambientBigScreen);
			for(int i = 1; i <= this.maxItems; i++) {
				// Slot carRankTop + i - 2 is the zero-based entry for rank carRankTop - 1 + i.
				int carIndex = this.SortedIndexes[carRankTop - 1 + i - 1];
				bool carIsPlayer = carIndex == Car.PlayerCarIDs.X;
				// From here on, carIndex holds the driver number that is shown.
				carIndex = Car.Items[carIndex].DriverNumber;
				Matrix trMat = Matrix.CreateTranslation(rotMat.Left * (-tSep - 0.04f) + rotMat.Forward * (tX + (i-1) * 0.07f) + rotMat.Up * tZ);
				trMat *= this.OffsetIfFewerThanMax;
				Matrix modelMatrix = rot * trMat;
				Matrix modelMatrix_TensDigit = rot * trMat * Matrix.CreateTranslation(rotMat.Left * 0.04f);
				if(carIsPlayer) {
					effect.Parameters["AmbientLight"].SetValue(Color.Red.ToVector3());
					effect.Parameters["DiffuseLight"].SetValue(Color.Red.ToVector3());
					DrawMesh(this.digitsArial[carIndex % 10].mesh, modelMatrix);
					if(carIndex >= 10) {
						DrawMesh(this.digitsArial[carIndex/10].mesh, modelMatrix_TensDigit);
					}
					effect.Parameters["AmbientLight"].SetValue(ambientBigScreen);
					effect.Parameters["DiffuseLight"].SetValue(diffuse);
				}
				else {
					// not the player
					DrawMesh(this.digitsArial[carIndex % 10].mesh, modelMatrix);
					if(carIndex >= 10) {
						DrawMesh(this.digitsArial[carIndex/10].mesh, modelMatrix_TensDigit);
					}
				}
			}
			effect.Parameters["AmbientLight"].SetValue(ambient);
			effect.Parameters["DiffuseLight"].SetValue(diffuse);
			effect.Parameters["LightDirection"].SetValue(lightDirOriginal);
		}
		/// <summary>
		/// Centers a shorter column: with 16 rows the list shifts by (22 - 16) / 2 * 0.07 = 0.21
		/// along rotMat.Forward.
		/// </summary>
		private Matrix OffsetIfFewerThanMax { get { return this.maxItems >= maxItemsForModel ? Matrix.Identity : Matrix.CreateTranslation(rotMat.Forward * (maxItemsForModel - this.maxItems) / 2 * 0.07f); } }
		/// <summary>
		/// Draws the first mesh part with the first pass of the current technique, so the technique
		/// and lighting must already be set.
		/// </summary>
		private void DrawMesh(ModelMesh mesh, Matrix world) {
			effect.Parameters["World"].SetValue(world);
			effect.CurrentTechnique.Passes[0].Apply();
			Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(mesh.MeshParts[0]);
		}
		private int lapCount, playerRank;
		/// <summary>
		/// Set-only inputs that the next Draw reads.
		/// </summary>
		public int LapCount { set { this.lapCount = value; } }
		public int PlayerRank { set { this.playerRank = value; } }
		public int[] SortedIndexes;
	}
}
