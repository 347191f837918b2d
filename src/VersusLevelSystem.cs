/*
 * Serves versus rounds from a shuffled queue of a tower's level paths, which GenLevels refills
 * when it runs empty. StartOnLevel can force the next level, and the chosen index is kept in a
 * static field shared by all instances.
 */
using System;
using Monocle;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace TowerFall
{
	public class VersusLevelSystem : LevelSystem
	{
		public VersusTowerData VersusTowerData { get; private set; }
		private List<string> levels;
		private string lastLevel;
		private static int lastStartedLevel;

		public VersusLevelSystem(VersusTowerData tower)
		{
			VersusTowerData = tower;
			

			ID = tower.ID;
			Theme = tower.Theme;
			ShowControls = (ID.X == 0);
			ShowTriggerControls = (ID.X == 14);
			levels = new List<string>();
		}

		private void GenLevels(MatchSettings matchSettings)
		{
			levels = VersusTowerData.GetLevels(matchSettings);
			// The fixed first level stays in front only on the first fill, before this instance
			// has played any round.
			if (VersusTowerData.FixedFirst && lastLevel == null)
			{
				var first = levels[0];
				levels.RemoveAt(0);
				Calc.Shuffle(levels, new Random());
				levels.Insert(0, first);
			}
			else
			{
				Calc.Shuffle(levels, new Random());
				// On later refills, if the shuffle puts the previous level first, it moves to the
				// end, so no level repeats across two fills.
				if (levels[0] == lastLevel)
				{
					levels.RemoveAt(0);
					levels.Add(lastLevel);
				}
			}
		}

		public override XmlElement GetNextRoundLevel(MatchSettings matchSettings, int roundIndex, out int randomSeed)
		{
			if (levels.Count == 0)
				GenLevels(matchSettings);

			lastLevel = levels[0];
			levels.RemoveAt(0);
			
			// The seed is the sum of the path's character codes, e.g. "ab" gives 97 + 98 = 195.
			randomSeed = 0;
			foreach (char c in lastLevel)
				randomSeed += c;

			XmlDocument doc = Calc.LoadXML(lastLevel);
			return doc["level"];
		}

		public override bool Procedural
		{
			get
			{
				return VersusTowerData.Procedural;
			}
		}

		public void StartOnLevel(int level)
		{
			lastStartedLevel = level;
			// A negative index is still stored for StartOnSameLevel but leaves the queue
			// unchanged.
			if (level < 0)
				return;
			string levelPath = VersusTowerData.Levels[level].Path;
			levels.Remove(levelPath);
			levels.Insert(0, levelPath);
		}

		public void StartOnSameLevel()
		{
			StartOnLevel(lastStartedLevel);
		}

		public override TreasureSpawner GetTreasureSpawner(Session session)
		{
			return new TreasureSpawner(session, VersusTowerData);
		}
	}
}
