/*
 * Draws a level-select overlay with the trials save totals in the top-left and the selected
 * level's best time, medal and attempts on the right. The totals are read once in the constructor,
 * while the level stats follow the map selection. When the selection changes, Update slides the
 * stats out, swaps in the new level's numbers at the far point and slides them back.
 * RefreshLevelStats fills the strings that Render draws, and an empty string means that line is
 * hidden.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using Ogmo;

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
        /// At 0 the stats sit in their shown position; at 1 they sit in their hidden position, 80
        /// further right.
        /// </summary>
        private float drawStatsLerp;
        /// <summary>
        /// The level the shown stats belong to; it lags behind the selection until the slide-out
        /// completes.
        /// </summary>
        private Point statsID;
        private string levelBestTimeString;
        private string levelAttemptsString;
        private Sprite<int> levelMedalIcon;
        private Sprite<int> diamondIcon;
        private Sprite<int> goldIcon;
        private Sprite<int> devIcon;

        /// <summary>
        /// Reads map.Selection without a null check, so a selection must exist when this overlay is
        /// built.
        /// </summary>
        public TrialsLevelSelectOverlay(MapScene map)
            : base()
        {
            this.map = map;
            this.Depth = -100000;

            this.drawStatsLerp = 0;
            this.statsID = map.Selection.LevelSystem.ID;
            this.totalTimeString = SaveData.Instance.Trials.GetTotalTimeString();
            this.totalGoldsString = SaveData.Instance.Trials.TotalGolds.ToString();
            this.totalDiamondsString = SaveData.Instance.Trials.TotalDiamonds.ToString();
            this.totalDevtimesString = SaveData.Instance.Trials.TotalDevTimes.ToString();

            this.diamondIcon = TFGame.MenuSpriteData.GetSpriteInt("DiamondSmall");
            this.goldIcon = TFGame.MenuSpriteData.GetSpriteInt("GoldSmall");
            this.devIcon = TFGame.MenuSpriteData.GetSpriteInt("DevTimeSmall");

            this.RefreshLevelStats();
        }

        public override void Update()
        {
            base.Update();

            if (map.Selection != null && this.statsID != map.Selection.LevelSystem.ID)
            {
                // At 0.15 per frame with a TimeMult of 1, a slide-out from 0 takes 7 frames (0.15
                // × 7 passes 1). After that the new stats are loaded, the IDs match, and the else
                // branch slides the stats back.
                this.drawStatsLerp = Calc.Approach(this.drawStatsLerp, 1, 0.15f * Engine.TimeMult);

                if (this.drawStatsLerp == 1)
                {
                    this.statsID = map.Selection.LevelSystem.ID;
                    this.RefreshLevelStats();
                }
            }
            else
            {
                // This branch also runs when Selection is null; the old stats are kept and slide
                // back in.
                this.drawStatsLerp = Calc.Approach(this.drawStatsLerp, 0, 0.15f * Engine.TimeMult);
            }
        }

        private void RefreshLevelStats()
        {
            TrialsLevelStats levelStats = SaveData.Instance.Trials.Levels[this.statsID.X][this.statsID.Y];

            this.levelMedalIcon = null;
            // A BestTime of 0 means no time is recorded, so neither a time nor a medal is shown.
            if (levelStats.BestTime == 0) this.levelBestTimeString = "";
            else
            {
                this.levelBestTimeString = TrialsResults.GetTimeString(levelStats.BestTime);
                // The highest medal wins: dev time over diamond over gold.
                if (levelStats.UnlockedDevTime) this.levelMedalIcon = this.devIcon;
                else if (levelStats.UnlockedDiamond) this.levelMedalIcon = this.diamondIcon;
                else if (levelStats.UnlockedGold) this.levelMedalIcon = this.goldIcon;
            }

            if (levelStats.Attempts == 0) this.levelAttemptsString = "";
            else this.levelAttemptsString = levelStats.Attempts.ToString();
        }

        public override void Render()
        {
            base.Render();

            // Totals are compared as strings, so a count of zero hides its icon and number. The
            // slots are at fixed positions, so a hidden total leaves a gap.
            if (this.totalGoldsString != "0")
            {
                // Positions are set before each draw because levelMedalIcon is one of these same
                // icon objects and is moved further down.
                this.goldIcon.Position = new Vector2(8, 9);
                this.goldIcon.Render();
                Draw.OutlineTextJustify(TFGame.Font, this.totalGoldsString, new Vector2(16, 10), Color.White, Color.Black, new Vector2(0, 0.5f));
            }
            if (this.totalDiamondsString != "0")
            {
                this.diamondIcon.Position = new Vector2(34, 9);
                this.diamondIcon.Render();
                Draw.OutlineTextJustify(TFGame.Font, this.totalDiamondsString, new Vector2(42, 10), Color.White, Color.Black, new Vector2(0, 0.5f));
            }
            if (this.totalDevtimesString != "0")
            {
                this.devIcon.Position = new Vector2(60, 9);
                this.devIcon.Render();
                Draw.OutlineTextJustify(TFGame.Font, this.totalDevtimesString, new Vector2(68, 10), Color.White, Color.Black, new Vector2(0, 0.5f));
            }

            if (this.totalTimeString != "")
            {
                Draw.OutlineTextJustify(TFGame.Font, "TOTAL TIME:", new Vector2(8, 20), Color.LightGray, Color.Black, new Vector2(0f, 0.5f));
                Draw.OutlineTextJustify(TFGame.Font, totalTimeString, new Vector2(12, 28), Color.White, Color.Black, new Vector2(0, 0.5f));
            }

            // Eases the slide; for example, a lerp of 0.5 gives x 360, halfway between 320 and
            // 400. The stats text is right-justified against this x.
            float statDrawX = MathHelper.Lerp(320, 400, Ease.CubeInOut(this.drawStatsLerp));
            TrialsLevelStats levelStats = SaveData.Instance.Trials.Levels[this.statsID.X][this.statsID.Y];
            if (this.levelBestTimeString != "")
            {
                Draw.OutlineTextJustify(TFGame.Font, "BEST:", new Vector2(statDrawX - 8, 10), Color.LightGray, Color.Black, new Vector2(1, 0.5f));
                Draw.OutlineTextJustify(TFGame.Font, this.levelBestTimeString, new Vector2(statDrawX - 10, 18), Color.White, Color.Black, new Vector2(1, 0.5f));

                if (this.levelMedalIcon)
                {
                    float levelBestTimeMeasure = TFGame.Font.MeasureString(this.levelBestTimeString).X;
                    // Places the medal to the left of the right-justified time: with statDrawX at
                    // 320 and a time 30 wide, it lands at x 272.
                    this.levelMedalIcon.Position = new Vector2(statDrawX - levelBestTimeMeasure - 18, 16);
                    this.levelMedalIcon.Render();
                }
            }
            if (this.levelAttemptsString != "")
            {
                Draw.OutlineTextJustify(TFGame.Font, "ATTEMPTS:", new Vector2(statDrawX - 8, 28), Color.LightGray, Color.Black, new Vector2(1, 0.5f));
                Draw.OutlineTextJustify(TFGame.Font, levelAttemptsString, new Vector2(statDrawX - 10, 36), Color.White, Color.Black, new Vector2(1, 0.5f));
            }
        }
    }
}
