/*
 * Runs the race rules for a single race: it keeps the grid and live ranking order, raises the
 * green, caution, final-lap and checkered flags, times rolling starts, and draws the related
 * overlays and a fade transition. Menu choice callbacks hold the race settings and the per-model
 * paint choices, and they can be written to and read back from compact byte arrays. Restarts are
 * two-phase: ResetWorld only records a request, and CheckAndDoDeferredReset later rebuilds the
 * grid, resets every car and clears the flag state. Each gameplay frame, Update moves the flags,
 * the fade and the ranks and fills a split-time buffer, which SwitchBuffers copies into the buffer
 * that Draw2DUI reads.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Melradex.Racing
{
    /// <summary>
    /// The constructor stores itself in the static Instance, so the most recently constructed
    /// object is the one that static helpers and the save code reach through Instance.
    /// </summary>
    public class RaceLogic
    {
        /// <summary>
        /// Length of the rolling-start timer. The countdown digits appear only in its second half,
        /// so 6 gives a 3, 2, 1 count.
        /// </summary>
        const double RollingStartWait = 6;

        /// <summary>
        /// Assigned by the constructor and read through the class by code that holds no reference,
        /// for example CheckAndDoDeferredReset reading the track setting.
        /// </summary>
        public static RaceLogic Instance;

        public bool ShowingResults;
        public GaragePaintShop GarageOrPaintShop;

        public int LapsFinishedFirstByPlayer;
        public int? JustUnlockedCar;

        public bool HasRollingStart { get { return hasRollingStart; } }
        /// <summary>
        /// True only while a rolling start is configured and its timer reports Started. During that
        /// time rank updates and caution checks are held back and the green flag waits.
        /// </summary>
        public bool RollingStart { get { return hasRollingStart && rStartTimer.Started; } }
        public bool CautionFlagOut { get { return stateCautionFlagOut; } }
        public double RaceStartTime { get { return raceStartTime; } }
        public bool ShowingGarageOrPaintShop { get { return GarageOrPaintShop != GaragePaintShop.None; } }
        public bool ShowingAnySpecialScreen { get { return ShowingResults || ShowingGarageOrPaintShop; } }

        public static SpriteFont FontBig;

        public Menus3D.Menu3DItemChoice.Callback SettingGridPos = new Menus3D.Menu3DItemChoice.Callback();
        public Menus3D.Menu3DItemChoice.Callback SettingCautionFlags = new Menus3D.Menu3DItemChoice.Callback();
        public Menus3D.Menu3DItemChoice.Callback SettingDifficulty = new Menus3D.Menu3DItemChoice.Callback();
        public Menus3D.Menu3DItemChoice.Callback SettingLapCount = new Menus3D.Menu3DItemChoice.Callback();
        public Menus3D.Menu3DItemChoice.Callback SettingRaceTrack = new Menus3D.Menu3DItemChoice.Callback();
        Menus3D.Menu3DItemChoiceColor.CallbackColor[] settingPlayerColor;
        Menus3D.Menu3DItemChoiceList.Callback[] settingPlayerNumber;
        Menus3D.Menu3DItemChoiceList.Callback[] settingDecalRoof;
        /// <summary>
        /// When racing, the per-model arrays are indexed by the player car's spec ID. Otherwise the
        /// constructor builds one-element arrays, so index 0 is the only valid slot.
        /// </summary>
        public Menus3D.Menu3DItemChoiceColor.CallbackColor SettingPlayerColor() { return settingPlayerColor[RacingGame.IsThereActuallyRacing ? Car.PlayerCar0.Specs.ID : 0]; }
        public Menus3D.Menu3DItemChoiceList.Callback SettingPlayerNumber() { return settingPlayerNumber[RacingGame.IsThereActuallyRacing ? Car.PlayerCar0.Specs.ID : 0]; }
        public Menus3D.Menu3DItemChoiceList.Callback SettingDecalRoof() { return settingDecalRoof[RacingGame.IsThereActuallyRacing ? Car.PlayerCar0.Specs.ID : 0]; }
        /// <summary>
        /// Garage previews read the stored choices for any model by spec ID. The number and
        /// roof-decal values index the CarNumber and Decals texture tables.
        /// </summary>
        public Texture2D GarageColor(int specID) { return settingPlayerColor[specID].TextureColor; }
        public Texture2D GarageNumber(int specID) { return CarNumber.Textures[settingPlayerNumber[specID].Value]; }
        public Texture2D GarageDecalTop(int specID) { return Decals.TexturesTop[settingDecalRoof[specID].Value]; }
        /// <summary>
        /// Five bytes in a fixed order (garage choice, grid position, caution setting, difficulty,
        /// lap count) that ResetWithLoadData reads back at the same offsets. Each value is cast to
        /// byte, so it must fit in 0..255.
        /// </summary>
        public byte[] SaveDataSettings
        {
            get
            {
                byte[] saveData = new byte[SizeOfSettingsInBytes];
                saveData[0] = (byte)Garage.Choice;
                saveData[1] = (byte)SettingGridPos.Value;
                saveData[2] = (byte)SettingCautionFlags.Value;
                saveData[3] = (byte)SettingDifficulty.Value;
                saveData[4] = (byte)SettingLapCount.Value;
                return saveData;
            }
        }
        /// <summary>
        /// Six bytes per car model: the number index, the roof-decal index, then the 4-byte float
        /// color value. For example, 3 models give 18 bytes, with model 1 starting at offset 6.
        /// </summary>
        public byte[] SaveDataPaintCustoms
        {
            get
            {
                // getting saveData is called from the main menu, so 'IsThereActualRacing' is NOT reliable to use here!
                int modelCount = MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck ? 1 : Car.NumberOfDifferentCarModels;
                // The Racing3MonsterTruck game ID has a single model. Every other ID writes one
                // block per model in Car.NumberOfDifferentCarModels, so the setting arrays must be
                // at least that long.
                byte[] saveData = new byte[SizeOfEachPaintCustomsInBytes * modelCount];
                int offset = 0;
                for (int i = 0; i < modelCount; i++)
                {
                    saveData[offset++] = (byte)settingPlayerNumber[i].Value; 
                    saveData[offset++] = (byte)settingDecalRoof[i].Value; 
                    // CopyAsBytes advances offset past the 4 color bytes.
                    Storage.CopyAsBytes<float>(settingPlayerColor[i].Value, saveData, offset, out offset);
                }
                return saveData;
            }
        }
        /// <summary>
        /// Restores state from the two arrays built by SaveDataSettings and SaveDataPaintCustoms.
        /// The settings array needs at least 5 bytes, and the paint blocks are read in the same
        /// order they were written.
        /// </summary>
        public void ResetWithLoadData(byte[] settings, byte[] paintCustoms)
        {
            // for the standalone version, 'IsThereActualRacing' is reliable.
            if (RacingGame.IsThereActuallyRacing)
            {
                // The garage byte goes through Garage.ValidatedChoice instead of being assigned
                // directly. The other four values are written straight into the menu callbacks.
                Garage.ValidatedChoice(settings[0]);
                SettingGridPos.Value = settings[1];
                SettingCautionFlags.Value = settings[2];
                SettingDifficulty.Value = settings[3];
                SettingLapCount.Value = settings[4];
            }
            int offset = 0;
            // The block count comes from the array length, so an 18-byte array restores 3 models.
            // Any trailing partial block is ignored, and the count must not exceed the size of the
            // setting arrays.
            for (int i = 0; i < paintCustoms.Length / SizeOfEachPaintCustomsInBytes; i++)
            {
                settingPlayerNumber[i].Value = paintCustoms[offset++];
                settingDecalRoof[i].Value = paintCustoms[offset++];
                settingPlayerColor[i].Value = Storage.ReadFromBytes<float>(paintCustoms, offset, out offset);
            }
        }

        public static readonly List<string> DifficultyNames = new List<string>()
        {
            "EASY",
            "MEDIUM",
            "HARD",    
        };
        /// <summary>
        /// Builds a fresh display list from GameSpecifics.Data.LapCountChoices on each read. The
        /// selected index is the SettingLapCount value that LapCount maps back through the same
        /// source list.
        /// </summary>
        public static List<string> LapCountChoices
        {
            get 
            { 
                List<string> names = new List<string>();
                foreach (int c in GameSpecifics.Data.LapCountChoices)
                    names.Add(c.ToString("0"));
                return names;
            }
        }
        /// <summary>
        /// The lap setting holds an index into the choices list, not a lap count. For example, with
        /// choices {3, 5, 10}, a setting of 1 gives 5 laps.
        /// </summary>
        public int LapCount { get { return GameSpecifics.Data.LapCountChoices[SettingLapCount.Value]; } }
        /// <summary>
        /// The order matters: UpdateFlags treats setting 0 as a 0.4 velocity-ratio gap, 1 as 0.6,
        /// and 2 as no caution flags at all.
        /// </summary>
        public static readonly List<string> CautionFlagNames = new List<string>()
        {
            "OFTEN",
            "SELDOM",
            "NEVER",
        };


        public static readonly int SizeOfSettingsInBytes = 5; // Garage, GridPOS, CautionFlag, Difficulty, LapCount
        public static readonly int SizeOfEachPaintCustomsInBytes = 6; // 1 byte for number, 1 byte for roof decal, 4 bytes for color

        /// <summary>
        /// Finishing positions offered for the player's grid slot. The constructor rebuilds this
        /// list from the car count.
        /// </summary>
        public static List<int> StartPosChoices;
        /// <summary>
        /// "RANDOM" takes index 0, so a grid setting of k (k ≥ 1) selects StartPosChoices[k - 1].
        /// ResetWorld relies on this offset.
        /// </summary>
        public static List<string> StartPosChoicesStrings
        {
            get
            {
                List<string> choices = new List<string>() { "RANDOM" };
                foreach (int pos in StartPosChoices)
                    choices.Add(pos.ToString());
                return choices;
            }
        }


        Texture2D TimeDiffBG;
        bool hasRollingStart;
        /// <summary>
        /// Times the rolling-start phase. CheckAndDoDeferredReset restarts it, and its elapsed
        /// ratio drives the countdown and the RollRatio interpolations.
        /// </summary>
        GameplayTimer rStartTimer;
        /// <summary>
        /// Car IDs ordered from the leader down. Entry i is the car with Rank i, kept by
        /// UpdateRanks during the race and rebuilt as the grid on a fresh start.
        /// </summary>
        List<int> sortedIndexes;
        public FlagAnimatedWithLabel CheckeredFlag; // so we can place the ranking on it
        /// <summary>
        /// Display lifetimes per flag, indexed by the greenFlag, yellowFlag, checkeredFlag and
        /// whiteFlag constants.
        /// </summary>
        double[] flagLifeTimes;
        double raceStartTime;
        FlagAnimated[] flags;
        public Transition FadeToBlack;
        /// <summary>
        /// Progress of the sliding banner messages. When it reaches 1 the text is no longer drawn,
        /// and it is reset whenever a new message should play.
        /// </summary>
        RatioAutoUpdateNoCycle messageRatio;

        static readonly string StringRollingStart = "ROLLING   START";
        static readonly string StringCautionFlag = "CAUTION   FLAG";
        static readonly string StringLastLap = "FINAL   LAP";
        static readonly string StringWarningNoCaution = "NO CAUTION FLAG !";
        /// <summary>
        /// Measured once in the constructor and used to start and end the banner slides fully off
        /// screen at their 1.5 scale.
        /// </summary>
        readonly Vector2 StringRollingStartSize, StringCautionFlagSize, StringLastLapSize, StringWarningNoCautionSize;

        /// <summary>
        /// Cached strings "0" to "99", so the countdown draws without formatting a number every
        /// frame.
        /// </summary>
        readonly string[] digits;
        public static readonly int MaxLaps = 99;

        /// <summary>
        /// The race's own copy of the driver list, with roof decals assigned and a hood decal of
        /// -1.
        /// </summary>
        public readonly List<NameAndNumber> NamesAndNumbers;

        /// <summary>
        /// Needs at least as many names as cars, each with a non-empty name and a unique number, or
        /// it throws NotSupportedException. The rolling-start parameters are kept only when
        /// rollingStart is true.
        /// </summary>
        public RaceLogic(bool rollingStart, float startSpeed, int startGear, Vector2 startRatioLow, Vector2 startRatioHigh, List<NameAndNumber> NamesAndNumbers, Color[] garageColors)
        {
            Instance = this;
            StartPosChoices = new List<int>();
            // Offers every multiple of 10 below the car count, then the car count itself. For
            // example, 23 cars give 10, 20, 23; 20 cars give 10, 20; 5 cars give only 5.
            for (int i = 10; i < Car.Items.Count; i += 10)
                StartPosChoices.Add(i);
            if (!StartPosChoices.Contains(Car.Items.Count))
                StartPosChoices.Add(Car.Items.Count);
            // settings in GarageAndSettings must be reset to defaults here.
            if (RacingGame.IsThereActuallyRacing)
            {
                // When racing, each car model gets its own color, number and roof-decal choice.
                // The defaults are number i + 1, garageColors[i] and decal 0.
                settingPlayerColor = new Menus3D.Menu3DItemChoiceColor.CallbackColor[Car.NumberOfDifferentCarModels];
                settingPlayerNumber = new Menus3D.Menu3DItemChoiceList.Callback[Car.NumberOfDifferentCarModels];
                settingDecalRoof = new Menus3D.Menu3DItemChoiceList.Callback[Car.NumberOfDifferentCarModels];
                for (int i = 0; i < Car.NumberOfDifferentCarModels; i++)
                {
                    settingPlayerColor[i] = new Menus3D.Menu3DItemChoiceColor.CallbackColor();
                    settingPlayerNumber[i] = new Menus3D.Menu3DItemChoiceList.Callback(CarNumber.Textures);
                    settingDecalRoof[i] = new Menus3D.Menu3DItemChoiceList.Callback(Decals.TexturesTop);
                    settingPlayerNumber[i].Value = i + 1;
                    settingPlayerColor[i].ValueColor = garageColors[i];
                    settingDecalRoof[i].Value = 0;
                }
            }
            else
            {
                // Without racing there is a single set of choices, seeded from the first
                // GameSpecifics entry. This is why the SettingPlayer* accessors fall back to index
                // 0.
                settingPlayerColor = new Menus3D.Menu3DItemChoiceColor.CallbackColor[] { new Menus3D.Menu3DItemChoiceColor.CallbackColor() };
                settingPlayerNumber = new Menus3D.Menu3DItemChoiceList.Callback[] { new Menus3D.Menu3DItemChoiceList.Callback(CarNumber.Textures) };
                settingDecalRoof = new Menus3D.Menu3DItemChoiceList.Callback[] { new Menus3D.Menu3DItemChoiceList.Callback(Decals.TexturesTop) };
                settingPlayerColor[0].ValueColor = garageColors[0];
                settingPlayerNumber[0].Value = GameSpecifics.Data.NamesAndNumbers[0].Number;
                settingDecalRoof[0].Value = GameSpecifics.Data.NamesAndNumbers[0].DecalRoof;
            }
            
            // NamesAndNumbers must be duplicated since on menus 'the race has been decided' but not finished the player can go Back to
            // the Ranking/NamesChoices and reroll one or more names, this has to be accounted for.
            // Numbers MUST be duplicated so SplitAssets have something to match against!
            this.NamesAndNumbers = new List<NameAndNumber>(NamesAndNumbers.Count);
            int nextRoofDecal = 0;
            // Car number 3 always gets roof decal 9 and does not advance the counter. Every other
            // car cycles through the roof textures in list order, wrapping at
            // Decals.TexturesTop.Length.
            foreach (NameAndNumber nameAndNumber in NamesAndNumbers)
                this.NamesAndNumbers.Add(new NameAndNumber(nameAndNumber.Number, nameAndNumber.Name, nameAndNumber.Number == 3 ? 9 : (nextRoofDecal++ % Decals.TexturesTop.Length), -1));
            if (this.NamesAndNumbers.Count < Car.Items.Count)
                throw new NotSupportedException();
            // Pairwise check over every pair of entries. A shared number or an empty name in any
            // pair aborts construction.
            for (int i = 0; i < this.NamesAndNumbers.Count - 1; i++)
                for (int j = i + 1; j < this.NamesAndNumbers.Count; j++)
                    if (this.NamesAndNumbers[i].Number == this.NamesAndNumbers[j].Number || this.NamesAndNumbers[i].Name.Length == 0 || this.NamesAndNumbers[j].Name.Length == 0)
                        throw new NotSupportedException();
            TimeDiffBG = MelradexGame.ContentManager.Load<Texture2D>("Textures/timeDiffBG");
            hasRollingStart = rollingStart;
            // RollingStartInfo is filled only here. Without a rolling start it stays at its zero
            // default, so RollRatioLow and RollRatioHigh would interpolate between zeros.
            if (HasRollingStart)
            {
                RollingStartInfo = new RollingStartInfoT(startGear, startSpeed, startRatioLow, startRatioHigh);
            }
            rStartTimer = new GameplayTimer(RollingStartWait);
            // Sized MaxLaps + 1 so that any index from 0 to MaxLaps is valid.
            digits = new string[MaxLaps + 1];
            for (int i = 0; i < digits.Length; i++)
                digits[i] = i.ToString("0");
            StringRollingStartSize = MelradexGame.Draw2D.FontTitle.MeasureString(StringRollingStart);
            StringCautionFlagSize = MelradexGame.Draw2D.FontTitle.MeasureString(StringCautionFlag);
            StringLastLapSize = MelradexGame.Draw2D.FontTitle.MeasureString(StringLastLap);
            StringWarningNoCautionSize = MelradexGame.Draw2D.FontTitle.MeasureString(StringWarningNoCaution);
            sortedIndexes = new List<int>(Car.Items.Count);
            // Indexed by the flag constants. Only the green flag is created outside actual racing,
            // so the other slots can stay null, and DrawFlags and CheckAndDoDeferredReset skip
            // nulls.
            flags = new FlagAnimated[4];
            flagLifeTimes = new double[flags.Length];
            flagLifeTimes[yellowFlag] = 6;
            flagLifeTimes[greenFlag] = 3;
            flagLifeTimes[checkeredFlag] = 10;
            flagLifeTimes[whiteFlag] = 2;
            const int FlagsRadius = 250;
            if (RacingGame.IsThereActuallyRacing)
            {
                flags[yellowFlag] = new FlagAnimated(MelradexGame.ContentManager.Load<Texture2D>("Textures/YellowFlag"), flagLifeTimes[yellowFlag], FlagsRadius, FlagsRadius);
                CheckeredFlag = new FlagAnimatedWithLabel(MelradexGame.ContentManager.Load<Texture2D>("Textures/CheckeredFlag"), flagLifeTimes[checkeredFlag], FlagsRadius * 3 / 2, FlagsRadius * 3 / 2);
                flags[checkeredFlag] = CheckeredFlag;
                flags[whiteFlag] = new FlagAnimated(MelradexGame.ContentManager.Load<Texture2D>("Textures/WhiteFlag"), flagLifeTimes[whiteFlag], FlagsRadius, FlagsRadius);
            }
            flags[greenFlag] = new FlagAnimated(MelradexGame.ContentManager.Load<Texture2D>("Textures/GreenFlag"), flagLifeTimes[greenFlag], FlagsRadius, FlagsRadius);
            stateMustSFXRollingStart = false;
            FadeToBlack = new Transition(0.4); 
            // Update-side split buffer, starting with no car ahead or behind (IDs -1). The
            // draw-side copy is filled by SwitchBuffers.
            splitInfoUpdate = new SplitInfo(true);
            splitInfoDraw = new SplitInfo();
            // Argument for the banner slide timing used by the banner messages.
            messageRatio = new RatioAutoUpdateNoCycle(3);
            ShowingResults = false;
            FontBig = MelradexGame.ContentManager.Load<SpriteFont>("Fonts/fontBIG");
        }

        /// <summary>
        /// Plays the flag's sound, then makes it the only flag rendering. For the checkered flag it
        /// first writes the player's finishing place onto the flag.
        /// </summary>
        void RaiseFlag(int flag)
        {
            if (flag == checkeredFlag)
                CarAudio.PlaySFX(CarAudio.SFXID.CheckeredFlag);
            else if (flag == greenFlag)
                CarAudio.PlaySFX(CarAudio.SFXID.GreenFlag);
            else if (flag == yellowFlag)
                CarAudio.PlaySFX(CarAudio.SFXID.CautionFlag);
            else if (flag == whiteFlag)
                CarAudio.PlaySFX(CarAudio.SFXID.FinalLap);
            // if we're raising the checkered flag, custom text needs to go onto the flag itself, and the color has to match the position
            if (flag == checkeredFlag)
            {
                // The player's 1-based place picks the label color: gold for 1st, light gray for
                // 2nd, a copper tone for 3rd, and white for all others.
                Color c = Color.White;
                int rank = Car.PlayerCar0.Rank + 1;
                if (rank == 1)
                    c = Color.Gold;
                else if (rank == 2)
                    c = Color.LightGray;
                else if (rank == 3)
                    c = new Color(206, 113, 76);
                string postFix = "th";
                // 11, 12 and 13 keep "th". Other ranks take their suffix from the last digit, so
                // 21 gives "st", 22 gives "nd" and 12 gives "th".
                if (!(rank == 11 || rank == 12 || rank == 13))
                {
                    int lastNumber = rank % 10;
                    if (lastNumber == 1)
                        postFix = "st";
                    else if (lastNumber == 2)
                        postFix = "nd";
                    else if (lastNumber == 3)
                        postFix = "rd";
                }
                CheckeredFlag.DrawLabel(rank.ToString("0"), postFix, c);
            }
            // Iterate through all flags, render only this one
            for (int i = 0; i < flags.Length; i++)
            {
                // Turns off every other flag that is currently rendering, so at most one flag
                // shows at a time.
                if (i == flag || !flags[i].RenderThisFrame)
                    continue;
                flags[i].RenderThisFrame = false;
            }
            flags[flag].RenderThisFrame = true;
        }

        /// <summary>
        /// Restarts on the current lap without clearing the grid order or hiding menus. It runs as
        /// the fade callback queued by StartRaceWithTransition.
        /// </summary>
        void RestartAfterCaution()
        {
            // Restart after caution flag
            ResetWorld(false, false);
        }

        /// <summary>
        /// A full start that also hides the 3D menus. StartRaceDemo is the same start but leaves
        /// the menus active.
        /// </summary>
        public void StartRaceGameplay() { ResetWorld(true, true); }
        public void StartRaceDemo() { ResetWorld(true, false); }
        /// <summary>
        /// Cuts short any banner, then starts the fade. The chosen reset is requested only once the
        /// screen is fully black, through the Transition callback.
        /// </summary>
        public void StartRaceWithTransition(bool startOfRace)
        {
            messageRatio.SetFinished();
            if (startOfRace)
                FadeToBlack.Initiate(StartRaceGameplay);
            else
                FadeToBlack.Initiate(RestartAfterCaution);
        }

        /// <summary>
        /// -1 on a fresh start. After a caution restart it holds the player's lap at that moment,
        /// and it is passed to every car's Reset.
        /// </summary>
        public int ResetOnLap = -1;
        /// <summary>
        /// Pending reset request: null means none, true a fresh start, false a caution restart. Set
        /// by ResetWorld and consumed by CheckAndDoDeferredReset.
        /// </summary>
        bool? deferredReset = null;
        bool deferredResetHideMenus;
        public bool DeferredSwitchLevelOnly;
        /// <summary>
        /// Only records the request. Nothing changes until CheckAndDoDeferredReset runs, so a
        /// second call before then overwrites the first.
        /// </summary>
        void ResetWorld(bool startOfRace, bool deferredResetHideMenus)
        {
            this.deferredReset = startOfRace;
            this.deferredResetHideMenus = deferredResetHideMenus;
        }
        /// <summary>
        /// Carries out a pending track switch and any pending reset. The order matters: the track
        /// is switched and the grid ordered and ranked before each car's Reset is called with
        /// startOfRace and ResetOnLap.
        /// </summary>
        public void CheckAndDoDeferredReset()
        {
            // A level-only switch can happen with or without a pending reset and is cleared before
            // it is applied.
            if (DeferredSwitchLevelOnly)
            {
                DeferredSwitchLevelOnly = false;
                RoadTrack.SwitchCurrent(Instance.SettingRaceTrack.Value);
            }
            if (deferredReset == null)
                return;
            // sounds played, if any, MUST be synchro'd with resetting the world
            stateMustSFXRollingStart = true;
            // values
            bool startOfRace = deferredReset.Value;
            // basics
            GarageOrPaintShop = GaragePaintShop.None;
            MelradexGame.Instance.Camera.UseLessFOV = false;
            CarBot.Reset();
            Drafting.Reset();
            rStartTimer.Restart();
            messageRatio.Reset();
            // Read from the player car before any car is reset, so a caution restart resumes on
            // the lap the player was on.
            ResetOnLap = startOfRace ? -1 : Car.PlayerCar0.Lap;
            if (startOfRace)
            {
                RoadTrack.SwitchCurrent(Instance.SettingRaceTrack.Value);
                if (deferredResetHideMenus)
                    Menus3D.Menu3DManager.Instance.Active = false;
                // A fresh start rebuilds the grid order from scratch, leader first.
                sortedIndexes.Clear();
                if (Networking.Utils.SessionOK)
                {
                    // In a network session, cars whose IDs are at or above the active player count
                    // go first in ID order, and the active players follow in session order at the
                    // back of the grid.
                    foreach (Car c in Car.Items)
                        if (c.ID >= CarNetwork.CurrentRaceSession.ActivePlayersCount)
                            sortedIndexes.Add(c.ID);
                    foreach (Microsoft.Xna.Framework.Net.NetworkGamer n in CarNetwork.CurrentRaceSession.ActivePlayers)
                        sortedIndexes.Add(CarNetwork.LocalCarIdOf(n));
                }
                else
                {
                    // Inserting each non-player car at a random index from 0 to Count shuffles the
                    // grid. Both player car IDs are left out here.
                    foreach (Car c in Car.Items)
                        if (c.ID != Car.PlayerCarIDs.X && c.ID != Car.PlayerCarIDs.Y)
                            sortedIndexes.Insert(Utils.Random.Next(sortedIndexes.Count + 1), c.ID);
                    // Grid setting 0 places the player randomly. Otherwise the chosen finishing
                    // position becomes a 0-based index, clamped to the last choice. For example,
                    // choices 10, 20, 23 and setting 2 insert the player at index 19, the 20th
                    // grid slot.
                    sortedIndexes.Insert(SettingGridPos.Value == 0 ? Utils.Random.Next(sortedIndexes.Count + 1) : StartPosChoices[Math.Min(StartPosChoices.Count - 1, SettingGridPos.Value - 1)] - 1, Car.PlayerCar0.ID);
                }
                // Ranks are written from the new order before each car's Reset is called.
                for (int i = 0; i < sortedIndexes.Count; i++)
                {
                    Car.Items[sortedIndexes[i]].Rank = i;
                }
            }
            // cars
            foreach (Car c in Car.Items)
            {
                c.Reset(startOfRace, ResetOnLap);
            }
            // only at start of actual race:
            // reset 'laps finished by player in first'
            // reset skidmarks
            if (startOfRace)
            {
                LapsFinishedFirstByPlayer = 0;
                Skidmarks.Reset();
            }
            // flags
            stateMustRaiseGreenFlag = true;
            stateCautionFlagOut = false;
            stateMustRestart = false;
            statePlayerLastLap = false;
            stateRaceFinished = false;
            // raceStartTime is set only on a fresh start, so a caution restart keeps the original
            // start time.
            if (startOfRace)
                raceStartTime = MelradexGame.gameTime.TotalGameTime.TotalSeconds;
            foreach (FlagAnimated f in flags)
                if (f != null)
                    f.Reset();
            // nullify changes request
            deferredReset = null;
        }

        /// <summary>
        /// Every existing flag is drawn at the same point near the top center. RaiseFlag's
        /// RenderThisFrame switch decides which one appears.
        /// </summary>
        void DrawFlags(Point screenSize)
        {
            // Draw flags
            foreach (FlagAnimated f in flags)
            {
                if (f == null)
                    continue;
                f.Draw2D(new Vector2(screenSize.X * 0.5f, screenSize.Y * 0.2f + 105 - 40));
            }
        }

        /// <summary>
        /// Draws the rolling-start countdown, then one or more sliding banners, but only while a
        /// message is playing and a race is actually running.
        /// </summary>
        void DrawRaceInfoTextual(Point screenSize)
        {
            Color textColor = Color.White;

            if (RollingStart)
            {
                // With 4.3 seconds remaining this gives 5. Adding 1 keeps the last partial second
                // showing "1" instead of "0".
                int roll = (int)rStartTimer.RemainingSeconds + 1;
                if (roll < 10) // we may draw "10", and that is really after the race start!
                {
                    // Alpha stays below 1 for the first half of the timer, which forces scale to
                    // 0, so digits appear only in the last 3 of the 6 seconds. Scale is the
                    // fraction of the current second, so each digit shrinks from 2x to nothing.
                    float alpha = Utils.clampRatio(rStartTimer.ElapsedRatio * 2);
                    float scale = alpha < 1 ? 0 : (float)(rStartTimer.RemainingSeconds - (int)rStartTimer.RemainingSeconds);
                    MelradexGame.Draw2D.DrawStringOutlined(digits[roll],
                        MelradexGame.Draw2D.FontTitle, new Vector2(screenSize.X / 2, screenSize.Y * 2f / 5f), textColor,
                        scale * 2.0f, 3);
                }
            }
            // The countdown above is drawn even after the banner has finished. Everything below
            // depends on the banner still playing.
            if (messageRatio.Ratio >= 1)
                return;
            if (!RacingGame.IsThereActuallyRacing)
                return;
            // Banners slide left to right as messageRatio goes from 0 to 1, starting and ending
            // fully off screen at scale 1.5.
            if (RollingStart)
                MelradexGame.Draw2D.DrawStringOutlined(StringRollingStart,
                    MelradexGame.Draw2D.FontTitle, new Vector2(MathHelper.Lerp(-1.5f * StringRollingStartSize.X / 2, screenSize.X + 1.5f * StringRollingStartSize.X / 2, messageRatio.Ratio), screenSize.Y / 2), textColor,
                    1.5f, 3);
            if (flags[yellowFlag].RenderThisFrame)
                MelradexGame.Draw2D.DrawStringOutlined(StringCautionFlag,
                    MelradexGame.Draw2D.FontTitle, new Vector2(MathHelper.Lerp(-1.5f * StringCautionFlagSize.X / 2, screenSize.X + 1.5f * StringCautionFlagSize.X / 2, messageRatio.Ratio), screenSize.Y / 2), Color.Gold,
                    1.5f, 3);
            // The final-lap banner and the no-caution warning share the same x, computed from the
            // warning's width, so both lines move together.
            if (statePlayerLastLap && !stateRaceFinished && messageRatio.Ratio < 1)
            {
                float x = MathHelper.Lerp(1.5f * -StringWarningNoCautionSize.X / 2, screenSize.X + 1.5f * StringWarningNoCautionSize.X / 2, messageRatio.Ratio);
                MelradexGame.Draw2D.DrawStringOutlined(StringLastLap,
                    MelradexGame.Draw2D.FontTitle, new Vector2(x, screenSize.Y / 2), textColor,
                    1.5f, 3);
                // Settings 0 and 1 allow caution flags, and UpdateFlags stops raising them on the
                // final lap, so the red warning appears only then.
                if (SettingCautionFlags.Value < 2)
                {
                    MelradexGame.Draw2D.DrawStringOutlined(StringWarningNoCaution,
                        MelradexGame.Draw2D.FontTitle, new Vector2(x, screenSize.Y / 2 + 1.5f * StringLastLapSize.Y / 2), Color.Red,
                        1.5f, 3);
                }
            }
        }
        /// <summary>
        /// At transition 0 the background sits centered on the top edge, half above it, and at 1 it
        /// rests at 10% of the viewport height. The player icon is in the middle, the car ahead
        /// 17.5% of the width to the left with a red gap, and the car behind the same distance to
        /// the right with a green gap.
        /// </summary>
        void DrawTimeDiff(float transition)
        {
            Vector2 screenCenter = Vector2.UnitX * MelradexGame.Draw2D.Device.Viewport.Width * 0.5f;
            screenCenter.Y = MathHelper.Lerp(-TimeDiffBG.Height / 2, MelradexGame.Draw2D.Device.Viewport.Height * 0.1f, transition);
            Vector2 shift = Vector2.UnitY * -5f;
            float spacing = MelradexGame.Draw2D.Device.Viewport.Width * 0.175f;
            MelradexGame.Draw2D.SpriteBatch.Draw(TimeDiffBG, screenCenter, null, Color.White, 0, new Vector2(TimeDiffBG.Width / 2, TimeDiffBG.Height / 2), 1, SpriteEffects.None, 0);
            CarIcons.Instance.Draw(screenCenter, Car.PlayerCarIDs.X);
            // IDs of -1 mean there is no neighbor on that side, as when the player leads or is
            // last.
            if (splitInfoDraw.IDahead >= 0)
            {
                CarIcons.Instance.Draw(screenCenter - Vector2.UnitX * spacing, splitInfoDraw.IDahead);
                string s = "-" + splitInfoDraw.Tahead.ToString("0.000");
                MelradexGame.Draw2D.DrawStringOutlined(s, MelradexGame.Draw2D.FontTitle, screenCenter - Vector2.UnitX * spacing / 2 + shift, Color.Red, 0.5f, 2);
            }
            if (splitInfoDraw.IDbehind >= 0)
            {
                CarIcons.Instance.Draw(screenCenter + Vector2.UnitX * spacing, splitInfoDraw.IDbehind);
                string s = "+" + splitInfoDraw.Tbehind.ToString("0.000");
                MelradexGame.Draw2D.DrawStringOutlined(s, MelradexGame.Draw2D.FontTitle, screenCenter + Vector2.UnitX * spacing / 2 + shift, new Color(50, 255, 64), 0.5f, 2);
            }
        }
        /// <summary>
        /// Nothing is drawn in demo mode or over the results, garage or paint-shop screens. The
        /// time gaps need actual racing, while flags and text are always tried.
        /// </summary>
        public void Draw2DUI(float transition)
        {
            if (Menus3D.Menu3DManager.Instance.ModeDemo || Instance.ShowingAnySpecialScreen)
                return;
            Viewport vp = MelradexGame.Draw2D.Device.Viewport;
            Point screenSize = new Point(vp.Width, MelradexGame.Draw2D.Device.Viewport.Height);
            if (RacingGame.IsThereActuallyRacing)
                DrawTimeDiff(transition);
            DrawFlags(screenSize);
            DrawRaceInfoTextual(screenSize);
        }

        /// <summary>
        /// Interpolates from the X to the Y component of the rolling-start ratio vectors as the
        /// rolling timer runs from start to end.
        /// </summary>
        public float RollRatioLow { get { return MathHelper.Lerp(RollingStartInfo.RatioLow.X, RollingStartInfo.RatioLow.Y, rStartTimer.ElapsedRatio); } }
        public float RollRatioHigh { get { return MathHelper.Lerp(RollingStartInfo.RatioHigh.X, RollingStartInfo.RatioHigh.Y, rStartTimer.ElapsedRatio); } }

        /// <summary>
        /// Update writes splitInfoUpdate and drawing reads splitInfoDraw. SwitchBuffers copies one
        /// into the other between the two.
        /// </summary>
        SplitInfo splitInfoUpdate;
        SplitInfo splitInfoDraw;
        public bool PlayingMessage { get { return !messageRatio.Finished; } }
        public bool PlayingFadeToBlack { get { return FadeToBlack.Playing; } }

        /// <summary>
        /// Copies the four split fields from the update buffer into the draw buffer.
        /// </summary>
        public void SwitchBuffers()
        {
            splitInfoDraw.IDahead = splitInfoUpdate.IDahead;
            splitInfoDraw.IDbehind = splitInfoUpdate.IDbehind;
            splitInfoDraw.Tahead = splitInfoUpdate.Tahead;
            splitInfoDraw.Tbehind = splitInfoUpdate.Tbehind;
        }
        public void DrawTransitionFadeToBlack() { FadeToBlack.Draw(); }
        /// <summary>
        /// In demo mode only ranks and the fade move. When gameplay is paused only the fade moves,
        /// so a transition can still complete.
        /// </summary>
        public void Update()
        {
            if (Menus3D.Menu3DManager.Instance.ModeDemo)
            {
                UpdateRanks();
                FadeToBlack.Update();
                return;
            }
            if (MelradexGame.UpdateGameplay)
            {
                UpdateFlags();
                FadeToBlack.Update();
                // Ranks are frozen during a caution flag, a fade or a rolling start, so the grid
                // order stays fixed while cars are repositioned or rolling.
                if (!CautionFlagOut && !FadeToBlack.Playing && !RollingStart)
                    UpdateRanks();
                UpdateDiffSplit();
            }
            else FadeToBlack.Update();
        }

        /// <summary>
        /// Finds the cars just ahead of and just behind the player in sortedIndexes and stores how
        /// far apart they are at the last shared split point.
        /// </summary>
        void UpdateDiffSplit()
        {

            // Nothing is ranked yet, for example before the first start, so the previous values
            // are kept.
            if (sortedIndexes.Count == 0)
                return;
            int playerRank = Car.PlayerCar0.Rank;
            if (playerRank > 0)
            {
                // ComputeTimeDiff(player, ahead) is the ahead car's time at the player's latest
                // split minus the player's time there. Player 62.5 s and ahead 61.2 s give -1.3,
                // stored as 1.3 and drawn as "-1.300".
                splitInfoUpdate.IDahead = sortedIndexes[playerRank - 1];
                double diffTime = ComputeTimeDiff(Car.PlayerCar0.ID, splitInfoUpdate.IDahead);
                // Only gaps in (-10, 0] are taken. Anything outside that range keeps the last
                // stored value.
                if (diffTime <= 0 && diffTime > -10) // we may as well not display a wrong time!
                    splitInfoUpdate.Tahead = -diffTime;
            }
            else
            {
                splitInfoUpdate.IDahead = -1;
                splitInfoUpdate.Tahead = 0;
            }
            // The behind car is the reference here, so the player's earlier time at that car's
            // split gives a negative difference, which is stored as a positive gap.
            if (playerRank < Car.Items.Count - 1)
            {
                splitInfoUpdate.IDbehind = sortedIndexes[playerRank + 1];
                double diffTime = ComputeTimeDiff(splitInfoUpdate.IDbehind, Car.PlayerCar0.ID);
                if (diffTime <= 0 && diffTime > -10)
                    splitInfoUpdate.Tbehind = -diffTime;
            }
            else
            {
                splitInfoUpdate.IDbehind = -1;
                splitInfoUpdate.Tbehind = 0;
            }
        }
        /// <summary>
        /// Takes id0's latest split index and time, then id1's time at that same split, and returns
        /// id1 minus id0. It returns 0 when id0 has no valid split yet.
        /// </summary>
        static double ComputeTimeDiff(int id0, int id1)
        {
            int splitFound;
            double splitTimeRef = Car.Items[id0].GetCurrentSplitTimeInfo(out splitFound);
            if (splitTimeRef < 0 || splitFound < 0)
                return 0;
            double splitTimeOther = Car.Items[id1].GetThisSplitTimeInfo(splitFound);
            return splitTimeOther - splitTimeRef;
        }
        /// <summary>
        /// Slot indices into flags and flagLifeTimes.
        /// </summary>
        static readonly int greenFlag = 0;
        static readonly int yellowFlag = 1;
        static readonly int checkeredFlag = 2;
        static readonly int whiteFlag = 3;
        /// <summary>
        /// Per-frame flag logic: the deferred rolling-start sound, the green flag once any rolling
        /// start ends, the caution check, and the restart after the caution flag has finished
        /// showing.
        /// </summary>
        void UpdateFlags()
        {
            // Rolling start thing starts...
            if (stateMustSFXRollingStart)
            {
                stateMustSFXRollingStart = false;
                // relaunching the race in a demo will play the SFX here, that's why we've got the check in here to avoid that
                if (!Menus3D.Menu3DManager.Instance.ModeDemo)
                    CarAudio.PlaySFX(CarAudio.SFXID.RollingStart);
            }

            // Start flag, may be affected by RollingStart
            if (stateMustRaiseGreenFlag && !RollingStart)
            {
                stateMustRaiseGreenFlag = false;

                // hackish way to check if we're on a complete fresh start or for restarting after a caution flag on final lap
                // in the latter case we don't want to raise the green flag
                if (Car.PlayerCar0.Lap < LapCount - 1 || (Car.PlayerCar0.Lap == LapCount - 1 && Car.DisplayData.CurrentUpdate.CarInfos[Car.PlayerCarIDs.X].timingArea == 0))
                    RaiseFlag(greenFlag);
            }

            // Caution flag...
            bool driftTooFar = !flags[greenFlag].RenderThisFrame; // Conditions to have a caution flag get raised...
            // A caution flag can only come while the green flag is not showing, no caution is
            // already out, the player is not on the final lap, no rolling start is running and the
            // setting is not NEVER.
            driftTooFar &= !CautionFlagOut;
            driftTooFar &= !statePlayerLastLap;
            driftTooFar &= !RollingStart;
            driftTooFar &= SettingCautionFlags.Value < 2;
            float driftDistance = 0.4f;
            if (SettingCautionFlags.Value == 1)
                driftDistance = 0.6f;
            // Triggers when the car directly ahead is faster than the player by more than the
            // velocity-ratio threshold. For example, 0.9 against 0.4 gives a gap of 0.5, which
            // triggers on OFTEN (0.4) but not on SELDOM (0.6). A leader never triggers it.
            driftTooFar = driftTooFar && Car.PlayerCar0.Rank != 0 && sortedIndexes.Count > 0 && (Car.Items[sortedIndexes[Car.PlayerCar0.Rank - 1]].VeloRatio - Car.PlayerCar0.VeloRatio > driftDistance);
            // Raising the flag also restarts the banner, so the caution text slides across while
            // the yellow flag shows.
            if (driftTooFar)
            {
                stateCautionFlagOut = true;
                RaiseFlag(yellowFlag);
                stateMustRestart = true;
                messageRatio.Reset();
            }

            // Restart after caution flag
            if (stateMustRestart && !flags[yellowFlag].RenderThisFrame)
            {
                // Once the yellow flag stops rendering after its lifetime, a fade is started that
                // ends in a restart on the current lap.
                stateMustRestart = false;
                StartRaceWithTransition(false);
            }
        }

        /// <summary>
        /// True when the car described by lap, area and ratio is behind otherCarID. finishRank is
        /// that car's frozen rank if it has finished, otherwise null.
        /// </summary>
        static bool IsLessIntoRaceLength(int lap, int area, float ratioA, int? finishRank, int otherCarID)
        {
            int areaB = Car.DisplayData.CurrentUpdate.CarInfos[otherCarID].timingArea;
            int lapB = Car.Items[otherCarID].Lap;
            float ratioB = Car.DisplayData.CurrentUpdate.CarInfos[otherCarID].timingRatio;

            // if either one of the 2 cars finished the race, finish rank takes precedence
            if (finishRank.HasValue || Car.Items[otherCarID].FinishedRacingLaps)
                return !finishRank.HasValue || finishRank.Value > Car.Items[otherCarID].Rank;
            // lap, area, ratio (in that order!)
            if (lap == lapB)
            {
                // On the same lap, a lower timing area is behind. Within the same area, a lower
                // ratio is behind.
                if (area == areaB)
                    return ratioA < ratioB;
                return area < areaB;
            }
            return lap < lapB;
        }
        /// <summary>
        /// Builds sortedIndexes by insertion: each car skips past every already-placed car that is
        /// ahead of it. The list stays ordered from the leader down, and cars that have finished
        /// keep their finishing order ahead of unfinished cars.
        /// </summary>
        void UpdateRanks()
        {
            sortedIndexes.Clear();
            for (int i = 0; i < Car.Items.Count; i++)
            {
                int area = Car.DisplayData.CurrentUpdate.CarInfos[i].timingArea;
                int lap = Car.Items[i].Lap;
                float ratio = Car.DisplayData.CurrentUpdate.CarInfos[i].timingRatio;
                // Check for 'just on the last lap'...
                if (!statePlayerLastLap && i == Car.PlayerCarIDs.X && lap == LapCount)
                {
                    // The player reaching lap LapCount counts as the final lap. This fires once
                    // per race because statePlayerLastLap is cleared only by a reset.
                    statePlayerLastLap = true;
                    messageRatio.Reset();
                    RaiseFlag(whiteFlag);
                }
                // ...or the race is just finished?
                if (!stateRaceFinished && i == Car.PlayerCarIDs.X && lap > LapCount)
                {
                    // A lap above LapCount means the player has finished. The unlock check runs
                    // only if the player's rank is still 0, before this frame's ranks are applied.
                    stateRaceFinished = true;
                    if (Car.PlayerCar0.Rank == 0)
                        JustUnlockedCar = Progression.Instance.CheckNewCarJustUnlocked();
                    RaiseFlag(checkeredFlag);
                }
                // Compute new order list (a bit weird when there is a tie since we go through all cars in row for "adding" cars)
                int j = 0;
                // A car that has finished passes its current rank as finishRank, so its position
                // no longer depends on track progress.
                while (j < sortedIndexes.Count && IsLessIntoRaceLength(lap, area, ratio, !Car.Items[i].FinishedRacingLaps ? null : new int?(Car.Items[i].Rank), sortedIndexes[j]))
                    j++;
                sortedIndexes.Insert(j, i);
            }
            // apply order to cars
            for (int i = 0; i < Car.Items.Count; i++)
                Car.Items[sortedIndexes[i]].Rank = i;
        }

        /// <summary>
        /// Returns the ID of the car with rank 0 and throws if none has it.
        /// </summary>
        static int FindLeader { get { foreach (Car c in Car.Items) if (c.Rank == 0) return c.ID; throw new Exception(); } }

        /// <summary>
        /// rank must be between 0 and the number of ranked cars minus 1.
        /// </summary>
        public int CarAtRank(int rank) { return sortedIndexes[rank]; }





        RollingStartInfoT RollingStartInfo;




        /// <summary>
        /// Gear and speed for a rolling start, plus the low and high ratio pairs that RollRatioLow
        /// and RollRatioHigh interpolate between.
        /// </summary>
        struct RollingStartInfoT
        {
            public readonly int gear;
            public readonly float speed;
            public readonly Vector2 RatioLow, RatioHigh;
            public RollingStartInfoT(int gear, float speed, Vector2 ratioLow, Vector2 ratioHigh)
            {
                this.gear = gear;
                this.speed = speed;
                RatioLow = ratioLow;
                RatioHigh = ratioHigh;
            }
        };
        /// <summary>
        /// Neighbor car IDs (-1 for none) and their positive time gaps in seconds. The constructor
        /// taking a bool exists to set the IDs to -1.
        /// </summary>
        struct SplitInfo
        {
            public int IDahead, IDbehind;
            public double Tahead, Tbehind;
            public SplitInfo(bool nothing)
            {
                IDahead = -1;
                IDbehind = -1;
                Tahead = Tbehind = 0;
            }
        };

        /// <summary>
        /// A driver entry. Number and Name are fixed, and the two decal indices can change. The
        /// two-argument constructor leaves both decals at 0.
        /// </summary>
        public struct NameAndNumber
        {
            public readonly int Number;
            public readonly string Name;
            public int DecalRoof;
            public int DecalHood;
            public NameAndNumber(int number, string name)
                : this(number, name, 0, 0)
            {
            }
            public NameAndNumber(int number, string name, int decalRoof, int decalHood)
            {
                Number = number;
                Name = name;
                DecalRoof = decalRoof;
                DecalHood = decalHood;
            }
        };

        /// <summary>
        /// Full-screen black wipe. It covers from the left over transHalfTime, holds briefly, then
        /// uncovers from the left over transHalfTime again. The callback runs at the moment the
        /// screen is fully covered.
        /// </summary>
        public class Transition
        {
            /// <summary>
            /// Off is idle. TransIn moves ratio from 0 to 1, WaitingMiddle from 1 to 2, and
            /// TransOut from 1 back to 0.
            /// </summary>
            enum State { Off, TransIn, WaitingMiddle, TransOut };
            State state = State.Off;
            float ratio = 0;
            double transHalfTime;
            public bool Playing { get { return state != State.Off; } }
            /// <summary>
            /// Also true once more than a third of the screen has been uncovered during TransOut.
            /// </summary>
            public bool FinishedOrAlmostFinished { get { return !Playing || (state == State.TransOut && ratio < 0.66f); } }
            Threading.ThreadTaskDelegate callback;

            public Transition(double transHalfTime)
            {
                this.transHalfTime = transHalfTime;
            }

            /// <summary>
            /// Restarts from ratio 0 even when a transition is already playing, replacing the
            /// earlier callback.
            /// </summary>
            public void Initiate(Threading.ThreadTaskDelegate callback)
            {
                this.callback = callback;
                state = State.TransIn;
                ratio = 0;
            }
            public void Update()
            {
                if (state == State.Off)
                    return;
                // The hold advances ratio three times faster than a half, so with a half time of
                // 0.4 s it lasts about 0.13 s and the whole wipe about 0.93 s.
                if (state == State.WaitingMiddle)
                {
                    ratio += (float)MelradexGame.gameTime.ElapsedGameTime.TotalSeconds / ((float)transHalfTime / 3f); // trace back to trans half time
                    if (ratio >= 2)
                    {
                        ratio = 1;
                        state = State.TransOut;
                    }
                }
                else
                    ratio += (float)MelradexGame.gameTime.ElapsedGameTime.TotalSeconds / (float)transHalfTime * (state == State.TransIn ? 1 : -1);
                // The callback fires exactly once per Initiate, on the frame ratio passes 1, after
                // the state has moved to WaitingMiddle.
                if (state == State.TransIn && ratio > 1)
                {
                    ratio = 1;
                    state = State.WaitingMiddle;
                    if (callback != null)
                        callback();
                }
                // The transition ends when ratio drops below 0 during TransOut.
                if (state == State.TransOut && ratio < 0)
                {
                    ratio = 0;
                    state = State.Off;
                }
            }
            /// <summary>
            /// While covering or holding, the black bar grows from the left edge (ratio above 1 is
            /// clamped to full width). While uncovering, its left edge moves right as ratio falls,
            /// until nothing remains.
            /// </summary>
            public void Draw()
            {
                if (Playing)
                {
                    Rectangle r = new Rectangle(0, 0, 0, MelradexGame.Draw2D.Device.Viewport.Height);
                    if (state != State.TransOut)
                    {
                        r.Width = (int)(MelradexGame.Draw2D.Device.Viewport.Width * Utils.clampRatio(ratio));
                    }
                    else
                    {
                        // At ratio 1 the bar starts at x 0 and covers everything. At ratio 0.25 it
                        // starts at 75% of the width.
                        r.X = (int)(MelradexGame.Draw2D.Device.Viewport.Width * (1 - ratio));
                        r.Width = MelradexGame.Draw2D.Device.Viewport.Width - r.X;
                    }
                    MelradexGame.Draw2D.SpriteBatch.Draw(MelradexGame.Draw2D.BlankTex, r, Color.Black);
                }
            }
        }

        /// <summary>
        /// Race flag state: set by CheckAndDoDeferredReset and changed by UpdateFlags and
        /// UpdateRanks.
        /// </summary>
        bool stateMustRaiseGreenFlag = false;
        bool stateCautionFlagOut = false;
        bool stateMustRestart = false;
        bool stateMustSFXRollingStart = false;
        bool statePlayerLastLap = false;
        bool stateRaceFinished = false;

        /// <summary>
        /// None means no garage or paint-shop screen is showing.
        /// </summary>
        public enum GaragePaintShop { None, Garage, PaintShop };
    }
}
