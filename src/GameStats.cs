/*
 * Serializable player statistics: counters, per-archer win and award tables and per-tower play
 * counts, with Verify bringing an older or differently sized save in line with the current game
 * data.
 */
using System;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public class GameStats
	{
		public long TimePlayed;
		public KillStats Kills;
		public KillStats Deaths;
		public ulong[] Wins;
		public ulong[][] Awards;
		public int VersusTipMatches;
		public VariantPresetData[] VariantPresets;

		public ulong[] VersusTowerPlays;

		public int TimesLaunched;
		public int TotalVersusKills;
		public int MatchesPlayed;
		public int RoundsPlayed;
		public int ArrowsShot;
		public int ArrowsCollected;
		public int ArrowsCaught;
		public int TreasuresTaken;
		public int Dodges;
		public int Jumps;
		public int VersusRandomPlays;

		public void ClearTips()
		{
			VersusTipMatches = 0;
		}

		public void ClearAwards()
		{
			// Awards is indexed [award][archer]. The outer length follows VersusAwards.Awards, and
			// each inner array holds one zeroed counter per archer.
			Awards = new ulong[VersusAwards.Awards.Length][];
			for (int i = 0; i < Awards.Length; i++)
				Awards[i] = new ulong[ArcherData.Amount];
		}

		public void AchievementCheck()
		{
		}

		public void Verify(Version version)
		{
			if (version < new Version(1, 2, 0, 99))
				ClearAwards();
			if (version < new Version(1, 2, 0, 120))
			{
				if (VersusTipMatches >= 32)
					VersusTipMatches = 31;
			}
			// Each table then goes through Calc.VerifyLength against the current tower, archer and
			// award counts, and VariantPresets against a fixed 5.
			VersusTowerPlays = Calc.VerifyLength(VersusTowerPlays, GameData.VersusTowers.Count);
			Wins = Calc.VerifyLength(Wins, ArcherData.Amount);
			Awards = Calc.VerifyLength(Awards, VersusAwards.Awards.Length, ArcherData.Amount);
			VariantPresets = Calc.VerifyLength(VariantPresets, 5);
		}

		public void RegisterVersusTowerSelection(int towerID)
		{
		}

		public void RegisterVersusKill(int killerIndex)
		{
		}
	}
}
