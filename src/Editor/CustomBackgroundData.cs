/*
 * Holds a custom background as base64 image text plus six effect flags. The parameterless
 * constructor loads the default workshop PNG. The XML constructor and ToXML read and write one
 * child element per field under a custombg element.
 */
using System;
using System.Xml;
using System.IO;
using Monocle;

namespace TowerFall.Editor
{
	public class CustomBackgroundData
	{
		/// <summary>
		/// Size limit in kilobytes, passed on as maxKB, so 200 allows files of up to 204,800 bytes.
		/// </summary>
		public const int MAX_SIZE = 200;

		public string Data;
		public bool Wavy;
		public bool Wind;
		public bool Fog;
		public bool Rain;
		public bool Water;
		public bool Snow;

		public CustomBackgroundData()
		{
			Data = CustomData.FileToString(Path.Combine(Calc.DW_LOADPATH, "Atlas", "Workshop", "defaultCustomBackground.png"), MAX_SIZE);
			// FileToString returns null for an oversized file, so construction fails here instead
			// of leaving Data empty.
			if (Data == null)
				throw new Exception("'Default Custom Background' filesize too large!");
		}

		public CustomBackgroundData(XmlElement xml)
		{
			Data = xml.ChildText("data");
			Wavy = xml.ChildBool("wavy");
			Wind = xml.ChildBool("wind");
			Fog = xml.ChildBool("fog");
			Rain = xml.ChildBool("rain");
			Water = xml.ChildBool("water");
			Snow = xml.ChildBool("snow");
		}

		public XmlElement ToXML(XmlDocument doc)
		{
			XmlElement element = doc.CreateElement("custombg");
			XmlElement dataElement = element.CreateChild("data");
			dataElement.InnerText = Data;
			XmlElement wavyElement = element.CreateChild("wavy");
			// bool.ToString writes the flags as True or False.
			wavyElement.InnerText = Wavy.ToString();
			XmlElement windElement = element.CreateChild("wind");
			windElement.InnerText = Wind.ToString();
			XmlElement fogElement = element.CreateChild("fog");
			fogElement.InnerText = Fog.ToString();
			XmlElement rainElement = element.CreateChild("rain");
			rainElement.InnerText = Rain.ToString();
			XmlElement waterElement = element.CreateChild("water");
			waterElement.InnerText = Water.ToString();
			XmlElement snowElement = element.CreateChild("snow");
			snowElement.InnerText = Snow.ToString();
			return element;
		}
	}
}
