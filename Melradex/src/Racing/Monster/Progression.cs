using System;

namespace Melradex.Racing.Monster
{
    /// <summary>
    /// Generic methods on Progression of Levels
    /// </summary>
    public class Progression
    {

        /// <summary>
        /// If previous level has a record, then the level is open
        /// </summary>
        public static bool IsLevelLocked(int level)
        {
            // Level 0 is never locked.
            if (level == 0) return false;

            // Opens if the previous level or any later one up to index 11 has a record, so one
            // record unlocks it and every level before it.
            for (int i = level - 1; i < Level.NbLevels; i++)
            {
                if (GhostReplay.UserRecords[i].IsSet) return false;
            }
            return true;
        }

        /// <summary>
        /// How many stars I have for each level
        /// </summary>
        public static byte StarsForEachLevel(int level)
        {
            return StarsForEachLevel(level, GhostReplay.UserRecords[level]);
        }

        /// <summary>
        /// How many stars are there for a user record
        /// </summary>
        public static byte StarsForEachLevel(int level, GhostReplay userRecord)
        {
            // Ratings: no record gives 0 stars and any record 1. Each higher star needs a strictly
            // faster time, so equalling a threshold does not earn it.
            byte numStars = 0;
            if (userRecord.IsSet) numStars = 1;

            bool hasOneStar = numStars > 0;
            if (hasOneStar && userRecord.TotalTime < GhostReplay.MelradexRecords2Stars[level].TotalTime) numStars = 2;
            if (numStars == 2 && userRecord.TotalTime < GhostReplay.MelradexRecords3Stars[level].TotalTime) numStars = 3;

            return numStars;
        }

        /// <summary>
        /// We have finished the last level. Whether this level was opened before doesn't count
        /// </summary>
        public static bool IsNextLevelUnlocked
        {
            // True for every level but the last, whatever records exist.
            get { return !IsLastLevel; }
        }

        /// <summary>
        /// Index 11 is the last of the twelve levels used in IsLevelLocked.
        /// </summary>
        private static bool IsLastLevel
        {
            get { return Level.CurrentIndex == 11; }
        }
        
        /// <summary>
        /// The time for the next star: the 2-star time at 1 star, the 3-star time at 2 or 3 stars,
        /// and null without a record.
        /// </summary>
        public static TimeSpan? Target(int level)
        {
            int stars = StarsForEachLevel(level);
            if (stars < 1) return null;

            GhostReplay gh = stars == 1 ? GhostReplay.MelradexRecords2Stars[level] : GhostReplay.MelradexRecords3Stars[level];
            return gh.TotalTime;
        }

        /// <summary>
        /// Differe between records
        /// </summary>
        public static string DifferenceToTarget(int level, out bool isPositive)
        {
            GhostReplay userRecord = GhostReplay.UserRecords[level];
            TimeSpan? devRecord = Target(level);

            // With no record or no target, the result is an empty string with isPositive set to
            // true.
            if (!userRecord.IsSet || !devRecord.HasValue)
            {
                isPositive = true;
                return "";
            }

            return DifferenceToTarget(userRecord.TotalTime, devRecord.Value, out isPositive);
        }

        /// <summary>
        /// Differe between records
        /// </summary>
        public static string DifferenceToTarget(TimeSpan userRecord, TimeSpan devRecord, out bool isPositive)
        {
            TimeSpan diff = userRecord - devRecord;
            // A positive difference means the user is slower. Zero counts as positive; for example
            // 1:05 against a 1:02 target gives +3 s.
            isPositive = diff.TotalMilliseconds >= 0;

            return Utils.Format_TimeSpan(diff, true);
        }
    }
}
