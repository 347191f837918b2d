/*
 * Shows community-wide totals read from global Steam stats once in the constructor: versus kills,
 * rounds played, the most-played tower and the archer with the most kills. Each is drawn as a
 * label with a double-size value below it, and the pairs sit 35 pixels apart. A kills total of
 * zero, including when TFGame.Steam is null, replaces all of this with a two-line failure message.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesGlobalStatsPage : ArchivesPage
	{
		public ArchivesGlobalStatsPage() : base("GLOBAL")
		{
			// Only a positive kills value lets the later reads run, so TFGame.Steam is non-null
			// wherever it is used below.
			long num = (TFGame.Steam != null) ? TFGame.Steam.Stats.GetGlobalStatLong("KILLS").longSender : 0L;
			if (num > 0L)
			{
				#region KILLS
				OutlineText outlineText = new OutlineText(TFGame.Font, "VERSUS KILLS:", new Vector2(0f, 8f), Text.HorizontalAlign.Center);
				outlineText.Color = Calc.HexToColor("B76C43");
				Add(outlineText);
				outlineText = new OutlineText(TFGame.Font, num.ToString(), new Vector2(0f, 20f), Text.HorizontalAlign.Center);
				outlineText.Scale = Vector2.One * 2f;
				outlineText.Color = Calc.HexToColor("FF6F1C");
				Add(outlineText);
				#endregion
				#region ROUNDS
				outlineText = new OutlineText(TFGame.Font, "ROUNDS PLAYED:", new Vector2(0f, 43f), Text.HorizontalAlign.Center);
				outlineText.Color = Calc.HexToColor("CCAC2C");
				Add(outlineText);
				long num2 = TFGame.Steam.Stats.GetGlobalStatLong("ROUNDS").longSender;
				outlineText = new OutlineText(TFGame.Font, num2.ToString(), new Vector2(0f, 55f), Text.HorizontalAlign.Center);
				outlineText.Scale = Vector2.One * 2f;
				outlineText.Color = Calc.HexToColor("FFCC00");
				Add(outlineText);
				#endregion
				#region bestTower
				int mostPlays = 0;
				long num3 = 0L;
				// Scans twelve per-tower play counters. Using >= lets a later index win a tie, so
				// plays of 9 at index 1 and 9 at index 2 give index 2.
				for (int i = 0; i < 12; i++)
				{
					long plays = TFGame.Steam.Stats.GetGlobalStatLong("VERSUS_PLAYS_" + i.ToString()).longSender;
					if (plays >= num3)
					{
						num3 = plays;
						mostPlays = i;
					}
				}
				string text;
				// With no plays anywhere, a placeholder is shown instead of naming the last index
				// the loop kept.
				if (num3 <= 0L)
				{
					text = "---";
				}
				else
				{
					text = GameData.VersusTowers[mostPlays].Theme.Name;
				}
				outlineText = new OutlineText(TFGame.Font, "MOST POPULAR TOWER:", new Vector2(0f, 78f), Text.HorizontalAlign.Center);
				outlineText.Color = Calc.HexToColor("8ECE27");
				Add(outlineText);
				outlineText = new OutlineText(TFGame.Font, text, new Vector2(0f, 90f), Text.HorizontalAlign.Center);
				outlineText.Scale = Vector2.One * 2f;
				outlineText.Color = Calc.HexToColor("9DFF00");
				Add(outlineText);
				#endregion
				#region best player
				int mostKillsIndex = 0;
				long mostKills = 0L;
				// The same scan runs over twelve per-archer kill counters, and the winning index
				// selects the player colours and the portrait name tables.
				for (int j = 0; j < 12; j++)
				{
					long kills = TFGame.Steam.Stats.GetGlobalStatLong("ARCHER_KILLS_" + j.ToString()).longSender;
					if (kills >= mostKills)
					{
						mostKills = kills;
						mostKillsIndex = j;
					}
				}
				Color color;
				Color lightColor;
				string archerName;
				// With no kills recorded, the label and name fall back to grey and a placeholder.
				if (mostKills <= 0L)
				{
					color = Calc.HexToColor("999999");
					lightColor = Calc.HexToColor("C4C4C4");
					archerName = "---";
				}
				else
				{
					color = Player.Colors[mostKillsIndex];
					lightColor = Player.LightColors[mostKillsIndex];
					archerName = ArcherPortrait.NamesA[mostKillsIndex] + " " + ArcherPortrait.NamesB[mostKillsIndex];
				}
				outlineText = new OutlineText(TFGame.Font, "MOST LETHAL ARCHER:", new Vector2(0f, 113f), Text.HorizontalAlign.Center);
				outlineText.Color = color;
				Add(outlineText);
				// Unlike the other values, this name is vertically centred on y 125.
				outlineText = new OutlineText(TFGame.Font, archerName, new Vector2(0f, 125f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				outlineText.Scale = Vector2.One * 2f;
				outlineText.Color = lightColor;
				Add(outlineText);
				#endregion
				// Returning here keeps the failure text off a page that loaded.
				return;
			}
			OutlineText failedText = new OutlineText(TFGame.Font, "FAILED TO LOAD", new Vector2(0f, 30f), Text.HorizontalAlign.Center);
			failedText.Color = Calc.HexToColor("FF6F1C");
			Add(failedText);
			failedText = new OutlineText(TFGame.Font, "STEAM STATS!", new Vector2(0f, 40f), Text.HorizontalAlign.Center);
			failedText.Color = Calc.HexToColor("FF6F1C");
			Add(failedText);
		}
	}
}
