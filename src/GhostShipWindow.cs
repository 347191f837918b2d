/*
 * Decorative light source that plays the window animation with an 80-px light radius and wraps at
 * screen edges. The XML constructor takes its position from the element.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
	public class GhostShipWindow : LevelEntity
	{
		private Sprite<int> sprite;

		public GhostShipWindow(Vector2 position) : base(position)
		{
			Depth = -160;
			Tag(GameTags.LightSource);
			LightRadius = 80f;
			LightColor = Calc.Invert(Calc.HexToColor("11FF22"));
			sprite = TFGame.SpriteData.GetSpriteInt("ShipWindow");
			sprite.Play(0, false);
			Add(sprite);
			ScreenWrap = true;
		}

		public GhostShipWindow(XmlElement xml) : this(Calc.Position(xml))
		{
		}
	}
}
