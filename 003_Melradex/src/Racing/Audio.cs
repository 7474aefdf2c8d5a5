using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Melradex.Racing
{
	public class Audio
	{
		public Audio(int instanceCount, string assetName) { }
		public Audio.EngineState[] engineStates;
		public struct EngineState
		{
			public float Pitch;
			public float Volume;
		}
		public static class SongPlaylist
		{
			public static void LoadContent(string directory, List<string> songs, float volumeMax, int n) { throw new NotImplementedException(); }
		}
	}
}
