using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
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
}
