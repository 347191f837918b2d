/*
 * Pairs a tileset texture with its autotile rules, either looked up in the game atlas from an XML
 * element or wrapped around a loaded texture.
 */
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class TilesetData
	{
		public Subtexture Texture { get; private set; }
		public AutotileData AutotileData { get; private set; }
		
		public TilesetData(XmlElement xml)
		{
			if (TFGame.Atlas.Contains(Calc.Attr(xml, "image")))
				Texture = TFGame.Atlas[Calc.Attr(xml, "image")];
			AutotileData = new AutotileData(xml);
		}
		
		public TilesetData(Texture2D texture, AutotileData autotiling)
		{
			Monocle.Texture texture2 = new Monocle.Texture(texture);
			Texture = new Subtexture(texture2);
			AutotileData = autotiling;
		}
	}
}
