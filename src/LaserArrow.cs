/*
 * Laser arrow that seeks while in flight and bounces off platforms instead of sticking, up to a
 * bounce limit unless the owner's infinite-laser variant is on. Wall hits go through OnCollideH
 * and OnCollideV, which count bounces in Bounced and pass the collision to the base Arrow only
 * once the limit is reached. Graphics are a pair of flashing images that the base class swaps when
 * the arrow is buried or freed. Their colors come from a particle set that InitGraphics picks for
 * an enemy, a character or a team. Update emits glow and trail particles and fades the arrow out
 * once its state reaches Gone or beyond.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class LaserArrow : Arrow
	{
		/// <summary>
		/// Counts wall reflections during the current flight. It can start above zero for arrows
		/// fired by an enemy, so those reach the limit sooner.
		/// </summary>
		public int Bounced { get; private set; }

		const float SEEK_TURN = 0.017453292f;
		const float SPEED = 5f;
		/// <summary>
		/// Bounce limit. With Bounced starting at 0, collisions one to seven reflect and the eighth
		/// goes to the base collision handling.
		/// </summary>
		const int BOUNCES = 8;
		const int FADE_TIME = 60;


		private ParticleType glowParticleType;
		private ParticleType trailParticleType;
		private bool infiniteBounces;

		private FlashingImage normalImage, buriedImage;

		public LaserArrow() : base()
		{
			LightRadius = 30;
		}

		protected override void Init(LevelEntity owner, Vector2 position, float direction)
		{
			base.Init(owner, position, direction);

			if (owner is Enemy)
				Bounced = (owner as Enemy).LaserBounceStart;
			else
				Bounced = 0;
			LightVisible = true;
			StopFlashing();
		}

		public override void Added()
		{
			base.Added();
			// Read here rather than in Init because it needs Level. A PlayerIndex of -1 skips the
			// per-player lookup and leaves bounces limited.
			infiniteBounces = PlayerIndex != -1 && Level.Session.MatchSettings.Variants.InfiniteLasers[PlayerIndex];
		}

		protected override float StartSpeed
		{
			get { return SPEED; }
		}

		protected override void PlayStickSound()
		{
			Sounds.char_fireLaserDeflectEnd.Play(X);
		}

		protected override void CreateGraphics()
		{
			normalImage = new FlashingImage(TFGame.Atlas["arrows/laserArrow"]);
			normalImage.Origin = new Vector2(11, 3);
			buriedImage = new FlashingImage(TFGame.Atlas["arrows/laserArrowBuried"]);
			buriedImage.Origin = new Vector2(11, 3);

			Graphics = new Monocle.Image[]
			{
				normalImage,
				buriedImage
			};
			Add(Graphics);
		}

		protected override void InitGraphics()
		{
			// CharacterIndex -1 selects the enemy particle set. Otherwise a neutral arrow uses the
			// shooter's character colors and a team arrow indexes the team sets by its TeamColor
			// value.
			if (CharacterIndex == -1)
			{
				glowParticleType = Particles.EnemyLaserArrowGlow;
				trailParticleType = Particles.EnemyLaserArrowTrail;
			}
			else if (TeamColor == Allegiance.Neutral)
			{
				glowParticleType = Particles.LaserArrowGlow[CharacterIndex];
				trailParticleType = Particles.LaserArrowTrail[CharacterIndex];
			}
			else
			{
				glowParticleType = Particles.TeamLaserArrowGlow[(int)TeamColor];
				trailParticleType = Particles.TeamLaserArrowTrail[(int)TeamColor];
			}

			normalImage.Visible = true;
			buriedImage.Visible = false;
			normalImage.StartFlashing(FADE_TIME / 10, glowParticleType.Color, glowParticleType.Color2);
			buriedImage.StopFlashing();
			LightColor = Calc.Invert(glowParticleType.Color);
		}

		protected override void SwapToBuriedGraphics()
		{
			normalImage.Visible = false;
			buriedImage.Visible = true;
			normalImage.StopFlashing();
			buriedImage.StartFlashing(FADE_TIME / 10, glowParticleType.Color, glowParticleType.Color2);
		}

		protected override void SwapToUnburiedGraphics()
		{
			normalImage.Visible = true;
			buriedImage.Visible = false;
			normalImage.StartFlashing(FADE_TIME / 10, glowParticleType.Color, glowParticleType.Color2);
			buriedImage.StopFlashing();
		}

		public override void Update()
		{
			base.Update();

			if (Level.OnInterval(1))
			{
				Vector2 back = Calc.AngleToVector(Direction + (float)Math.PI, 4f);
				Level.Particles.Emit(glowParticleType, 1, Position + back, Vector2.One * 5f, Direction);
			}

			if (Dangerous && Level.OnInterval(3))
				Level.ParticlesBG.Emit(trailParticleType, Position, Direction);

			// The Flashing check keeps the fade from restarting every frame. After FADE_TIME
			// frames of flashing, the arrow removes itself.
			if (!Flashing && State >= ArrowStates.Gone)
				Flash(FADE_TIME, RemoveSelf);
		}

		protected override float SeekTurnRate
		{
			get { return SEEK_TURN; }
		}

		public override void ShootUpdate()
		{
			UpdateSeeking();
		}

		protected override void OnCollideH(Platform platform)
		{
			if (State != ArrowStates.Shooting)
			{
				base.OnCollideH(platform);
				return;
			}

			Bounced++;
			if (Bounced >= BOUNCES && !infiniteBounces)
			{
				base.OnCollideH(platform);
				return;
			}

			// Reflect the horizontal component, then recompute Direction from Speed so the sprite
			// and seeking follow the new path.
			Speed.X *= -1;
			Direction = Calc.Angle(Speed);
			PlayDeflectSound();
		}

		protected override void OnCollideV(Platform platform)
		{
			if (State != ArrowStates.Shooting)
			{
				base.OnCollideV(platform);
				return;
			}

			Bounced++;
			if (Bounced >= BOUNCES && !infiniteBounces)
			{
				base.OnCollideV(platform);
				return;
			}

			Speed.Y *= -1;
			Direction = Calc.Angle(Speed);
			PlayDeflectSound();
		}

		private void PlayDeflectSound()
		{
			// Bounced is at least 1 here, so the first bounce plays element 0. Later bounces,
			// including unlimited ones, clamp to the last sound so the index stays in range.
			Sounds.char_fireLaserDeflect[Math.Min(Sounds.char_fireLaserDeflect.Length - 1, Bounced - 1)].Play(X, 1f);
		}

		public override void HitLava()
		{
			// don't remove on lava
		}

		public override ArrowTypes ArrowType
		{
			get { return ArrowTypes.Laser; }
		}

		public override bool CanCatchFire
		{
			get { return false; }
		}
	}
}
