/*
 * Serializable record of one quest tower: completion flags, best solo and co-op times, and death
 * and attempt counts.
 */
using System;
using TowerFall;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	[Serializable]
	public class QuestTowerStats
	{
		public bool Revealed;
		public bool CompletedNormal;
		public bool CompletedHardcore;
		public bool CompletedNoDeaths;
		public long Best1PTime;
		public long Best2PTime;
		public ulong TotalDeaths;
		public ulong TotalAttempts;

		public void BeatNormal()
		{
			CompletedNormal = true;
		}

		public void BeatHardcore(int players, long time, bool noDeaths)
		{
			// Hardcore implies normal. A stored time of 0 means none yet, so the first run is
			// taken as is and later runs keep the minimum. Flags are set before the player check,
			// so an unsupported count still marks completion before throwing.
			CompletedNormal = CompletedHardcore = true;
			if (noDeaths)
				CompletedNoDeaths = true;
			if (players == 1)
			{
				if (Best1PTime == 0)
					Best1PTime = time;
				else
					Best1PTime = Math.Min(Best1PTime, time);
			}
			else if (players == 2)
			{
				if (Best2PTime == 0)
					Best2PTime = time;
				else
					Best2PTime = Math.Min(Best2PTime, time);
			}
			else
				throw new Exception("Unsupported player amount!");
		}
	}
}
