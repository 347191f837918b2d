/*
 * Save record of one expansion tower: reveal and completion per difficulty, the eye awards, run
 * and death counts, and per player count the best time and the most curses a run was beaten with.
 */
using System;

namespace TowerFall
{
	[Serializable]
	public class DarkWorldTowerStats
	{
		public bool Revealed;
		public bool CompletedNormal;
		public bool CompletedHardcore;
		public bool CompletedLegendary;
		public bool EarnedEye;
		public bool EarnedGoldEye;
		public ulong Attempts;
		public ulong Deaths;
		public long Best1PTime;
		public long Best2PTime;
		public long Best3PTime;
		public long Best4PTime;
		public int Most1PCurses;
		public int Most2PCurses;
		public int Most3PCurses;
		public int Most4PCurses;

		/// <summary>
		/// Records a finished run. A harder difficulty also counts as the easier ones; a legendary
		/// run without continues earns the eye, and with no deaths as well the golden eye.
		/// </summary>
		public void Complete(DarkWorldDifficulties difficulty, int players, long time, int continues, int deaths, int curses)
		{
			CompletedNormal = true;
			if (difficulty >= DarkWorldDifficulties.Hardcore)
				CompletedHardcore = true;
			if (difficulty == DarkWorldDifficulties.Legendary)
			{
				CompletedLegendary = true;
				if (continues == 0)
				{
					EarnedEye = true;
					if (deaths == 0)
						EarnedGoldEye = true;
				}
			}

			switch (players)
			{
				case 1:
					Best1PTime = Best(Best1PTime, time);
					Most1PCurses = Math.Max(Most1PCurses, curses);
					break;
				case 2:
					Best2PTime = Best(Best2PTime, time);
					Most2PCurses = Math.Max(Most2PCurses, curses);
					break;
				case 3:
					Best3PTime = Best(Best3PTime, time);
					Most3PCurses = Math.Max(Most3PCurses, curses);
					break;
				case 4:
					Best4PTime = Best(Best4PTime, time);
					Most4PCurses = Math.Max(Most4PCurses, curses);
					break;
			}
		}

		private static long Best(long old, long time)
		{
			return old == 0 ? time : Math.Min(old, time);
		}
	}
}
