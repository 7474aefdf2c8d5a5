using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Melradex;
using Melradex.Racing;

namespace Racing3
{
	/// <summary>
	/// The monster-truck game: one truck, no racing field, so every racing-only value is left
	/// empty; Monster.Car.Constructor builds the truck.
	/// </summary>
	public class Racing3 : RacingGame
	{
		public Racing3()
			: base(new GameSpecifics(MelradexGame.ID.Racing3MonsterTruck, "Racing3", false, 1, false, false,
				new List<RaceLogic.NameAndNumber> { new RaceLogic.NameAndNumber(1, "PLAYER") },
				new CarSpecifications[0], Melradex.Racing.Monster.Car.Constructor,
				Vector3.Normalize(new Vector3(1f, 2f, 1f)), Vector3.One * 0.8f, Vector3.One * 0.3f,
				new List<string> { "song1" }, new List<int> { 1 },
				new Progression.LockCondition[] { new Progression.LockCondition(true) },
				null, null, null, null, null,
				Color.Black, null, 1f, null,
				null, Vector3.One))
		{ }
	}
}
