/*
 * Racing-side tests against built content and game statics: infield placements, drafting, the save
 * round trip, the network gameplay packet, and a car model joined to its specifications. Several
 * tests build objects without their constructors and set private fields by reflection, filling in
 * only what the code under test reads. Every static they change (game Id, singletons, Car lists,
 * GameSpecifics) is restored in a finally block, so later tests see the earlier state.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Melradex;
using Melradex.Menus3D;
using Melradex.Racing;
using MelradexDataTypes;
using Xunit;

[Collection("Graphics")]
public class RacingTests
{
	/// <summary>The infield placements written by the pipeline's writer, read back by the runtime reader.</summary>
	[Fact]
	public void InfieldPlacementsReadBackFromTheBuiltContent()
	{
		// Content/Models/Environment/Tracks/infieldPlacements1.bones: root, PAD, SHED at 1.05 0.15 0.44, SKIPMARKER
		var placements = LevelReaderTests.NewContentManager(Path.Combine(AppContext.BaseDirectory, "Content"))
			.Load<ModelTransformsOnly>("Models/Environment/Tracks/infieldPlacements1");
		// Four bones: root, PAD, SHED and SKIPMARKER; SHED, at index 2, carries the translation
		// written in the source file.
		Assert.Equal(4, placements.BoneTransforms.Length);
		Assert.Equal(Matrix.CreateTranslation(1.05f, 0.15f, 0.44f), placements.BoneTransforms[2]);
	}

	[Fact]
	public void DraftComesOnlyFromCloseBehindACarGoingTheSameWay()
	{
		// The leader sits at the origin facing Forward, with Right as its side axis; the cases
		// below go to zero at a sideways offset of 0.1 and a distance of 1.1, but not at 0.05 or
		// 0.8.
		float Draft(Vector3 follower, Vector3 followerDirection) =>
			Drafting.DraftBehind(follower, followerDirection, Vector3.Zero, Vector3.Forward, Vector3.Right, 0.1f, 1f);

		float close = Draft(Vector3.Backward * 0.2f, Vector3.Forward), far = Draft(Vector3.Backward * 0.8f, Vector3.Forward);
		// The draft weakens with distance: 0.8 behind gives less than 0.2 behind, but still more
		// than nothing.
		Assert.InRange(far, 0.001f, close - 0.001f);
		Assert.True(close < Drafting.MaxDraft);
		Assert.True(Draft(Vector3.Backward * 0.2f + Vector3.Right * 0.05f, Vector3.Forward) < close);
		Assert.Equal(0f, Draft(Vector3.Backward * 1.1f, Vector3.Forward));
		// A follower ahead of the leader, heading across it, or with no direction at all gets no
		// draft.
		Assert.Equal(0f, Draft(Vector3.Forward * 0.2f, Vector3.Forward));
		Assert.Equal(0f, Draft(Vector3.Backward * 0.2f + Vector3.Right * 0.1f, Vector3.Forward));
		Assert.Equal(0f, Draft(Vector3.Backward * 0.2f, Vector3.Right));
		Assert.Equal(0f, Draft(Vector3.Backward * 0.2f, Vector3.Zero));
	}

	/// <summary>A paint colour without the texture it paints (which needs a GraphicsDevice).</summary>
	class PaintColor : Menu3DItemChoiceColor.CallbackColor
	{
		/// <summary>
		/// Holds Value in a plain field, so the colour can be set and read without a texture.
		/// </summary>
		float value;
		public override float Value { get => value; set => this.value = value; }
	}

	/// <summary>
	/// Builds an object without running its constructor, so every field starts at its default.
	/// </summary>
	static T Bare<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
	/// <summary>
	/// A Type target sets a static field, with a null instance; any other target sets a private
	/// field on that object.
	/// </summary>
	static void SetField(object target, string name, object value) =>
		(target as Type ?? target.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
			.SetValue(target is Type ? null : target, value);

	/// <summary>
	/// Racing2's save of one car model, through RaceLogic's and Progression's own save data:
	/// needs the Storage of the helpers' branch.
	/// </summary>
	[Fact]
	public void SaveLoadRestoresSettingsPaintAndUnlockedCars()
	{
		PropertyInfo id = typeof(MelradexGame).GetProperty(nameof(MelradexGame.Id));
		object gameID = id.GetValue(null);
		// The save layout is chosen by game Id, so the test runs as Racing2 and puts the old Id
		// back in finally.
		id.SetValue(null, MelradexGame.ID.Racing2);
		(RaceLogic, Progression, Point, int) before = (RaceLogic.Instance, Progression.Instance, Car.PlayerCarIDs, Car.NumberOfDifferentCarModels);
		Car car = Bare<Car>();
		Car.Items.Add(car);
		// Player one drives car 0 and there is no second player.
		Car.PlayerCarIDs = new Point(0, -1);
		Car.NumberOfDifferentCarModels = 1;
		SetField(typeof(Car), "AllSpecifications", new[] { Bare<CarSpecifications>() });
		RaceLogic race = RaceLogic.Instance = Bare<RaceLogic>();
		race.SettingGridPos = new Menu3DItemChoice.Callback();
		race.SettingCautionFlags = new Menu3DItemChoice.Callback();
		race.SettingDifficulty = new Menu3DItemChoice.Callback();
		race.SettingLapCount = new Menu3DItemChoice.Callback();
		SetField(race, "settingPlayerColor", new Menu3DItemChoiceColor.CallbackColor[] { Bare<PaintColor>() });
		// Lists of 100 numbers and 15 roof decals, with texture slots left empty.
		SetField(race, "settingPlayerNumber", new[] { new Menu3DItemChoiceList.Callback(new Texture2D[100]) });
		SetField(race, "settingDecalRoof", new[] { new Menu3DItemChoiceList.Callback(new Texture2D[15]) });
		Progression progression = Progression.Instance = Bare<Progression>();
		SetField(progression, "isUnlocked", new[] { false });
		void Set(int grid, int difficulty, int laps, int number, int decal, float color, bool unlocked)
		{
			race.SettingGridPos.Value = grid; race.SettingDifficulty.Value = difficulty; race.SettingLapCount.Value = laps;
			race.SettingPlayerNumber().Value = number; race.SettingDecalRoof().Value = decal; race.SettingPlayerColor().Value = color;
			SetField(progression, "isUnlocked", new[] { unlocked });
		}
		try
		{
			// No save file exists, so Load must leave the current values as they are, as the next
			// assertion shows.
			Storage.RemoveSave(SaveLoad.FileName);
			Set(1, 2, 1, 7, 3, 0.25f, true);
			SaveLoad.Load();
			Assert.Equal(7, race.SettingPlayerNumber().Value);

			SaveLoad.Save();
			// Changes every value, so the second Load must restore each one from the file.
			Set(0, 0, 0, 1, 0, 0.5f, false);
			SaveLoad.Load();
			Assert.Equal(new[] { 1, 2, 1 }, new[] { race.SettingGridPos.Value, race.SettingDifficulty.Value, race.SettingLapCount.Value });
			Assert.Equal(new[] { 7, 3 }, new[] { race.SettingPlayerNumber().Value, race.SettingDecalRoof().Value });
			Assert.Equal(0.25f, race.SettingPlayerColor().Value);
			// The unlocked flag saved as true leaves model 0 unlocked.
			Assert.False(progression.IsLocked(0));
		}
		finally
		{
			Storage.RemoveSave(SaveLoad.FileName);
			Car.Items.Remove(car);
			id.SetValue(null, gameID);
			(RaceLogic.Instance, Progression.Instance, Car.PlayerCarIDs, Car.NumberOfDifferentCarModels) = before;
		}
	}

	/// <summary>The network updater's gameplay packet goes out of the writer, to the session's gamers.</summary>
	[Fact]
	public void GameplayPacketIsSent()
	{
		var results = new System.Collections.Concurrent.BlockingCollection<Melradex.Networking.Utils.NetworkResult>();
		// Results go into the blocking collection; the session's creation result is awaited for up
		// to 5 seconds.
		Melradex.Networking.Utils.Initialize(default, 4, 1, false, false, null, null, null, results.Add, () => { }, null);
		Melradex.Networking.Utils.CreateSession();
		Assert.True(results.TryTake(out _, 5000));
		Point ids = Car.PlayerCarIDs;
		Car car = Bare<Car>();
		Car.Items.Add(car);
		// The bare car becomes player one, at the last index of Car.Items.
		Car.PlayerCarIDs = new Point(Car.Items.Count - 1, -1);
		try
		{
			CarNetwork.P2PSendSynchroCB();
			// Data waiting at the local gamer shows the packet went out to the session.
			Assert.True(Melradex.Networking.Utils.LocalNetworkGamer.IsDataAvailable);
		}
		finally
		{
			Melradex.Networking.Utils.DisposeSession();
			Car.Items.Remove(car);
			Car.PlayerCarIDs = ids;
		}
	}

	class Wheels : ModelInstance
	{
		public Wheels(Model model) : base(model) { }
		/// <summary>
		/// Reads the instance's own transform for the mesh's parent bone.
		/// </summary>
		public Matrix Bone(ModelMesh mesh) => transforms[mesh.ParentBone.Index];
		/// <summary>
		/// Rotates the named bone about its Y axis by angle.
		/// </summary>
		public void Spin(string bone, float angle) => AddRotation(FindBoneIndex(bone), Vector3.UnitY * angle);
	}

	/// <summary>
	/// The built Racing2 car through CarSpecifications, the way CarConstructor and Car join them.
	/// </summary>
	[Fact]
	public void CarModelJoinsItsSpecificationsCollisionBoxAndBones()
	{
		using var game = new Game();
		((IGraphicsDeviceManager)new GraphicsDeviceManager(game) { GraphicsProfile = GraphicsProfile.HiDef }).CreateDevice();
		var content = new ContentManager(game.Services, Path.Combine(AppContext.BaseDirectory, "Content"));
		Model model = content.Load<Model>("Models/Cars/Dirt/02_SPRINT");
		ModelMesh misc = model.Meshes["MISC"];
		// The palette is taken from the BasicEffect before the effect is replaced.
		Texture2D palette = ((BasicEffect)misc.Effects[0]).Texture;
		Effect toon = content.Load<Effect>("Effects/CartoonEffect");
		Drawing3D_V2.ChangeEffectUsedByModel(model, toon);
		// The mesh ends up with an effect other than the loaded instance, and that effect carries
		// the original palette as its Texture.
		Assert.NotSame(toon, misc.Effects[0]);
		Assert.Same(palette, misc.Effects[0].Parameters["Texture"].GetValueTexture2D());

		GameSpecifics data = GameSpecifics.Data;
		CarHandling handling = CarHandling.Current;
		try
		{
			// Changes GameSpecifics.Data and CarHandling.Current, which finally restores;
			// "MAINBODY" names the box that CarSpecifications reads for its size.
			new GameSpecifics(MelradexGame.ID.Racing2, "", false, 1, false, false, null, null, null, Vector3.Zero, Vector3.Zero, Vector3.Zero, null, null, null,
				null, CarHandling.DirtHandling, null, null, null, Color.Black, null, 1f, null, "MAINBODY", Vector3.One);
			var specs = new CarSpecifications(0, model, Matrix.Identity, 0.1f, 0.2f, Vector3.Zero);
			// Content/Models/Cars/Dirt/02_SPRINT.boxes: MAINBODY 0.2 long, 0.09 wide; FLWHEEL 0.05 high.
			Assert.Equal(0.2f, specs.Length, 5);
			Assert.Equal(0.09f, specs.Width, 5);
			// The asserted value is the wheel box's 0.05 height times pi.
			Assert.Equal(0.05f * MathHelper.Pi, specs.FrontWheelDiameter, 5);
			Vector3[] bottom = specs.boundingBoxData.BottomBoxVertices;
			// In the bottom face, vertices 1 to 2 span the length and 1 to 0 the width, compared
			// as squared distances.
			Assert.Equal(specs.LengthPower2, Vector3.DistanceSquared(bottom[1], bottom[2]), 5);
			Assert.Equal(specs.WidthPower2, Vector3.DistanceSquared(bottom[1], bottom[0]), 5);

			var car = new Wheels(model);
			ModelMesh wheel = model.Meshes["FLWHEEL"];
			Matrix rest = car.Bone(wheel);
			// Drawn where the physics puts the front axle.
			Assert.Equal(-specs.Offset_CenterModel_to_FrontAxisPivot, Vector3.Transform(wheel.BoundingSphere.Center, rest).Z, 5);
			car.Spin("FLWHEEL", 1f);
			Assert.NotEqual(rest, car.Bone(wheel));
			// Spinning the wheel changes the bone's rotation but keeps its position.
			Assert.Equal(rest.Translation, car.Bone(wheel).Translation);
		}
		finally
		{
			GameSpecifics.Data = data;
			CarHandling.Current = handling;
		}
	}
}
