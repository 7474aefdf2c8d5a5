/*
 * Sets up the entry point and a racing game configured through its base constructor, which
 * receives ten named drivers, lighting, track and handling settings and two static callbacks.
 * AllocateSpecData lazily sizes a spec array to the SpecID enum. CarConstructor then fills that
 * array on demand, so AllocateSpecData must run before any car is built. Each new car picks a spec
 * by its running number modulo the spec count, and all cars with the same spec share one loaded
 * model.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Melradex;
using Melradex.Racing;
#endregion

namespace Racing2
{
	#region Program class

	static class Program
	{
		/// <summary>The main entry point for the application.</summary>
		static void Main(string[] args)
		{ using (Main game = new Main()) MelradexGame.CrashCatcher(game); }
	}
	#endregion

	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class Main : RacingGame
	{
		public Main()
			: base(new GameSpecifics(MelradexGame.ID.Racing2, "Racing2", false, 10, false, true,
				new List<RaceLogic.NameAndNumber>
				{
					new RaceLogic.NameAndNumber(1, "PLAYER"), new RaceLogic.NameAndNumber(2, "ACE"),
					new RaceLogic.NameAndNumber(3, "BLAZE"), new RaceLogic.NameAndNumber(4, "COLT"),
					new RaceLogic.NameAndNumber(5, "DUKE"), new RaceLogic.NameAndNumber(6, "FLINT"),
					new RaceLogic.NameAndNumber(7, "GRIT"), new RaceLogic.NameAndNumber(8, "HAWK"),
					new RaceLogic.NameAndNumber(9, "JET"), new RaceLogic.NameAndNumber(10, "RUSTY"),
				},
				AllocateSpecData, CarConstructor,
				Vector3.Normalize(new Vector3(1f, 2f, 1f)), Vector3.One * 0.8f, Vector3.One * 0.3f,
				new List<string> { "song1" }, new List<int> { 3, 5, 10 },
				new Progression.LockCondition[] { new Progression.LockCondition(true) },
				"road", CarHandling.DirtHandling, "wheel", "Tracks", new List<int> { 0, 1, 2 },
				new Color(60, 40, 20), BlendState.AlphaBlend, 1f, GameSpecifics.BotRacingLine_DirtTrack,
				"MAINBODY", Vector3.One))
		{ }

		#region Car handling

		enum SpecID
		{
			SPRINT,
		}

		static CarSpecifications[] SpecData;

		/// <summary>
		/// The enum name forms the asset path, so spec 0 gives "Dirt/02_SPRINT".
		/// </summary>
		static string CarModelName(int specID)
		{ return "Dirt/02_"+((SpecID)specID); }

		static CarSpecifications[] AllocateSpecData
		{ get {

			if (SpecData == null)
				SpecData = new CarSpecifications[Utils.CountEnumValues<SpecID>()];
			return SpecData;
		} }

		static Car CarConstructor()
		{
			// The current count of Car.Items serves as this car's number.
			int carID = Car.Items.Count; /* running number */
			int specCount = Utils.CountEnumValues<SpecID>();
			// With a single SpecID value, specCount is 1, so every car gets spec 0; for example,
			// carID 7 gives 7 % 1 = 0.
			int specID = carID % specCount;

			// Only the first car of a spec loads the model, and later cars reuse that entry.
			if (SpecData[specID] == null)
				SpecData[specID] =
					new CarSpecifications(
						specID,
						MelradexGame.ContentManager.Load<Model>(
							RacingGame.PathModelsCar+CarModelName(specID)),
						IconTransform(specID),
						GameSpecifics.PitchMaxAngle_Default*2.0f,
						0.2243995f,
						GameSpecifics.CamChasePos_Default);

			return new Car(SpecData[specID], GameSpecifics.CarColors_9Defaults(carID));
		}

		static Matrix IconTransform(int specID)
		{
			switch ((SpecID)specID) {
			case SpecID.SPRINT:
				return
					Matrix.CreateTranslation(Vector3.Up*Car.MaxLengthOfEveryCar*0.022f)*
					Matrix.CreateScale(0.96f);
			// Any SpecID value without a case here throws, so each new value needs its own
			// transform.
			default: throw new NotImplementedException();
			}
		}
		#endregion
	}
}
