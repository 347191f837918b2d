/*
 * Level system of an expansion co-op tower: each round plays the next level of the chosen
 * difficulty's list, seeded from the level file name.
 */
using System.Xml;
using Monocle;

namespace TowerFall
{
	public class DarkWorldLevelSystem : LevelSystem
	{
		public DarkWorldTowerData DarkWorldTowerData { get; private set; }

		public DarkWorldLevelSystem(DarkWorldTowerData tower)
		{
			DarkWorldTowerData = tower;
			ID = tower.ID;
			Theme = tower.Theme;
			ShowTriggerControls = (ID.X == 0);
		}

		public DarkWorldTowerData.LevelData GetLevelData(DarkWorldDifficulties difficulty, int roundIndex)
		{
			return DarkWorldTowerData.Levels[(int)difficulty][roundIndex];
		}

		/// <summary>
		/// True on the level whose exit leads into the last one.
		/// </summary>
		public bool IsSecondLastLevel(Session session)
		{
			return session.RoundIndex == DarkWorldTowerData.Levels[(int)session.MatchSettings.DarkWorldDifficulty].Count - 2;
		}

		public override XmlElement GetNextRoundLevel(MatchSettings matchSettings, int roundIndex, out int randomSeed)
		{
			string path = GetLevelData(matchSettings.DarkWorldDifficulty, roundIndex).Path;
			randomSeed = 0;
			foreach (char c in path)
				randomSeed += c;
			return Calc.LoadXML(path)["level"];
		}
	}
}
