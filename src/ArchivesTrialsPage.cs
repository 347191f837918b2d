/*
 * Archives page of trials records from SaveData.Trials, built once in the constructor: how many
 * trials earned gold, diamond and dev-time medals out of all trials, the best total time (only
 * once every trial has a time) and the summed attempts.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesTrialsPage : ArchivesPage
	{
		private static readonly Color TitleColor = Calc.HexToColor("E0B86D");
		private static readonly Color ValueColor = Calc.HexToColor("E6F77B");

		public ArchivesTrialsPage()
			: base("TRIALS")
		{
			TrialsStats trials = SaveData.Instance.Trials;
			int total = 0;
			ulong attempts = 0;
			foreach (TrialsLevelStats[] tower in trials.Levels)
				foreach (TrialsLevelStats level in tower)
				{
					total++;
					attempts += (ulong)level.Attempts;
				}

			AddMedal(-70f, "GoldSmall", "GOLD", trials.TotalGolds, total);
			AddMedal(0f, "DiamondSmall", "DIAMOND", trials.TotalDiamonds, total);
			AddMedal(70f, "DevTimeSmall", "DEV TIME", trials.TotalDevTimes, total);

			string time = trials.GetTotalTimeString();
			AddStat(70f, "TOTAL TIME:", time == "" ? "-" : time);
			AddStat(80f, "ATTEMPTS:", attempts.ToString());
		}

		private void AddMedal(float x, string sprite, string label, int count, int total)
		{
			Sprite<int> icon = TFGame.MenuSpriteData.GetSpriteInt(sprite);
			icon.Position = new Vector2(x, 10f);
			icon.Scale = Vector2.One * 2f;
			Add(icon);
			OutlineText text = new OutlineText(TFGame.Font, count + "/" + total, new Vector2(x, 30f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			text.Scale = Vector2.One * 2f;
			Add(text);
			text = new OutlineText(TFGame.Font, label, new Vector2(x, 44f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			text.Color = TitleColor;
			Add(text);
		}

		private void AddStat(float y, string title, string value)
		{
			OutlineText text = new OutlineText(TFGame.Font, title, new Vector2(10f, y), Text.HorizontalAlign.Right, Text.VerticalAlign.Center);
			text.Color = TitleColor;
			Add(text);
			text = new OutlineText(TFGame.Font, value, new Vector2(20f, y), Text.HorizontalAlign.Left, Text.VerticalAlign.Center);
			text.Color = ValueColor;
			Add(text);
		}
	}
}
