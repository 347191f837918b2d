/*
 * Archives page of lifetime versus figures from SaveData.Stats, built once in the constructor:
 * two columns of totals (time, launches, matches, rounds, kills, arrows, treasure, dodges and
 * jumps), then a table of wins, kills and deaths per unlocked archer in that archer's colour.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesStatsPage : ArchivesPage
	{
		private static readonly Color TitleColor = Calc.HexToColor("E0B86D");
		private static readonly Color ValueColor = Calc.HexToColor("E6F77B");

		public ArchivesStatsPage()
			: base("STATS")
		{
			GameStats stats = SaveData.Instance.Stats;
			TimeSpan time = TimeSpan.FromTicks(stats.TimePlayed);
			AddStat(-40f, 0f, "PLAY TIME:", (int)time.TotalHours + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00"));
			AddStat(-40f, 10f, "LAUNCHES:", stats.TimesLaunched.ToString());
			AddStat(-40f, 20f, "MATCHES:", stats.MatchesPlayed.ToString());
			AddStat(-40f, 30f, "ROUNDS:", stats.RoundsPlayed.ToString());
			AddStat(-40f, 40f, "KILLS:", stats.TotalVersusKills.ToString());
			AddStat(90f, 0f, "ARROWS SHOT:", stats.ArrowsShot.ToString());
			AddStat(90f, 10f, "ARROWS CAUGHT:", stats.ArrowsCaught.ToString());
			AddStat(90f, 20f, "TREASURES:", stats.TreasuresTaken.ToString());
			AddStat(90f, 30f, "DODGES:", stats.Dodges.ToString());
			AddStat(90f, 40f, "JUMPS:", stats.Jumps.ToString());

			string[] columns = { "WINS", "KILLS", "DEATHS" };
			for (int i = 0; i < columns.Length; i++)
				Add(new OutlineText(TFGame.Font, columns[i], new Vector2(-40f + 60f * i, 60f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center));

			float y = 72f;
			for (int j = 0; j < Math.Min(ArcherData.Amount, 8); j++)
			{
				if (!SaveData.Instance.Unlocks.GetArcherUnlocked(j))
					continue;
				string[] values = { stats.Wins[j].ToString(), stats.Kills[j].ToString(), stats.Deaths[j].ToString() };
				for (int i = 0; i < values.Length; i++)
				{
					OutlineText text = new OutlineText(TFGame.Font, values[i], new Vector2(-40f + 60f * i, y), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
					text.Color = ArcherData.Archers[j].ColorB;
					Add(text);
				}
				y += 10f;
			}
		}

		private void AddStat(float x, float y, string title, string value)
		{
			OutlineText text = new OutlineText(TFGame.Font, title, new Vector2(x, y), Text.HorizontalAlign.Right, Text.VerticalAlign.Center);
			text.Color = TitleColor;
			Add(text);
			text = new OutlineText(TFGame.Font, value, new Vector2(x + 6f, y), Text.HorizontalAlign.Left, Text.VerticalAlign.Center);
			text.Color = ValueColor;
			Add(text);
		}
	}
}
