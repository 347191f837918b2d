/*
 * Describes one trial level from its XML element (file path, arrow count, switch block timer,
 * theme and three goal times) and creates the TrialsLevelSystem that plays it.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using System.Xml;
using Monocle;

namespace TowerFall
{
	public class TrialsLevelData : LevelData
	{
		public String Path;

		public int Arrows;
		public int SwitchBlockTimer;

		public TimeSpan[] Goals;

		public TrialsLevelData(Point id, XmlElement xml)
		{
			ID = id;
			
			Path = System.IO.Path.Combine(Calc.LOADPATH, "Levels", "Trials", xml.Attr("path"));
			// When the file is missing from the base path and the DLC is present, the DLC load
			// path is used instead.
			if (!File.Exists(Path) && GameData.DarkWorldDLC)
				Path = System.IO.Path.Combine(Calc.DW_LOADPATH, "Levels", "Trials", xml.Attr("path"));

			Arrows = xml.ChildInt("arrows", 3);
			SwitchBlockTimer = xml.ChildInt("switchTimer", 200);

			if (xml.HasChild("theme"))
				Theme = GameData.Themes[xml.ChildText("theme")];
			else
				Theme = TowerTheme.GetDefault();

			// Goals holds the gold, diamond and dev times in that order, read as seconds; dev
			// defaults to 0.1 s.
			Goals = new TimeSpan[3];
			Goals[0] = TimeSpan.FromSeconds(xml.ChildFloat("gold"));
			Goals[1] = TimeSpan.FromSeconds(xml.ChildFloat("diamond"));
			Goals[2] = TimeSpan.FromSeconds(xml.ChildFloat("dev", 0.1f));
		}

		public override LevelSystem GetLevelSystem()
		{
			return new TrialsLevelSystem(this);
		}

		public override string[] GetLevelFiles()
		{
			return new string[]{ Path };
		}

	}
}
