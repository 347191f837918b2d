/*
 * Arrow that homes at one degree per update and bounces off solids by reflecting its speed, until
 * a bounce count is reached; then it sticks like a normal arrow. Init seeds the count, Added reads
 * the infinite-bounce variant, and the collision handlers count hits and reflect. Update emits
 * glow and trail particles. Once the arrow falls out of play, it flashes for 60 updates and
 * removes itself.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using TowerFall;

namespace TowerFall {
	public class LaserArrow : Arrow {
		/// <summary>
		/// Counts wall hits in flight; an arrow fired by an enemy starts from that enemy's
		/// LaserBounceStart.
		/// </summary>
		public int Bounced {
			get;
			private set;
		}

		private const float SEEK_TURN = 0.017453292f;

		private const float SPEED = 5f;

		private const int BOUNCES = 8;

		private const int FADE_TIME = 60;

		private ParticleType glowParticleType;

		private ParticleType trailParticleType;

		private bool infiniteBounces;

		private FlashingImage normalImage;

		private FlashingImage buriedImage;

		public override ArrowTypes ArrowType {
			get {
				return ArrowTypes.Laser;
			}
		}

		public override bool CanCatchFire {
			get {
				return false;
			}
		}

		protected override float StartSpeed {
			get {
				return 5f;
			}
		}

		public LaserArrow() {
			LightRadius = 30f;
		}

		protected override void Init(LevelEntity owner, Vector2 position, float direction) {
			base.Init(owner, position, direction);
			if (owner is Enemy) {
				Bounced = (owner as Enemy).LaserBounceStart;
			}
			else {
				Bounced = 0;
			}
			LightVisible = true;
			// Clears any flash left running from an earlier use, since Update starts a flash only
			// when none is running.
			StopFlashing();
		}

		public override void Added() {
			base.Added();
			// Read here rather than in Init because it needs Level; a PlayerIndex of -1 never gets
			// infinite bounces and never indexes the variant array.
			infiniteBounces = (PlayerIndex != -1 && Level.Session.MatchSettings.Variants.InfiniteLasers[PlayerIndex]);
		}

		protected override void PlayShootSound() {
			Sounds.char_fireLaser.Play(X);
		}

		protected override void PlayStickSound() {
			Sounds.char_fireLaserDeflectEnd.Play(X);
		}

		protected override void CreateGraphics() {
			normalImage = new FlashingImage(TFGame.Atlas["arrows/laserArrow"]);
			normalImage.Origin = new Vector2(11f, 3f);
			buriedImage = new FlashingImage(TFGame.Atlas["arrows/laserArrowBuried"]);
			buriedImage.Origin = new Vector2(11f, 3f);
			base.Graphics = new Image[2] {
				normalImage,
				buriedImage
			};
			Add(base.Graphics);
		}

		protected override void InitGraphics() {
			// An index of -1 uses the enemy particle types; otherwise they are per character when
			// neutral and per team when not. The glow colours drive the image flashing and,
			// inverted, the light.
			if (CharacterIndex == -1) {
				glowParticleType = Particles.EnemyLaserArrowGlow;
				trailParticleType = Particles.EnemyLaserArrowTrail;
			}
			else if (TeamColor == Allegiance.Neutral) {
				glowParticleType = Particles.LaserArrowGlow[CharacterIndex];
				trailParticleType = Particles.LaserArrowTrail[CharacterIndex];
			}
			else {
				glowParticleType = Particles.TeamLaserArrowGlow[(int)TeamColor];
				trailParticleType = Particles.TeamLaserArrowTrail[(int)TeamColor];
			}
			normalImage.Visible = true;
			buriedImage.Visible = false;
			normalImage.StartFlashing(6, glowParticleType.Color, glowParticleType.Color2);
			buriedImage.StopFlashing();
			LightColor = Calc.Invert(glowParticleType.Color);
		}

		/// <summary>
		/// Only the visible image flashes, so the flashing is handed between the two images when
		/// they swap.
		/// </summary>
		protected override void SwapToBuriedGraphics() {
			normalImage.Visible = false;
			buriedImage.Visible = true;
			normalImage.StopFlashing();
			buriedImage.StartFlashing(6, glowParticleType.Color, glowParticleType.Color2);
		}

		protected override void SwapToUnburiedGraphics() {
			normalImage.Visible = true;
			buriedImage.Visible = false;
			normalImage.StartFlashing(6, glowParticleType.Color, glowParticleType.Color2);
			buriedImage.StopFlashing();
		}

		public override void Update() {
			base.Update();
			// Glow is emitted every update, 4 units behind the tip; the trail is emitted only
			// every third update and only while the arrow is dangerous.
			Vector2 v = Calc.AngleToVector(Direction + (float)Math.PI, 4f);
			Level.Particles.Emit(glowParticleType, 1, Position + v, Vector2.One * 5f, Direction);
			if (Dangerous && Level.OnInterval(3)) {
				Level.ParticlesBG.Emit(trailParticleType, Position, Direction);
			}
			// The Flashing check keeps a started 60-update flash from restarting each update;
			// RemoveSelf runs when the flash ends.
			if (!Flashing && State >= ArrowStates.LethalFall) {
				Flash(60, RemoveSelf);
			}
		}

		public override void ShootUpdate() {
			LevelEntity levelEntity = FindSeekTarget();
			if (levelEntity != null) {
				if (!Level.Session.MatchSettings.Variants.NoSeekingArrows[PlayerIndex]) {
					float num = 0.017453292f * Engine.TimeMult;
					Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, Calc.Angle(Position, levelEntity.Position + levelEntity.SeekOffset)), -num, num);
					Speed = Calc.AngleToVector(Direction, 5f);
				}
				levelEntity.OnArrowSeeking(this);
			}
		}

		protected override void OnCollideH(Solid solid) {
			// Only a flying arrow bounces; in any other state, the base collision applies.
			if (State != ArrowStates.Shooting) {
				base.OnCollideH(solid);
				return;
			}
			Bounced++;
			// The count is raised before the test, so from 0 the first seven hits bounce and the
			// eighth sticks; from a start of 5, only two hits bounce.
			if (Bounced >= 8 && !infiniteBounces) {
				base.OnCollideH(solid);
				return;
			}
			// Reflects only the horizontal part and rebuilds Direction from the new velocity.
			Speed.X *= -1f;
			Direction = Calc.Angle(Speed);
			PlayDeflectSound();
		}

		protected override void OnCollideV(Solid solid) {
			if (State != ArrowStates.Shooting) {
				base.OnCollideV(solid);
				return;
			}
			Bounced++;
			if (Bounced >= 8 && !infiniteBounces) {
				base.OnCollideV(solid);
				return;
			}
			Speed.Y *= -1f;
			Direction = Calc.Angle(Speed);
			PlayDeflectSound();
		}

		private void PlayDeflectSound() {
			// Picks a deflect sound by bounce number, clamped to the last entry when Bounced
			// exceeds the array.
			Sounds.char_fireLaserDeflect[Math.Min(Sounds.char_fireLaserDeflect.Length - 1, Bounced - 1)].Play(X);
		}

		public override void HitLava() {
		}
	}
}
