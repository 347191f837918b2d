/*
 * Quest map overlay that shows the party's total quest time at top left and the selected tower's
 * attempts, deaths and best time at top right. When the map selection moves to another tower, the
 * right-hand column slides off to the right. The stats are reloaded from SaveData only once the
 * column is fully hidden, and then the column slides back in. Each figure that is zero becomes an
 * empty string, which Render treats as "do not draw this row". The solo or co-op figures are
 * chosen by whether TFGame.PlayerAmount is 1.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class QuestLevelSelectOverlay : Entity
	{
		private MapScene map;
		private float drawStatsLerp;
		/// <summary>
		/// Index into SaveData.Instance.Quest.Towers of the tower whose stats are currently
		/// displayed. It can lag behind the live selection while the column is hidden.
		/// </summary>
		private int statsID;
		private string totalTimeString;
		private bool levelRed;
		private bool levelGold;
		private string levelTimeString;
		private string levelDeathsString;
		private string levelAttemptsString;

		/// <summary>
		/// Reads map.Selection without a null check, so a tower must already be selected when the
		/// overlay is built.
		/// </summary>
		public QuestLevelSelectOverlay(MapScene map) : base(0)
		{
			this.map = map;
			Depth = -100000;
			drawStatsLerp = 0f;
			statsID = map.Selection.Data.ID.X;
			long totalTime;
			if (TFGame.PlayerAmount == 1)
			{
				totalTime = SaveData.Instance.Quest.TotalSoloTime;
			}
			else
			{
				totalTime = SaveData.Instance.Quest.TotalCoopTime;
			}
			// A total of 0 means no quest time is recorded, and the blank string hides the whole
			// top-left block.
			totalTimeString = ((totalTime > 0) ? TrialsResults.GetTimeString(totalTime) : "");
			RefreshLevelStats();
		}

		public override void Update()
		{
			base.Update();
			if (map.Selection != null && statsID != map.Selection.Data.ID.X)
			{
				// Moves 0.15 per frame, so the column needs about seven frames to leave. The stats
				// change only at exactly 1, when nothing is visible.
				drawStatsLerp = Calc.Approach(drawStatsLerp, 1f, 0.15f * Engine.TimeMult);
				if (drawStatsLerp == 1f)
				{
					statsID = map.Selection.Data.ID.X;
					RefreshLevelStats();
				}
			}
			else
			{
				// Also covers a null selection: the column slides back with whatever stats it last
				// loaded.
				drawStatsLerp = Calc.Approach(drawStatsLerp, 0f, 0.15f * Engine.TimeMult);
			}
		}

		private void RefreshLevelStats()
		{
			QuestTowerStats questTowerStats = SaveData.Instance.Quest.Towers[statsID];
			levelDeathsString = ((questTowerStats.TotalDeaths != 0) ? questTowerStats.TotalDeaths.ToString() : "");
			levelAttemptsString = ((questTowerStats.TotalAttempts != 0) ? questTowerStats.TotalAttempts.ToString() : "");
			long bestTime;
			if (TFGame.PlayerAmount == 1)
			{
				// Any player count other than 1 uses the two-player record.
				bestTime = questTowerStats.Best1PTime;
			}
			else
			{
				bestTime = questTowerStats.Best2PTime;
			}
			levelTimeString = ((bestTime != 0) ? TrialsResults.GetTimeString(bestTime) : "");
			levelRed = questTowerStats.CompletedHardcore;
			levelGold = questTowerStats.CompletedNoDeaths;
		}

		public override void Render()
		{
			base.Render();
			if (totalTimeString != "")
			{
				Draw.TextureCentered(TFGame.MenuAtlas["questResults/redSkull"], new Vector2(10f, 14f), Color.White);
				if (TFGame.PlayerAmount == 1)
				{
					Draw.OutlineTextJustify(TFGame.Font, "SOLO TIME:", new Vector2(18f, 14f), Color.LightGray, Color.Black, new Vector2(0f, 0.5f));
				}
				else
				{
					Draw.OutlineTextJustify(TFGame.Font, "TEAM TIME:", new Vector2(18f, 14f), Color.LightGray, Color.Black, new Vector2(0f, 0.5f));
				}
				Draw.OutlineTextJustify(TFGame.Font, totalTimeString, new Vector2(12f, 22f), Color.White, Color.Black, new Vector2(0f, 0.5f));
			}
			// Eases the column's right edge from 320 (on screen) to 400 (off screen). At
			// drawStatsLerp 0.5, CubeInOut gives 0.5 and rightX is 360.
			float rightX = MathHelper.Lerp(320f, 400f, Ease.CubeInOut(drawStatsLerp));
			if (levelAttemptsString != "")
			{
				Draw.OutlineTextJustify(TFGame.Font, "ATTEMPTS:", new Vector2(rightX - 8f, 14f), Color.LightGray, Color.Black, new Vector2(1f, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, levelAttemptsString, new Vector2(rightX - 12f, 22f), Color.White, Color.Black, new Vector2(1f, 0.5f));
			}
			if (levelDeathsString != "")
			{
				Draw.OutlineTextJustify(TFGame.Font, "DEATHS:", new Vector2(rightX - 8f, 32f), Color.LightGray, Color.Black, new Vector2(1f, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, levelDeathsString, new Vector2(rightX - 12f, 40f), Color.White, Color.Black, new Vector2(1f, 0.5f));
			}
			if (levelTimeString != "")
			{
				Draw.TextureCentered(TFGame.MenuAtlas["questResults/redSkull"], new Vector2(rightX - 10f, 50f), Color.White);
				Draw.OutlineTextJustify(TFGame.Font, levelTimeString, new Vector2(rightX - 16f, 50f), Color.White, Color.Black, new Vector2(1f, 0.5f));
			}
		}
	}
}
