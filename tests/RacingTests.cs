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

public class RacingTests
{
	class NoGraphics : IGraphicsDeviceService, IServiceProvider
	{
		public GraphicsDevice GraphicsDevice => null;
		public event EventHandler<EventArgs> DeviceCreated, DeviceDisposing, DeviceReset, DeviceResetting;
		public object GetService(Type t) => t == typeof(IGraphicsDeviceService) ? this : null;
	}

	/// <summary>Writes an uncompressed XNB of one object read by the named reader.</summary>
	static void WriteXnb(string dir, string asset, string reader, Action<BinaryWriter> payload)
	{
		var body = new MemoryStream();
		var w = new BinaryWriter(body);
		w.Write7BitEncodedInt(1); w.Write(reader); w.Write(0);
		w.Write7BitEncodedInt(0); w.Write7BitEncodedInt(1);
		payload(w);
		using var f = new BinaryWriter(File.Create(Path.Combine(dir, asset + ".xnb")));
		f.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'w', (byte)5, (byte)0 });
		f.Write((int)body.Length + 10);
		f.Write(body.ToArray());
	}

	static void WriteFloats(BinaryWriter w, params float[] values) { foreach (float v in values) w.Write(v); }

	[Fact]
	public void ReadersReadThePayloadsTheyAgreeOn()
	{
		string dir = Directory.CreateTempSubdirectory().FullName;
		WriteXnb(dir, "boxes", "MelradexDataTypes.BoundingBoxesReader, Melradex", w => WriteFloats(w, -1, -2, -3, 1, 2, 3, 0, 0, 0, 4, 5, 6));
		WriteXnb(dir, "track", "MelradexDataTypes.TrackReader, Melradex", w =>
		{
			w.Write("OVAL");
			foreach (int count in new[] { 2, 1, 0, 3 })
			{
				w.Write(count);
				for (int i = 0; i < count; i++) WriteFloats(w, count, i, -i);
			}
		});
		WriteXnb(dir, "placements", "MelradexDataTypes.ModelTransformsOnlyReader, Melradex", w =>
		{
			w.Write(2);
			WriteFloats(w, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
			WriteFloats(w, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 7, 8, 9, 1);
		});
		var content = new ContentManager(new NoGraphics(), dir);

		var boxes = content.Load<BoundingBoxes>("boxes");
		Assert.Equal(new BoundingBox(new Vector3(-1, -2, -3), new Vector3(1, 2, 3)), boxes.BBoxOriginal);
		Assert.Equal(new Vector3(4, 5, 6), boxes.BBoxTransformed.Max);
		var track = content.Load<Track>("track");
		Assert.Equal("OVAL", track.Name);
		Assert.Equal(new[] { 2, 1, 0, 3 }, new[] { track.low.Count, track.top.Count, track.botlinelow.Count, track.botlinetop.Count });
		Assert.Equal(new Vector3(3, 2, -2), track.botlinetop[2]);
		var placements = content.Load<ModelTransformsOnly>("placements");
		Assert.Equal(Matrix.CreateTranslation(7, 8, 9), placements.BoneTransforms[1]);
	}

	[Fact]
	public void DraftComesOnlyFromCloseBehindACarGoingTheSameWay()
	{
		float Draft(Vector3 follower, Vector3 followerDirection) =>
			Drafting.DraftBehind(follower, followerDirection, Vector3.Zero, Vector3.Forward, Vector3.Right, 0.1f, 1f);

		float close = Draft(Vector3.Backward * 0.2f, Vector3.Forward), far = Draft(Vector3.Backward * 0.8f, Vector3.Forward);
		Assert.InRange(far, 0.001f, close - 0.001f);
		Assert.True(close < Drafting.MaxDraft);
		Assert.True(Draft(Vector3.Backward * 0.2f + Vector3.Right * 0.05f, Vector3.Forward) < close);
		Assert.Equal(0f, Draft(Vector3.Backward * 1.1f, Vector3.Forward));
		Assert.Equal(0f, Draft(Vector3.Forward * 0.2f, Vector3.Forward));
		Assert.Equal(0f, Draft(Vector3.Backward * 0.2f + Vector3.Right * 0.1f, Vector3.Forward));
		Assert.Equal(0f, Draft(Vector3.Backward * 0.2f, Vector3.Right));
		Assert.Equal(0f, Draft(Vector3.Backward * 0.2f, Vector3.Zero));
	}

	/// <summary>A paint colour without the texture it paints (which needs a GraphicsDevice).</summary>
	class PaintColor : Menu3DItemChoiceColor.CallbackColor
	{
		float value;
		public override float Value { get => value; set => this.value = value; }
	}

	static T Bare<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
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
		MelradexGame.ID gameID = MelradexGame.Id;
		MelradexGame.Id = MelradexGame.ID.Racing2;
		Car car = Bare<Car>();
		Car.Items.Add(car);
		Car.PlayerCarIDs = new Point(0, -1);
		Car.NumberOfDifferentCarModels = 1;
		SetField(typeof(Car), "AllSpecifications", new[] { Bare<CarSpecifications>() });
		RaceLogic race = RaceLogic.Instance = Bare<RaceLogic>();
		race.SettingGridPos = new Menu3DItemChoice.Callback();
		race.SettingCautionFlags = new Menu3DItemChoice.Callback();
		race.SettingDifficulty = new Menu3DItemChoice.Callback();
		race.SettingLapCount = new Menu3DItemChoice.Callback();
		SetField(race, "settingPlayerColor", new Menu3DItemChoiceColor.CallbackColor[] { Bare<PaintColor>() });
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
			Storage.RemoveSave(SaveLoad.FileName);
			Set(1, 2, 1, 7, 3, 0.25f, true);
			SaveLoad.Load();
			Assert.Equal(7, race.SettingPlayerNumber().Value);

			SaveLoad.Save();
			Set(0, 0, 0, 1, 0, 0.5f, false);
			SaveLoad.Load();
			Assert.Equal(new[] { 1, 2, 1 }, new[] { race.SettingGridPos.Value, race.SettingDifficulty.Value, race.SettingLapCount.Value });
			Assert.Equal(new[] { 7, 3 }, new[] { race.SettingPlayerNumber().Value, race.SettingDecalRoof().Value });
			Assert.Equal(0.25f, race.SettingPlayerColor().Value);
			Assert.False(progression.IsLocked(0));
		}
		finally
		{
			Storage.RemoveSave(SaveLoad.FileName);
			Car.Items.Remove(car);
			MelradexGame.Id = gameID;
		}
	}
}
