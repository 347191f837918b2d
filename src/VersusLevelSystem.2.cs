using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VersusLevelSystem : LevelSystem
	{
		public VersusTowerData VersusTowerData { get; private set; }

		public VersusLevelSystem(VersusTowerData tower)
		{
			VersusTowerData = tower;
            ID = new Point(tower.ID, 0);
			Theme = tower.Theme;
			ShowControls = (ID.X == 0);
		}

		private List<string> levels = new List<string>();
		private string lastLevel;

		private void GenLevels(MatchSettings matchSettings)
        {
            levels = VersusTowerData.GetLevels(matchSettings);

			if (VersusTowerData.FixedFirst && lastLevel == null)
			{
				string first = levels[0];
				levels.RemoveAt(0);
				Calc.Shuffle(levels, new Random());
				levels.Insert(0, first);
			}
			else
			{
				Calc.Shuffle(levels, new Random());
				if (levels[0] == lastLevel)
				{
					levels.RemoveAt(0);
					levels.Add(lastLevel);
				}
			}
		}

		public override string GetNextRoundLevel(MatchSettings matchSettings, int roundIndex)
		{
			if (levels.Count == 0)
                GenLevels(matchSettings);
			lastLevel = levels[0];
			levels.RemoveAt(0);
			return lastLevel;
		}

        public override VersusTowerData GetVerusTowerData()
        {
            return VersusTowerData;
        }

        public void StartOnLevel(int level)
        {
            string n = VersusTowerData.Levels[level].Path;
            levels.Remove(n);
            levels.Insert(0, n);
        }
	}
}
