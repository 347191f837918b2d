/*
 * Draws a trials level-select overlay from save data, with the overall totals formatted once in
 * the constructor and the selected level's stats cached in strings. Update and Render share
 * drawStatsLerp. When the selection's ID differs from statsID, Update drives the lerp toward 1,
 * and Render eases it to slide the level panel's right edge from 320 to 400. Only when the panel
 * is fully out are the stats refreshed, after which the lerp returns to 0 and the panel slides
 * back. An empty string or a "0" count hides its text and icon.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class TrialsLevelSelectOverlay : Entity
    {
        private MapScene map;

        private string totalTimeString;
        private string totalGoldsString;
        private string totalDiamondsString;
        private string totalDevtimesString;

        /// <summary>
        /// Runs from 0 to 1, where 0 shows the level panel in place and 1 has it slid fully out.
        /// </summary>
        private float drawStatsLerp;
        /// <summary>
        /// Identifies the level whose stats are currently cached; its X and Y index the trials
        /// level table.
        /// </summary>
        private Point statsID;
        private string levelBestTimeString;
        private string levelAttemptsString;
        private Sprite<int> levelMedalIcon;

        private Sprite<int> diamondIcon;
        private Sprite<int> goldIcon;
        private Sprite<int> devIcon;

        public TrialsLevelSelectOverlay(MapScene map)
		: base(0)
        {
            this.map = map;
            Depth = -100000;

            drawStatsLerp = 0;
            // Reads the selection without a null check, so a selection must exist when the overlay
            // is built.
            statsID = map.Selection.Data.ID;
            totalTimeString = SaveData.Instance.Trials.GetTotalTimeString();
            totalGoldsString = SaveData.Instance.Trials.TotalGolds.ToString();
            totalDiamondsString = SaveData.Instance.Trials.TotalDiamonds.ToString();
            totalDevtimesString = SaveData.Instance.Trials.TotalDevTimes.ToString();

            diamondIcon = TFGame.MenuSpriteData.GetSpriteInt("DiamondSmall");
            goldIcon = TFGame.MenuSpriteData.GetSpriteInt("GoldSmall");
            devIcon = TFGame.MenuSpriteData.GetSpriteInt("DevTimeSmall");

            RefreshLevelStats();
        }

        public override void Update()
        {
            base.Update();

            // With no selection, the else branch slides the panel back in showing the last cached
            // stats.
            if (map.Selection != null && statsID != map.Selection.Data.ID)
            {
                // At a TimeMult of 1, steps of 0.15 reach 1 in 7 frames, because Approach stops at
                // the target rather than overshooting.
                drawStatsLerp = Calc.Approach(drawStatsLerp, 1, 0.15f * Engine.TimeMult);
                // Exact equality works because Approach lands exactly on 1.
                if (drawStatsLerp == 1)
                {
                    // Changing statsID here makes the IDs match, so later updates slide the panel
                    // back in with the new text, which never appears mid-slide.
                    statsID = map.Selection.Data.ID;
                    RefreshLevelStats();
                }
            }
            else
                drawStatsLerp = Calc.Approach(drawStatsLerp, 0, 0.15f * Engine.TimeMult);
        }

        private void RefreshLevelStats()
        {
            TrialsLevelStats levelStats = SaveData.Instance.Trials.Levels[statsID.X][statsID.Y];
            // Cleared first so a level with no best time or medal draws no stale icon.
            levelMedalIcon = null;

            // Best Times
            if (levelStats.BestTime == 0)
                levelBestTimeString = "";
            else
            {
                levelBestTimeString = TrialsResults.GetTimeString(levelStats.BestTime);
                // Checked from the highest medal down so that only the best one is shown.
                if (levelStats.UnlockedDevTime)
                    levelMedalIcon = devIcon;
                else if (levelStats.UnlockedDiamond)
                    levelMedalIcon = diamondIcon;
                else if (levelStats.UnlockedGold)
                    levelMedalIcon = goldIcon;
            }

            // Attempts
            if (levelStats.Attempts == 0)
                levelAttemptsString = "";
            else
                levelAttemptsString = levelStats.Attempts.ToString();
        }

        public override void Render()
        {
            base.Render();

            // Draw Total Medal Counts
            if (totalGoldsString != "0")
            {
                goldIcon.Position = new Vector2(8, 13);
                goldIcon.Render();
                Draw.OutlineTextJustify(TFGame.Font, totalGoldsString, new Vector2(16, 14), Color.White, Color.Black, new Vector2(0, 0.5f));
            }
            if (totalDiamondsString != "0")
            {
                diamondIcon.Position = new Vector2(34, 13);
                diamondIcon.Render();
                Draw.OutlineTextJustify(TFGame.Font, totalDiamondsString, new Vector2(42, 14), Color.White, Color.Black, new Vector2(0, 0.5f));
            }
            if (totalDevtimesString != "0")
            {
                devIcon.Position = new Vector2(60, 13);
                devIcon.Render();
                Draw.OutlineTextJustify(TFGame.Font, totalDevtimesString, new Vector2(68, 14), Color.White, Color.Black, new Vector2(0, 0.5f));
            }

            // Draw Total Time
            if (totalTimeString != "")
            {
                Draw.OutlineTextJustify(TFGame.Font, "TOTAL TIME:", new Vector2(8, 26), Color.LightGray, Color.Black, new Vector2(0, 0.5f));
                Draw.OutlineTextJustify(TFGame.Font, totalTimeString, new Vector2(12, 34), Color.White, Color.Black, new Vector2(0, 0.5f));
            }

            // Level Attempts / Bests
            float right = MathHelper.Lerp(320, 400, Ease.CubeInOut(drawStatsLerp));
            // At a lerp of 0.5, CubeInOut gives 0.5, so right is 360, halfway between 320 and 400.
            if (levelAttemptsString != "")
            {
                Draw.OutlineTextJustify(TFGame.Font, "ATTEMPTS:", new Vector2(right - 8, 14), Color.LightGray, Color.Black, new Vector2(1, 0.5f));
                Draw.OutlineTextJustify(TFGame.Font, levelAttemptsString, new Vector2(right - 10, 22), Color.White, Color.Black, new Vector2(1, 0.5f));
            }
            if (levelBestTimeString != "")
            {
                Draw.OutlineTextJustify(TFGame.Font, "BEST:", new Vector2(right - 8, 32), Color.LightGray, Color.Black, new Vector2(1, 0.5f));
                float rightOffset = 10;

                if (levelMedalIcon != null)
                {
                    levelMedalIcon.Position = new Vector2(right - rightOffset, 38);
                    levelMedalIcon.Render();
                    // The time is right-justified at right - 10 without an icon, or at right - 16
                    // when the medal icon occupies that spot.
                    rightOffset += 6;
                }
                
                Draw.OutlineTextJustify(TFGame.Font, levelBestTimeString, new Vector2(right - rightOffset, 40), Color.White, Color.Black, new Vector2(1, 0.5f));
            }
        }
    }
}
