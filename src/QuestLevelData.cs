/*
 * A quest tower: its level file, wave data file and theme, read from one XML element.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;


namespace TowerFall
{
	public class QuestLevelData : LevelData
	{
		public string Path;
		public string DataPath;
		public bool Open;

		public QuestLevelData(int id, XmlElement xml)
		{
			ID = new Point(id, 0);
			Path = System.IO.Path.Combine(Calc.LOADPATH, "Levels", "Quest", Calc.Attr(xml, "name") + ".oel");
			DataPath = System.IO.Path.Combine(Calc.LOADPATH, "Levels", "Quest", Calc.Attr(xml, "name") + "data.xml");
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

		public override string[] GetLevelFiles()
		{
			return new string[] { Path };
		}
	}
}
