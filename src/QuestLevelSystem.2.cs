namespace TowerFall
{
	public class QuestLevelSystem : LevelSystem
	{
		public QuestLevelData QuestTowerData { get; private set; }

		public QuestLevelSystem(QuestLevelData tower)
		{
			QuestTowerData = tower;
			Theme = tower.Theme;
			ID = new Microsoft.Xna.Framework.Point(tower.ID, 0);
		}

		public override string GetNextRoundLevel(MatchSettings matchSettings, int roundIndex)
		{
			return QuestTowerData.Path;
		}
	}
}
