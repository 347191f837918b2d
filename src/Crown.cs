/*
 * A dropped crown falls with gravity, spins in the air, bounces off walls and floors, and rights
 * itself once it rests on the ground. Any archer can pick it up. Each Update chooses ground or air
 * behaviour from CheckBelow, then moves horizontally and vertically. The collision callbacks
 * reverse the spin direction and damp the speed on each hit.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall
{
	public class Crown : Hat
	{
		public int OwnerIndex;

		private const float GRAVITY = 0.3f;
		private const float MAX_FALL = 3f;
		private const float FRICTION = 0.2f;
		private Image image;
		private float spin;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		public Crown(Vector2 position, Arrow arrow, int ownerIndex)
			: base(position, ownerIndex)
		{
			OwnerIndex = ownerIndex;
			Collider = new Hitbox(2f, 2f, -1f, -1f);
			image = new Image(TFGame.Atlas["player/hat/crown"]);
			image.CenterOrigin();
			Add(image);
			// The spin is 4 to 12 degrees per frame with a random sign, converted to radians; for
			// example, 8 degrees gives about 0.14 rad per frame.
			spin = Calc.Range(Calc.Random, 4f, 12f) * Calc.Choose<int>(Calc.Random, 1, -1) * MathHelper.TwoPi / 360f;
			if (arrow != null)
				Speed = arrow.Speed + Vector2.UnitY * Calc.Range(Calc.Random, -1f, -1f);
			else
				Speed = new Vector2((float)Calc.Range(Calc.Random, -1, 2), Calc.Range(Calc.Random, -3f, 3f));
			// The delegates are cached once so that MoveH and MoveV don't convert a method group
			// into a new delegate every frame.
			onCollideH = CollideH;
			onCollideV = CollideV;
		}

		public override void Added()
		{
			base.Added();
			// If the crown spawns inside a solid but the spot 5 pixels lower is free, it moves
			// down so it doesn't start embedded.
			if (CollideCheck(GameTags.Solid) && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5f))
				Y += 5f;
		}

		public override void Update()
		{
			bool ground = CheckBelow();
			if (ground)
			{
				Speed.X = Calc.Approach(Speed.X, 0f, FRICTION * Engine.TimeMult);
				// On the ground, rotation eases toward the computed resting angle by at most 6
				// degrees (TwoPi/60) per frame.
				float rot = Calc.ShorterAngleDifference(image.Rotation, 0, MathHelper.TwoPi / 2f);
				image.Rotation += MathHelper.Clamp(Calc.AngleDiff(image.Rotation, rot), -MathHelper.TwoPi / 60f, MathHelper.TwoPi / 60f) * Engine.TimeMult;
			}
			else
			{
				// Gravity is halved near the top of the arc, where the speed magnitude is at most
				// 0.5, and the fall speed is capped at 3. For example, a speed of 0.2 becomes
				// 0.35, then 0.5, then 0.65, then 0.95.
				Speed.Y = Math.Min(Speed.Y + GRAVITY * (Math.Abs(Speed.Y) <= 0.5f ? 0.5f : 1f) * Engine.TimeMult, MAX_FALL);
				image.Rotation += spin * Engine.TimeMult;
			}
			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);
			base.Update();
		}

		private void ResetSpin()
		{
			// The new spin always reverses the current direction and takes a fresh magnitude of 4
			// to 12 degrees.
			spin = Calc.Range(Calc.Random, 4, 12) * -Math.Sign(spin) * MathHelper.TwoPi / 360f;
		}

		private void CollideH(Platform platform)
		{
			// A wall hit reverses and halves the horizontal speed, so a speed of 2 becomes -1.
			Speed.X *= -0.5f;
			ResetSpin();
			Sounds.char_crownFall.Play(X);
		}

		private void CollideV(Platform platform)
		{
			ResetSpin();
			// Landings at a downward speed of 2 or more bounce back at half speed with a random
			// sideways nudge. Slower landings, and any ceiling hit, zero the vertical speed, so
			// the bounces die out.
			if (Speed.Y >= 2f)
			{
				Speed.X += Calc.Range(Calc.Random, -1f, 1f);
				Speed.Y *= -0.5f;
			}
			else
				Speed.Y = 0f;
			Sounds.char_crownFall.Play(X);
		}

		public override Player.HatStates HatState
		{
			get
			{
				return Player.HatStates.Crown;
			}
		}

		public override bool CanPickUp(ArcherData archerData)
		{
			return true;
		}
	}
}
