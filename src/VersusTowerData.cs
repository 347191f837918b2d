/*
 * A versus tower: reads its tower.xml, parses every .oel file in its folder for spawn counts,
 * weights treasure and derives which modes it allows; GetLevels filters those levels by mode and
 * player count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;


namespace TowerFall
{
	public class VersusTowerData : LevelData
	{
		public bool FixedFirst;
		public bool Procedural;
		public bool ArrowShuffle;
		public bool CanPlayFFA;
		public bool CanPlayTeams;
		public List<VersusLevelData> Levels;
		public float[] TreasureRates;
		public int[] TreasureMask;
		public float SpecialArrowRate;
		public Pickups[] JuggernautItems;

		public void Load(int id, string directory)
		{
			ID = new Point(id, 0);
			var doc = Calc.LoadXML(System.IO.Path.Combine(directory, "tower.xml"));
			var root = doc["tower"];

			// Theme
			if (Calc.HasChild(root, "theme"))
				Theme = GameData.Themes[Calc.ChildText(root, "theme")];
			else
				Theme = TowerTheme.GetDefault();
			
			// Only the presence of the element matters, not its text.
			FixedFirst = Calc.HasChild(root, "fixedFirst");
			Procedural = Calc.HasChild(root, "procedural");
			ArrowShuffle = Calc.HasChild(root, "arrowShuffle");

			// Levels
			Levels = new List<VersusLevelData>();
			// Sorted by name, so the first level is the same on every file system.
			foreach (var file in Directory.EnumerateFiles(directory, "*.oel", SearchOption.TopDirectoryOnly).OrderBy(f => f, StringComparer.Ordinal))
				Levels.Add(new VersusLevelData(file));

			// Treasure
			if (!Calc.HasChild(root, "treasure"))
			{
				TreasureMask = TreasureSpawner.FullTreasureMask;
				SpecialArrowRate = TreasureSpawner.DEFAULT_ARROW_CHANCE;
			}
			else
			{
				var split = Calc.ChildText(root, "treasure").Split(',');
				// The mask starts at zero, so pickups not named in the list never appear; each named
				// pickup adds one, so one listed twice gets double its base odds.
				TreasureMask = new int[TreasureSpawner.FullTreasureMask.Length];
				for (int i = 0; i < split.Length; i++)
				{
					var item = Calc.StringToEnum<Pickups>(split[i].Trim());
					TreasureMask[(int)item]++;
				}
				SpecialArrowRate = root["treasure"].AttrFloat("arrows", TreasureSpawner.DEFAULT_ARROW_CHANCE);
			}
			TreasureRates = new float[TreasureMask.Length];
			for (int i = 0; i < TreasureRates.Length; i++)
				TreasureRates[i] = TreasureMask[i] * TreasureSpawner.DefaultTreasureChances[i];

			// Must run after Levels is filled, since it scans them.
			FindAllowedModes();
		}

		/// <summary>
		/// The flags are only ever set, never cleared: one level with two player spawns enables
		/// free-for-all, and one with three spawns per team side enables teams.
		/// </summary>
		private void FindAllowedModes()
		{
			foreach (var data in Levels)
			{
				if (data.PlayerSpawns >= 2)
					CanPlayFFA = true;

				if (data.TeamSpawns >= 3)
					CanPlayTeams = true;
			}
		}

		public List<string> GetLevels(MatchSettings matchSettings)
		{
			List<string> levels = new List<string>();

			if (matchSettings.Mode == Modes.LevelTest)
			{
				foreach (var data in Levels)
					levels.Add(data.Path);
			}
			else if (matchSettings.Mode == Modes.TeamDeathmatch)
			{
				// A level qualifies when each team side has at least as many spawns as the largest
				// team; with teams of 3 and 2, only levels with 3 or more per side are kept.
				int maxTeamSize = matchSettings.GetMaxTeamSize();
				foreach (var data in Levels)
				{
					if (data.TeamSpawns >= maxTeamSize)
						levels.Add(data.Path);
				}
			}
			else
			{
				foreach (var data in Levels)
				{
					// Other modes need one spawn per player, so the list can come back empty if no
					// level has enough.
					if (data.PlayerSpawns >= TFGame.PlayerAmount)
						levels.Add(data.Path);
				}
			}

			return levels;
		}

		public override LevelSystem GetLevelSystem()
		{
			return new VersusLevelSystem(this);
		}

		public override string[] GetLevelFiles()
		{
			return Levels.Select(l => l.Path).ToArray();
		}
	}
}
