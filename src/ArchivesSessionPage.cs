/*
 * Builds the session page in its constructor from SessionStats. Four summary lines come first,
 * stacked by AddStat, which keeps a running y position and alternates between two colours. Below
 * them are a six-column header and one row per shown archer, coloured with that archer's ColorB. A
 * closing note at the bottom says the figures reset on exit.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall
{
	public class ArchivesSessionPage : ArchivesPage
	{
		public ArchivesSessionPage()
			: base("SESSION")
		{
			// atY starts at 0, so these four lines land at y 0, 10, 20 and 30.
			this.AddStat("BATTLE TIME:", ArchivesSessionPage.GetTimeString(SessionStats.TimePlayed));
			this.AddStat("MATCHES PLAYED:", SessionStats.MatchesPlayed.ToString());
			this.AddStat("ROUNDS PLAYED:", SessionStats.RoundsPlayed.ToString());
			this.AddStat("VERSUS KILLS:", SessionStats.TotalVersusKills.ToString());
			string[] headers = new string[]
			{
				"WINS",
				"RATE",
				"KILLS",
				"DEATHS",
				"SELF",
				"K/D"
			};
			for (int i = 0; i < headers.Length; i++)
			{
				// Column centres run from -125 to 125 in steps of 50; the archer rows reuse the
				// same x values.
				base.Add(new OutlineText(TFGame.Font, headers[i], new Vector2(-125f + 50f * (float)i, 48f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center));
			}
			// Archer rows start at y 60. The step of 10 is applied only for rows actually added,
			// so skipped archers leave no gaps.
			float rowY = 60f;
			for (int j = 0; j < ArcherData.Amount; j++)
			{
				// Archer index 8 is listed only when GameData.DarkWorldDLC is true.
				if (j != 8 || GameData.DarkWorldDLC)
				{
					// Locked archers get no row at all.
					if (SaveData.Instance.Unlocks.GetArcherUnlocked(j))
					{
						Color color = ArcherData.Archers[j].ColorB;
						if (SessionStats.ArcherPlays[j] > 0)
						{
							float columnX = -125f;
							OutlineText outlineText = new OutlineText(TFGame.Font, SessionStats.ArcherWins[j].ToString(), new Vector2(columnX, rowY), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
							outlineText.Color = color;
							base.Add(outlineText);
							columnX += 50f;
							outlineText = new OutlineText(TFGame.Font, SessionStats.GetWinRatio(j), new Vector2(columnX, rowY), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
							outlineText.Color = color;
							base.Add(outlineText);
							columnX += 50f;
							outlineText = new OutlineText(TFGame.Font, SessionStats.ArcherKills[j].ToString(), new Vector2(columnX, rowY), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
							outlineText.Color = color;
							base.Add(outlineText);
							columnX += 50f;
							outlineText = new OutlineText(TFGame.Font, SessionStats.ArcherDeaths[j].ToString(), new Vector2(columnX, rowY), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
							outlineText.Color = color;
							base.Add(outlineText);
							columnX += 50f;
							outlineText = new OutlineText(TFGame.Font, SessionStats.ArcherSelfKills[j].ToString(), new Vector2(columnX, rowY), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
							outlineText.Color = color;
							base.Add(outlineText);
							columnX += 50f;
							outlineText = new OutlineText(TFGame.Font, SessionStats.GetKillDeathRatio(j), new Vector2(columnX, rowY), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
							outlineText.Color = color;
							base.Add(outlineText);
							columnX += 50f;
						}
						else
						{
							// An archer who has not played this session gets a dash in each of the
							// six columns instead of numbers.
							for (int k = 0; (float)k < 6f; k++)
							{
								OutlineText outlineText = new OutlineText(TFGame.Font, "-", new Vector2(-125f + 50f * (float)k, rowY), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
								outlineText.Color = color;
								base.Add(outlineText);
							}
						}
						rowY += 10f;
					}
				}
			}
			OutlineText resetNote = new OutlineText(TFGame.Font, "SESSION STATS RESET WHEN YOU EXIT THE GAME", new Vector2(0f, 154f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			resetNote.Color = Calc.HexToColor("53DBCF");
			base.Add(resetNote);
		}
		private void AddStat(string title, string value)
		{
			OutlineText outlineText = new OutlineText(TFGame.Font, title, new Vector2(10f, this.atY), Text.HorizontalAlign.Right, Text.VerticalAlign.Center);
			outlineText.Color = ArchivesSessionPage.colors[this.colorIndex];
			base.Add(outlineText);
			outlineText = new OutlineText(TFGame.Font, value, new Vector2(20f, this.atY), Text.HorizontalAlign.Left, Text.VerticalAlign.Center);
			outlineText.Color = ArchivesSessionPage.colors[this.colorIndex];
			base.Add(outlineText);
			this.atY += 10f;
			// The modulo wraps the index, so titles alternate between the two colours.
			this.colorIndex = (this.colorIndex + 1) % ArchivesSessionPage.colors.Length;
		}
		/// <summary>
		/// Converts ticks to hours, minutes and seconds joined by colons. Whole days become a
		/// prefix, so Hours stays below 24; for example, 36 hours gives "1 DAY, 12:00:00".
		/// </summary>
		private static string GetTimeString(long ticks)
		{
			TimeSpan timeSpan = TimeSpan.FromTicks(ticks);
			string text = Calc.ToString(timeSpan.Hours, 2) + ":" + Calc.ToString(timeSpan.Minutes, 2) + ":" + Calc.ToString(timeSpan.Seconds, 2);
			if (timeSpan.Days == 1)
			{
				text = "1 DAY, " + text;
			}
			else if (timeSpan.Days > 1)
			{
				text = timeSpan.Days.ToString() + " DAYS, " + text;
			}
			return text;
		}
		private int colorIndex;
		private static readonly Color[] colors = new Color[]
		{
			Calc.HexToColor("E0B86D"),
			Calc.HexToColor("E6F77B")
		};
		private float atY;
	}
}
