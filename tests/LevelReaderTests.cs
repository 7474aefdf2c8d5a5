/*
 * Checks that the MonsterDataTypes level reader parses a hand-written XNB file, using a
 * ContentManager that runs without a graphics device. WriteXnb wraps a payload callback in the XNB
 * container, and NewContentManager points a ContentManager at the folder holding it. The test
 * writes a level, loads it and compares the fields. RacingTests reuse both helpers to read built
 * content.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MonsterDataTypes;
using Xunit;

public class LevelReaderTests
{
	/// <summary>A ContentManager that reads assets without a graphics device.</summary>
	class NoGraphics : IGraphicsDeviceService, IServiceProvider
	{
		/// <summary>
		/// No device is ever created; the ContentManager only needs this service to be present.
		/// </summary>
		public GraphicsDevice GraphicsDevice => null;
		public event EventHandler<EventArgs> DeviceCreated, DeviceDisposing, DeviceReset, DeviceResetting;
		/// <summary>
		/// Only IGraphicsDeviceService resolves to this object; every other lookup gets null.
		/// </summary>
		public object GetService(Type t) => t == typeof(IGraphicsDeviceService) ? this : null;
	}

	/// <summary>Writes an uncompressed XNB holding one object read by the named reader.</summary>
	public static string WriteXnb(string dir, string asset, string reader, Action<BinaryWriter> payload)
	{
		var body = new MemoryStream();
		var w = new BinaryWriter(body);
		// One type reader follows, given by its name and version 0.
		w.Write7BitEncodedInt(1); w.Write(reader); w.Write(0);
		// No shared resources follow; the root object then names reader 1, the first reader, since
		// 0 would mean null.
		w.Write7BitEncodedInt(0); w.Write7BitEncodedInt(1);
		payload(w);
		var path = Path.Combine(dir, asset + ".xnb");
		using (var f = new BinaryWriter(File.Create(path)))
		{
			f.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'w', (byte)5, (byte)1 });
			// The stored size counts the whole file: the body plus the six bytes above and this
			// four-byte int, hence +10.
			f.Write((int)body.Length + 10);
			f.Write(body.ToArray());
		}
		return path;
	}

	public static ContentManager NewContentManager(string dir) => new ContentManager(new NoGraphics(), dir);

	static void WriteVector(BinaryWriter w, float x, float y) { w.Write(x); w.Write(y); }

	[Fact]
	public void ReadsLevelAndNamesEdgeTypesAsTheMonsterCodeDoes()
	{
		var dir = Directory.CreateTempSubdirectory().FullName;
		WriteXnb(dir, "L00", "MonsterDataTypes.LevelReader, MonsterDataTypes", w =>
		{
			// Start position, an unchecked vector, then the world size, in the order the reader
			// consumes them.
			WriteVector(w, 20, 10); WriteVector(w, 180, 0); WriteVector(w, 200, 100);
			w.Write(3);
			for (byte type = 0; type < 3; type++)
			{
				// Edge type bytes 0, 1 and 4 must come back as Asphalt, Invert and LEFT, so a gap
				// in the enum values is covered as well.
				w.Write(type == 0 ? (byte)0 : type == 1 ? (byte)1 : (byte)4);
				// Edge k runs from x = k*50 to k*50+50, so edge 1 ends at (100, 0); three (0, 1)
				// vectors follow each edge.
				WriteVector(w, type * 50, 0); WriteVector(w, type * 50 + 50, 0);
				WriteVector(w, 0, 1); WriteVector(w, 0, 1); WriteVector(w, 0, 1);
			}
		});
		var level = NewContentManager(dir).Load<LevelData>("L00");
		Assert.Equal(new Vector2(20, 10), level.StartPos);
		Assert.Equal(new Vector2(200, 100), level.WorldSize);
		Assert.Equal(new[] { LevelData.Edge.Type.Asphalt, LevelData.Edge.Type.Invert, LevelData.Edge.Type.LEFT },
			level.Edges.ConvertAll(e => e.type).ToArray());
		Assert.Equal(new Vector2(100, 0), level.Edges[1].P1);
	}
}
