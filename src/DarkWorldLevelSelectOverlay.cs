/*
 * Draws Dark World save statistics across the top of the map: totals for the current player count
 * on the left, and the selected tower's attempts, deaths, best time and most curses on the right.
 * Totals are formatted once in the constructor, while RefreshLevelStats rebuilds the per-tower
 * strings. When the map's selection differs from statsID, Update slides the right column out,
 * swaps the data once it is fully out, then slides it back. DrawEase, set from outside, brings
 * both columns in from off-screen, and empty strings mark rows to skip.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall {
	public class DarkWorldLevelSelectOverlay : Entity {
		/// <summary>
		/// 1 means fully shown; lower values move both columns toward their off-screen start.
		/// </summary>
		public float DrawEase = 1;

		private MapScene map;
		
		/// <summary>
		/// 0 when the tower column is in place, 1 when it is pushed fully out to the right.
		/// </summary>
		private float drawStatsLerp;

		public DarkWorldLevelSelectOverlay(MapScene map) : base(0) {
			this.map = map;
			Depth = 300;
			drawStatsLerp = 0;
			
			// Only the X component of the tower ID is used, as the index into the save's tower
			// stats.
			statsID = map.Selection.Data.ID.X;
			
			long ttime;
			int tcurses;
			switch (TFGame.PlayerAmount) {
				// Any player count other than 2, 3 or 4 falls back to the single-player totals.
				default:
				case 1:
					ttime = SaveData.Instance.DarkWorld.Total1PTime;
					tcurses = SaveData.Instance.DarkWorld.Total1PCurses;
					break;
				case 2:
					ttime = SaveData.Instance.DarkWorld.Total2PTime;
					tcurses = SaveData.Instance.DarkWorld.Total2PCurses;
					break;
				case 3:
					ttime = SaveData.Instance.DarkWorld.Total3PTime;
					tcurses = SaveData.Instance.DarkWorld.Total3PCurses;
					break;
				case 4:
					ttime = SaveData.Instance.DarkWorld.Total4PTime;
					tcurses = SaveData.Instance.DarkWorld.Total4PCurses;
					break;
			}
			
			// Zero or negative totals become empty strings, which Render treats as rows to hide.
			if (ttime > 0)
				totalTimeString = TrialsResults.GetTimeString(ttime);
			else
				totalTimeString = "";
			
			if (tcurses > 0)
				totalCursesString = tcurses.ToString();
			else
				totalCursesString = "";
			
			RefreshLevelStats();
		}
		
		/// <summary>
		/// Index of the tower whose stats are currently formatted; it trails the map selection
		/// until the column has slid fully out.
		/// </summary>
		private int statsID;
		private string totalTimeString;
		private string totalCursesString;
		private string levelAttemptsString;
		private string levelDeathsString;
		private string levelBestTimeString;
		private string levelCursesString;
		
		public override void Update() {
			base.Update();
			if (map.Selection != null && statsID != map.Selection.Data.ID.X) {
				// At 0.15 per frame the column takes about seven frames to leave, and the stats
				// swap only when drawStatsLerp equals 1 exactly.
				drawStatsLerp = Calc.Approach(drawStatsLerp, 1, 0.15f * Engine.TimeMult);
				if (drawStatsLerp == 1) {
					statsID = map.Selection.Data.ID.X;
					RefreshLevelStats();
				}
			} else
				drawStatsLerp = Calc.Approach(drawStatsLerp, 0, 0.15f * Engine.TimeMult);
		}
		
		/// <summary>
		/// Picks the best time and most curses for the current player count, with the same
		/// one-player fallback as the constructor.
		/// </summary>
		private void RefreshLevelStats() {
			DarkWorldTowerStats stats = SaveData.Instance.DarkWorld.Towers[statsID];
			
			
			long btime;
			int bcurses;
			switch (TFGame.PlayerAmount) {
				default:
				case 1:
					btime = stats.Best1PTime;
					bcurses = stats.Most1PCurses;
					break;
				case 2:
					btime = stats.Best2PTime;
					bcurses = stats.Most2PCurses;
					break;
				case 3:
					btime = stats.Best3PTime;
					bcurses = stats.Most3PCurses;
					break;
				case 4:
					btime = stats.Best4PTime;
					bcurses = stats.Most4PCurses;
					break;
			}
			
			if (btime <= 0)
				levelBestTimeString = "";
			else
				levelBestTimeString = TrialsResults.GetTimeString(btime);
				
			// Pluralizes the label: 1 gives "1 CURSE", 3 gives "3 CURSES".
			if (bcurses <= 0)
				levelCursesString = "";
			else if (bcurses == 1)
				levelCursesString = "1 CURSE";
			else
				levelCursesString = bcurses.ToString() + " CURSES";
			
			// Deaths and attempts are tested only against zero, unlike the time and curse checks
			// above.
			if (stats.Deaths == 0)
				levelDeathsString = "";
			else
				levelDeathsString = stats.Deaths.ToString();
			
			if (stats.Attempts == 0)
				levelAttemptsString = "";
			else
				levelAttemptsString = stats.Attempts.ToString();
		}
		
		public override void Render() {
			base.Render();
			const float SMALL_X_TO = 10;
			const float BIG_X_TO = 400;
			const float X_FROM = -200;
			
			// The left column runs from x -200 at DrawEase 0 to x 10 at DrawEase 1.
			float x = MathHelper.Lerp(X_FROM, SMALL_X_TO, DrawEase);
			
			float add = 0;
			if (totalTimeString != "") {
				Draw.TextureCentered(TFGame.MenuAtlas["questResults/goldSkull"], new Vector2(x, 14), Color.White);
				Draw.OutlineTextJustify(TFGame.Font, "TOTAL TIME:", new Vector2(x + 8, 14), Color.LightGray, Color.Black, new Vector2(0, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, totalTimeString, new Vector2(x + 10, 22), Color.White, Color.Black, new Vector2(0, 0.5f));
				// Shifts the curse row down 18 pixels only when the time row was drawn, so
				// otherwise curses move up into its place.
				add += 18;
			}
			
			if (totalCursesString != "") {
				Draw.TextureCentered(TFGame.MenuAtlas["questResults/goldSkull"], new Vector2(x, 14 + add), Color.White);
				Draw.OutlineTextJustify(TFGame.Font, "TOTAL CURSES:", new Vector2(x + 8, 14 + add), Color.LightGray, Color.Black, new Vector2(0, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, totalCursesString, new Vector2(x + 10, 22 + add), Color.White, Color.Black, new Vector2(0, 0.5f));
			}
			
			// The right column rests at x 320 and slides to 400 as drawStatsLerp rises; at
			// drawStatsLerp 0.5 the cubic in-out ease gives 0.5, so x is 360.
			x = MathHelper.Lerp(320, BIG_X_TO, Ease.CubeInOut(drawStatsLerp));
			
			// DrawEase then blends from x 500 toward that value, so at DrawEase 0 the column sits
			// at 500.
			x = MathHelper.Lerp(X_FROM + 700, x, DrawEase);
			
			if (levelAttemptsString != "") {
				// Right-justified at x, so the text extends leftward; rows keep fixed heights even
				// when a row above is hidden.
				Draw.OutlineTextJustify(TFGame.Font, "ATTEMPTS:", new Vector2(x - 8, 14), Color.LightGray, Color.Black, new Vector2(1, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, levelAttemptsString, new Vector2(x - 10, 22), Color.White, Color.Black, new Vector2(1, 0.5f));
			}
			
			if (levelDeathsString != "") {
				Draw.OutlineTextJustify(TFGame.Font, "DEATHS:", new Vector2(x - 8, 32), Color.LightGray, Color.Black, new Vector2(1, 0.5f));
				Draw.OutlineTextJustify(TFGame.Font, levelDeathsString, new Vector2(x - 10, 40), Color.White, Color.Black, new Vector2(1, 0.5f));
			}
				
			if (levelBestTimeString != "") {
				Draw.TextureCentered(TFGame.MenuAtlas["questResults/goldSkull"], new Vector2(x - 10, 50), Color.White);
				Draw.OutlineTextJustify(TFGame.Font, levelBestTimeString, new Vector2(x - 16, 50), Color.White, Color.Black, new Vector2(1, 0.5f));
			}
			
			if (levelCursesString != "") {
				Draw.TextureCentered(TFGame.MenuAtlas["questResults/goldSkull"], new Vector2(x - 10, 60), Color.White);
				Draw.OutlineTextJustify(TFGame.Font, levelCursesString, new Vector2(x - 16, 60), Color.White, Color.Black, new Vector2(1, 0.5f));
			}
		}
	}
}
