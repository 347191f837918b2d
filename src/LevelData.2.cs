/*
 * Reads level definitions for the three play styles, and each definition builds its matching level
 * system. A versus tower reads its tower.xml, parses every .oel file in its folder for spawn
 * counts, weights treasure and then derives which modes it allows; GetLevels later filters those
 * levels by mode and player count. Quest and trial entries each come from one XML element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;


namespace TowerFall
{
	public abstract class LevelData
	{
		public abstract LevelSystem GetLevelSystem();
	}


	public class VersusTowerData : LevelData
	{
		public int ID;
		public TowerTheme Theme;
		public bool FixedFirst;
		public bool CanPlayFFA;
		public bool CanPlayTeams;
		public List<VersusLevelData> Levels;
		public float[] TreasureRates;
		public Pickups[] JuggernautItems;

		public void Load(int id, string directory)
		{
			ID = id;
			var doc = Calc.LoadXML(directory + "\\tower.xml");
			var root = doc["tower"];

			// Theme
			if (Calc.HasChild(root, "theme"))
				Theme = GameData.Themes[Calc.ChildText(root, "theme")];
			else
				Theme = TowerTheme.GetDefault();
			
			// Only the presence of the element matters, not its text.
			FixedFirst = Calc.HasChild(root, "fixedFirst");

			// Levels
			Levels = new List<VersusLevelData>();
			foreach (var file in Directory.EnumerateFiles(directory, "*.oel", SearchOption.TopDirectoryOnly))
				Levels.Add(new VersusLevelData(file));

			// Treasure
			if (!Calc.HasChild(root, "treasure"))
				TreasureRates = LevelSystem.TreasureChances;
			else
			{
				var split = Calc.ChildText(root, "treasure").Split(',');
				// Rates start at zero, so pickups not named in the list never appear; each named
				// pickup adds its base chance, so one listed twice gets double its base odds.
				TreasureRates = new float[LevelSystem.TreasureChances.Length];
				for (int i = 0; i < split.Length; i++)
				{
					var item = Calc.StringToEnum<Pickups>(split[i].Trim());
					TreasureRates[(int)item] += LevelSystem.TreasureChances[(int)item];
				}
			}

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
	}


	public class VersusLevelData
	{
		public string Path;
		public int PlayerSpawns;
		public int TeamSpawns;

		public VersusLevelData(string path)
		{
			Path = path;
			var doc = Calc.LoadXML(path);
			var entities = doc["level"]["Entities"];
			PlayerSpawns = entities.GetElementsByTagName("PlayerSpawn").Count;
			// Spawns usable by both teams are limited by the smaller side: 4 A spawns and 3 B
			// spawns give 3.
			TeamSpawns = Math.Min(entities.GetElementsByTagName("TeamSpawnA").Count, entities.GetElementsByTagName("TeamSpawnB").Count);
		}
	}


	public class QuestLevelData : LevelData
	{
		public int ID;
		public string Path;
		public string DataPath;
		public TowerTheme Theme;
		public bool Open;

		public QuestLevelData(int id, XmlElement xml)
		{
			ID = id;
			Path = "Content\\Levels\\Quest\\" + Calc.Attr(xml, "name") + ".oel";
			DataPath = "Content\\Levels\\Quest\\" + Calc.Attr(xml, "name") + "data.xml";
			Open = Calc.AttrBool(xml, "open", true);

			if (Calc.HasChild(xml, "theme"))
				Theme = GameData.Themes[Calc.ChildText(xml, "theme")];
			else
				Theme = TowerTheme.GetDefault();
		}

		public override LevelSystem GetLevelSystem()
		{
			return new QuestLevelSystem(this);
		}
	}


	public class TrialsLevelData : LevelData
	{
		public Point ID;
		public string Path;
		public Subtexture NumeralIcon;
		public int Arrows;
		public int SwitchBlockTimer;
		public TowerTheme Theme;
		public TimeSpan[] Goals;


		public TrialsLevelData(Point id, XmlElement xml)
		{
			ID = id;
			Path = "Content\\Levels\\Trials\\" + Calc.Attr(xml, "path");
			// Only entries with Y above zero get a numeral, shown one higher: Y of 1 uses numeral
			// 2.
			if (id.Y > 0)
				NumeralIcon = TFGame.MenuAtlas["towerIcons/numerals/" + (id.Y + 1).ToString()];
			Arrows = Calc.ChildInt(xml, "arrows", 3);
			SwitchBlockTimer = Calc.ChildInt(xml, "switchTimer", 200);

			if (Calc.HasChild(xml, "theme"))
				Theme = GameData.Themes[Calc.ChildText(xml, "theme")];
			else
				Theme = TowerTheme.GetDefault();

			Goals = new TimeSpan[3];
			Goals[0] = TimeSpan.FromSeconds(Calc.ChildFloat(xml, "gold"));
			Goals[1] = TimeSpan.FromSeconds(Calc.ChildFloat(xml, "diamond"));
			// Goals run gold, diamond, then dev; only dev falls back to a default, 0.1 seconds,
			// when its element is absent.
			Goals[2] = TimeSpan.FromSeconds(Calc.ChildFloat(xml, "dev", 0.1f));
		}

		public override LevelSystem GetLevelSystem()
		{
			return new TrialsLevelSystem(this);
		}
	}
}
