/*
 * Level source for a single quest tower: every round reloads the same level file and uses the
 * tower's ID.X as the seed, so round index and match settings have no effect.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;
using System.IO;

namespace TowerFall
{
	public class QuestLevelSystem : LevelSystem
	{
		public QuestLevelData QuestTowerData { get; private set; }

		public QuestLevelSystem(QuestLevelData tower)
		{
			QuestTowerData = tower;
			Theme = tower.Theme;
			ID = tower.ID;
		}

		public override XmlElement GetNextRoundLevel(MatchSettings matchSettings, int roundIndex, out int randomSeed)
		{
			randomSeed = QuestTowerData.ID.X;
			XmlDocument doc = Calc.LoadXML(QuestTowerData.Path);
			return doc["level"];
		}
	}
}
