/*
 * Static registry of the game's built-in content, filled once by Load at start-up. From
 * Content/Atlas/GameData: bgData.xml (<BG id> elements holding <Background>/<Foreground>),
 * tilesetData.xml (<Tileset id image> autotile elements) and themeData.xml (<Theme id>).
 * From Content/Levels: Versus/<folder>/ (tower.xml and *.oel, see VersusTowerData),
 * Quest/questData.xml (<tower name open><theme/></tower> entries with <name>.oel files),
 * Trials/trialsData.xml (<tower> entries, each holding its <level path> trials) and
 * DarkWorld/<folder>/ (tower.xml, see DarkWorldTowerData). Folders are taken in name order and
 * their position is the tower's ID.X. CheckForDLC tells whether the expansion is installed: its
 * content folder must sit beside Content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public static class GameData
	{
		public static bool DarkWorldDLC { get; private set; }

		public static Dictionary<string, TowerTheme> Themes;
		public static Dictionary<string, XmlElement> BGs;
		public static Dictionary<string, TilesetData> Tilesets;
		public static List<VersusTowerData> VersusTowers;
		public static QuestLevelData[] QuestLevels;
		public static List<DarkWorldTowerData> DarkWorldTowers;
		public static TrialsLevelData[,] TrialsLevels;
		public static List<LevelData> AllLevels;

		public static void CheckForDLC()
		{
			DarkWorldDLC = Directory.Exists(Calc.DW_LOADPATH);
		}

		public static void Load()
		{
			string data = Path.Combine(Calc.LOADPATH, "Atlas", "GameData");
			string levels = Path.Combine(Calc.LOADPATH, "Levels");

			BGs = new Dictionary<string, XmlElement>();
			foreach (XmlElement e in Children(Path.Combine(data, "bgData.xml"), "BGs"))
				BGs[e.Attr("id")] = e;

			Tilesets = new Dictionary<string, TilesetData>();
			foreach (XmlElement e in Children(Path.Combine(data, "tilesetData.xml"), "Tilesets"))
				Tilesets[e.Attr("id")] = new TilesetData(e);

			Themes = new Dictionary<string, TowerTheme>();
			foreach (XmlElement e in Children(Path.Combine(data, "themeData.xml"), "Themes"))
				Themes[e.Attr("id")] = new TowerTheme(e);

			AllLevels = new List<LevelData>();

			VersusTowers = new List<VersusTowerData>();
			foreach (string dir in Folders(Path.Combine(levels, "Versus")))
			{
				VersusTowerData tower = new VersusTowerData();
				tower.Load(VersusTowers.Count, dir);
				VersusTowers.Add(tower);
			}
			AllLevels.AddRange(VersusTowers);

			List<XmlElement> quests = Children(Path.Combine(levels, "Quest", "questData.xml"), "quest");
			QuestLevels = new QuestLevelData[quests.Count];
			for (int i = 0; i < quests.Count; i++)
				QuestLevels[i] = new QuestLevelData(i, quests[i]);
			AllLevels.AddRange(QuestLevels);

			List<XmlElement> trials = Children(Path.Combine(levels, "Trials", "trialsData.xml"), "trials");
			List<XmlElement>[] trialLevels = trials.Select(t => t.ChildNodes.OfType<XmlElement>().ToList()).ToArray();
			TrialsLevels = new TrialsLevelData[trials.Count, trialLevels.Length == 0 ? 0 : trialLevels.Max(l => l.Count)];
			for (int i = 0; i < trialLevels.Length; i++)
				for (int j = 0; j < trialLevels[i].Count; j++)
					AllLevels.Add(TrialsLevels[i, j] = new TrialsLevelData(new Point(i, j), trialLevels[i][j]));

			DarkWorldTowers = new List<DarkWorldTowerData>();
			foreach (string dir in Folders(Path.Combine(levels, "DarkWorld")))
				DarkWorldTowers.Add(new DarkWorldTowerData(DarkWorldTowers.Count, dir));
			AllLevels.AddRange(DarkWorldTowers);
		}

		private static List<XmlElement> Children(string file, string root)
		{
			return Calc.LoadXML(file)[root].ChildNodes.OfType<XmlElement>().ToList();
		}

		private static IEnumerable<string> Folders(string directory)
		{
			return Directory.GetDirectories(directory).OrderBy(d => d, StringComparer.Ordinal);
		}
	}
}
