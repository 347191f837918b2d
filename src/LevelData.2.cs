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
