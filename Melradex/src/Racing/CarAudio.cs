using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Melradex;

namespace Melradex.Racing
{
    public class CarAudio
    {
        /// <summary>
        /// There are at most 4 engine sounds, fewer when CarCountMax is smaller.
        /// </summary>
        public static readonly int MaxEngines = Math.Min(4, GameSpecifics.Data.CarCountMax);
        static readonly float VolumeMaxSongs = .5f;
        static readonly float VolumeMaxVoiceOvers = 1f;
        static readonly float VolumeMaxSFX = .7f;

        public enum SFXID
        {
            Gentlemen,
            RollingStart,
            GreenFlag,
            CautionFlag,
            FinalLap,
            CheckeredFlag,
            Error,
            Menu,
            GearShift,
            Applause
        }

        static List<SoundEffect> SFX;

        public static void LoadContent(List<string> songs)
        {
            Audio.SongPlaylist.LoadContent("../MusicRockAudionautix", songs, VolumeMaxSongs, 40);
            SFX = new List<SoundEffect>();
            // Loads one sound per SFXID, from 0 up to the first undefined value, so the values
            // must stay contiguous from 0 for SFX[(int)id] to match. GreenFlag loads
            // "SFX/greenflag".
            int sfxIndex = 0; while (Enum.IsDefined(typeof(SFXID), (SFXID)(sfxIndex++))) { SFX.Add(MelradexGame.ContentManager.Load<SoundEffect>("SFX/" + ((SFXID)(sfxIndex - 1)).ToString().ToLower())); }

            new SFXPlayer();
            Engines = new Audio(MaxEngines, "SFX/engine"); // min one engine per player/loaded car - or else: we have 4 instances, then user does 2 player, sound suddenly cuts - not nice ! [not perfect as it assumes every player with different car with different sounds etc]
            Draft = new Audio(1, "SFX/draft");
            Skids = new Audio(1, "SFX/skid");
        }
        public static Audio Engines;
        public static Audio Skids;
        public static Audio Draft;
        public static void PlaySFX(SFXID id)
        {
            float volumeRatio = VolumeMaxSFX;
            // The six race-call voice-overs play at 1; every other effect plays at 0.7.
            switch (id)
            {
                case SFXID.Gentlemen:
                case SFXID.RollingStart:
                case SFXID.GreenFlag:
                case SFXID.CautionFlag:
                case SFXID.FinalLap:
                case SFXID.CheckeredFlag:
                    volumeRatio = VolumeMaxVoiceOvers;
                    break;
            }
            PlaySFX(id, volumeRatio);
        }
        public static void PlaySFX(SFXID id, float volumeRatio)
        {
            // A volume of zero or below plays nothing.
            if (volumeRatio > 0)
            {
                // MonoGame's sounds may only be played from the game thread, and the update
                // threads raise flags and shift gears: the effect waits there for the next frame.
                lock (pendingSFX)
                    pendingSFX.Add((SFX[(int)id], Utils.clampRatio( volumeRatio )));
            }
        }
        static readonly List<(SoundEffect Sound, float Volume)> pendingSFX = new List<(SoundEffect, float)>();

        /// <summary>
        /// Plays, on the game thread, the effects asked for since the previous frame.
        /// </summary>
        class SFXPlayer : ObjUpdate
        {
            public SFXPlayer()
                : base(true)
            {
                PauseWithGameplay = false;
            }

            public override void Update(GameTime gameTime)
            {
                lock (pendingSFX)
                {
                    foreach (var (sound, volume) in pendingSFX)
                        sound.Play(volume, 0, 0);
                    pendingSFX.Clear();
                }
            }
        }
        public static float VolumeRatioFromPosition(Vector3? position)
        {
            if (position != null)
            {
                // Volume falls off linearly, from full at the camera to zero at ten car lengths.
                // At five car lengths it is 0.5.
                return Utils.clampRatio(1 - Vector3.Distance(MelradexGame.Instance.Camera.Pos, position.Value) / (Car.MaxLengthOfEveryCar * 10));
            }
            else
            {
                // With no position the sound plays at full volume.
                return 1;
            }
        }
    }

}
