/*
 * An expansion co-op tower, read from the tower.xml in its folder: theme, wave timing and, for
 * each difficulty (<normal>, <hardcore>, <legendary>), the ordered list of its levels. A level
 * names its file, is either a wave level (waves, starting difficulty, delay multiplier, weighted
 * enemies) or a boss level (boss id), and lists the treasure it gives per player count.
 *
 *   <tower><theme>..</theme><timeBase>600</timeBase><timeAdd>60</timeAdd>
 *     <normal><level file="00.oel" waves="3" difficulty="0" delay="1">
 *       <treasure players="1">Shield,BombArrows</treasure>
 *       <enemy name="Slime" delay="60" weight="1" type="Ground" from="0" to="5"/></level>
 *     <level file="boss.oel" boss="0"/></normal>...</tower>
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
	public class DarkWorldTowerData : TowerFall.LevelData
	{
		public enum PortalTypes { All, Ground, Air, Nodes }

		public class EnemyData
		{
			public string Enemy;
			public int Delay;
			public PortalTypes Type;
			public float Weight;
			public int From;
			public int To;

			public EnemyData(XmlElement xml)
			{
				Enemy = xml.Attr("name");
				Delay = xml.AttrInt("delay");
				Type = xml.AttrEnum("type", PortalTypes.All);
				Weight = xml.AttrFloat("weight", 1f);
				From = xml.AttrInt("from", 0);
				To = xml.AttrInt("to", int.MaxValue);
			}
		}

		public class LevelData
		{
			public enum BossModes { Normal, Boss }

			public string Path;
			public BossModes LevelMode;
			public int BossID;
			public int Waves;
			public int Difficulty;
			public float DelayMultiplier;
			public bool FinalLevel;
			public List<EnemyData> Enemies;
			private Pickups[][] treasure;

			public LevelData(string directory, XmlElement xml, bool finalLevel)
			{
				Path = System.IO.Path.Combine(directory, xml.Attr("file"));
				if (!File.Exists(Path) && GameData.DarkWorldDLC)
					Path = System.IO.Path.Combine(Calc.DW_LOADPATH, "Levels", "DarkWorld", new DirectoryInfo(directory).Name, xml.Attr("file"));
				LevelMode = xml.HasAttr("boss") ? BossModes.Boss : BossModes.Normal;
				BossID = xml.AttrInt("boss", 0);
				Waves = xml.AttrInt("waves", 1);
				Difficulty = xml.AttrInt("difficulty", 0);
				DelayMultiplier = xml.AttrFloat("delay", 1f);
				FinalLevel = finalLevel;

				Enemies = new List<EnemyData>();
				foreach (XmlElement e in xml.GetElementsByTagName("enemy"))
					Enemies.Add(new EnemyData(e));

				// A player count without its own list gets the list of one player fewer.
				treasure = new Pickups[4][];
				foreach (XmlElement e in xml.GetElementsByTagName("treasure"))
					treasure[e.AttrInt("players") - 1] = e.InnerText.Split(',').Select(s => Calc.StringToEnum<Pickups>(s.Trim())).ToArray();
				for (int i = 0; i < 4; i++)
					if (treasure[i] == null)
						treasure[i] = i > 0 ? treasure[i - 1] : new Pickups[0];
			}

			/// <summary>
			/// Fresh lists per call, indexed by player count - 1, so a run may empty its copy.
			/// </summary>
			public List<Pickups>[] TreasureData
			{
				get { return treasure.Select(t => new List<Pickups>(t)).ToArray(); }
			}

			public WeightedList<EnemyData> GetWeightedEnemies(int difficulty)
			{
				WeightedList<EnemyData> list = new WeightedList<EnemyData>();
				foreach (EnemyData enemy in Enemies)
					if (difficulty >= enemy.From && difficulty <= enemy.To)
						list.Add(enemy, enemy.Weight);
				return list;
			}
		}

		public int TimeBase;
		public int TimeAdd;
		/// <summary>
		/// Levels in play order, indexed by (int)DarkWorldDifficulties.
		/// </summary>
		public List<LevelData>[] Levels;

		public DarkWorldTowerData(int id, string directory)
		{
			ID = new Point(id, 0);
			XmlElement xml = Calc.LoadXML(System.IO.Path.Combine(directory, "tower.xml"))["tower"];
			Theme = xml.HasChild("theme") ? GameData.Themes[xml.ChildText("theme")] : TowerTheme.GetDefault();
			TimeBase = xml.ChildInt("timeBase");
			TimeAdd = xml.ChildInt("timeAdd");

			string[] difficulties = { "normal", "hardcore", "legendary" };
			Levels = new List<LevelData>[difficulties.Length];
			for (int i = 0; i < difficulties.Length; i++)
			{
				Levels[i] = new List<LevelData>();
				XmlNodeList list = xml[difficulties[i]].GetElementsByTagName("level");
				for (int j = 0; j < list.Count; j++)
					Levels[i].Add(new LevelData(directory, (XmlElement)list[j], j == list.Count - 1));
			}
		}

		public override LevelSystem GetLevelSystem()
		{
			return new DarkWorldLevelSystem(this);
		}

		public override string[] GetLevelFiles()
		{
			return Levels.SelectMany(l => l).Select(l => l.Path).Distinct().ToArray();
		}
	}
}
