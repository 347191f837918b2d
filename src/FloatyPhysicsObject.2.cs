/*
 * A light debris piece that drifts upward, floats sideways on a sine wave and settles onto the
 * floor. An alarm fades it out after three seconds and then removes it. Update keeps speed and
 * rotation, and the collide callbacks stop motion and play an optional landing sound.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class FloatyPhysicsObject : Actor
	{
		private const float GRAVITY = 0.08f;
		private const float FRICTION = 0.1f;
		private const float MAX_FALL = 1.2f;
		private const float FLOAT_MAX = 1f;
		private const float FLOAT_ACCEL = 1f;

		public Vector2 Speed;

		/// <summary>
		/// The collide methods are stored once as delegates, so each MoveH and MoveV call reuses
		/// them.
		/// </summary>
		private Action<Solid> onCollideH, onCollideV;
		private Image image;
		private SFX sound;
		private SineWave sine;

		public FloatyPhysicsObject(Vector2 position, Subtexture subtexture, bool flipped, SFX sound)
			: base(position)
		{
			Collider = new Hitbox(2f, 2f, -1f, 0f);
			this.sound = sound;

			image = new Image(subtexture);
			image.CenterOrigin();
			image.FlipX = flipped;
			Add(image);

			// It spawns with a small random upward speed, and gravity later turns it around.
			Speed.Y = Calc.Range(Calc.Random, -1f, -1.2f);

			Add(sine = new SineWave(Calc.Range(Calc.Random, 50, 80)));
			sine.Randomize();

			onCollideH = CollideH;
			onCollideV = CollideV;

			// After 180 frames a 120-frame tween fades the image to transparent, and only then is
			// the object removed.
			Alarm.Set(this, 3 * 60, () =>
			{
				Tween.Set(this, 120, null, t =>
				{
					image.Color = Color.White * (1 - t.Eased);
				}).OnComplete = t =>
				{
					RemoveSelf();
				};
			});
		}

		public override void Added()
		{
			base.Added();

			// Get out of a wall
			if (CollideCheck(GameTags.Solid) && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5))
				Y += 5;
		}

		public override void Update()
		{
			bool posIsOnFloor = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);

			if (posIsOnFloor)
			{
				// On the floor the image turns back toward upright by at most 5 degrees per frame
				// (the divisor converts degrees to radians).
				image.Rotation += MathHelper.Clamp((Calc.AngleDiff(image.Rotation, 0f)), -5f / 57.29578f, 5f / 57.29578f) * Engine.TimeMult;

				Speed.X = Calc.Approach(Speed.X, 0f, FRICTION * Engine.TimeMult);
			}
			else
			{
				// While airborne the horizontal speed follows the sine wave, and the tilt is -40
				// degrees per unit of speed. For example, Speed.X 0.5 gives -20 degrees.
				Speed.X = Calc.Approach(Speed.X, sine.Value * FLOAT_MAX, FLOAT_ACCEL * Engine.TimeMult);
				image.Rotation = Speed.X * -40f * 0.017453292f;
				// Gravity of 0.08 per frame raises the fall speed until it reaches MAX_FALL, which
				// is 1.2.
				Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
			}

			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			base.Update();
		}

		private void CollideH(Solid solid)
		{
			Speed.X = 0f;
		}

		private void CollideV(Solid solid)
		{
			Speed.Y = 0f;
			// A null sound is allowed and simply means a silent landing.
			if (sound != null)
				sound.Play(X);
		}
	}
}
