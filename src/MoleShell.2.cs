/*
 * A mole's shell that is thrown out, tumbles and bounces with screen wrap until it rests right
 * side up or upside down. An alarm fades it out after three seconds and then removes it. Update
 * handles gravity, friction and rotation, and the collide callbacks damp the bounces and swap to a
 * grounded animation on landing.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class MoleShell : Actor
	{
		private const float GRAVITY = 0.3f;
		private const float MAX_FALL = 3f;
		private const float FRICTION = 0.2f;

		public Vector2 Speed;
		private Sprite<string> sprite;
		private float spin;
		
		private Action<Solid> onCollideH, onCollideV;

		public MoleShell(Vector2 position) : base(position)
		{
			Collider = new Hitbox(6, 6, -3, -3);
			ScreenWrap = true;

			sprite = TFGame.SpriteData.GetSpriteString("Mole");
			sprite.Play("shell");
			Add(sprite);

			spin = Calc.Range(Calc.Random, 4f, 12f) * Calc.Choose(Calc.Random, 1, -1) * 0.017453292f;

			// The random launch speed can point either way. The two-argument constructor then
			// replaces it with a set direction.
			Speed = new Vector2(Calc.Range(Calc.Random, -2, 4), Calc.Range(Calc.Random, -3, 1));

			onCollideH = CollideH;
			onCollideV = CollideV;

			// After 180 frames the sprite fades over 120 frames, and the shell is then removed.
			Alarm.Set(this, 3 * 60, () =>
			{
				Tween.Set(this, 120, null, t =>
				{
					sprite.Color = Color.White * (1 - t.Eased);
				}).OnComplete = t =>
				{
					RemoveSelf();
				};
			});
		}

		public MoleShell(Vector2 position, Vector2 dir) : this(position)
		{
			// The direction is scaled by 2, so a unit vector gives a speed of 2 along it.
			Speed = dir * 2f;
		}

		public override void Update()
		{
			bool posIsOnFloor = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);

			if (posIsOnFloor)
			{
				Speed.X = Calc.Approach(Speed.X, 0f, FRICTION * Engine.TimeMult);
				// On the floor the rotation heads for the nearer of 0 and pi, at most 6 degrees
				// per frame, so the shell ends up flat either way up.
				float target = Calc.ShorterAngleDifference(sprite.Rotation, 0f, MathHelper.Pi);
				sprite.Rotation += MathHelper.Clamp((Calc.AngleDiff(sprite.Rotation, target)), -6.0f/57.29578f, 6.0f/57.29578f) * Engine.TimeMult;
					
			}
			else
			{
				// Gravity is halved near the top of an arc, where |Speed.Y| is 0.5 or less, and
				// fall speed is capped at 3.
				Speed.Y = Math.Min(Speed.Y + GRAVITY * (Math.Abs(Speed.Y) <= 0.5f ? 0.5f : 1f) * Engine.TimeMult, MAX_FALL);
				sprite.Rotation += spin * Engine.TimeMult;
			}

			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			base.Update();
		}

		private void ResetSpin()
		{
			spin = Calc.Range(Calc.Random, 4, 12) * -Math.Sign(spin) * 0.017453292f;
		}

		

		private void CollideH(Solid solid)
		{
			// Wall hits reverse the horizontal speed and halve it. For example, 2 becomes -1.
			Speed.X *= -0.5f;
			ResetSpin();
		}

		private void CollideV(Solid solid)
		{
			// The grounded animation plays only when the shell is moving down, so a ceiling hit
			// does not switch it.
			if (Speed.Y > 0)
				sprite.Play("shellGround");
			ResetSpin();
			// A downward impact of 2 or more bounces at half speed, so 2.5 becomes -1.25, with a
			// random sideways nudge. A slower impact, or any hit while moving up, stops vertical
			// motion.
			if (Speed.Y >= 2f)
			{
				Speed.X += Calc.Range(Calc.Random, -1f, 1f);
				Speed.Y *= -0.5f;
			}
			else
			{
				Speed.Y = 0f;
			}
		}
	}
}
