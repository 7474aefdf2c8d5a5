using System;
using System.IO;
using System.Reflection;
using Melradex;
using Melradex.Racing.Monster;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MelradexDataTypes;
using MonsterDataTypes;
using Xunit;

/// <summary>Data assets built by Content.mgcb, read back through the runtime readers.</summary>
public class ContentTests
{
	static ContentManager BuiltContent() => LevelReaderTests.NewContentManager(Path.Combine(AppContext.BaseDirectory, "Content"));

	[Fact]
	public void LevelHoldsItsSourceFloorWithUpwardNormals()
	{
		// Levels/L03.level: floor 0 0 60 0 75 3.5 90 3.5 105 0 160 0 212 0
		LevelData level = BuiltContent().Load<LevelData>("Levels/L03");
		Assert.Equal(new Vector2(192, 0), level.EndPos);
		Assert.Equal(new Vector2(212, 100), level.WorldSize);
		Assert.Equal(6, level.Edges.Count);
		LevelData.Edge ramp = level.Edges[1];
		Assert.Equal(new Vector2(75, 3.5f), ramp.P1);
		Assert.Equal(LevelData.Edge.Type.Normal, ramp.type);
		Vector2 rampNormal = Vector2.Normalize(new Vector2(-3.5f, 15));
		Assert.Equal(rampNormal, ramp.NormalEdge);
		Assert.Equal(Vector2.Normalize(rampNormal + Vector2.UnitY), ramp.NormalP1);
		Assert.Equal(ramp.NormalP1, level.Edges[2].NormalP0);
	}

	[Fact]
	public void TrackHoldsItsSourcePoints()
	{
		Track track = BuiltContent().Load<Track>("Models/Environment/Tracks/track1");
		Assert.Equal("DIRT", track.Name);
		Assert.Equal(16, track.low.Count);
		Assert.Equal(new Vector3(3.4825f, 0, -0.3494f), track.low[0]);
		Assert.Equal(new Vector3(4.2785f, 0, -0.4293f), track.top[0]);
		Assert.Equal(16, track.botlinetop.Count);
		Assert.Equal(new Vector3(0.2436f, 0, 2.4278f), track.botlinelow[12]);
	}

	/// <summary>A level's two developer ghosts, parsed as GhostReplay.LoadData parses them.</summary>
	[Fact]
	public void DeveloperGhostsFinishTheThreeStarOneFirst()
	{
		const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
		int RaceEnd(string asset)
		{
			object ghost = typeof(GhostReplay).GetMethod("FromBytes", hidden).Invoke(null, new object[] { BuiltContent().Load<byte[]>(asset) });
			int raceEnd = (int)typeof(GhostReplay).GetField("raceEndIndex", hidden).GetValue(ghost);
			// Set (drawn, and a star target), with frames on past the finish for Draw.
			Assert.True(((GhostReplay)ghost).IsSet);
			Assert.True((int)typeof(GhostReplay).GetField("index", hidden).GetValue(ghost) > raceEnd + 1);
			return raceEnd;
		}
		Assert.True(RaceEnd("GhostsDeveloper/ghostGamer11") < RaceEnd("GhostsDeveloper/1STAR/ghostGamer11"));
	}
}

/// <summary>Built box models whose bones the game turns.</summary>
[Collection("Graphics")]
public class ContentBoneTests
{
	class Bones : ModelInstance
	{
		public Bones(Model model) : base(model) { }
		/// <summary>Where the bone's spin about its Y, then its turn about its Z, take a model-space direction.</summary>
		public Vector3 Turned(string bone, float spin, float steer, Vector3 direction)
		{
			int i = FindBoneIndex(bone);
			Matrix rest = transforms[i];
			AddRotation(i, Vector3.UnitY * spin);
			SetRotationZ(i, steer);
			return Vector3.TransformNormal(direction, Matrix.Invert(rest) * transforms[i]);
		}
	}

	[Fact]
	public void WheelsRollForwardAboutTheirAxlesAndSteerAboutUp()
	{
		using var game = new Game();
		((IGraphicsDeviceManager)new GraphicsDeviceManager(game) { GraphicsProfile = GraphicsProfile.HiDef }).CreateDevice();
		var content = new ContentManager(game.Services, Path.Combine(AppContext.BaseDirectory, "Content"));
		// Racing2 car: +X forward, Z lateral (Car.Update_Bones_and_World); its wheel's top rolls forward.
		var car = new Bones(content.Load<Model>("Models/Cars/Dirt/02_SPRINT"));
		Assert.Equal(1, car.Turned("RLWHEEL", 1, 0, Vector3.UnitZ).Z, 5);
		Assert.True(car.Turned("RRWHEEL", 0.1f, 0, Vector3.UnitY).X > 0.09f);
		// A right turn has a negative angle (dirt FrontWheelTurnMax < 0): forward turns to the right, +Z.
		Assert.True(car.Turned("FLWHEEL", 0, -0.1f, Vector3.UnitX).Z > 0.09f);
		// Monster truck: -Z forward, X lateral (Monster.Car.UpdateBones).
		var truck = new Bones(content.Load<Model>("Cars/car_main"));
		Assert.Equal(1, truck.Turned("AXLE_SHAFT_FRONT", 1, 0, Vector3.UnitX).X, 5);
		Assert.True(truck.Turned("AXLE_SHAFT_REAR", 0.1f, 0, Vector3.UnitY).Z < -0.09f);
	}
}
