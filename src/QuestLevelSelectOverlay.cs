/*
 * Draws quest score information over the map: a solo or team total at the top left, and the best
 * score, attempts and deaths of the selected tower at the top right. Tower stats are cached as
 * strings. When the selection changes, the block slides right until fully out, the strings are
 * rebuilt for the new tower, and then it slides back. An empty string means there is nothing to
 * show and hides that line.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class QuestLevelSelectOverlay : Entity
	{
		public QuestLevelSelectOverlay(MapScene map) : base(0)
		{
			this.map = map;
			this.Depth = -100000;
			this.drawStatsLerp = 0f;
			// The X part of the level system ID is the index into SaveData.Instance.Quest.Towers.
			this.statsID = map.Selection.LevelSystem.ID.X;
			if (TFGame.PlayerAmount == 1)
			{
				// Read once here, so the total shown stays fixed for the life of the overlay.
				this.totalScoreString = SaveData.Instance.Quest.TotalSoloScore.ToString();
			}
			else
			{
				this.totalScoreString = SaveData.Instance.Quest.TotalCoopScore.ToString();
			}
			this.RefreshLevelStats();
		}
		
		public override void Update()
		{
			base.Update();
			// With a null Selection the block slides back in and keeps the previous stats. At 0.15
			// per frame a full slide takes about 7 frames.
			if (this.map.Selection != null && this.statsID != this.map.Selection.LevelSystem.ID.X)
			{
				this.drawStatsLerp = Calc.Approach(this.drawStatsLerp, 1f, 0.15f * Engine.TimeMult);
				// Stats are swapped only once the block has fully reached the hidden end, so the
				// change is never seen.
				if (this.drawStatsLerp == 1f)
				{
					this.statsID = this.map.Selection.LevelSystem.ID.X;
					this.RefreshLevelStats();
				}
			}
			else
			{
				this.drawStatsLerp = Calc.Approach(this.drawStatsLerp, 0f, 0.15f * Engine.TimeMult);
			}
		}
		
		private void RefreshLevelStats()
		{
			QuestTowerStats questTowerStats = SaveData.Instance.Quest.Towers[this.statsID];
			// Zero counts become empty strings, which Render skips.
			if (questTowerStats.TotalDeaths == 0UL)
			{
				this.levelDeathsString = "";
			}
			else
			{
				this.levelDeathsString = questTowerStats.TotalDeaths.ToString();
			}
			if (questTowerStats.TotalAttempts == 0UL)
			{
				this.levelAttemptsString = "";
			}
			else
			{
				this.levelAttemptsString = questTowerStats.TotalAttempts.ToString();
			}
			int num;
			// The best score is the higher of the normal and hardcore bests for the current player
			// count. One player uses the 1P fields and any other count uses the 2P fields.
			if (TFGame.PlayerAmount == 1)
			{
				num = Math.Max(questTowerStats.Best1PNormalScore,
					questTowerStats.Best1PHardcoreScore);
			}
			else
			{
				num = Math.Max(questTowerStats.Best2PNormalScore,
					questTowerStats.Best2PHardcoreScore);
			}
			if (num == 0)
			{
				this.levelBestString = "";
			}
			else
			{
				this.levelBestString = num.ToString();
			}
			this.levelRed = questTowerStats.CompletedHardcore;
			this.levelGold = questTowerStats.CompletedNoDeaths;
		}
		
		public override void Render()
		{
			base.Render();
			// Compared with "0", so a zero total hides the whole top-left block.
			if (this.totalScoreString != "0")
			{
				if (TFGame.PlayerAmount == 1)
				{
					Draw.OutlineTextJustify(TFGame.Font, "SOLO TOTAL:", new Vector2(8f, 10f), Color.LightGray, Color.Black, new Vector2(0f, 0.5f));
				}
				else
				{
					Draw.OutlineTextJustify(TFGame.Font, "TEAM TOTAL:", new Vector2(8f, 10f), Color.LightGray, Color.Black, new Vector2(0f, 0.5f));
				}
				Draw.OutlineTextJustify(TFGame.Font, this.totalScoreString, new Vector2(12f, 18f), Color.White, Color.Black, new Vector2(0f, 0.5f));
			}
			// Right-hand anchor of the stats block: 320 when shown and 400 when hidden. At
			// drawStatsLerp 0.5 the CubeInOut value is 0.5, giving 360. All stat text is
			// right-justified a few pixels left of it.
			float num = MathHelper.Lerp(320f, 400f, Ease.CubeInOut(this.drawStatsLerp));
			if (this.levelBestString != "")
			{
				Subtexture sub;
				// Gold is checked before red, so a no-deaths completion shows the gold skull even
				// if hardcore was also completed.
				if (this.levelGold)
				{
					sub = TFGame.MenuAtlas["questResults/goldSkull"];
				}
				else if (this.levelRed)
				{
					sub = TFGame.MenuAtlas["questResults/redSkull"];
				}
				else
				{
					sub = TFGame.MenuAtlas["questResults/whiteSkull"];
				}
				Draw.TextureCentered(sub, new Vector2(num - 10f, 12f), Color.White);
				Draw.OutlineTextJustify(TFGame.Font, this.levelBestString, new Vector2(num - 16f, 14f), Color.White, Color.Black, new Vector2(1f, 0.5f));
			}
			if (this.levelAttemptsString != "")
			{
				Draw.OutlineTextJustify(TFGame.Font, "ATTEMPTS:", new Vector2(num - 8f, 28f), Color.LightGray, Color.Black, new Vector2(1f, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, this.levelAttemptsString, new Vector2(num - 12f, 36f), Color.White, Color.Black, new Vector2(1f, 0.5f));
			}
			if (this.levelDeathsString != "")
			{
				Draw.OutlineTextJustify(TFGame.Font, "DEATHS:", new Vector2(num - 8f, 48f), Color.LightGray, Color.Black, new Vector2(1f, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, this.levelDeathsString, new Vector2(num - 12f, 56f), Color.White, Color.Black, new Vector2(1f, 0.5f));
			}
		}
		
		private MapScene map;
		private float drawStatsLerp;
		private string totalScoreString;
		private int statsID;
		private bool levelRed;
		private bool levelGold;
		private string levelBestString;
		private string levelDeathsString;
		private string levelAttemptsString;
	}
}
