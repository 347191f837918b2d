/*
 * A dummy's knocked-off head flies with the arrow's momentum or a random push and wraps at the
 * screen edges. It tumbles at a rate tied to its speed, bounces off walls and floors, and slides
 * to a stop.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall
{
	public class DummyHead : Actor
	{
		private Image image;
		private Vector2 speed;
		private int rotateSign;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		public DummyHead(Vector2 position, Arrow arrow, int xScale) : base(position)
		{
			Collider = new WrapHitbox(4f, 4f, -2f, -2f);
			ScreenWrap = true;
			image = new Image(TFGame.Atlas["dummy/head"]);
			image.CenterOrigin();
			image.Scale.X = xScale;
			Add(image);
			// The head always starts moving upward at 1.2 to 2. An arrow adds its velocity;
			// otherwise the horizontal speed is random between -2 and 4.
			speed.Y = Calc.Range(Calc.Random, -2f, -1.2f);
			if (arrow != null)
				speed += arrow.Speed;
			else
				speed.X = Calc.Range(Calc.Random, -2f, 4f);
			rotateSign = Math.Sign(speed.X);
			// A zero horizontal speed gives no sign, so the tumble direction defaults to positive.
			if (rotateSign == 0)
				rotateSign = 1;
			onCollideH = CollideH;
			onCollideV = CollideV;
		}

		public override void Update()
		{
			bool floor = CheckBelow();
			if (floor)
				speed.X = Calc.Approach(speed.X, 0f, 0.05f * Engine.TimeMult);
			else
			{
				speed.X = Calc.Approach(speed.X, 0f, 0.002f * Engine.TimeMult);
				// In the air there is slight drag of 0.002 and gravity of 0.25, halved when the
				// vertical speed is under 0.5, with fall speed capped at 2.8.
				speed.Y = Math.Min(speed.Y + 0.25f * (Math.Abs(speed.Y) < 0.5f ? 0.5f : 1f) * Engine.TimeMult, 2.8f);
			}
			// The tumble rate is 12 degrees per unit of |speed.X - speed.Y|; a speed of (2, -1)
			// spins 36 degrees per frame, in the direction fixed at spawn.
			image.Rotation += Math.Abs(speed.X - speed.Y) * 12f * MathHelper.TwoPi/360f * Engine.TimeMult * rotateSign;
			MoveH(speed.X * Engine.TimeMult, onCollideH);
			MoveV(speed.Y * Engine.TimeMult, onCollideV);
			base.Update();
		}

		private void CollideH(Platform platform)
		{
			speed.X *= -0.6f;
		}

		private void CollideV(Platform platform)
		{
			// Landings at 1.2 or faster bounce back at half speed; slower ones, and ceiling hits,
			// stop vertical motion.
			if (speed.Y >= 1.2f)
				speed.Y *= -0.5f;
			else
				speed.Y = 0f;
			Sounds.char_hatFall.Play(X);
		}
	}
}
