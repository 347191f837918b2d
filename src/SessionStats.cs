/*
 * Versus statistics for this run of the program only (nothing is saved): play time, matches,
 * rounds and kills, plus per-archer kills, deaths, self kills, wins and matches played.
 */
using System.Globalization;

namespace TowerFall
{
	public static class SessionStats
	{
		public static long TimePlayed;
		public static int MatchesPlayed;
		public static int RoundsPlayed;
		public static int TotalVersusKills;

		public static int[] ArcherKills;
		public static int[] ArcherDeaths;
		public static int[] ArcherSelfKills;
		public static int[] ArcherWins;
		public static int[] ArcherPlays;

		public static void Initialize()
		{
			TimePlayed = 0;
			MatchesPlayed = RoundsPlayed = TotalVersusKills = 0;
			ArcherKills = new int[ArcherData.Amount];
			ArcherDeaths = new int[ArcherData.Amount];
			ArcherSelfKills = new int[ArcherData.Amount];
			ArcherWins = new int[ArcherData.Amount];
			ArcherPlays = new int[ArcherData.Amount];
		}

		/// <summary>
		/// Counts a death of the player, and a kill for the killer unless it was the environment
		/// (-1), the player itself or a teammate.
		/// </summary>
		public static void RegisterVersusKill(int killerIndex, int playerIndex, bool teamKill)
		{
			int victim = TFGame.Characters[playerIndex];
			ArcherDeaths[victim]++;
			if (killerIndex == playerIndex)
				ArcherSelfKills[victim]++;
			else if (killerIndex != -1 && !teamKill)
			{
				ArcherKills[TFGame.Characters[killerIndex]]++;
				TotalVersusKills++;
			}
		}

		public static void RegisterArcherWin(int playerIndex)
		{
			ArcherWins[TFGame.Characters[playerIndex]]++;
		}

		public static void RegisterArcherPlays()
		{
			for (int i = 0; i < 4; i++)
				if (TFGame.Players[i])
					ArcherPlays[TFGame.Characters[i]]++;
		}

		/// <summary>
		/// Wins per match played, as a whole percentage, e.g. "50%".
		/// </summary>
		public static string GetWinRatio(int archer)
		{
			if (ArcherPlays[archer] == 0)
				return "0%";
			return (ArcherWins[archer] * 100 / ArcherPlays[archer]).ToString(CultureInfo.InvariantCulture) + "%";
		}

		/// <summary>
		/// Kills per death with two decimals; with no deaths the kills themselves.
		/// </summary>
		public static string GetKillDeathRatio(int archer)
		{
			float ratio = ArcherDeaths[archer] == 0 ? ArcherKills[archer] : (float)ArcherKills[archer] / ArcherDeaths[archer];
			return ratio.ToString("0.00", CultureInfo.InvariantCulture);
		}
	}
}
