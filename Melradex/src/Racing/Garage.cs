/*
 * Static garage menu that draws a rotating carousel: a floor, and one car per car model placed
 * around a centre behind the player's garage car. LoadContent must run first; it loads the floor
 * model, swaps in the given effect and stores the floor technique name. ChangeSens starts a 0.6
 * second transition between selections, and SelectionWithTransition interpolates across it so
 * drawing turns smoothly. OnShown lines the selection up with Choice. ValidatedChoice commits the
 * selection and resets the player car's model and bones when the choice changed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Melradex;

namespace Melradex.Racing
{
	public class Garage
	{
		/// <summary>
		/// This is the first effect of the floor's first mesh, as set by LoadContent. Reading it
		/// before LoadContent fails because floor is still null.
		/// </summary>
		static Effect effect
		{
			get { return floor.Meshes[0].Effects[0]; }
		}

		static Model floor;
		static string floorTechnique;
		public static void LoadContent(Effect effect, String FloorTechnique)
		{
			floor = MelradexGame.ContentManager.Load<Model>("Models/Environment/garageFloor");
			Drawing3D_V2.ChangeEffectUsedByModel(floor, effect);
			floorTechnique = FloorTechnique;
		}

        public static void DrawAllGarageCars(bool isColorPass, string techniqueName)
        {
			float carToCarDistanceFirstPass = Car.MaxLengthOfEveryCar * 5; //The camera is static but diverges a lot. We need to take this into account.
			// The carousel centre lies behind the player's garage car, along its Backward
			// direction, at five times the longest car length.
			Vector3 translation = Car.PlayerCar0.GarageTransformCar.Translation + Vector3.Normalize(Car.PlayerCar0.GarageTransformCar.Backward) * carToCarDistanceFirstPass;
			// The floor is scaled in X and Z to cover the carousel radius plus about one car
			// length. Y stays at 1.
			Vector3 scl = (Vector3.UnitX + Vector3.UnitZ) * (carToCarDistanceFirstPass + Car.PlayerCar0.GarageTransformCar.Forward.Length() * Car.MaxLengthOfEveryCar) + Vector3.UnitY;

			effect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
			effect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);
			// The floor is turned by the negative selection angle, one step per car model, so it
			// turns together with the cars. With 4 models each step is 90 degrees.
			effect.Parameters["World"].SetValue(Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateRotationY(-SelectionWithTransition*MathHelper.ToRadians(360f / Car.NumberOfDifferentCarModels)) * Matrix.CreateScale(scl) * Matrix.CreateTranslation(translation));
			// The colour pass uses the floor's own technique; every other pass uses the technique
			// passed in by the caller.
			effect.CurrentTechnique = (isColorPass) ? effect.Techniques[floorTechnique] : effect.Techniques[techniqueName];
			// The light direction is copied from the player car's main body effect so the floor is
			// lit the same way.
			effect.Parameters["LightDirection"].SetValue(Car.PlayerCar0.Specs.meshMainBody.Effects[0].Parameters["LightDirection"].GetValueVector3());
			effect.CurrentTechnique.Passes[0].Apply();
			Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(floor.Meshes["FLOOR"].MeshParts[0]);

			for (int i = 0; i < Car.NumberOfDifferentCarModels; i++)
			{
				float max = 360;
				// Each car is the player's garage transform rotated about the centre by (i -
				// selection) steps. When the transition ends, the selected car sits at angle 0,
				// where the player's car stands.
				FindCarOfSpec(i).DrawGarageCar(Car.PlayerCar0.GarageTransformCar * MyMath.MatrixRotationAxisCenter(translation, Vector3.Up, (i - SelectionWithTransition) * MathHelper.ToRadians(max / Car.NumberOfDifferentCarModels)), i, isColorPass, techniqueName);
				// The separator pieces are offset by half a step, so each one falls between two
				// neighbouring cars.
				effect.Parameters["World"].SetValue(Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateRotationY((i + 0.5f - SelectionWithTransition) * MathHelper.ToRadians(360f / Car.NumberOfDifferentCarModels)) * Matrix.CreateScale(scl) * Matrix.CreateTranslation(translation));
				effect.CurrentTechnique.Passes[0].Apply();
				Drawing3D_V2.DrawModelMeshPart_EffectAlreadyApplied(floor.Meshes["BARETTE"].MeshParts[0]);
			}
        }

		static private Car FindCarOfSpec(int specID)
		{
			foreach (var item in Car.Items)
				if (item.Specs.ID == specID)
					return item;
			// Throws if no car in Car.Items has the requested spec ID.
			throw new ImpossibleException();
		}


		private static Timer Trans = new Timer(false);
		
		public static int Choice;
		static int specSelection;
		static int previousSelection;

		/// <summary>
		/// specSelection itself is never wrapped, so the carousel can keep turning past the last
		/// model. Selection maps it back into range with Utils.Modulo.
		/// </summary>
		public static int Selection { get { return Utils.Modulo(specSelection, Car.NumberOfDifferentCarModels); } }
		/// <summary>
		/// Interpolates from the previous selection to the current one by the smoothed elapsed
		/// ratio of the transition timer.
		/// </summary>
		static float SelectionWithTransition { get { return MathHelper.Lerp(previousSelection, specSelection, Utils.SmoothStep((float)Trans.ElapsedRatio(MelradexGame.gameTime))); } }
		public static void ChangeSens(bool isPositive)
		{
			// Presses made while a transition is running are ignored, so the carousel moves one
			// step at a time.
			if (Trans.IsFinished(MelradexGame.gameTime))
			{
				CarAudio.PlaySFX(CarAudio.SFXID.Menu);
				Trans.Reset(MelradexGame.gameTime, 0.6f);
				previousSelection = specSelection;
				specSelection += (isPositive) ? 1 : -1;
			}
		}



		public static void OnShown()
		{
			specSelection = Choice;
			previousSelection = Choice;
		}
		public static void ValidatedChoice()
		{
			ValidatedChoice(Utils.Modulo(specSelection, Car.NumberOfDifferentCarModels));
		}
		public static void ValidatedChoice(int newChoice)
		{
			// The choice is compared with the player car's current spec ID, not with the previous
			// Choice.
			bool changed = newChoice != Car.PlayerCar0.Specs.ID;
			Choice = newChoice;
			if (changed)
			{
				// When the choice changed, the player icon is marked for redrawing and the player
				// car's model and bones are reset.
				CarIcons.PlayerIconMustBeRedrawn = true;
				Car.PlayerCar0.ResetModel(Car.PlayerCar0.Specs.Model);
				Car.PlayerCar0.Bones.Reset(Car.PlayerCar0, Car.PlayerCar0.Specs.Model);
			}
		}
	}
}
