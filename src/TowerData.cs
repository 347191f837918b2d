/*
 * Describes a tower: its name, levels and treasure rates, read from a directory or built from
 * every level for shuffle play. Mode flags are derived from the levels. GetLevelFilenames filters
 * the levels for a match's mode and player count, shuffles them and may pin the first level to the
 * front.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Monocle;
using System.Xml;

namespace TowerFall
{
	public class TowerData
	{
		public string Name;
		public bool FixedFirst;

		public bool CanPlayFFA;
		public bool CanPlayTeams;
		public bool CanPlayMoneySeize;

		public List<LevelData> Levels;

		public TreasureRates TreasureRates;

		public TowerData(string directory)
		{
			XmlDocument xml = new XmlDocument();
			// A null resolver keeps the loader from fetching external resources referenced by the
			// XML.
			xml.XmlResolver = null;
			xml.Load(directory + @"\tower.xml");

			XmlElement towerElement = xml["tower"];

			this.Name = towerElement["name"].InnerText;

			// The element's presence alone turns the flag on; its content is not read.
			FixedFirst = towerElement["fixedFirst"] != null;

			Levels = new List<LevelData>();

			// Each .oel file directly in the directory becomes a level. Levels[0], which
			// FixedFirst pins, is whichever file the enumeration returns first.
			foreach (string path in Directory.EnumerateFiles(directory, "*.oel", SearchOption.TopDirectoryOnly))
			{
				Levels.Add(new LevelData(path));
			}

			if (towerElement["treasure"] == null)
				this.TreasureRates = TreasureRates.Default;
			else
				this.TreasureRates = new TreasureRates(towerElement["treasure"]);


			FindAllowedModes();
		}

		public TowerData() // Shuffle
		{
			Name = "SHUFFLE";
			this.TreasureRates = TreasureRates.Default;
			FixedFirst = false;

			this.Levels = new List<LevelData>(GameData.AllLevels);

			FindAllowedModes();
		}

		private void FindAllowedModes()
		{
			// These flags only ever become true: a tower allows a mode if any one of its levels
			// does.
			foreach (LevelData level in Levels)
			{
				if (level.FFAPlayerLimit >= 2)
					CanPlayFFA = true;
				if (level.CanPlayThreeVOne || level.CanPlayTwoVTwo)
					CanPlayTeams = true;
				if (level.CanPlayMoneySeize)
					CanPlayMoneySeize = true;
			}
		}

		public string[] GetLevelFilenames(MatchSettings matchSettings)
		{
			List<string> paths = new List<string>();

			// Teams
			if (matchSettings.Mode == Modes.TeamDeathmatch)
			{
				// A largest team of 3 selects the 3 vs 1 levels; any other size uses the 2 vs 2
				// set.
				if (matchSettings.GetMaxTeamSize() == 3)
				{
					foreach (LevelData levelData in this.Levels)
					{
						if (levelData.CanPlayThreeVOne)
							paths.Add(levelData.Path);
					}
				}
				else // if 2vs2
				{
					foreach (LevelData levelData in this.Levels)
					{
						if (levelData.CanPlayTwoVTwo)
							paths.Add(levelData.Path);
					}
				}
			}
			// Money Seize
			else if (matchSettings.Mode == Modes.IdolChase)
			{
				foreach (LevelData levelData in this.Levels)
				{
					if (levelData.FFAPlayerLimit >= Game.PlayerAmount && levelData.CanPlayMoneySeize)
						paths.Add(levelData.Path);
				}
			}
			// FFA
			else
			{
				foreach (LevelData levelData in this.Levels)
				{
					if (levelData.FFAPlayerLimit >= Game.PlayerAmount)
						paths.Add(levelData.Path);
				}
			}

			// Random shuffle!
			Calc.Shuffle(paths, new Random());

			// Fix the first if needed
			if (FixedFirst)
			{
				string firstPath = this.Levels[0].Path;
				// The pinned level moves to the front only if it passed this match's filter.
				if (paths.Contains(firstPath))
				{
					paths.Remove(firstPath);
					paths.Insert(0, firstPath);
				}
			}

			return paths.ToArray();

		}
	}
}
