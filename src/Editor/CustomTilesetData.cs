/*
 * Holds a custom tileset as a string of image data plus autotiling rules, built either from the
 * default workshop assets or from a saved XML element, and written back out by ToXML. The bg flag
 * chooses between the background and foreground default files and also sets which element name
 * ToXML emits. Loading the defaults throws if the image or the autotile XML is over its size
 * limit.
 */
using System;
using System.IO;
using System.Xml;
using Monocle;

namespace TowerFall.Editor
{
	public class CustomTilesetData
	{
		/// <summary>
		/// Size limit handed to CustomData.FileToString; a null result from that call is treated as
		/// the image being over this limit.
		/// </summary>
		public const int MAX_SIZE = 50;

		public string Data;
		public AutotileData Autotiling;

		private bool bg;

		///<summary> Constructs a new default tileset data or background tilset </summary>
		public CustomTilesetData(bool bg)
		{
			this.bg = bg;

			string fileloc;
			FileInfo info;
			XmlDocument doc;
			if (bg)
			{
				Data = CustomData.FileToString(Path.Combine(Calc.DW_LOADPATH, "Atlas", "Workshop", "defaultCustomBGTileset.png"), MAX_SIZE);
				if (Data == null)
					throw new Exception("'Default Custom BG Tileset' filesize too large!");

				fileloc = Path.Combine(Calc.DW_LOADPATH, "Atlas", "Workshop", "customBGAutotileData.xml");
				info = new FileInfo(fileloc);
				// The autotile XML is checked by its byte length before parsing, so anything over
				// 51200 bytes (50 × 1024) is rejected without being loaded.
				if (info.Length > 51200L)
					throw new Exception("'Custom BG Tileset Autotile Data' filesize too large!");

				doc = Calc.LoadXML(fileloc);
				Autotiling = new AutotileData(doc["Tileset"]);
			}
			else
			{
				Data = CustomData.FileToString(Path.Combine(Calc.DW_LOADPATH, "Atlas", "Workshop", "defaultCustomTileset.png"), MAX_SIZE);
				if (Data == null)
					throw new Exception("'Default Custom Tileset' filesize too large!");

				fileloc = Path.Combine(Calc.DW_LOADPATH, "Atlas", "Workshop", "customAutotileData.xml");
				info = new FileInfo(fileloc);
				if (info.Length > 51200L)
					throw new Exception("'Custom Tileset Autotile Data' filesize too large!");

				doc = Calc.LoadXML(fileloc);
				Autotiling = new AutotileData(doc["Tileset"]);
			}
		}

		/// <summary>
		/// Reads the "data" child text and the "autotiling" child. The bg flag is not read from the
		/// XML, so the caller must pass the same kind that was saved.
		/// </summary>
		public CustomTilesetData(bool bg, XmlElement xml)
		{
			this.bg = bg;

			Data = Calc.ChildText(xml, "data");
			Autotiling = new AutotileData(xml["autotiling"]);
		}

		public XmlElement ToXML(XmlDocument doc)
		{
			XmlElement xml;
			// The element name records whether this is the background or foreground tileset, so
			// the caller can pick the right bg value when reading it back.
			if (bg)
				xml = doc.CreateElement("custombgtileset");
			else
				xml = doc.CreateElement("customtileset");

			XmlElement data = Calc.CreateChild(xml, "data");
			data.InnerText = Data;

			xml.AppendChild(Autotiling.ToXML(doc));
			return xml;
		}
	}
}
