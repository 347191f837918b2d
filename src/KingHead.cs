/*
 * Animates a severed head that falls, bounces, spins and rolls, with screen wrap. Speed starts at
 * zero and is public, so the caller sets the launch. Nothing in this class fades or removes the
 * head.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class KingHead : Actor
	{
		public Vector2 Speed;

		private const float GRAVITY = 0.3f;
		private const float MAX_FALL = 3f;
		private const float FRICTION = 0.2f;

		private Image image;
		private float spin;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		public KingHead(Vector2 position)
			: base(position)
		{
			Depth = -149;

			image = new Image(TFGame.BossAtlas["kingReaper/kingHead"]);
			image.CenterOrigin();
			Add(image);

			Collider = new WrapHitbox(4, 4, -2, -2);
			ScreenWrap = true;

			spin = Calc.Range(Calc.Random, 4f, 12f) * Calc.Choose(Calc.Random, 1, -1) * MathHelper.ToRadians(1);

			onCollideH = CollideH;
			onCollideV = CollideV;
		}

		public override void Update()
		{
			bool grounded = CheckBelow();

			if (grounded)
			{
				Speed.X = Calc.Approach(Speed.X, 0, FRICTION * Engine.TimeMult);

				// Once friction has nearly stopped the head, it settles toward a side-on angle
				// chosen from plus or minus half Pi; while it is still moving it rolls, turning by
				// Speed.X radians each frame.
				if (Math.Abs(Speed.X) < FRICTION)
				{
					float desired = Calc.ShorterAngleDifference(image.Rotation, Calc.HALF_PI, -Calc.HALF_PI);
					image.Rotation += MathHelper.Clamp(Calc.AngleDiff(image.Rotation, desired), -0.10471976f, 0.10471976f) * Engine.TimeMult;
				}
				else
					image.Rotation -= Speed.X * Engine.TimeMult;
			}
			else
			{
				// Gravity is halved while vertical speed is within 0.5 of zero, lengthening the
				// hang at the top of each bounce.
				Speed.Y = Math.Min(Speed.Y + GRAVITY * (Math.Abs(Speed.Y) <= 0.5f ? 0.5f : 1) * Engine.TimeMult, MAX_FALL);
				image.Rotation += spin * Engine.TimeMult;
			}

			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			base.Update();
		}

		private void ResetSpin()
		{
			spin = Calc.Range(Calc.Random, 4, 12) * -Math.Sign(spin) * MathHelper.ToRadians(1);
		}

		private void CollideH(Platform platform)
		{
			// Side hits keep 80 percent of horizontal speed, reversed.
			Speed.X *= -0.8f;
			ResetSpin();
		}

		private void CollideV(Platform platform)
		{
			ResetSpin();

			// Hard landings at 2 or more play the thud sound and bounce back at 80 percent, so a
			// fall at MAX_FALL 3 rebounds upward at 2.4.
			if (Speed.Y >= 2)
			{
				Sounds.boss_deathHeadFall.Play(X, 1);

				Speed.X += Calc.Choose(Calc.Random, -1, 1) * Calc.Range(Calc.Random, 1, 1);
				Speed.Y *= -0.8f;
			}
			else
				Speed.Y = 0;
		}
	}
}
