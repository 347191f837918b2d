/*
 * Save section of the expansion's co-op campaign: one record per tower, tower reveal rules, and
 * totals per player count (summed best times, which stay 0 until every tower has one, and summed
 * curses).
 */
using System;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public class DarkWorldStats
	{
		public DarkWorldTowerStats[] Towers;

		public void AchievementCheck()
		{
			bool normal = true;
			bool legendary = true;
			foreach (DarkWorldTowerStats stats in Towers)
			{
				normal &= stats.CompletedNormal;
				legendary &= stats.CompletedLegendary;
			}
			if (normal)
				UnlockData.UnlockAchievement("DARK_WORLD_A");
			if (legendary)
				UnlockData.UnlockAchievement("DARK_WORLD_B");
		}

		public void Verify()
		{
			Towers = Calc.VerifyLength(Towers, GameData.DarkWorldTowers.Count);
			for (int i = 0; i < Towers.Length; i++)
				if (Towers[i] == null)
					Towers[i] = new DarkWorldTowerStats();
			Towers[0].Revealed = true;
		}

		public void RevealAll()
		{
			foreach (DarkWorldTowerStats stats in Towers)
				stats.Revealed = true;
		}

		/// <summary>
		/// A hidden tower is revealed once every tower before it has been completed.
		/// </summary>
		public bool ShouldRevealTower(int towerID)
		{
			if (Towers[towerID].Revealed)
				return false;
			for (int i = 0; i < towerID; i++)
				if (!Towers[i].CompletedNormal)
					return false;
			return true;
		}

		public long Total1PTime { get { return TotalTime(s => s.Best1PTime); } }
		public long Total2PTime { get { return TotalTime(s => s.Best2PTime); } }
		public long Total3PTime { get { return TotalTime(s => s.Best3PTime); } }
		public long Total4PTime { get { return TotalTime(s => s.Best4PTime); } }

		public int Total1PCurses { get { return TotalCurses(s => s.Most1PCurses); } }
		public int Total2PCurses { get { return TotalCurses(s => s.Most2PCurses); } }
		public int Total3PCurses { get { return TotalCurses(s => s.Most3PCurses); } }
		public int Total4PCurses { get { return TotalCurses(s => s.Most4PCurses); } }

		private long TotalTime(Func<DarkWorldTowerStats, long> best)
		{
			long time = 0;
			foreach (DarkWorldTowerStats stats in Towers)
			{
				if (best(stats) == 0)
					return 0;
				time += best(stats);
			}
			return time;
		}

		private int TotalCurses(Func<DarkWorldTowerStats, int> most)
		{
			int curses = 0;
			foreach (DarkWorldTowerStats stats in Towers)
				curses += most(stats);
			return curses;
		}
	}
}
