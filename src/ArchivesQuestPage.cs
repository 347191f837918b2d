/*
 * Archives page of quest records from SaveData.Quest, built once in the constructor: how many
 * towers were beaten on normal, on hardcore and without deaths (skull icons), then the best total
 * solo and co-op times (shown only once every tower has one) and the total deaths and attempts.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesQuestPage : ArchivesPage
	{
		private static readonly Color TitleColor = Calc.HexToColor("E0B86D");
		private static readonly Color ValueColor = Calc.HexToColor("E6F77B");

		public ArchivesQuestPage()
			: base("QUEST")
		{
			QuestStats quest = SaveData.Instance.Quest;
			int total = quest.Towers.Length;
			AddCount(-70f, "whiteSkull", "NORMAL", quest.TotalWhiteSkulls, total);
			AddCount(0f, "redSkull", "HARDCORE", quest.TotalRedSkulls, total);
			AddCount(70f, "goldSkull", "NO DEATHS", quest.TotalGoldSkulls, total);

			AddStat(70f, "SOLO TIME:", TimeString(quest.TotalSoloTime));
			AddStat(80f, "CO-OP TIME:", TimeString(quest.TotalCoopTime));
			AddStat(100f, "DEATHS:", quest.TotalDeaths.ToString());
			AddStat(110f, "ATTEMPTS:", quest.TotalAttempts.ToString());
		}

		private static string TimeString(long ticks)
		{
			return ticks > 0 ? TrialsResults.GetTimeString(ticks) : "-";
		}

		private void AddCount(float x, string icon, string label, int count, int total)
		{
			Image image = new Image(TFGame.MenuAtlas["questResults/" + icon]);
			image.CenterOrigin();
			image.Position = new Vector2(x, 10f);
			Add(image);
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
