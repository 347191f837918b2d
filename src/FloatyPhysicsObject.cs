/*
 * Drives a light object that floats down with a side-to-side sway and then fades out. The
 * constructor launches it upward, and a SineWave sets the sway target while it is airborne. Update
 * moves horizontally and then vertically before base.Update runs. The Alarm starts a 120-frame
 * fade Tween 180 frames in, and that Tween removes the object when it ends.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class FloatyPhysicsObject : Actor
	{
		public Vector2 Speed;

		private const float GRAVITY = 0.08f;
		private const float FRICTION = 0.1f;
		private const float MAX_FALL = 1.2f;
		private const float FLOAT_MAX = 1;
		private const float FLOAT_ACCEL = 1;

		private Image image;
		private SineWave sine;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;
		private SFX sound;

		public FloatyPhysicsObject(Vector2 position, Subtexture subtexture, bool flipped, SFX sound)
			: base(position)
		{
			Collider = new Hitbox(2, 2, -1, 0);

			this.sound = sound;

			image = new Image(subtexture);
			image.CenterOrigin();
			image.FlipX = flipped;
			Add(image);

			// The object starts moving upward, since both bounds passed are negative.
			Speed.Y = Calc.Range(Calc.Random, -FLOAT_MAX, -MAX_FALL);

			Add(sine = new SineWave(Calc.Range(Calc.Random, 50, 80)));
			sine.Randomize();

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

		public override void Added()
		{
			base.Added();

			// If spawned inside a solid with free space 5 pixels below, the object is nudged down
			// out of it.
			if (CollideCheck(GameTags.Solid) && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5))
				Y += 5;
		}

		public override void Update()
		{
			bool grounded = CheckBelow();

			if (grounded)
			{
				// On the ground the tilt eases back to level by at most 0.087 radians, about 5
				// degrees, per frame.
				image.Rotation += MathHelper.Clamp(Calc.AngleDiff(image.Rotation, 0), -0.087266465f, 0.087266465f) * Engine.TimeMult;
				Speed.X = Calc.Approach(Speed.X, 0, FRICTION * Engine.TimeMult);
			}
			else
			{
				Speed.X = Calc.Approach(Speed.X, sine.Value * FLOAT_MAX, FLOAT_ACCEL * Engine.TimeMult);
				// In the air the tilt follows horizontal speed: at Speed.X 0.5 the rotation is -20
				// degrees.
				image.Rotation = Speed.X * -40 * MathHelper.ToRadians(1);
				Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
			}

			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			base.Update();
		}

		private void CollideH(Platform platform)
		{
			Speed.X = 0;
		}

		private void CollideV(Platform platform)
		{
			// Any vertical hit, floor or ceiling, stops vertical motion; the sound plays only if
			// one was given.
			Speed.Y = 0;
			if (sound != null)
				sound.Play(X, 1);
		}
	}
}
