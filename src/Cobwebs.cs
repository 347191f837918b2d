/*
 * A cobweb that sits in a corner between solids and burns away when a flaming arrow hits it. At
 * scene start it checks for solids 11 pixels away in each direction and takes the first corner
 * that matches. The chosen corner sets the 10x10 hitbox, sprite anchor and random frame, and the
 * code throws if no corner matches. The fire control is centred on that hitbox, and the cobweb
 * removes itself when the fire finishes.
 */
using Microsoft.Xna.Framework;
using System;
using Monocle;
using System.Xml;

namespace TowerFall
{
	public class Cobwebs : LevelEntity
	{
		private Sprite<int> sprite;
		private FireControl fire;

		public Cobwebs(Vector2 position)
			: base(position)
		{
			Depth = -110;
			EnableTarget(false, 0, Allegiance.Neutral);

			sprite = new Sprite<int>(TFGame.Atlas["details/cobwebs"], 20, 20);
			sprite.Color = Color.White * Calc.Range(Calc.Random, 0.4f, 0.2f);
			Add(sprite);

			fire = new FireControl(false, Vector2.Zero, Vector2.One * 4, 15);
			fire.OnFinish = () => { RemoveSelf(); };
			Add(fire);
		}

		public Cobwebs(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public override void SceneBegin()
		{
			base.SceneBegin();

			bool left = Scene.CollideCheck(Position + new Vector2(-11f, 0f), GameTags.Solid);
			bool right = Scene.CollideCheck(Position + new Vector2(11f, 0f), GameTags.Solid);
			bool top = Scene.CollideCheck(Position + new Vector2(0f, -11f), GameTags.Solid);
			bool down = Scene.CollideCheck(Position + new Vector2(0f, 11f), GameTags.Solid);

			// Corners are tested in the order top-left, top-right, bottom-left, bottom-right, so a
			// spot with solids above and below counts as a top corner. Top corners use frames 0 to
			// 2 and bottom corners use frames 3 to 5.
			if (top && left)
			{
				Collider = new Hitbox(10f, 10f, -10f, -10f);
				sprite.Position = new Vector2(-10f, -10f);
				sprite.Origin = Vector2.Zero;
				sprite.CurrentFrame = Calc.Choose<int>(Calc.Random, 0, 1, 2);
			}
			else if (top && right)
			{
				Collider = new Hitbox(10f, 10f, 0f, -10f);
				sprite.Position = new Vector2(10f, -10f);
				// Right-hand corners flip the frame and anchor it by its right edge, so the art
				// stays tucked into the corner at x = 10.
				sprite.Origin = new Vector2(sprite.Width, 0f);
				sprite.CurrentFrame = Calc.Choose<int>(Calc.Random, 0, 1, 2);
				sprite.FlipX = true;
			}
			else if (down && left)
			{
				Collider = new Hitbox(10f, 10f, -10f, 0f);
				sprite.Position = new Vector2(-10f, 10f);
				sprite.Origin = new Vector2(0f, sprite.Height);
				sprite.CurrentFrame = Calc.Choose<int>(Calc.Random, 3, 4, 5);
			}
			else if (down && right)
			{
				Collider = new Hitbox(10f, 10f, 0f, 0f);
				sprite.Position = new Vector2(10f, 10f);
				sprite.Origin = new Vector2(sprite.Width, sprite.Height);
				sprite.CurrentFrame = Calc.Choose<int>(Calc.Random, 3, 4, 5);
				sprite.FlipX = true;
			}
			else
				throw new Exception("Cobwebs in invalid position");

			// This runs after the collider is chosen, because the constructor sets no collider and
			// the fire must sit at the web's centre.
			fire.Offset = Collider.Center;
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// Only a burning arrow lights the web, and a web that is already on fire is not
			// restarted.
			if (arrow.Fire.OnFire && !fire.OnFire)
				fire.Start();

			return false;
		}
	}
}
