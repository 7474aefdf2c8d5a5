/*
 * Records the player's car state once per frame into a shared recording instance, keeps the best
 * run per level, and replays stored runs as ghost cars with a name-and-picture billboard above
 * each. Time is counted in frames: a run's length is its sample count, turned into time through
 * the game's target frame duration. When a race ends in fewer frames than the stored user best,
 * SaveIfNeeded copies the recording into that level's user record and signals a background thread
 * that writes it to storage. LoadContent must run first: it creates the save event and thread, the
 * picture render targets and the quad buffer, and it fills every level slot.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;

namespace Melradex.Racing.Monster
{
    /// <summary>
    /// GhostReplay stores and replays one ghost (transparent car)
    /// </summary>
    public class GhostReplay
    {
        /// <summary>
        /// An instance used to record in-Game
        /// </summary>
        public static GhostReplay RecordingInstance = new GhostReplay();
        /// <summary>
        /// Each instance holds the User Session best data for each Level
        /// </summary>
        public static GhostReplay[] UserRecords = new GhostReplay[Level.NbLevels];
        /// <summary>
        /// Each instance holds the developer "x star finish" 2 star best data for each Level
        /// </summary>
        public static GhostReplay[] MelradexRecords2Stars = new GhostReplay[Level.NbLevels];
        /// <summary>
        /// Each instance holds the developer "x star finish" 3 star best data for each Level
        /// </summary>
        public static GhostReplay[] MelradexRecords3Stars = new GhostReplay[Level.NbLevels];
        /// <summary>
        /// Indexed by Level.CurrentIndex, so callers must have a level selected; DrawRecord returns
        /// early when that index is negative.
        /// </summary>
        static GhostReplay CurrentUserRecord { get { return UserRecords[Level.CurrentIndex]; } }

        /// <summary>
        /// With 2 or more stars the 3-star ghost is shown; with 0 or 1 stars, the 2-star ghost.
        /// </summary>
        static GhostReplay CurrentDeveloperRecord(int stars)
        {
            return ((stars >= 2 ? MelradexRecords3Stars : MelradexRecords2Stars))[Level.CurrentIndex];
        }

        /// <summary>
        /// Loaded in LoadContent; the developer GhostPicture will not render until this is
        /// non-null.
        /// </summary>
        static Texture2D devPicture = null;

        public static Texture2D MelradexPictureTexture { get { return MelradexPicture.Texture; } }
        /// <summary>
        /// Uses the active input's PlayerIndex cast to int (0 to 3) to select one of the four gamer
        /// pictures.
        /// </summary>
        public static Texture2D GhostPictureGamer { get { return GamerPictures[(int)MelradexGame.Input.PlayerIndex].Texture; } }

        const float TextScale = .3f;

        static GhostPicture MelradexPicture;
        static GhostPicture[] GamerPictures;
        static Texture2D pictureBGnormaldepth, pictureBGcolor;
        static VertexBuffer VertexBuffer;
        static Effect pictureEffect;

        const float MaxRecTime = 3 * 60;

        public static readonly float Star2Ratio = 1.15f;

        /// <summary>
        /// Raised by EndRecording_And_CheckNewRecord and cleared by SaveIfNeeded on the main
        /// thread.
        /// </summary>
        public static bool NewRecordNeedsSaving;
        /// <summary>
        /// Level whose user record the save thread writes; -1 until the first save is requested.
        /// </summary>
        static int DeferredSaveLevel = -1;
        /// <summary>
        /// AutoResetEvent releases one wait per Set, so several Sets before the thread wakes are
        /// handled as a single save.
        /// </summary>
        public static AutoResetEvent SaveEvent;

        public static void LoadContent()
        {
            // The event is created before the save thread starts, so SaveLoopCB never waits on a
            // null event.
            SaveEvent = new AutoResetEvent(false);
            Threading.ManagedThread thread = new Threading.ManagedThread(5);
            thread.AddTask(new Threading.ThreadTask(SaveLoopCB));

            NewRecordNeedsSaving = false;

            MelradexPicture = new GhostPicture(-1);
            GamerPictures = new GhostPicture[] {
                new GhostPicture((int)PlayerIndex.One), new GhostPicture((int)PlayerIndex.Two), new GhostPicture((int)PlayerIndex.Three), new GhostPicture((int)PlayerIndex.Four)
            };

            // Loaded first, so the loop below only creates placeholders for levels that had no
            // saved or bundled record.
            LoadData();

            // fill in missing data with default null dummies
            for (int i = 0; i < Level.NbLevels; i++)
            {
                if (UserRecords[i] == null)
                {
                    UserRecords[i] = new GhostReplay();
                    // Gives the placeholder user record a data array, which SaveIfNeeded reuses
                    // instead of reallocating whenever it is long enough.
                    UserRecords[i].data = new Data[DataLengthBytes(MaxItems)];
                }

                // Developer placeholders get no data; their raceEndIndex of -1 makes IsSet false,
                // so Draw returns before reading data.
                if (MelradexRecords2Stars[i] == null)
                    MelradexRecords2Stars[i] = new GhostReplay();

                if (MelradexRecords3Stars[i] == null)
                    MelradexRecords3Stars[i] = new GhostReplay();
            }

            // pictureEffect inherits transparency from car shader
            pictureEffect = EnvironmentObjects.overrideEffect.Clone();
            // Full ambient with zero diffuse lights the picture evenly, whatever the light
            // direction.
            pictureEffect.Parameters["AmbientLight"].SetValue(Vector3.One);
            pictureEffect.Parameters["DiffuseLight"].SetValue(Vector3.Zero);

            // Black fill for the normal-depth pass, half-transparent white backing for the colour
            // pass.
            pictureBGnormaldepth = new SolidTexture(Color.Black);
            pictureBGcolor = new SolidTexture(Color.White * 0.5f);

            devPicture = MelradexGame.ContentManager.Load<Texture2D>("UI/developerPicture");

            VertexBuffer = new VertexBuffer(MelradexGame.Draw2D.Device, typeof(VertexPositionNormalTexture), 6, BufferUsage.WriteOnly);
            // Quad in the Y-Z plane facing +X: half-width 1.05 × 4.5 = 4.725 along Z and
            // half-height 1.05 along Y, giving the same 4.5:1 aspect as the 200×44 picture render
            // target.
            VertexPositionNormalTexture ptA = new VertexPositionNormalTexture(Vector3.Backward * 1.05f * GhostPicture.Ratio + Vector3.Down * 1.05f,
                Vector3.Right, new Vector2(0.0f, 1.0f)),
                ptB = new VertexPositionNormalTexture(Vector3.Backward * 1.05f * GhostPicture.Ratio + Vector3.Up * 1.05f,
                Vector3.Right, new Vector2(0.0f, 0.0f)),
                ptC = new VertexPositionNormalTexture(Vector3.Forward * 1.05f * GhostPicture.Ratio + Vector3.Up * 1.05f,
                Vector3.Right, new Vector2(1.0f, 0.0f)),
                ptD = new VertexPositionNormalTexture(Vector3.Forward * 1.05f * GhostPicture.Ratio + Vector3.Down * 1.05f,
                Vector3.Right, new Vector2(1.0f, 1.0f));

            // Two triangles, A-B-C and C-D-A, with vertices repeated because DrawPrimitives takes
            // a plain list.
            VertexBuffer.SetData(new VertexPositionNormalTexture[6] { ptA, ptB, ptC, ptC, ptD, ptA });
        }

        public TimeSpan TotalTime
        {
            get
            {
                // Frames × frame duration: at 60 fps (16.667 ms) a raceEndIndex of 3600 gives 60
                // seconds.
                return TimeSpan.FromMilliseconds(raceEndIndex * MelradexGame.Instance.TargetElapsedTime.TotalMilliseconds);
            }
        }

        public TimeSpan RunningTime
        {
            get
            {
                // While a run is unfinished, the time so far comes from the number of samples
                // recorded.
                if (!IsSet)
                    return TimeSpan.FromMilliseconds(index * MelradexGame.Instance.TargetElapsedTime.TotalMilliseconds);
                else
                    return TotalTime;
            }
        }

        /// <summary>
        /// A record only counts as set once a finish has stored a positive frame count; Reset's -1
        /// and 0 both read as unset.
        /// </summary>
        public bool IsSet { get { return raceEndIndex > 0; } }

        /// <summary>
        /// Ghost records maximum, will be cut later to raceEndIndex length when saving
        /// </summary>
        static int MaxItems
        {
            get
            {
                // 2 minutes of frames at the target frame rate
                return (int)(120.0 / MelradexGame.Instance.TargetElapsedTime.TotalSeconds);
            }
        }

        static int DataLengthBytes(int finalIndex)
        {
            // Two 32-bit header fields (sample count and finish index) plus one Data block per
            // sample; Data is seven floats, so 100 samples take 8 + 100 × 28 = 2808 bytes.
            return 2 * Marshal.SizeOf(typeof(int)) + finalIndex * Marshal.SizeOf(typeof(Data));
        }

        /// <summary>
        /// One per-frame sample of the car's pose: 2D position, suspension compression, body and
        /// wheel rotation, and sens.
        /// </summary>
        struct Data
        {
            public Vector2 pos;
            public Vector2 dampers;
            public float rotationBody;
            public float rotationWheel;
            public float sens;
        }

        /// <summary>
        /// Sample buffer; for the recording instance it is sized to MaxItems, for loaded records to
        /// their stored sample count.
        /// </summary>
        Data[] data;
        
        /// <summary>
        /// Replay current position
        /// </summary>
        int index;

        /// <summary>
        /// if race is finished raceEndIndex is the index of index at finish time
        /// raceEndIndex is also "not yet finished" flag.
        /// when -1 (initial value) it's not finished
        /// </summary>
        int raceEndIndex;

        public GhostReplay()
        {
            // Starts unset, so a new instance is neither drawn nor treated as a best time.
            Reset();
        }

        /// <summary>
        /// Should be used to create uninitialized record of developer waiting for actual record
        /// </summary>
        public void Reset()
        {
            // Only the finish index is cleared; samples and index are kept and overwritten by the
            // next recording.
            raceEndIndex = -1;
        }

        public void ResetAndDelete()
        {
            Reset();
            // The save file removed is the one for the level selected in the chooser, not
            // Level.CurrentIndex.
            Storage.RemoveSave(SaveFile(Logic.ChooseLevel.Selection));
            Logic.ChooseLevel.CheckSelectionIsAvailable();
        }


        static string SaveFile(int level)
        {
            return SaveFile(level, true);
        }

        static string SaveFile(int level, bool extension)
        {
            // Level 3 gives "ghostGamer03.ghost"; without the extension the same name is the
            // content asset name used for developer ghosts.
            return "ghostGamer" + level.ToString("00") + (extension ? ".ghost" : "");
        }

        static void LoadData()
        {
            // load user records from storage
            byte[] buffer = new byte[DataLengthBytes(MaxItems)];
            // One buffer sized for a full-length recording is reused for every level; FromBytes
            // copies what it needs into new arrays.
            for (int i = 0; i < Level.NbLevels; i++)
            {
				try {
	                // A missing save or a load exception leaves the slot null for LoadContent to
	                // fill with a placeholder.
	                if (!Storage.Load(new byte[1][] { buffer }, SaveFile(i)))
	                    continue; // no save -> skip

				} catch (Exception e) {
					Utils.DebugOut(e);
					continue;
				}

                UserRecords[i] = FromBytes(buffer);
            }

            // load Melradex records from resources
            for (int i = 0; i < Level.NbLevels; i++)
            {
                try
                {
                    string str = SaveFile(i, false);
                    // Both developer ghosts for a level load in one try block, so if the first
                    // load throws, the second is not attempted.
                    MelradexRecords2Stars[i] = FromBytes(MelradexGame.ContentManager.Load<byte[]>("GhostsDeveloper/1STAR/" + str));
                    MelradexRecords3Stars[i] = FromBytes(MelradexGame.ContentManager.Load<byte[]>("GhostsDeveloper/" + str));
                }
                catch (Exception e)
                {
                    Utils.DebugOut(e);
                }
            }
        }

        public static void SaveIfNeeded()
        {
            if (NewRecordNeedsSaving)
            {
                NewRecordNeedsSaving = false;

                // The recording is copied because RecordingInstance is reused and overwritten by
                // the next StartRecording.
                CurrentUserRecord.raceEndIndex = RecordingInstance.raceEndIndex;
				CurrentUserRecord.index = RecordingInstance.index;
				// Reallocated only when the stored array is missing or shorter than the new sample
				// count; a longer array is kept and only its first index entries are overwritten.
				if (CurrentUserRecord.data == null || CurrentUserRecord.data.Length < CurrentUserRecord.index) {
					CurrentUserRecord.data = new Data[CurrentUserRecord.index];
				}
				for (int i = 0; i < CurrentUserRecord.index; i++) {
					CurrentUserRecord.data[i] = RecordingInstance.data[i];
				}
                
				// The level is stored before the event is set so the save thread reads the right
				// slot once it wakes.
				DeferredSaveLevel = Level.CurrentIndex;
				SaveEvent.Set();
            }
        }

        /// <summary>
        /// Infinite loop waiting for SaveEvent on another platform-neutral thread
        /// </summary>
        public static void SaveLoopCB()
        {
            for (;;)
            {
                // Blocks until SaveIfNeeded signals; the loop never exits, so it must run on its
                // own thread.
                SaveEvent.WaitOne();
                // A record reset meanwhile is not saved; later saves still are.
                if (!UserRecords[DeferredSaveLevel].IsSet)
                    continue;

                // save. 
                Storage.Save(UserRecords[DeferredSaveLevel].DumpBytes, SaveFile(DeferredSaveLevel));
            }
        }

        void Add(Vector2 pos, Vector2 carSuspensions, float orientation1D, float wheelForwardRotation, float sens)
        {
			// Samples past the end of the buffer or the post-finish window are dropped without an
			// error.
			if (!NotFinishedRecording)
				return;
			
            data[index].pos = pos;
            data[index].dampers = carSuspensions;
            data[index].rotationBody = orientation1D;
            data[index].rotationWheel = wheelForwardRotation;
            data[index].sens = sens;
            
			index++;
        }

        bool NotFinishedRecording
        {
            get
            {
                if (index >= data.Length)
                    return false;
                
				// After the finish, recording continues for 5 more seconds so a replayed ghost
				// keeps moving past the line; at 60 fps that is 300 extra samples.
				return IsSet ? ((index - raceEndIndex) * MelradexGame.Instance.TargetElapsedTime.TotalSeconds < 5.0) : true;
            }
        }

        /// <summary>
        /// Returns a new GhostReplay from loading it's raw udata
        /// </summary>
        static GhostReplay FromBytes(byte[] data)
        {
            int index = 0;

            GhostReplay gr = new GhostReplay();

            // Reads the header in the same order DumpBytes writes it: sample count, then finish
            // index, each as UInt32.
            gr.index = (int)Storage.ReadFromBytes<UInt32>(data, index, out index);
            gr.raceEndIndex = (int)Storage.ReadFromBytes<UInt32>(data, index, out index);
            // The array is sized to exactly the stored count; any bytes left in the buffer after
            // the last sample are ignored.
            gr.data = new Data[gr.index];

            for (int i = 0; i < gr.index; i++)
            {
                // Seven floats per sample, in the same order DumpBytes writes them.
                gr.data[i].pos = new Vector2(
                    Storage.ReadFromBytes<float>(data, index, out index),
                    Storage.ReadFromBytes<float>(data, index, out index));


                gr.data[i].dampers = new Vector2(
                    Storage.ReadFromBytes<float>(data, index, out index),
                    Storage.ReadFromBytes<float>(data, index, out index));

                gr.data[i].rotationBody = Storage.ReadFromBytes<float>(data, index, out index);
                gr.data[i].rotationWheel = Storage.ReadFromBytes<float>(data, index, out index);
                gr.data[i].sens = Storage.ReadFromBytes<float>(data, index, out index);
            }

            return gr;
        }

        /// <summary>
        /// return raw udata to be saved
        /// </summary>
        byte[][] DumpBytes
        {
            get
            {
                // return raw udata of current data
                byte[] byteData = new byte[DataLengthBytes(index)];

                int idxByte = 0;
                Storage.CopyAsBytes((UInt32)index, byteData, idxByte, out idxByte);
                Storage.CopyAsBytes((UInt32)raceEndIndex, byteData, idxByte, out idxByte);

                for (int i = 0; i < index; i++)
                {
                    Storage.CopyAsBytes(data[i].pos.X, byteData, idxByte, out idxByte);
                    Storage.CopyAsBytes(data[i].pos.Y, byteData, idxByte, out idxByte);
                    Storage.CopyAsBytes(data[i].dampers.X, byteData, idxByte, out idxByte);
                    Storage.CopyAsBytes(data[i].dampers.Y, byteData, idxByte, out idxByte);
                    Storage.CopyAsBytes(data[i].rotationBody, byteData, idxByte, out idxByte);
                    Storage.CopyAsBytes(data[i].rotationWheel, byteData, idxByte, out idxByte);
                    Storage.CopyAsBytes(data[i].sens, byteData, idxByte, out idxByte);
                }

                // Wrapped in a one-element jagged array, the same form LoadData passes to
                // Storage.Load.
                return new byte[1][] { byteData };
            }
        }

        public static void StartRecording()
        {
            // The buffer is allocated once and reused; old samples stay in it until overwritten.
            if (RecordingInstance.data == null)
                RecordingInstance.data = new Data[MaxItems];

            RecordingInstance.index = 0;
            RecordingInstance.raceEndIndex = -1;
        }

        public static void Record(Vector2 pos, Vector2 carSuspensions, float orientation1D, float wheelForwardRotation, float sens)
        {
            RecordingInstance.Add(pos, carSuspensions, orientation1D, wheelForwardRotation, sens);
        }

        public static void EndRecording_And_CheckNewRecord()
        {
            // The finish index is the number of samples recorded up to the finish line.
            RecordingInstance.raceEndIndex = RecordingInstance.index;
            
            // A run is a new best when no record is set or it took strictly fewer frames; a tie
            // does not trigger a save.
            bool isUserBestTimeRecord = !CurrentUserRecord.IsSet || RecordingInstance.raceEndIndex < CurrentUserRecord.raceEndIndex;
			
            if (isUserBestTimeRecord) {
                NewRecordNeedsSaving = true;
            }
        }

        /// <summary>
        /// Index of the most recent live sample, so each ghost is drawn at the same frame count
        /// since the start as the player's car.
        /// </summary>
        static int ReplayIndex { get { return RecordingInstance.index - 1; } }

        public static void DrawRecord(bool isColorPass, string techniqueName)
        {
            if (Level.CurrentIndex < 0)
                return;

			if (RaceLogic.Instance.PlayingFadeToBlack)
				return;

            int stars = Progression.StarsForEachLevel(Level.CurrentIndex);
            
            float offsetLeft = 4.3435f;

            // The user's ghost is drawn in full colour twice as far to the side as the developer
            // ghost, which is darkened to 0.2.
            CurrentUserRecord.Draw(isColorPass, techniqueName, Vector3.One, 2 * offsetLeft);
            CurrentDeveloperRecord(stars).Draw(isColorPass, techniqueName, Vector3.One * 0.2f, offsetLeft);
        }

        void Draw(bool isColorPass, string techniqueName, Vector3 color, float offsetLeft)
        {
            if (!IsSet)
                return;

            // Ghosts stay hidden until the car has landed after a reset.
            if (!Car.Instance.hasTouchedGroundSinceReset)
                return;

            // Clamped to the second-to-last stored sample, so a ghost whose recording has ended
            // stays parked at its last pose.
            int rIndex = Math.Min(ReplayIndex, this.index - 2);

            float distance = Vector2.Distance(this.data[rIndex].pos, Car.Convert2D(Logic.drawInfo.carTransform.Translation));
            // The picture scale grows with distance to the player's car: 0 within 4 units, 0.5 at
            // 6 units, 1 at 8 units or more.
            float ratio = Utils.clampRatio((distance - 4) / 4);

            float alpha = 1f;
            Car.Instance.DrawGhost(
                isColorPass,
                techniqueName,
                alpha,
                color,
                offsetLeft,
                data[rIndex].pos,
                data[rIndex].dampers,
                data[rIndex].rotationBody,
                data[rIndex].rotationWheel,
                data[rIndex].sens
            );

            DrawPicture(isColorPass, ratio, rIndex, offsetLeft);
        }

        /// <summary>
        /// Draw a 2x1 meter picture above the corresponding ghost
        /// </summary>
        void DrawPicture(bool isColorPass, float scale, int rIndex, float offsetLeft)
        {
            // The user record shows the current player's gamer picture; the developer ghost uses
            // the developer picture.
            GhostPicture gp = (this == UserRecords[Level.CurrentIndex]) ? GamerPictures[(int)MelradexGame.Input.PlayerIndex] : MelradexPicture;
            
			// Nothing is drawn until the picture's one-time render into its target has happened.
			if (!gp.Done)
                return;

            MelradexGame.Draw2D.Device.BlendState = BlendState.AlphaBlend;

            // Scaled, then placed above the ghost: 3.85 units along the body's up axis, 6 units up
            // in world space, and shifted sideways by the same offset as the ghost car.
            pictureEffect.Parameters["World"].SetValue(
                    Matrix.CreateScale(scale) *
                    Matrix.CreateTranslation(
                        CollObject.Convert3D(data[rIndex].pos) +
                            Car.ComputeOrientationNoSens(data[rIndex].rotationBody).Up * 3.85f +
                            Vector3.Up * 6f + Vector3.Left * offsetLeft
                    )
            );

            pictureEffect.Parameters["View"].SetValue(MelradexGame.Instance.Camera.View);
            pictureEffect.Parameters["Projection"].SetValue(MelradexGame.Instance.Camera.Proj);

            // In the colour pass a half-transparent white backing quad is drawn first, then the
            // picture texture is drawn on the same quad over it.
            if (isColorPass)
            {
                pictureEffect.Parameters["Texture"].SetValue(pictureBGcolor);
                foreach (EffectPass pass in pictureEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    MelradexGame.Draw2D.Device.SetVertexBuffer(VertexBuffer);
                    MelradexGame.Draw2D.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
                }
            }
            
            // The normal-depth pass draws only the black quad, so the billboard still fills the
            // normal-depth target.
            pictureEffect.Parameters["Texture"].SetValue(isColorPass ? gp.Texture : pictureBGnormaldepth);
            foreach (EffectPass pass in pictureEffect.CurrentTechnique.Passes)
            {
                pass.Apply();

                MelradexGame.Draw2D.Device.SetVertexBuffer(VertexBuffer);
                MelradexGame.Draw2D.Device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
            }
        }

        /// <summary>
        /// One-time render target of 200×44 pixels (200 / 4.5, truncated) holding a picture on the
        /// left and a name on the right.
        /// </summary>
        class GhostPicture : PreRenderTargetOnce
        {
            const int Width = 200;
            public const float Ratio = 4.5f;

            readonly bool isDeveloperPicture;
            readonly int playerIndex;

            public GhostPicture(int playerIndex)
                : base(DrawCallback(playerIndex), Width, (int)(Width / Ratio))
            {
                this.playerIndex = playerIndex;
                // A negative index marks the developer picture; 0 to 3 are player slots.
                isDeveloperPicture = (playerIndex < 0);
            }

            public override bool RenderThisFrame
            {
                get
                {
                    // Once the base has rendered it, it stays off; until then it waits for its
                    // source to be available.
                    if (!base.RenderThisFrame)
                        return false;

                    // Gamer pictures wait until some gamer is signed in at that player index.
                    if (!isDeveloperPicture)
                        return AnyPlayerLoggedInAtIndex(playerIndex);

                    return (devPicture != null);
                }
            }

            static bool AnyPlayerLoggedInAtIndex(int index)
            {
                foreach (SignedInGamer g in Gamer.SignedInGamers)
                    if ((int)g.PlayerIndex == index)
                        return true;
                return false;
            }

            static void DrawDevPicture()
            {
                RenderPicture(-1);
            }

            static void DrawGamerPicture0()
            {
                RenderPicture((int)PlayerIndex.One);
            }

            static void DrawGamerPicture1()
            {
                RenderPicture((int)PlayerIndex.Two);
            }

            static void DrawGamerPicture2()
            {
                RenderPicture((int)PlayerIndex.Three);
            }

            static void DrawGamerPicture3()
            {
                RenderPicture((int)PlayerIndex.Four);
            }
            
            /// <summary>
            /// DrawCB takes no arguments, so each slot maps to its own parameterless method;
            /// indices above 3 get null.
            /// </summary>
            static DrawCB DrawCallback(int index)
            {
                if (index < 0)
                    return DrawDevPicture;

                else if (index == 0)
                    return DrawGamerPicture0;
                
                else if (index == 1)
                    return DrawGamerPicture1;

                else if (index == 2)
                    return DrawGamerPicture2;

                else if (index == 3)
                    return DrawGamerPicture3;

                else return null;
            }

            static void RenderPicture(int index)
            {
                // Runs while the render target is bound by RenderAll, so the viewport here is the
                // 200×44 picture.
                MelradexGame.Draw2D.Device.Clear(Color.Transparent);
                MelradexGame.Draw2D.SpriteBatch.Begin();

                // draw the picture (ignore aspect ratio)
                Texture2D tex = (index < 0) ? devPicture : GamerPicture(index);

                if (tex != null)
                {
                    // The picture is stretched to a 44×44 square on the left (200 / 4.5 wide, full
                    // height).
                    MelradexGame.Draw2D.SpriteBatch.Draw(tex, new Rectangle(0, 0, (int)(MelradexGame.Draw2D.Device.Viewport.Width / Ratio), MelradexGame.Draw2D.Device.Viewport.Height), Color.White);
                }

                MelradexGame.Draw2D.DrawStringOutlined(
                    FindGamerName(index),
                    MelradexGame.Draw2D.FontTitle,
                    new Vector2(
                        MelradexGame.Draw2D.Device.Viewport.Width / Ratio + (MelradexGame.Draw2D.Device.Viewport.Width - (MelradexGame.Draw2D.Device.Viewport.Width / Ratio)) / 2,
                        MelradexGame.Draw2D.Device.Viewport.Height / 2),
                    Color.White, TextScale, 1);

                MelradexGame.Draw2D.SpriteBatch.End();
            }
            
            static string FindGamerName(int index)
            {
                if (index < 0)
                    return "MELRADEX";

                try
                {
                    foreach (SignedInGamer g in Gamer.SignedInGamers)
                    {
                        if ((int)g.PlayerIndex == index)
                        {
                            // The gamertag is cut to 9 characters, and any character missing from
                            // Draw2D.Font is replaced with a space.
                            string gamertag = g.Gamertag.Substring(0, Math.Min(9, g.Gamertag.Length));
                            foreach (char c in gamertag)
                            {
                                if (!MelradexGame.Draw2D.Font.Characters.Contains(c))
                                    gamertag = gamertag.Replace(c, ' ');
                            }
                            return gamertag;
                        }
                    }
                }
                catch (Exception e)
                {
					Utils.DebugOut(e);
                }

                // Reached when no gamer is signed in at that index or the lookup throws.
                return "";
            }
            
            static Texture2D GamerPicture(int index)
            {
                try
                {
                    foreach (SignedInGamer g in Gamer.SignedInGamers)
                    {
                        if ((int)g.PlayerIndex == index)
                            using (var picture = g.GetProfile().GetGamerPicture())
                                return Texture2D.FromStream(MelradexGame.Draw2D.Device, picture);

                    }
                }
                catch (Exception e)
                {
					Utils.DebugOut(e);
                }

                return null;
            }
        }
    }
}
