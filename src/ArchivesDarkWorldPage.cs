/*
 * Archives page of dark world records from SaveData.DarkWorld, built once in the constructor. It
 * counts the towers beaten on each difficulty and the eyes earned, then lists the best total time
 * and curses for each number of players and the summed attempts and deaths. Without the expansion
 * it only says the mode requires it.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesDarkWorldPage : ArchivesPage
	{
		private static readonly Color TitleColor = Calc.HexToColor("E0B86D");
		private static readonly Color ValueColor = Calc.HexToColor("E6F77B");

		public ArchivesDarkWorldPage()
			: base("DARK WORLD")
		{
			if (!GameData.DarkWorldDLC)
			{
				Add(new OutlineText(TFGame.Font, "REQUIRES", new Vector2(0f, 50f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center));
				Image logo = new Image(TFGame.MenuAtlas["darkWorld/small"]);
				logo.CenterOrigin();
				logo.Position = new Vector2(0f, 65f);
				Add(logo);
				OutlineText expansion = new OutlineText(TFGame.Font, "EXPANSION", new Vector2(0f, 82f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				expansion.Color = QuestDifficultySelect.LegendaryColor;
				Add(expansion);
				return;
			}

			DarkWorldStats dark = SaveData.Instance.DarkWorld;
			int[] counts = new int[5];
			ulong attempts = 0, deaths = 0;
			foreach (DarkWorldTowerStats tower in dark.Towers)
			{
				if (tower.CompletedNormal) counts[0]++;
				if (tower.CompletedHardcore) counts[1]++;
				if (tower.CompletedLegendary) counts[2]++;
				if (tower.EarnedEye) counts[3]++;
				if (tower.EarnedGoldEye) counts[4]++;
				attempts += (ulong)tower.Attempts;
				deaths += (ulong)tower.Deaths;
			}
			string[] icons = { "whiteSkull", "redSkull", "goldSkull", "eye", "goldEye" };
			for (int i = 0; i < icons.Length; i++)
			{
				float x = -100f + 50f * i;
				Image image = new Image(TFGame.MenuAtlas["questResults/" + icons[i]]);
				image.CenterOrigin();
				image.Position = new Vector2(x, 10f);
				Add(image);
				OutlineText text = new OutlineText(TFGame.Font, counts[i] + "/" + dark.Towers.Length, new Vector2(x, 28f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				Add(text);
			}

			Add(new OutlineText(TFGame.Font, "BEST TIME", new Vector2(0f, 50f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center));
			Add(new OutlineText(TFGame.Font, "CURSES", new Vector2(80f, 50f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center));
			AddRow(62f, "1P", dark.Total1PTime, dark.Total1PCurses);
			AddRow(72f, "2P", dark.Total2PTime, dark.Total2PCurses);
			AddRow(82f, "3P", dark.Total3PTime, dark.Total3PCurses);
			AddRow(92f, "4P", dark.Total4PTime, dark.Total4PCurses);

			AddRow(112f, "ATTEMPTS:", attempts.ToString(), "");
			AddRow(122f, "DEATHS:", deaths.ToString(), "");
		}

		private void AddRow(float y, string title, long time, int curses)
		{
			AddRow(y, title, time > 0 ? TrialsResults.GetTimeString(time) : "-", time > 0 ? curses.ToString() : "-");
		}

		private void AddRow(float y, string title, string a, string b)
		{
			OutlineText text = new OutlineText(TFGame.Font, title, new Vector2(-50f, y), Text.HorizontalAlign.Right, Text.VerticalAlign.Center);
			text.Color = TitleColor;
			Add(text);
			text = new OutlineText(TFGame.Font, a, new Vector2(0f, y), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			text.Color = ValueColor;
			Add(text);
			text = new OutlineText(TFGame.Font, b, new Vector2(80f, y), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			text.Color = ValueColor;
			Add(text);
		}
	}
}
