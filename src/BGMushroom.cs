/*
 * A decorative background mushroom that is a light source. Its light colour is an inverted hex
 * value, and its sprite starts playing animation 0.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Xml;

namespace TowerFall
{
	public class BGMushroom : LevelEntity
	{
		public BGMushroom(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public BGMushroom(Vector2 position)
			: base(position)
		{
			Tag(GameTags.LightSource);
			LayerIndex = -3;
			LightColor = Calc.Invert(Calc.HexToColor("B4F9C8"));

			Sprite<int> sprite = TFGame.SpriteData.GetSpriteInt("BGMushroom");
			sprite.Play(0);
			Add(sprite);
		}
	}
}
