using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Melradex.Racing
{
	/// <summary>
	/// A looped sound played by several instances at once (one per engine heard). The game writes
	/// engineStates each frame; every frame the instances take those volumes and pitches.
	/// </summary>
	public class Audio : ObjUpdate
	{
		public struct EngineState
		{
			public float Volume;
			/// <summary>-1 (an octave down) to 1 (an octave up).</summary>
			public float Pitch;
		}

		public EngineState[] engineStates;
		readonly SoundEffectInstance[] instances;

		/// <summary>
		/// The instances start looping at once, silent until a volume is set. They follow their
		/// states during pauses too, so a sound set to silence on pause goes silent.
		/// </summary>
		public Audio(int instanceCount, string assetName)
			: base(true)
		{
			PauseWithGameplay = false;
			SoundEffect sound = MelradexGame.ContentManager.Load<SoundEffect>(assetName);
			engineStates = new EngineState[instanceCount];
			instances = new SoundEffectInstance[instanceCount];
			for (int i = 0; i < instanceCount; i++)
			{
				instances[i] = sound.CreateInstance();
				instances[i].IsLooped = true;
				instances[i].Volume = 0f;
				instances[i].Play();
			}
		}

		public override void Update(GameTime gameTime)
		{
			for (int i = 0; i < instances.Length; i++)
			{
				instances[i].Volume = engineStates[i].Volume;
				instances[i].Pitch = engineStates[i].Pitch;
			}
		}

		/// <summary>
		/// Background music: the songs play one after another in a shuffled order, each new round
		/// reshuffled, with a pause between two songs.
		/// </summary>
		public static class SongPlaylist
		{
			static List<Song> songs;
			static int current;
			static double pauseSeconds;

			/// <summary>
			/// Loads directory/name for each name and starts the first song at once at volumeMax;
			/// the next song starts pauseBetweenSongsSeconds after one ends.
			/// </summary>
			public static void LoadContent(string directory, List<string> songNames, float volumeMax, int pauseBetweenSongsSeconds)
			{
				songs = new List<Song>(songNames.Count);
				foreach (string name in songNames)
					songs.Add(MelradexGame.ContentManager.Load<Song>(directory + "/" + name));
				pauseSeconds = pauseBetweenSongsSeconds;
				current = songs.Count - 1;
				MediaPlayer.IsRepeating = false;
				MediaPlayer.Volume = volumeMax;
				new Player();
				PlayNext();
			}

			/// <summary>
			/// Plays the song after current; at the end of a round the songs are shuffled again, the
			/// last song heard never coming first.
			/// </summary>
			static void PlayNext()
			{
				current++;
				if (current >= songs.Count)
				{
					Song last = songs[songs.Count - 1];
					for (int i = songs.Count - 1; i > 0; i--)
					{
						int j = Utils.Random.Next(i + 1);
						(songs[i], songs[j]) = (songs[j], songs[i]);
					}
					if (songs.Count > 1 && songs[0] == last)
						(songs[0], songs[1]) = (songs[1], songs[0]);
					current = 0;
				}
				MediaPlayer.Play(songs[current]);
			}

			/// <summary>
			/// Watches the player each frame and starts the next song once the pause is over.
			/// </summary>
			class Player : ObjUpdate
			{
				double stoppedSince = -1;

				public Player()
					: base(true)
				{
					PauseWithGameplay = false;
				}

				public override void Update(GameTime gameTime)
				{
					if (MediaPlayer.State != MediaState.Stopped)
					{
						stoppedSince = -1;
						return;
					}
					double now = gameTime.TotalGameTime.TotalSeconds;
					if (stoppedSince < 0)
						stoppedSince = now;
					else if (now - stoppedSince >= pauseSeconds)
					{
						stoppedSince = -1;
						PlayNext();
					}
				}
			}
		}
	}
}
