/*
 * Drives a heavier tumbling piece of debris that bounces, spins and wraps around the screen. The
 * constructor gives it a random launch speed and spin. Update applies gravity and spin in the air,
 * and friction plus a settle-to-flat rotation on the ground. The collision callbacks bounce it and
 * flip its spin. After 180 frames a 120-frame Tween fades the image and removes the entity.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class HeavyPhysicsObject : Actor
	{
		public Vector2 Speed;

		private const float GRAVITY = 0.3f;
		private const float MAX_FALL = 3f;
		private const float FRICTION = 0.2f;

		private SFX sound;
		private Image image;
		private float spin;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		public HeavyPhysicsObject(Vector2 position, Subtexture subtexture, SFX sound)
			: base(position)
		{
			Collider = new Hitbox(2, 2, -1, -1);
			ScreenWrap = true;

			this.sound = sound;

			image = new Image(subtexture);
			image.CenterOrigin();
			Add(image);

			// Spin is a per-frame rotation in radians, of random size and direction.
			spin = Calc.Range(Calc.Random, 4f, 12f) * Calc.Choose(Calc.Random, 1, -1) * MathHelper.ToRadians(1);

			Speed = new Vector2(Calc.Range(Calc.Random, -1, 2), Calc.Range(Calc.Random, -4, 2));

			onCollideH = CollideH;
			onCollideV = CollideV;

			Alarm.Set(this, 180, () =>
			{
				Tween.Set(this, 120, null, (t) =>
				{
					image.Color = Color.White * (1 - t.Eased);
				}).OnComplete = (t) =>
				{
					RemoveSelf();
				};
			});
		}

		/// <summary>
		/// Cuts the clip rectangle out of the given texture and passes the result to the main
		/// constructor.
		/// </summary>
		public HeavyPhysicsObject(Vector2 position, Subtexture subtexture, Rectangle clip, SFX sound)
			: this(position, new Subtexture(subtexture, clip.X, clip.Y, clip.Width, clip.Height), sound)
		{
		}

		public override void Added()
		{
			base.Added();

			if (CollideCheck(GameTags.Solid) && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5))
				Y += 5;
		}

		public override void Update()
		{
			bool grounded = CheckBelow();

			if (grounded)
			{
				Speed.X = Calc.Approach(Speed.X, 0, FRICTION * Engine.TimeMult);

				// The object settles toward whichever flat angle, 0 or Pi,
				// Calc.ShorterAngleDifference picks, turning at most about 6 degrees per frame.
				float desired = Calc.ShorterAngleDifference(image.Rotation, 0, MathHelper.Pi);
				image.Rotation += MathHelper.Clamp(Calc.AngleDiff(image.Rotation, desired), -0.10471976f, 0.10471976f) * Engine.TimeMult;
			}
			else
			{
				// Gravity is halved while vertical speed is within 0.5 of zero, so the arc hangs
				// longer at its peak: at Speed.Y 0.3 it gains 0.15 per frame, not 0.3.
				Speed.Y = Math.Min(Speed.Y + GRAVITY * (Math.Abs(Speed.Y) <= 0.5f ? 0.5f : 1) * Engine.TimeMult, MAX_FALL);
				image.Rotation += spin * Engine.TimeMult;
			}

			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			base.Update();
		}

		private void ResetSpin()
		{
			// Negating the sign makes each collision reverse the spin direction, with a new random
			// size.
			spin = Calc.Range(Calc.Random, 4, 12) * -Math.Sign(spin) * MathHelper.ToRadians(1);
		}

		private void CollideH(Platform platform)
		{
			// A side hit reverses horizontal speed and keeps half of it.
			Speed.X *= -0.5f;
			ResetSpin();
			if (sound != null)
				sound.Play(X, 1);
		}

		private void CollideV(Platform platform)
		{
			ResetSpin();

			// Only a landing at 2 or more bounces, at half speed with a random sideways nudge;
			// slower landings and ceiling hits simply stop vertical motion.
			if (Speed.Y >= 2)
			{
				Speed.X += Calc.Range(Calc.Random, -1f, 1);
				Speed.Y *= -0.5f;
			}
			else
				Speed.Y = 0;

			if (sound != null)
				sound.Play(X, 1);
		}
	}
}
