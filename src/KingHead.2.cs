/*
 * A severed head that falls, bounces and rolls with screen wrap. Update applies gravity or floor
 * friction and drives the image rotation. The collide callbacks reflect speed and pick a new spin,
 * so each bounce turns the other way.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class KingHead : Actor
	{
		private const float GRAVITY = 0.3f;
		private const float MAX_FALL = 3f;
		private const float FRICTION = 0.2f;

		public Vector2 Speed;
		private Image image;
		private float spin;
		
		private Action<Solid> onCollideH, onCollideV;

		public KingHead(Vector2 position) : base(position)
		{
			Depth = -149;

			image = new Image(TFGame.Atlas["enemies/kingReaper/kingHead"]);
			image.CenterOrigin();
			Add(image);

			Collider = new WrapHitbox(4f, 4f, -2f, -2f);
			ScreenWrap = true;

			// The spin is 4 to 12 degrees per frame, converted to radians, with a random
			// direction.
			spin = Calc.Range(Calc.Random, 4f, 12f) * Calc.Choose(Calc.Random, 1, -1) * 0.017453292f;

			onCollideH = CollideH;
			onCollideV = CollideV;
		}

		public override void Update()
		{
			bool posIsOnFloor = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);

			if (posIsOnFloor)
			{
				Speed.X = Calc.Approach(Speed.X, 0f, FRICTION * Engine.TimeMult);
				// Once the head has almost stopped it turns toward the angle picked by
				// Calc.ShorterAngleDifference from +90 and -90 degrees, by at most 6 degrees per
				// frame. While it is still sliding, it rolls in proportion to its speed.
				if (Math.Abs(Speed.X) < FRICTION) 
				{
					float target = Calc.ShorterAngleDifference(image.Rotation, 90f/57.29578f, -90f/57.29578f);
					image.Rotation += MathHelper.Clamp((Calc.AngleDiff(image.Rotation, target)), -6.0f/57.29578f, 6.0f/57.29578f) * Engine.TimeMult;
					
				}
				else 
				{
					image.Rotation -= Speed.X * Engine.TimeMult;
				}
			}
			else
			{
				// Gravity is halved while |Speed.Y| is 0.5 or less, which lengthens the top of
				// each bounce. Fall speed is capped at 3.
				Speed.Y = Math.Min(Speed.Y + GRAVITY * (Math.Abs(Speed.Y) <= 0.5f ? 0.5f : 1f) * Engine.TimeMult, MAX_FALL);
				image.Rotation += spin * Engine.TimeMult;
			}

			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			base.Update();
		}

		private void ResetSpin()
		{
			// The spin reverses direction and gets a new random size. A spin of 0 would stay 0,
			// but the constructor never produces 0.
			spin = Calc.Range(Calc.Random, 4, 12) * -Math.Sign(spin) * 0.017453292f;
		}

		

		private void CollideH(Solid solid)
		{
			// Hitting a wall reverses and damps the horizontal speed. For example, 2 becomes -1.6.
			Speed.X *= -0.8f;
			ResetSpin();
		}

		private void CollideV(Solid solid)
		{
			ResetSpin();
			// Only an impact at a speed of 2 or more bounces. It plays a sound, adds a random
			// sideways kick and reflects the speed, so 3 becomes -2.4. A slower or upward impact
			// stops vertical motion, which ends the bouncing.
			if (Speed.Y >= 2f)
			{
				Sounds.boss_deathHeadFall.Play(X);
				Speed.X += Calc.Choose(Calc.Random, -1, 1) * Calc.Range(Calc.Random, 1, 1);
				Speed.Y *= -0.8f;
			}
			else
			{
				Speed.Y = 0f;
			}
		}
	}
}
