/*
 * Map button for one trials level. ID.X picks the tower and ID.Y the row, which shifts the button
 * up or down. Confirming sets its level system, stops the music and zooms into the tower.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class TrialsMapButton : MapButton
	{

		public TrialsMapButton(TrialsLevelData level)
			: base(new TowerMapData(level))
		{
			// Towers from index 12 on are locked without the expansion, and are flagged both
			// Locked and DarkWorldDLCLocked.
			this.DarkWorldDLCLocked = this.Locked = this.Data.ID.X >= 12 && !GameData.DarkWorldDLC;
		}

		public override float AddY
		{
			get
			{
				if (this.Data.ID.Y == 0) return -30f;
				else if (this.Data.ID.Y == 1) return -3f;
				else return 15f;
			}
		}

		protected override List<Image> InitImages()
		{
			return InitTrialsGraphics(this.Data.ID);
		}


		public override void OnConfirm()
		{
			MainMenu.TrialsMatchSettings.LevelSystem = this.Data.GetLevelSystem();
			this.Map.TweenOutButtons();
			Music.Stop();
			this.Map.DoEnterAreaZoom(this.Data.Position);
		}
	}
}
