/*
 * Map button for a quest tower, locked until the save marks tower ID.X as revealed; confirming
 * stores its level system and opens quest difficulty selection.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class QuestMapButton : MapButton
	{

		public QuestMapButton(QuestLevelData level) : base(new TowerMapData(level))
		{
		}


		protected override bool GetLocked()
		{
			return !SaveData.Instance.Quest.Towers[this.Data.ID.X].Revealed;
		}

		protected override List<Image> InitImages()
		{
			return InitQuestGraphics(this.Data.ID.X);
		}


		public override void OnConfirm()
		{
			MainMenu.QuestMatchSettings.LevelSystem = this.Data.GetLevelSystem();
			this.Map.TweenOutButtons();
			this.Map.Add<QuestDifficultySelect>(new QuestDifficultySelect());
		}
	}
}
