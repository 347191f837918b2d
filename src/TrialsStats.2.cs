/*
 * Keeps the time-trial records as a world-by-level grid of TrialsLevelStats and totals them into
 * medal counts and an overall best time. A BestTime of 0 marks a level that has never been
 * cleared, which makes the time totals report nothing. AchievementCheck reads those totals to
 * award medal and speed achievements. Verify must run before use, so that the grid matches the
 * dimensions of GameData.TrialsLevels.
 */
using System;

namespace TowerFall
{
    [Serializable]
    public class TrialsStats
    {
        /// <summary>
        /// Indexed first by world and then by level within that world, matching the two dimensions
        /// of GameData.TrialsLevels.
        /// </summary>
        public TrialsLevelStats[][] Levels;

        /// <summary>
        /// Can be called repeatedly, because each achievement is only set again.
        /// </summary>
        public void AchievementCheck()
        {
            if (TotalDiamonds >= 10)
                UnlockData.UnlockAchievement("TRIALS_A");
            if (TotalDiamonds >= 30)
                UnlockData.UnlockAchievement("TRIALS_B");

            double minutes = TotalTimeMinutes;
            // The lower bound excludes the 0 that TotalTimeMinutes returns while any level is
            // uncleared, so an incomplete record cannot earn the time achievement.
            if (minutes > 0 && minutes <= 2)
                UnlockData.UnlockAchievement("TRIALS_C");
        }

        public void Verify()
        {
            // Monocle.Calc.VerifyLength is passed both grid dimensions of GameData.TrialsLevels,
            // and its result replaces Levels.
            Levels = Monocle.Calc.VerifyLength(Levels, GameData.TrialsLevels.GetLength(0), GameData.TrialsLevels.GetLength(1));
        }

        /// <summary>
        /// Returns an empty string unless every level has a best time, because a partial sum would
        /// understate the total.
        /// </summary>
        public string GetTotalTimeString()
        {
            long totalTime = 0;
            foreach (TrialsLevelStats[] worldStat in Levels)
            {
                foreach (TrialsLevelStats level in worldStat)
                {
                    // A BestTime of 0 means the level has no recorded time.
                    if (level.BestTime == 0L)
                        return "";
                    totalTime += level.BestTime;
                }
            }
            return TrialsResults.GetTimeString(totalTime);
        }

        public double TotalTimeMinutes
        {
            get
            {
                double total = 0;
                foreach (TrialsLevelStats[] worldStat in Levels)
                {
                    foreach (TrialsLevelStats level in worldStat)
                    {
                        if (level.BestTime == 0L)
                            return 0;
                        // BestTime is stored in ticks: 10,000,000 ticks make one second, so a
                        // two-minute total is 1,200,000,000 ticks.
                        total += TimeSpan.FromTicks(level.BestTime).TotalMinutes;
                    }
                }
                return total;
            }
        }

        public int TotalGolds
        {
            get
            {
                int total = 0;
                foreach (TrialsLevelStats[] worldStat in Levels)
                {
                    foreach (TrialsLevelStats level in worldStat)
                    {
                        if (level.UnlockedGold)
                            total += 1;
                    }
                }
                return total;
            }
        }

        public int TotalDiamonds
        {
            get
            {
                int total = 0;
                foreach (TrialsLevelStats[] worldStat in Levels)
                {
                    foreach (TrialsLevelStats level in worldStat)
                    {
                        if (level.UnlockedDiamond)
                            total += 1;
                    }
                }
                return total;
            }
        }

        public int TotalDevTimes
        {
            get
            {
                int total = 0;
                foreach (TrialsLevelStats[] worldStat in Levels)
                {
                    foreach (TrialsLevelStats level in worldStat)
                    {
                        if (level.UnlockedDevTime)
                            total += 1;
                    }
                }
                return total;
            }
        }

        public int CalculateChecksum(long timePlayed)
        {
            int checksum = 0;
            for (int w = 0; w < Levels.Length; w++)
            {
                for (int l = 0; l < Levels[w].Length; l++)
                {
                    checksum += Levels[w][l].CalculateChecksum(w + l * 3 + 1, timePlayed);
                }
            }
            return 0;
        }
    }
}
