/*
 * A texture sheet with named regions. The XML (path relative to the content root) lists one
 * element per region: <Sub name="arrows/arrow" x="0" y="0" w="16" h="16"/> under any root element.
 * The PNG is loaded by Load, which can be called again to rebuild the texture after the graphics
 * device was reset; the indexer hands out Subtextures that follow the reloaded texture.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class Atlas : Texture
	{
		private string pngPath;
		private Dictionary<string, Subtexture> subtextures = new Dictionary<string, Subtexture>();

		public Atlas(string xmlPath, string pngPath, bool load)
		{
			this.pngPath = pngPath;
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(Engine.Instance.Content.RootDirectory, xmlPath));
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null || !e.HasAttribute("name"))
					continue;
				subtextures[e.GetAttribute("name")] = new Subtexture(this, int.Parse(e.GetAttribute("x")), int.Parse(e.GetAttribute("y")),
					int.Parse(e.GetAttribute("w")), int.Parse(e.GetAttribute("h")));
			}
			if (load)
				Load();
		}

		public Subtexture this[string name]
		{
			get { return subtextures[name]; }
		}

		public bool Contains(string name)
		{
			return subtextures.ContainsKey(name);
		}

		public void Load()
		{
			if (Texture2D != null && !Texture2D.IsDisposed)
				Texture2D.Dispose();
			Texture2D = Texture2D.FromFile(Engine.Instance.GraphicsDevice, Path.Combine(Engine.Instance.Content.RootDirectory, pngPath), DefaultColorProcessors.PremultiplyAlpha);
		}
	}
}
