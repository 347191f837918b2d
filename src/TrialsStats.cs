/*
 * Serializable best-time and medal records for a two-dimensional grid of trial levels, summed into
 * totals for display and achievements.
 */
using System;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public class TrialsStats
	{
		public TrialsLevelStats[][] Levels;

		public void AchievementCheck()
		{
			if (TotalDiamonds >= 10)
				UnlockData.UnlockAchievement("TRIALS_A");
			if (TotalDiamonds >= 30)
				UnlockData.UnlockAchievement("TRIALS_B");
			// TotalTimeMinutes stays 0 until every level has a time, so this achievement needs a
			// complete set whose sum is at most 3 minutes, e.g. 2.5 minutes overall.
			double total = TotalTimeMinutes;
			if (total > 0 && total <= 3)
				UnlockData.UnlockAchievement("TRIALS_C");
		}

		public void Verify()
		{
			// Both dimensions follow GameData.TrialsLevels through Calc.VerifyLength.
			Levels = Calc.VerifyLength(Levels, GameData.TrialsLevels.GetLength(0), GameData.TrialsLevels.GetLength(1));
		}

		public String GetTotalTimeString()
		{
			long total = 0;
			foreach (TrialsLevelStats[] stats in Levels)
			foreach (TrialsLevelStats stat in stats)
			{
				// BestTime is in ticks and 0 means unbeaten, so one unbeaten level makes the
				// string empty.
				if (stat.BestTime == 0)
					return "";
				total += stat.BestTime;
			}
			return TrialsResults.GetTimeString(total);
		}

		public double TotalTimeMinutes
		{
			get
			{
				double total = 0;
				foreach (TrialsLevelStats[] stats in Levels)
				foreach (TrialsLevelStats stat in stats)
				{
					// Same all-or-nothing rule: any level without a time yields 0 rather than a
					// partial sum.
					if (stat.BestTime == 0)
						return 0;
					total += TimeSpan.FromTicks(stat.BestTime).TotalMinutes;
				}
				return total;
			}
		}

		public int TotalGolds
		{
			get
			{
				int total = 0;
				foreach (TrialsLevelStats[] stats in Levels)
				foreach (TrialsLevelStats stat in stats)
				{
					if (stat.UnlockedGold)
						total++;
				}
				return total;
			}
		}

		public int TotalDiamonds
		{
			get
			{
				int total = 0;
				foreach (TrialsLevelStats[] stats in Levels)
				foreach (TrialsLevelStats stat in stats)
				{
					if (stat.UnlockedDiamond)
						total++;
				}
				return total;
			}
		}

		public int TotalDevTimes
		{
			get
			{
				int total = 0;
				foreach (TrialsLevelStats[] stats in Levels)
				foreach (TrialsLevelStats stat in stats)
				{
					if (stat.UnlockedDevTime)
						total++;
				}
				return total;
			}
		}
	}
}
