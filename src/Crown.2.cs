/*
 * A loose crown that falls under gravity while spinning, bounces off solids with a sound, and on
 * the floor slides to a stop while turning toward a resting angle. The constructor takes its
 * starting velocity from an arrow when one is given, and otherwise picks a random one. Any player
 * may pick it up.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Crown : Hat
	{
		const float GRAVITY = 0.3f;
		const float MAX_FALL = 3f;
		const float FRICTION = 0.2f;

		float spin;
		Image image;
		Action<Solid> onCollideH;
		Action<Solid> onCollideV;

		public Crown(Vector2 position, Arrow arrow)
			: base(position)
		{
			Collider = new Hitbox(2, 2, -1, -1);

			image = new Image(TFGame.Atlas["player/hat/crown"]);
			image.CenterOrigin();
			Add(image);
			// Spin is a random 4 to 12 degrees per frame, randomly signed, stored in radians.
			spin = Calc.Range(Calc.Random, 4f, 12f) * Calc.Choose(Calc.Random, 1, -1) * Calc.DegToRad;

			if (arrow != null)
				Speed = arrow.Speed + Vector2.UnitY * Calc.Range(Calc.Random, -1, -1);
			else
				Speed = new Vector2(Calc.Range(Calc.Random, -1, 2), Calc.Range(Calc.Random, -3f, 3));

			onCollideH = CollideH;
			onCollideV = CollideV;
		}

		public override void Added()
		{
			base.Added();
			// If the crown spawns inside a solid but the spot 5 pixels lower is free, it is moved
			// down 5 to get clear.
			if (CollideCheck(GameTags.Solid) && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5))
				Y += 5;
		}

		public override void Update()
		{
			bool onFloor = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);

			if (onFloor)
			{
				Speed.X = Calc.Approach(Speed.X, 0, FRICTION * Engine.TimeMult);
				// The target angle comes from ShorterAngleDifference between 0 and pi. Rotation
				// then turns toward it by at most 6 degrees per frame.
				float face = Calc.ShorterAngleDifference(image.Rotation, 0, (float)Math.PI);
				image.Rotation += MathHelper.Clamp(Calc.AngleDiff(image.Rotation, face), -6 * Calc.DegToRad, 6 * Calc.DegToRad) * Engine.TimeMult;
			}
			else
			{
				// Gravity is halved near the top of an arc: with |Speed.Y| at 0.5 or less it adds
				// 0.15 instead of 0.3 per frame. Fall speed is capped at 3.
				Speed.Y = Math.Min(Speed.Y + GRAVITY * (Math.Abs(Speed.Y) <= 0.5f ? 0.5f : 1) * Engine.TimeMult, MAX_FALL);
				image.Rotation += spin * Engine.TimeMult;
			}

			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);

			base.Update();
		}

		void ResetSpin()
		{
			// Reverses the tumble direction and picks a fresh rate of 4 to 12 degrees, so each
			// bounce flips the spin.
			spin = Calc.Range(Calc.Random, 4, 12) * -Math.Sign(spin) * Calc.DegToRad;
		}

		void CollideH(Solid solid)
		{
			Speed.X *= -0.5f;
			ResetSpin();
			Sounds.char_crownFall.Play(X);
		}

		void CollideV(Solid solid)
		{
			ResetSpin();
			// Landings at speed 2 or faster bounce back at half speed with a random sideways kick.
			// Slower landings stop vertical motion.
			if (Speed.Y >= 2)
			{
				Speed.X += Calc.Range(Calc.Random, -1, 1);
				Speed.Y *= -0.5f;
			}
			else
				Speed.Y = 0;
			Sounds.char_crownFall.Play(X);
		}

		public override Player.HatState HatState
		{
			get { return Player.HatState.Crown; }
		}

		public override bool CanPickUp(int playerIndex)
		{
			return true;
		}
	}
}
