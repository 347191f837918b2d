/*
 * Moves a jump-through platform around a circle centred on rotateFrom. Each frame it advances the
 * angle by the speed and places the platform's centre on the circle. It also lowers the platform
 * slightly while a player or corpse rides it. Pop handlers emit particles that carry the
 * platform's upward motion.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall
{
	public class RotatePlatform : JumpThru
	{
		/// <summary>
		/// rotateFrom is the orbit centre, and currentAngle is the platform centre's angle around
		/// it, in radians.
		/// </summary>
		private Vector2 rotateFrom;
		private float currentAngle;
		private int rotateRadius;
		private float sinkAmount;
		private GhostPlatformSprites sprites;
		private Vector2 particleAddSpeed;
		private float speed;
		public float SpeedMult = 1f;

		public RotatePlatform(Vector2 position, int width, Vector2 rotateFrom, int rotateRadius, float speed) : base(position, width, false)
		{
			this.ScreenWrap = false;
			this.Tag(GameTags.LightSource);
			this.LightColor = Calc.Invert(Calc.HexToColor("C1FFF3"));
			this.rotateFrom = rotateFrom;
			this.rotateRadius = rotateRadius;
			// The angle is measured from the platform's horizontal centre (position plus half the
			// width), so the orbit starts from wherever the platform was placed.
			this.currentAngle = Calc.Angle(position + Vector2.UnitX * (float)this.Width / 2f - rotateFrom);
			// Converts speed from degrees to radians; a speed of 2 gives about 0.0349 radians per
			// frame when TimeMult is 1.
			this.speed = speed * 0.0174532924f;
			base.Add(this.sprites = new GhostPlatformSprites(width));
		}

		public override void Update()
		{
			base.Update();
			if (this.IsPlayerOrCorpseRiding())
			{
				this.sprites.IsPlayerOrCorpseRiding = true;
				// The platform sinks at most 4 pixels, at 0.2 per frame, so it takes 20 frames at
				// TimeMult 1 to sink fully or to rise back.
				this.sinkAmount = Calc.Approach(this.sinkAmount, 4f, 0.2f * Engine.TimeMult);
			}
			else
			{
				this.sprites.IsPlayerOrCorpseRiding = false;
				this.sinkAmount = Calc.Approach(this.sinkAmount, 0f, 0.2f * Engine.TimeMult);
			}
			this.currentAngle += this.speed * this.SpeedMult * Engine.TimeMult;
			// Subtracting half the width keeps the platform's centre on the circle, matching how
			// the constructor measured the angle; the sink is added on top as a plain downward
			// offset.
			Vector2 vector = this.rotateFrom + Calc.AngleToVector(this.currentAngle, (float)this.rotateRadius) + Vector2.UnitX * (float)(-(float)this.Width / 2f) + Vector2.UnitY * this.sinkAmount;
			// particleAddSpeed is this frame's displacement, taken before MoveTo changes Position.
			this.particleAddSpeed = vector - this.Position;
			// Clamping Y to zero or below passes only upward motion to particles, so they never
			// inherit a downward push.
			this.particleAddSpeed.Y = Math.Min(0f, this.particleAddSpeed.Y);
			this.MoveTo(vector);
		}

		public override void DrawLight(LightingLayer layer)
		{
			Vector2 position = this.Position;
			// Light is drawn every 10 pixels, starting 5 pixels in; a width of 30 lights X+5, X+15
			// and X+25. The saved Position is restored afterwards, so the shift never moves the
			// platform.
			this.X += 5f;
			for (int i = 0; i < this.Width; i += 10)
			{
				base.DrawLight(layer);
				this.X += 10f;
			}
			this.Position = position;
		}

		public override void OnPlayerPop(float x)
		{
			this.sprites.OnPopped();
			// Particles are emitted only on frames where OnInterval(1) passes, while the sprite
			// pop reacts on every call.
			if (this.Level.OnInterval(1))
			{
				for (int i = 0; i < 6; i++)
				{
					this.Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopA, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -8, 16), (float)this.Left, (float)this.Right), this.Y - 1f), this.particleAddSpeed);
				}
				for (int i = 0; i < 2; i++)
				{
					this.Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopB, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -3, 6), (float)this.Left, (float)this.Right), this.Y - 1f), this.particleAddSpeed);
				}
			}
		}

		public override void OnArrowPop(float x)
		{
			this.sprites.OnPopped();
			if (this.Level.OnInterval(1))
			{
				for (int i = 0; i < 6; i++)
				{
					this.Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopA, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -4, 8), (float)this.Left, (float)this.Right), this.Y - 1f), this.particleAddSpeed);
				}
				for (int i = 0; i < 3; i++)
				{
					this.Level.ParticlesFG.Emit(Particles.GhostPlatformPlayerPopB, new Vector2(MathHelper.Clamp(x + Calc.Range(Calc.Random, -1, 2), (float)this.Left, (float)this.Right), this.Y - 1f), this.particleAddSpeed);
				}
			}
		}
	}
}
