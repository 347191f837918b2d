/*
 * Animates a mole's shell flung off as debris. It launches at a random or given speed and spins in
 * the air. On the ground it settles flat with friction, and it switches to its grounded animation
 * on landing. It fades out over 120 frames, starting 180 frames after creation.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class MoleShell : Actor
	{
		public Vector2 Speed;

		private const float GRAVITY = 0.3f;
		private const float MAX_FALL = 3f;
		private const float FRICTION = 0.2f;

		private Sprite<string> sprite;
		private float spin;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		public MoleShell(Vector2 position)
			: base(position)
		{
			Collider = new Hitbox(6, 6, -3, -3);
			ScreenWrap = true;

			sprite = TFGame.SpriteData.GetSpriteString("Mole");
			sprite.Play("shell");
			Add(sprite);

			spin = Calc.Range(Calc.Random, 4f, 12f) * Calc.Choose(Calc.Random, 1, -1) * MathHelper.ToRadians(1);

			Speed = new Vector2(Calc.Range(Calc.Random, -2, 4), Calc.Range(Calc.Random, -3, 1));

			onCollideH = CollideH;
			onCollideV = CollideV;

			Alarm.Set(this, 180, () =>
			{
				Tween.Set(this, 120, null, (t) =>
				{
					sprite.Color = Color.White * (1 - t.Eased);
				}).OnComplete = (t) =>
				{
					RemoveSelf();
				};
			});
		}

		/// <summary>
		/// Replaces the random launch speed with twice the given direction, after the main
		/// constructor has set everything else.
		/// </summary>
		public MoleShell(Vector2 position, Vector2 dir)
			: this(position)
		{
			Speed = dir * 2;
		}

		public override void Update()
		{
			bool grounded = CheckBelow();

			if (grounded)
			{
				Speed.X = Calc.Approach(Speed.X, 0, FRICTION * Engine.TimeMult);

				// The shell settles to whichever flat angle, 0 or Pi, is picked, turning at most
				// about 6 degrees per frame.
				float desired = Calc.ShorterAngleDifference(sprite.Rotation, 0, MathHelper.Pi);
				sprite.Rotation += MathHelper.Clamp(Calc.AngleDiff(sprite.Rotation, desired), -0.10471976f, 0.10471976f) * Engine.TimeMult;
			}
			else
			{
				// Gravity is halved near zero vertical speed, giving a slower turn at the top of
				// each arc.
				Speed.Y = Math.Min(Speed.Y + GRAVITY * (Math.Abs(Speed.Y) <= 0.5f ? 0.5f : 1) * Engine.TimeMult, MAX_FALL);
				sprite.Rotation += spin * Engine.TimeMult;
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
			Speed.X *= -0.5f;
			ResetSpin();
		}

		private void CollideV(Platform platform)
		{
			// This is checked before the bounce changes Speed.Y, so only downward contact, not a
			// ceiling hit, shows the grounded animation.
			if (Speed.Y > 0)
				sprite.Play("shellGround");
			ResetSpin();

			// Landings at 2 or more bounce back at half speed, so from 3 the shell rises at 1.5;
			// slower hits stop.
			if (Speed.Y >= 2)
			{
				Speed.X += Calc.Range(Calc.Random, -1f, 1);
				Speed.Y *= -0.5f;
			}
			else
				Speed.Y = 0;
		}
	}
}
