/*
 * A neutral arrow target that is knocked away by arrows and springs back to its start position.
 * OnArrowHit shrinks the image, sets a speed of 65% of the arrow's speed and keeps the arrow in
 * the cushion. On the first hit only, it clears Seek and moves the image clip 20 pixels to the
 * next frame. Update then pulls the target home and regrows the image.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Target : LevelEntity
	{
		private Image image;

		private ArrowCushion arrows;

		private Vector2 speed;

		private Vector2 startPosition;

		public bool Hit { get; private set; }

		public Target(Vector2 position) : base(position)
		{
			this.startPosition = position;
			base.Collider = new Hitbox(12f, 12f, -6f, -6f);
			base.EnableTarget(true, 0, Allegiance.Neutral);
			this.image = new Image(TFGame.Atlas["target"], new Rectangle?(new Rectangle(0, 0, 20, 20)));
			this.image.CenterOrigin();
			base.Add(this.image);
			base.Add(this.arrows = new ArrowCushion(false, false));
		}

		public Target(XmlElement xml) : this(Calc.Position(xml))
		{
		}

		public override void Update()
		{
			base.Update();
			this.image.Scale = Vector2.One * Calc.Approach(this.image.Scale.X, 1f, 0.02f);
			// Motion runs only while moving or away from home, with speed easing by 0.5 toward 40%
			// of the offset home. Inside a squared distance of 8, about 2.8 pixels, a second ease
			// toward zero damps it to rest.
			if (this.speed != Vector2.Zero || this.Position != this.startPosition)
			{
				this.Position += this.speed;
				Vector2 vector = this.startPosition - this.Position;
				vector *= 0.4f;
				this.speed = Calc.Approach(this.speed, vector, 0.5f);
				if ((this.startPosition - this.Position).LengthSquared() <= 8f)
				{
					this.speed = Calc.Approach(this.speed, Vector2.Zero, 0.5f);
				}
			}
		}

		public override void Render()
		{
			this.image.DrawOutline();
			base.Render();
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			this.image.Scale = Vector2.One * 0.8f;
			this.speed = arrow.Speed * 0.65f;
			this.arrows.AddArrow(arrow, 4f);
			if (!this.Hit)
			{
				this.Seek = false;
				this.Hit = true;
				Rectangle clipRect2 = this.image.ClipRect;
				clipRect2.X += 20;
				this.image.ClipRect = clipRect2;
			}
			return true;
		}
	}
}
