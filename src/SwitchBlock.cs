/*
 * Red or blue block that switches between solid and passable, all blocks at once, when a switch
 * crystal is hit or when the level's switch timer runs out. Red blocks start solid and blue ones
 * passable. A block warned of the coming switch shakes; a block turned solid waits until nothing
 * is inside it before it becomes solid, and a block turned passable drops its stuck arrows.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class SwitchBlock : Solid
	{
		public enum SwitchColor { Red, Blue }

		private const float OFF_ALPHA = 0.25f;

		private Tilemap tiles;
		private bool on;
		private bool warning;
		private float alpha;

		public SwitchBlock(Vector2 position, int width, int height, SwitchColor color)
			: base(position, width, height, false)
		{
			tiles = TileRect(TFGame.Atlas[color == SwitchColor.Red ? "redSwitchBlock" : "blueSwitchBlock"], width, height);
			Add(tiles);
			on = Collidable = color == SwitchColor.Red;
			alpha = on ? 1f : OFF_ALPHA;
		}

		public SwitchBlock(XmlElement xml, SwitchColor color)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"), Calc.AttrInt(xml, "height"), color)
		{
		}

		public void Switch()
		{
			on = !on;
			warning = false;
			tiles.Position = Vector2.Zero;
			if (!on)
			{
				Collidable = false;
				ReleaseArrows();
			}
		}

		public void StartWarning()
		{
			warning = true;
		}

		public override void Update()
		{
			base.Update();
			// Turning solid waits until no actor is in the way.
			if (on && !Collidable && CanAppear)
				Collidable = true;

			alpha = Calc.Approach(alpha, Collidable ? 1f : OFF_ALPHA, 0.1f * Engine.TimeMult);
			tiles.Color = Color.White * alpha;
			if (warning && Level.OnInterval(2))
				tiles.Position = new Vector2(Calc.Random.Choose(-1, 0, 1), Calc.Random.Choose(-1, 0, 1));
		}
	}
}
