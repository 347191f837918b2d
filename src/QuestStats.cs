/*
 * Serializable quest progress, one QuestTowerStats per quest level, with skull and time totals,
 * reveal rules and achievement checks. Verify must run after loading, since the other members
 * index Towers directly and assume every entry exists.
 */
using System;
using TowerFall;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public class QuestStats
	{
		public QuestTowerStats[] Towers;

		public void AchievementCheck()
		{
			// Reads towers up to index 7 and ASCENSION_ID, so it depends on Verify having sized
			// and filled the array.
			if (Towers[0].CompletedNormal && Towers[1].CompletedNormal && Towers[2].CompletedNormal)
				UnlockData.UnlockAchievement("QUEST_A");
			if (Towers[UnlockData.ASCENSION_ID].CompletedNormal)
				UnlockData.UnlockAchievement("QUEST_B");
			if (TotalRedSkulls >= 8)
				UnlockData.UnlockAchievement("QUEST_C");
			if (TotalRedSkulls >= 14)
				UnlockData.UnlockAchievement("QUEST_D");
			if (Towers[7].CompletedNoDeaths)
				UnlockData.UnlockAchievement("QUEST_E");
		}

		public void Verify()
		{
			Towers = Calc.VerifyLength(Towers, GameData.QuestLevels.Length);
			// Entries still null after the length check get fresh stats, and tower 0 is always
			// marked revealed.
			for (int i = 0; i < Towers.Length; i++)
			if (Towers[i] == null)
				Towers[i] = new QuestTowerStats();
			Towers[0].Revealed = true;
		}

		public void RevealAll()
		{
			foreach (QuestTowerStats stats in Towers)
				stats.Revealed = true;
		}

		public bool ShouldRevealTower(int towerID)
		{
			// An already revealed tower returns false, so this reports only a reveal that is still
			// pending.
			if (Towers[towerID].Revealed)
				return false;
			int needed;
			switch (towerID)
			{
				case 1:
				case 2:
					needed = 1;
					break;
				case 3:
				case 4:
				case 5:
				case 6:
					needed = 3;
					break;
				case 7:
					needed = 7;
					break;
				//Sunken City, Moonstone, TowerForge
				case 8:
				case 9:
				case 10:
					needed = 8;
					break;
				//Ascension
				case 11:
					needed = 11;
					break;
				//Gauntlet A
				case 12:
					needed = 12;
					break;
				//Gauntlet B
				case 13:
					needed = 13;
					break;
				default:
					return true;
			}
			// needed counts leading towers: a tower reveals once towers 0 through needed-1 are
			// each beaten on normal or hardcore. For example, tower 3 needs towers 0, 1 and 2. IDs
			// not listed, such as 0, return true at once.
			for (int i = 0; i < needed; i++)
				if (!Towers[i].CompletedNormal && !Towers[i].CompletedHardcore)
					return false;
			return true;
		}

		public int TotalWhiteSkulls
		{
			get
			{
				int count = 0;
				foreach (QuestTowerStats stats in Towers)
					if (stats.CompletedNormal)
						count++;
				return count;
			}
		}

		public int TotalRedSkulls
		{
			get
			{
				int count = 0;
				foreach (QuestTowerStats stats in Towers)
					if (stats.CompletedHardcore)
						count++;
				return count;
			}
		}

		public int TotalGoldSkulls
		{
			get
			{
				int count = 0;
				foreach (QuestTowerStats stats in Towers)
					if (stats.CompletedNoDeaths)
						count++;
				return count;
			}
		}

		public long TotalSoloTime
		{
			get
			{
				long time = 0;
				foreach (QuestTowerStats stats in Towers)
				{
					// All or nothing: one tower with no recorded time (0) makes the total 0 rather
					// than a partial sum.
					if (stats.Best1PTime == 0)
						return 0;
					time += stats.Best1PTime;
				}
				return time;
			}
		}

		public long TotalCoopTime
		{
			get
			{
				long time = 0;
				foreach (QuestTowerStats stats in Towers)
				{
					if (stats.Best2PTime == 0)
						return 0;
					time += stats.Best2PTime;
				}
				return time;
			}
		}

		public ulong TotalDeaths
		{
			get
			{
				ulong count = 0;
				foreach (QuestTowerStats stats in Towers)
					count += stats.TotalDeaths;
				return count;
			}
		}

		public ulong TotalAttempts
		{
			get
			{
				ulong count = 0;
				foreach (QuestTowerStats stats in Towers)
					count += stats.TotalAttempts;
				return count;
			}
		}
	}
}
