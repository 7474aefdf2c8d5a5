/*
 * Tracks which car models are unlocked, stores those flags as one byte per model, and shows each
 * locked model's challenge as a 3D menu panel. A LockCondition names the track, lap count, start
 * position, difficulty and caution-flag setting of the race that unlocks a model. LaunchChallenge
 * copies those settings into RaceLogic and starts the race; CheckNewCarJustUnlocked compares the
 * finished race's settings with each locked model. Panels are filled by PreRender through
 * PreRenderCallback and drawn by RenderCallback.
 */
using Melradex.Menus3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Melradex.Racing {
    public class Progression {
        public static Progression Instance;
        public static void LoadContent() {
            // The monster-truck game keeps one flag; the others keep one per car model.
            Instance = new Progression(MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck ?
                1
                        : Car.NumberOfDifferentCarModels);
        }
        public void ResetWithLoadData(byte[] loadData) {
            // Any nonzero byte unlocks its model; only the first loadData.Length flags change, so
            // loadData may be no longer than the flag array.
            for (int i = 0; i < loadData.Length; i++) isUnlocked[i] = loadData[i] > 0;
        }
        bool[] isUnlocked;
        Menu3DItem[] prompts;
        public byte[] SaveData {
            get {
                var retData = new byte[isUnlocked.Length];
                for (int i = 0; i < retData.Length; i++)
                    retData[i] = (byte)(isUnlocked[i] ? 1 : 0);
                return retData;
            }
        }
        public struct LockCondition {
            public readonly bool AlwaysUnlocked;
            readonly int Level, LapCountIndex, StartPosIndex, Difficulty, CautionFlags;
            public LockCondition(int level, int lapCountIndex, int startPosIndex, int difficulty, int cautionFlags) {
                AlwaysUnlocked = false;
                Level = level; LapCountIndex = lapCountIndex; StartPosIndex = startPosIndex; Difficulty = difficulty; CautionFlags = cautionFlags;
            }
            public LockCondition(bool alwaysUnlocked) {
                // Only true is accepted; the indices become −1, and CheckJustUnlocked returns
                // false for such a condition before comparing any index.
                if (!alwaysUnlocked) throw new Exception("must use the other constructor");
                AlwaysUnlocked = true;
                Level = LapCountIndex = StartPosIndex = Difficulty = CautionFlags = -1;
            }
            public string ChallengePrompt {
                get {
                    // Five lines, each looked up by index: track name, lap count with " LAPS",
                    // start position, difficulty and caution flags.
                    return RoadTrack.TrackNamesUsableInSentences[Level] + Utils.newLine +
                        GameSpecifics.Data.LapCountChoices[LapCountIndex] + " LAPS" + Utils.newLine +
                        RaceLogic.StartPosChoices[StartPosIndex] + Utils.newLine +
                        RaceLogic.DifficultyNames[Difficulty] + Utils.newLine +
                        RaceLogic.CautionFlagNames[CautionFlags];
                }
            }
            public static readonly string Title = "LOCKED";
            public static readonly string CommonPrompt = "WINNING PRIZE OF" + Utils.newLine + Utils.newLine + "RACE OF" + Utils.newLine + "START POSITION" + Utils.newLine
                + "DIFFICULTY" + Utils.newLine + "CAUTION FLAGS";
            public bool CheckJustUnlocked() {
                // StartPosIndex is zero-based while SettingGridPos is one-based, hence the + 1
                // here and in ApplySettings: index 0 matches grid position 1.
                return (!AlwaysUnlocked) && Level == RaceLogic.Instance.SettingRaceTrack.Value && LapCountIndex == RaceLogic.Instance.SettingLapCount.Value && StartPosIndex + 1 == RaceLogic.Instance.SettingGridPos.Value && Difficulty == RaceLogic.Instance.SettingDifficulty.Value
                    && CautionFlags == RaceLogic.Instance.SettingCautionFlags.Value;
            }
            public void ApplySettings() {
                RaceLogic.Instance.SettingRaceTrack.Value = Level; RaceLogic.Instance.SettingLapCount.Value = LapCountIndex;
                RaceLogic.Instance.SettingGridPos.Value = StartPosIndex + 1; RaceLogic.Instance.SettingDifficulty.Value = Difficulty;
                RaceLogic.Instance.SettingCautionFlags.Value = CautionFlags;
            }
        }
        public void LaunchChallenge() {
            // The garage selection is the model index, so the race started is the one that unlocks
            // the model on display.
            GameSpecifics.Data.LockConditions[Garage.Selection].ApplySettings();
            RaceLogic.Instance.StartRaceWithTransition(true);
        }
        public Progression(int numberOfCarModels) {
            isUnlocked = new bool[numberOfCarModels];
            // For the monster-truck game the constructor stops here: its single flag stays false
            // and prompts stays null.
            if (MelradexGame.Id == MelradexGame.ID.Racing3MonsterTruck) return;
            prompts = new Menu3DItem[numberOfCarModels];
            // The loop below rewrites every flag, model 0 included, from its lock condition.
            isUnlocked[0] = true;
            for (int i = 0; i < numberOfCarModels; i++) {
                if (GameSpecifics.Data.LockConditions[i].AlwaysUnlocked) {
                    isUnlocked[i] = true;
                } else {
                    isUnlocked[i] = false;
                    // The name is Title, two blank lines, then the five challenge lines, seven
                    // line breaks in all; PreRenderCallback relies on this layout.
                    prompts[i] = new Menu3DItem(-1, LockCondition.Title + Utils.newLine + Utils.newLine + Utils.newLine + GameSpecifics.Data.LockConditions[i].ChallengePrompt);
                    prompts[i].settings.RotateLeft = false;
                    prompts[i].settings.PosLeftMax = 0;
                    var scaling = 3.3f;
                    // Height and depth scale grow by 3.3 so the panel holds the extra rows.
                    prompts[i].settings.Height = (int)(prompts[i].settings.Height * scaling);
                    prompts[i].settings.Scale.Z *= scaling;
                    prompts[i].settings.CustomPreRenderCallback = PreRenderCallback;
                    prompts[i].settings.ColorOverridden = Vector3.One;
                    prompts[i].PositionY = 0.33f;
                }
            }
        }
        /// <summary>
        /// Counts newline characters, so text of n lines gives n − 1; a prompt name gives 7, drawn
        /// as rows 0 to 6.
        /// </summary>
        static int CountLines(string s) {
            int numRows = 0;
            foreach (char c in s.ToCharArray()) if (c == Utils.newLineChar) numRows++;
            return numRows;
        }
        static void PreRenderCallback(Menu3DItem myself) {
            myself.copyBorderTexture(true);
            int numRows = CountLines(myself.Name);
            // CommonPrompt splits into 6 labels, so label i-1 exists for rows 1 to 6.
            // challengeLines[i+1] picks the track, laps, start, difficulty and caution lines for rows 2
            // to 6. Changing the line breaks in either string shifts these indices.
            var allLinesLockCondition = LockCondition.CommonPrompt.Split(Utils.newLineChar);
            var challengeLines = myself.Name.Split(Utils.newLineChar);
            for (int i = 0; i < numRows; i++) {
                // Row 0 is the red title, row 1 a gold label, the remaining labels white.
                var color = i == 0 ? Color.Red : (i == 1 ? Color.Gold : Color.White);
                var s = i == 0 ? LockCondition.Title : allLinesLockCondition[i - 1];
                var size = MelradexGame.Draw2D.Font.MeasureString(s);
                // Rows centre on 55% of the panel height over three line spacings: with 7 rows,
                // row 0 sits 1.5 spacings above the centre and row 6 about 1.07 below.
                var rowY = (myself.settings.Height) * 0.55f + MelradexGame.Draw2D.Font.LineSpacing * 3 * (((float)i - (float)numRows / 2) / numRows);
                var scale = 0.6f;
                var leftColumnX = myself.settings.Width * 0.4f;
                // Rows 0 and 1 use the column at 40% of the width; other labels start from 10% of
                // the width plus half their scaled width.
                var labelX = (i == 0 || i == 1) ? leftColumnX : (myself.settings.Width) * 0.1f + size.X * scale / 2;
                    MelradexGame.Draw2D.DrawStringOutlined(s, MelradexGame.Draw2D.Font, new Vector2(labelX, rowY), color, scale);
                // Only rows 2 to 6 carry a challenge value: row 2's goes in the left column, the
                // others half their scaled width right of the middle.
                if (i < 2) continue;
                s = challengeLines[i + 1];
                size = MelradexGame.Draw2D.Font.MeasureString(s);
                MelradexGame.Draw2D.DrawStringOutlined(s, MelradexGame.Draw2D.Font, new Vector2((i == 2) ? leftColumnX :
                            ((myself.settings.Width / 2) + size.X * scale / 2), rowY), Color.Gold,scale);
            }
        }
        public bool IsLocked(int carSpecID) { return !isUnlocked[carSpecID]; }
        public static bool DeferredRender = false;
        static int LastRenderedOnFrame = -1;
        public static void RenderCallback(int callbackCode, float parentMenuTransition, float itemTransition, Vector3 selectedColor) {
            // Draws at most once per frame however many menu items call back; the arguments are
            // not read.
            if (MelradexGame.CurrentFrame > LastRenderedOnFrame) {
                LastRenderedOnFrame = MelradexGame.CurrentFrame;
                for (int i = 0; i < Instance.prompts.Length; i++) {
                    if (Instance.prompts[i] == null) continue;
                    // Only locked models with a prompt are drawn, each told whether it is the
                    // garage selection.
                    if (!Instance.IsLocked(i)) continue;
                    Instance.prompts[i].Update(Garage.Selection == i);
                    Instance.prompts[i].DrawPass(Instance.prompts[i].Transition, 1f);
                }
            }
        }
        public void PreRender() {
            for (int i = 0; i < Instance.prompts.Length; i++) {
                if (Instance.prompts[i] == null) continue;
                Instance.prompts[i].PreRender();
            }
            // Pointing the device back at the back buffer ends the prompts' off-screen pass before
            // DeferredRender is cleared.
            MelradexGame.Draw2D.Device.SetRenderTarget(null);
            DeferredRender = false;
        }
        /// <summary>
        /// called just after race finishes
        /// </summary>
        /// <returns>carSpecID of the newly unlocked vehicle</returns>
        public int? CheckNewCarJustUnlocked() {
            // Only the first matching locked model is unlocked per call, and progress is saved at
            // once.
            for (int i = 0; i < isUnlocked.Length; i++) {
                if (IsLocked(i) && GameSpecifics.Data.LockConditions[i].CheckJustUnlocked()) {
                    isUnlocked[i] = true;
                    SaveLoad.Save();
                    return i;
                }
            }
            return null;
        }
    }
}
