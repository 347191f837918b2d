/*
 * Sprite definitions over an atlas, read from an XML file under the content root. Every child of
 * the root with an id attribute is one sprite:
 *   <Sprite id="Bat" texture="enemies/bat" frameWidth="16" frameHeight="16" originX="8" originY="8">
 *     <Anim id="fly" delay="0.1" frames="0,1,2" loop="true"/>
 *   </Sprite>
 * frameSep (gap between frames), originX/originY and loop (true) are optional. Anim ids are read
 * as ints or strings depending on the getter. Other children are left for the game to read
 * through GetXML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class SpriteData
	{
		private Atlas atlas;
		private Dictionary<string, XmlElement> sprites = new Dictionary<string, XmlElement>();

		public SpriteData(string xmlPath, Atlas atlas)
		{
			this.atlas = atlas;
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(Engine.Instance.Content.RootDirectory, xmlPath));
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e != null && e.HasAttribute("id"))
					sprites[e.GetAttribute("id")] = e;
			}
		}

		public bool Contains(string id)
		{
			return sprites.ContainsKey(id);
		}

		public XmlElement GetXML(string id)
		{
			return sprites[id];
		}

		public Image GetImage(string id)
		{
			XmlElement xml = sprites[id];
			Image image = new Image(atlas[xml.GetAttribute("texture")]);
			image.Origin = GetOrigin(xml);
			return image;
		}

		public Sprite<int> GetSpriteInt(string id)
		{
			XmlElement xml = sprites[id];
			return Setup(new Sprite<int>(atlas[xml.GetAttribute("texture")], Int(xml, "frameWidth"), Int(xml, "frameHeight"), Int(xml, "frameSep")), xml, int.Parse);
		}

		public Sprite<string> GetSpriteString(string id)
		{
			XmlElement xml = sprites[id];
			return Setup(new Sprite<string>(atlas[xml.GetAttribute("texture")], Int(xml, "frameWidth"), Int(xml, "frameHeight"), Int(xml, "frameSep")), xml, s => s);
		}

		public SpritePart<int> GetSpritePartInt(string id)
		{
			XmlElement xml = sprites[id];
			return Setup(new SpritePart<int>(atlas[xml.GetAttribute("texture")], Int(xml, "frameWidth"), Int(xml, "frameHeight"), Int(xml, "frameSep")), xml, int.Parse);
		}

		public MotionBlurSprite<int> GetMotionBlurSpriteInt(string id, int blurs)
		{
			XmlElement xml = sprites[id];
			return Setup(new MotionBlurSprite<int>(atlas[xml.GetAttribute("texture")], Int(xml, "frameWidth"), Int(xml, "frameHeight"), blurs, Int(xml, "frameSep")), xml, int.Parse);
		}

		private static S Setup<S, T>(S sprite, XmlElement xml, Func<string, T> parseID) where S : Sprite<T>
		{
			sprite.Origin = GetOrigin(xml);
			foreach (XmlNode node in xml.ChildNodes)
			{
				XmlElement anim = node as XmlElement;
				if (anim == null || anim.Name != "Anim")
					continue;
				bool loop = !anim.HasAttribute("loop") || bool.Parse(anim.GetAttribute("loop"));
				sprite.Add(parseID(anim.GetAttribute("id")), float.Parse(anim.GetAttribute("delay"), System.Globalization.CultureInfo.InvariantCulture),
					loop, Calc.ReadCSVInt(anim.GetAttribute("frames")));
			}
			return sprite;
		}

		private static Vector2 GetOrigin(XmlElement xml)
		{
			return new Vector2(Int(xml, "originX"), Int(xml, "originY"));
		}

		private static int Int(XmlElement xml, string attribute)
		{
			return xml.HasAttribute(attribute) ? int.Parse(xml.GetAttribute(attribute)) : 0;
		}
	}
}
