/*
 * Map button for an expansion tower, locked until the save marks tower ID.X as revealed;
 * confirming stores the tower's level system and opens difficulty selection.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class DarkWorldMapButton : MapButton
	{

        public DarkWorldMapButton(DarkWorldTowerData tower)
			: base(new TowerMapData(tower))
        {
        }


		protected override bool GetLocked()
		{
			return !SaveData.Instance.DarkWorld.Towers[this.Data.ID.X].Revealed;
		}

		protected override List<Image> InitImages()
		{
			return InitDarkWorldGraphics(this.Data.ID.X);
		}


		public override void OnConfirm()
		{
			MainMenu.DarkWorldMatchSettings.LevelSystem = this.Data.GetLevelSystem();
			this.Map.TweenOutButtons();
			this.Map.Add<DarkWorldDifficultySelect>(new DarkWorldDifficultySelect());
		}
	}
}
