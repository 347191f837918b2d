/*
 * Autotiling rules of a tileset, read from its XML element. Each <Tile> child gives a 3x3
 * neighbourhood mask, read row by row from the top left ('1' filled, '0' empty, anything else
 * ignored, the centre ignored; '-' and spaces are skipped) and a CSV list of tile ids; the first
 * rule whose mask fits a cell gives it one of its ids at random, and a cell no rule fits gets no
 * tile. <Light> children are TileLightData entries.
 */
using System.Collections.Generic;
using System.Xml;

namespace Monocle
{
	public class AutotileData
	{
		private class Rule
		{
			public char[] Mask;
			public int[] Tiles;
		}

		public TileLightData[] TileLightDatas { get; private set; }
		private List<Rule> rules = new List<Rule>();
		private XmlElement xml;

		public AutotileData(XmlElement xml)
		{
			this.xml = xml;
			List<TileLightData> lights = new List<TileLightData>();
			foreach (XmlNode node in xml.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null)
					continue;
				if (e.Name == "Tile")
					rules.Add(new Rule { Mask = e.GetAttribute("mask").Replace("-", "").Replace(" ", "").ToCharArray(), Tiles = Calc.ReadCSVInt(e.GetAttribute("tiles")) });
				else if (e.Name == "Light")
					lights.Add(new TileLightData(e));
			}
			TileLightDatas = lights.ToArray();
		}

		/*
		 * neighbours holds the 3x3 block around the cell, row by row from the top left.
		 */
		public int GetTile(bool[] neighbours)
		{
			foreach (Rule rule in rules)
			{
				bool fits = true;
				for (int i = 0; i < 9 && fits; i++)
					if (i != 4 && i < rule.Mask.Length && (rule.Mask[i] == '1' || rule.Mask[i] == '0'))
						fits = neighbours[i] == (rule.Mask[i] == '1');
				if (fits)
					return rule.Tiles[Calc.Random.Next(rule.Tiles.Length)];
			}
			return -1;
		}

		public XmlElement ToXML(XmlDocument doc)
		{
			XmlElement result = doc.CreateElement("autotiling");
			foreach (XmlAttribute attribute in xml.Attributes)
				result.SetAttribute(attribute.Name, attribute.Value);
			foreach (XmlNode node in xml.ChildNodes)
				result.AppendChild(doc.ImportNode(node, true));
			return result;
		}
	}
}
