/*
 * Simulates a wooden hat knocked off an archer. The arrow's velocity, or a random upward toss,
 * starts it. While airborne it falls under gravity and spins. On the ground friction slows it and
 * it rotates back toward upright. Side hits and hard landings bounce it with a wooden knock sound.
 * Pickup is limited to the ArcherData that created it.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class WoodenHat : Hat
	{
		private const float GRAVITY = 0.3f;

		private const float MAX_FALL = 3f;

		private const float FRICTION = 0.2f;

		private ArcherData archerData;

		private Image image;

		private float spin;

		private Action<Platform> onCollideH;

		private Action<Platform> onCollideV;

		public override Player.HatStates HatState
		{
			get
			{
				return Player.HatStates.Normal;
			}
		}

		public WoodenHat(ArcherData archerData, Allegiance allegiance, Vector2 position, bool flipped, Arrow arrow, int ownerIndex) : base(position, ownerIndex)
		{
			this.archerData = archerData;
			Subtexture subtexture;
			if (allegiance == Allegiance.Blue)
			{
				subtexture = archerData.Hat.Blue;
			}
			else if (allegiance == Allegiance.Red)
			{
				subtexture = archerData.Hat.Red;
			}
			else
			{
				subtexture = archerData.Hat.Normal;
			}
			image = new Image(subtexture, null);
			image.CenterOrigin();
			image.FlipX = flipped;
			Add(image);
			Collider = new Hitbox(2f, 2f, -1f, 0f);
			// Random spin of 4 to 12 degrees per frame, with random sign, converted to radians.
			this.spin = Calc.Range(Calc.Random, 4f, 12f) * Calc.Choose<int>(Calc.Random, new int[]
			{
				1,
				-1
			}) * 0.017453292f;
			if (arrow != null)
			{
				// Takes the arrow's velocity plus an upward kick of 1 to 1.2, with vertical speed
				// clamped to ±2.
				Speed = arrow.Speed + -Vector2.UnitY * Calc.Range(Calc.Random, 1f, 1.2f);
				Speed.Y = MathHelper.Clamp(Speed.Y, -2f, 2f);
			}
			else
			{
				Speed.X = Calc.Range(Calc.Random, 0.8f, 0.8f) * Calc.Choose<int>(Calc.Random, new int[]
				{
					1,
					-1
				});
				Speed.Y = -Calc.Range(Calc.Random, 1f, 1.2f);
			}
			onCollideH = new Action<Platform>(CollideH);
			onCollideV = new Action<Platform>(CollideV);
		}

		public override void Update()
		{
			bool flag = CheckBelow();
			if (flag)
			{
				Speed.X = Calc.Approach(Speed.X, 0f, 0.2f * Engine.TimeMult);
				float from = Calc.ShorterAngleDifference(image.Rotation, 0f, 3.1415927f);
				// Rotation toward the target angle is limited to 6 degrees (0.10471976 rad) per
				// frame.
				image.Rotation += MathHelper.Clamp(Calc.AngleDiff(image.Rotation, from), -0.10471976f, 0.10471976f) * Engine.TimeMult;
			}
			else
			{
				// Half gravity while |Speed.Y| ≤ 0.5 gives a floaty apex, and falling speed stops
				// at 3. For example, -0.3 becomes -0.15.
				Speed.Y = Math.Min(Speed.Y + 0.3f * (Math.Abs(Speed.Y) <= 0.5f ? 0.5f : 1f) * Engine.TimeMult, 3f);
				image.Rotation += this.spin * Engine.TimeMult;
			}
			// Horizontal movement resolves before vertical, so a wall hit is handled first.
			MoveH(Speed.X * Engine.TimeMult, onCollideH, null);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV, null);
			base.Update();
		}

		private void ResetSpin()
		{
			// Flips the spin direction with a fresh size of 4 to 12 degrees. A zero spin would
			// stay zero, which the constructor never produces.
			this.spin = (float)Calc.Range(Calc.Random, 4, 12) * (float)(-(float)Math.Sign(spin)) * 0.017453292f;
		}

		private void CollideH(Platform platform)
		{
			Speed.X *= -0.5f;
			ResetSpin();
			Sounds.sfx_endropScyHandle.Play(X, 1f);
		}

		private void CollideV(Platform platform)
		{
			ResetSpin();
			// A landing at speed 2 or more rebounds at half speed (2.4 becomes -1.2) and drifts
			// sideways randomly; anything slower simply stops.
			if (Speed.Y >= 2f)
			{
				Speed.X += Calc.Range(Calc.Random, -1f, 1f);
				Speed.Y *= -0.5f;
			}
			else
			{
				Speed.Y = 0f;
			}
			Sounds.sfx_endropScyHandle.Play(X, 1f);
		}

		public override bool CanPickUp(ArcherData archerData)
		{
			// True only for the archer data the hat was created with.
			return archerData == this.archerData;
		}
	}
}
