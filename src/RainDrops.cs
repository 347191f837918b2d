/*
 * Lays a row of animated raindrop sprites, one per 10 pixels of the XML width, with random start
 * frames so they don't play in step.
 */
using Monocle;
using System.Xml;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class RainDrops : Entity
	{
		public RainDrops(XmlElement xml)
			: base(xml.Position(), 0)
		{
			Depth = -101;
			// With a width of 25, i takes 0, 10 and 20, placing sprites at x 5, 15 and 25.
			for (int width = xml.AttrInt("width"), i = 0; i < width; i += 10)
			{
				Sprite<int> spriteInt = TFGame.SpriteData.GetSpriteInt("RainDrops");
				spriteInt.Play(0);
				spriteInt.Position = new Vector2(5 + i, 10);
				spriteInt.RandomizeFrame();
				Add(spriteInt);
			}
		}
	}
}
