/*
 * A hat knocked off an archer takes its texture from the team allegiance. It drifts down slowly,
 * sways side to side on a sine wave and tilts with its horizontal speed, then settles flat on the
 * ground. Update branches on CheckBelow and moves through cached collision callbacks that simply
 * stop motion on contact. Only the archer whose ArcherData instance created the hat can pick it
 * up.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall
{
	public class DefaultHat : Hat {
		private const float GRAVITY = 0.08f;
		private const float FRICTION = 0.1f;
		private const float MAX_FALL = 1.2f;
		private const float FLOAT_MAX = 1f;
		private const float FLOAT_ACCEL = 1f;
		private ArcherData archerData;
		private Image image;
		private SineWave sine;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		public DefaultHat(ArcherData archerData, Allegiance allegiance, Vector2 position, bool flipped, Arrow arrow, int ownerIndex)
			: base(position, ownerIndex)
		{
			this.archerData = archerData;
			Subtexture subtexture;
			// Blue and Red allegiances use the team textures; any other allegiance uses the normal
			// one.
			if (allegiance == Allegiance.Blue)
				subtexture = this.archerData.Hat.Blue;
			else if (allegiance == Allegiance.Red)
				subtexture = this.archerData.Hat.Red;
			else
				subtexture = this.archerData.Hat.Normal;
			image = new Image(subtexture);
			image.CenterOrigin();
			image.FlipX = flipped;
			Add(image);
			Collider = new Hitbox(2f, 2f, -1f, 0f);
			if (arrow != null)
			{
				// The hat inherits the arrow's velocity plus an upward kick of 1 to 1.2. Vertical
				// speed is then clamped to ±2, so a steep arrow cannot fling it far.
				Speed = arrow.Speed + Vector2.UnitY * Calc.Range(Calc.Random, -1f, -1.2f);
				Speed.Y = MathHelper.Clamp(Speed.Y, -2f, 2f);
			}
			else
				Speed.Y = Calc.Range(Calc.Random, -1f, -1.2f);
			// Each hat gets a random sine setting and a randomized start, so hats dropped together
			// don't sway in step.
			Add(sine = new SineWave(Calc.Range(Calc.Random, 50, 80)));
			sine.Randomize();
			onCollideH = CollideH;
			onCollideV = CollideV;
		}

		public override void Added()
		{
			base.Added();
			if (CollideCheck(GameTags.Solid) && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5f))
				Y += 5f;
		}

		public override void Update()
		{
			bool ground = CheckBelow();
			if (ground)
			{
				// On the ground, rotation returns toward flat by at most 5 degrees (Pi/36) per
				// frame.
				image.Rotation += MathHelper.Clamp(Calc.AngleDiff(image.Rotation, 0), -MathHelper.Pi/36f, MathHelper.Pi/36f) * Engine.TimeMult;
				Speed.X = Calc.Approach(Speed.X, 0f, FRICTION * Engine.TimeMult);
			}
			else
			{
				// In the air, horizontal speed chases the sine value scaled by FLOAT_MAX, which
				// gives the sway. The tilt is -40 degrees per unit of speed, so a speed of 0.5
				// tilts the hat -20 degrees.
				Speed.X = Calc.Approach(Speed.X, sine.Value * FLOAT_MAX, FLOAT_ACCEL * Engine.TimeMult);
				image.Rotation = Speed.X * -40f * MathHelper.TwoPi / 360f;
				// Gravity of 0.08 per frame is capped at 1.2. Starting from -1.1, it takes about
				// 29 frames to reach full fall speed.
				Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
			}
			MoveH(Speed.X * Engine.TimeMult, onCollideH);
			MoveV(Speed.Y * Engine.TimeMult, onCollideV);
			base.Update();
		}

		private void CollideH(Platform platform)
		{
			Speed.X = 0f;
		}

		private void CollideV(Platform platform)
		{
			Speed.Y = 0f;
			Sounds.char_hatFall.Play(X);
		}

		public override Player.HatStates HatState
		{
			get
			{
				return Player.HatStates.Normal;
			}
		}

		public override bool CanPickUp(ArcherData archerData)
		{
			// The casts to object force a reference comparison, so only the exact ArcherData
			// instance matches, never an equal copy.
			return (object)archerData == (object)this.archerData;
		}
	}
}
