/*
 * Save record of one trial: attempts, best time (ticks, 0 = never finished) and which goal times
 * were beaten. A struct, so the save's jagged array needs no filling after it is resized.
 */
using System;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public struct TrialsLevelStats
	{
		public ulong Attempts;
		public long BestTime;
		public bool UnlockedGold;
		public bool UnlockedDiamond;
		public bool UnlockedDevTime;

		/// <summary>
		/// The small map icon of the best goal reached, or null before any goal is beaten.
		/// </summary>
		public Sprite<int> GetSmallAwardIcon()
		{
			if (UnlockedDevTime)
				return TFGame.MenuSpriteData.GetSpriteInt("DevTimeSmall");
			if (UnlockedDiamond)
				return TFGame.MenuSpriteData.GetSpriteInt("DiamondSmall");
			if (UnlockedGold)
				return TFGame.MenuSpriteData.GetSpriteInt("GoldSmall");
			return null;
		}
	}
}
