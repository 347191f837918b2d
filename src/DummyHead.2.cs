/*
 * A dummy's severed head: a screen-wrapping actor that is flung upward, tumbles, bounces off walls
 * and floors, and rolls to a stop.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class DummyHead : Actor
	{
		Image image;
		Vector2 speed;
		Action<Solid> onCollideH;
		Action<Solid> onCollideV;
		int rotateSign;

		public DummyHead(Vector2 position, Arrow arrow, int xScale)
			: base(position)
		{
			Collider = new WrapHitbox(4, 4, -2, -2);
			ScreenWrap = true;
			image = new Image(TFGame.Atlas["dummy/head"]);
			image.CenterOrigin();
			image.Scale.X = xScale;
			Add(image);
			speed.Y = Calc.Range(Calc.Random, -2, -1.2f);
			if (arrow != null)
				speed += arrow.Speed;
			else
				speed.X = Calc.Range(Calc.Random, -2f, 4f);
			// Tumble direction follows the starting horizontal speed. A speed of exactly zero
			// defaults to +1.
			rotateSign = Math.Sign(speed.X);
			if (rotateSign == 0)
				rotateSign = 1;
			onCollideH = CollideH;
			onCollideV = CollideV;
		}

		public override void Update()
		{
			bool onSolid = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);
			if (onSolid)
				speed.X = Calc.Approach(speed.X, 0, 0.05f * Engine.TimeMult);
			else
			{
				speed.X = Calc.Approach(speed.X, 0, 0.002f  * Engine.TimeMult);
				// Gravity is halved when |speed.Y| is below 0.5, and fall speed is capped at 2.8.
				// Air drag on X is tiny compared with ground friction.
				speed.Y = Math.Min(speed.Y + 0.25f * (Math.Abs(speed.Y) < 0.5f ? 0.5f : 1) * Engine.TimeMult, 2.8f);
			}
			// Spin grows with |speed.X - speed.Y| at 12 degrees per unit. For example, speed (1,
			// -2) gives 36 degrees per frame.
			image.Rotation += Math.Abs(speed.X - speed.Y) * 12 * Calc.DegToRad * Engine.TimeMult * rotateSign;

			MoveH(speed.X * Engine.TimeMult, onCollideH);
			MoveV(speed.Y * Engine.TimeMult, onCollideV);

			base.Update();
		}

		void CollideH(Solid solid)
		{
			speed.X *= -0.6f;
		}

		void CollideV(Solid solid)
		{
			// Landings at 1.2 or faster bounce back at half speed; slower ones stop. Either way a
			// sound plays.
			if (speed.Y >= 1.2f)
				speed.Y *= -0.5f;
			else
				speed.Y = 0;
			Sounds.char_hatFall.Play(X);
		}
	}
}
