/*
 * Holds custom music as base64 WAV text. The default constructor loads the workshop WAV if it is
 * at most MAX_SIZE kilobytes and throws if it is larger. The XML form keeps the data directly as
 * the custommusic element's text.
 */
using System;
using System.IO;
using System.Xml;
using Monocle;

namespace TowerFall.Editor
{
	public class CustomMusicData
	{
		public const int MAX_SIZE = 50000;

		public string Data;

		public CustomMusicData()
		{
			Data = CustomData.FileToString(Path.Combine(Calc.DW_LOADPATH, "Atlas", "Workshop", "defaultCustomMusic.wav"), MAX_SIZE);
			if (Data == null)
				throw new Exception("'Default Custom Music' filesize too large!");
		}

		public CustomMusicData(XmlElement xml)
		{
			Data = xml.InnerText;
		}

		public XmlElement ToXML(XmlDocument doc)
		{
			XmlElement element = doc.CreateElement("custommusic");
			element.InnerText = Data;
			return element;
		}
	}
}
