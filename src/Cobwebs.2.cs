/*
 * Corner cobwebs that fit themselves to the walls around them when the scene begins and burn away
 * when a burning arrow hits them. SceneBegin picks the corner and places the hitbox, the sprite
 * and the fire offset. The fire control removes the entity when it finishes burning.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Cobwebs : LevelEntity
	{
		private Sprite<int> sprite;
		private FireControl fire;

		public Cobwebs(Vector2 position) : base(position)
		{
			Depth = -110;

			EnableTarget(false, 0, Allegiance.Neutral);

			sprite = new Sprite<int>(TFGame.Atlas["details/cobwebs"], 20, 20);
			// Each web gets a random translucency, so neighbouring webs look different.
			sprite.Color = Color.White * Calc.Range(Calc.Random, 0.4f, 0.2f);
			Add(sprite);

			// OnFinish removes the cobweb, so a web burns only once and is then gone.
			fire = new FireControl(false, Vector2.Zero, Vector2.One * 4, 15);
			fire.OnFinish = () => RemoveSelf();
			Add(fire);
		}

		public Cobwebs(System.Xml.XmlElement xml)
			: this(Calc.Position(xml))
		{

		}

		public override void SceneBegin()
		{
			base.SceneBegin();

			// Solids are probed 11 pixels away in each direction. The first pair that matches,
			// taken in the order up-left, up-right, down-left, down-right, decides the corner.
			bool solidLeft = Scene.CollideCheck(Position + new Vector2(-11f, 0f), GameTags.Solid);
			bool solidRight = Scene.CollideCheck(Position + new Vector2(11f, 0f), GameTags.Solid);
			bool solidUp = Scene.CollideCheck(Position + new Vector2(0f, -11f), GameTags.Solid);
			bool solidDown = Scene.CollideCheck(Position + new Vector2(0f, 11f), GameTags.Solid);

			// Ceiling corners use frames 0 to 2 and floor corners use frames 3 to 5. Right-hand
			// corners flip the sprite and anchor it at its right edge.
			if (solidUp && solidLeft)
			{
				Collider = new Hitbox(10, 10, -10, -10);
				sprite.Position = new Vector2(-10, -10);
				sprite.Origin = Vector2.Zero;
				sprite.CurrentFrame = Calc.Choose(Calc.Random, 0, 1, 2);
			}
			else if (solidUp && solidRight)
			{
				Collider = new Hitbox(10, 10, 0, -10);
				sprite.Position = new Vector2(10, -10);
				sprite.Origin = new Vector2(sprite.Width, 0);
				sprite.CurrentFrame = Calc.Choose(Calc.Random, 0, 1, 2);
				sprite.FlipX = true;
			}
			else if (solidDown && solidLeft)
			{
				Collider = new Hitbox(10, 10, -10, 0);
				sprite.Position = new Vector2(-10, 10);
				sprite.Origin = new Vector2(0, sprite.Height);
				sprite.CurrentFrame = Calc.Choose(Calc.Random, 3, 4, 5);
			}
			else if (solidDown && solidRight)
			{
				Collider = new Hitbox(10, 10, 0, 0);
				sprite.Position = new Vector2(10, 10);
				sprite.Origin = new Vector2(sprite.Width, sprite.Height);
				sprite.CurrentFrame = Calc.Choose(Calc.Random, 3, 4, 5);
				sprite.FlipX = true;
			}
			else
				throw new Exception("Cobwebs in invalid position");

			// The fire is centred on the hitbox chosen above, which is why this assignment comes
			// after the corner is chosen.
			fire.Offset = Collider.Center;
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// The fire starts only when the arrow is burning and this web is not already on fire,
			// so repeated hits do not restart it.
			if (arrow.Fire.OnFire && !fire.OnFire)
				fire.Start();
			return false;
		}
	}
}
