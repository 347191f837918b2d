/*
 * Drives one flying enemy (eye bat, bomb bat, super bomb bat or crow) through three states, Idle,
 * Swoop and Dead, each backed by the Update, Coroutine, Enter, Leave and collision methods named
 * after it. Idle drifts and bobs and polls for a visible player in range. Swoop winds up, spawns
 * an attack hitbox and dives, then returns to Idle. Die shrinks the hitbox, drops wings or
 * feathers and enters Dead, where bomb types explode and the rest fall, wait for their stuck
 * arrows to be taken and fade out. Squash-and-stretch from collisions is eased back to normal each
 * Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Bat : Enemy
	{
		public enum BatType
		{
			Eye,
			Bomb,
			SuperBomb,
			Bird
		}

		private const int ST_IDLE = 0;
		private const int ST_SWOOP = 1;
		private const int ST_DEAD = 2;

		private Bat.BatType batType;

		private WrapHitbox hitbox;
		
		private Sprite<string> sprite;
		private SineWave bobSine;

		private Player target;
		private ArrowCushion arrowCushion;

		private Counter swoopCooldown;
		private float swoopSpeed;
		private int detectXRange;
		private Vector2 swoopTargetSpeed;

		/// <summary>
		/// Score for killing each kind: Bomb 300, SuperBomb 400, Bird 200, and Eye (or any other
		/// value) 100.
		/// </summary>
		public static int GetBounty(Bat.BatType batType)
		{
			if (batType == Bat.BatType.Bomb) return 300;
			if (batType == Bat.BatType.SuperBomb) return 400;
			if (batType == Bat.BatType.Bird) return 200;
			return 100;
		}

		public Bat(Vector2 position, Facing facing, Bat.BatType batType) : base(position, facing, 3, 1, Bat.GetBounty(batType), new ArrowTypes[0])
		{
			this.Tag(GameTags.LightSource);
			this.batType = batType;
			this.IgnoreJumpThrus = true;
			WrapHitbox hitbox;
			// Only the crow differs: a hitbox 2 wider, a larger target box, and a detection range
			// of 100 instead of 80.
			switch (batType)
			{
				case Bat.BatType.Eye:
				default:
					this.Collider = hitbox = new WrapHitbox(14f, 8f, -7f, -6f);
					this.hitbox = hitbox;
					this.TargetCollider = new WrapHitbox(18f, 14f, -9f, -7f);
					this.sprite = TFGame.SpriteData.GetSpriteString("EyeBat");
					this.swoopSpeed = 2.2f;
					this.detectXRange = 80;
					break;
				case Bat.BatType.Bomb:
					this.Collider = hitbox = new WrapHitbox(14f, 8f, -7f, -6f);
					this.hitbox = hitbox;
					this.TargetCollider = new WrapHitbox(18f, 14f, -9f, -7f);
					this.sprite = TFGame.SpriteData.GetSpriteString("BomBat");
					this.swoopSpeed = 2.2f;
					this.detectXRange = 80;
					break;
				case Bat.BatType.SuperBomb:
					this.Collider = hitbox = new WrapHitbox(14f, 8f, -7f, -6f);
					this.hitbox = hitbox;
					this.TargetCollider = new WrapHitbox(18f, 14f, -9f, -7f);
					this.sprite = TFGame.SpriteData.GetSpriteString("SuperBomBat");
					this.swoopSpeed = 2.2f;
					this.detectXRange = 80;
					break;
				case Bat.BatType.Bird:
					this.Collider = hitbox = new WrapHitbox(16f, 8f, -8f, -6f);
					this.hitbox = hitbox;
					this.TargetCollider = new WrapHitbox(20f, 14f, -10f, -7f);
					this.sprite = TFGame.SpriteData.GetSpriteString("Crow");
					this.swoopSpeed = 2.2f;
					this.detectXRange = 100;
					break;
			}
			// Explosions test this enemy at the centre of its collider, chosen per type above.
			this.ExplosionCheckOffsets = new Vector2[]
			{
				this.Collider.Center
			};
			this.sprite.Play("fly", false);
			this.Add(this.sprite);
			this.Add(this.bobSine = new SineWave(60));
			this.Add(this.arrowCushion = new ArrowCushion(true, true));
			// The first swoop can't start until this 30-count cooldown has run out.
			this.swoopCooldown = new Counter(30);
			this.DefineState(0, "Idle");
			this.DefineState(1, "Swoop");
			this.DefineState(2, "Dead");
		}

		protected override void OnSquish(Platform platform)
		{
			// Stuck arrows are freed with zero speed before the base squish handling runs.
			this.arrowCushion.ReleaseArrows(Vector2.Zero);
			base.OnSquish(platform);
		}

		protected override void OnPlayerTouch(Player player)
		{
			base.OnPlayerTouch(player);
			if (this.batType == Bat.BatType.Bomb)
			{
				this.Explode();
			}
		}

		/// <summary>
		/// The enemy takes on the arrow's speed, so the body is knocked along its flight. The arrow
		/// is stuck into the cushion at that angle, and true is returned.
		/// </summary>
		public override bool OnArrowHit(Arrow arrow)
		{
			this.Speed = arrow.Speed;
			this.arrowCushion.Rotation = Calc.Angle(this.Speed);
			this.arrowCushion.AddArrow(arrow, 0f, false);
			this.Die(arrow.PlayerIndex, null, null, null);
			return true;
		}

		public override void Update()
		{
			base.Update();
			// The cooldown only ticks outside Swoop, so the 60 set in SwoopEnter starts counting
			// once the bat is idle again.
			if (this.State != 1 && this.swoopCooldown)
			{
				this.swoopCooldown.Update();
			}
			// Collisions squash the sprite to 0.6 or 1.2. This eases each axis back to 1 by 0.04
			// per step, so 0.6 takes 10 steps at a time multiplier of 1. Multiplying by Facing
			// flips the sprite to match its direction.
			this.sprite.Scale.X = Calc.Approach(Math.Abs(this.sprite.Scale.X), 1f, 0.04f * Engine.TimeMult) * (float)this.Facing;
			this.sprite.Scale.Y = Calc.Approach(this.sprite.Scale.Y, 1f, 0.04f * Engine.TimeMult);
		}

		public override void DoWrapRender()
		{
			if (this.Alive)
			{
				// The outline is drawn only while alive, so corpses have none.
				this.sprite.DrawOutline(1);
			}
			base.DoWrapRender();
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			// The corpse hitbox becomes a centred 6x6 box spanning -3 to 3, down from 14x8 at (-7,
			// -6) for bats.
			this.hitbox.Width = 6f;
			this.hitbox.Position.X = -3f;
			this.hitbox.Height = 6f;
			this.hitbox.Position.Y = -3f;
			switch (this.batType)
			{
				case Bat.BatType.Eye:
				default:
					Sounds.en_eyeBatDeath.Play(this.X, 1f);
					this.CreateWings(TFGame.Atlas["enemies/bat/eyeBatWing"]);
					break;
				case Bat.BatType.Bomb:
					Sounds.en_bombBatDeath.Play(this.X, 1f);
					this.CreateWings(TFGame.Atlas["enemies/bat/bomBatWing"]);
					break;
				case Bat.BatType.SuperBomb:
					Sounds.en_superBombBatDeath.Play(this.X, 1f);
					this.CreateWings(TFGame.Atlas["enemies/bat/bomBatWing"]);
					break;
				case Bat.BatType.Bird:
					Sounds.en_crowDeath.Play(this.X, 1f);
					this.Level.ParticlesBG.Emit(Particles.EnBirdDie, 20, this.sprite.RenderPosition, Vector2.One * 10f);
					break;
			}
			// State is set last, so DeadEnter runs after the sound and the wings.
			this.State = 2;
		}

		private void CreateWings(Subtexture subtexture)
		{
			// Two wing pieces, 3 to the left and 3 to the right and 3 up, with opposite boolean
			// flags.
			FloatyPhysicsObject entity = new FloatyPhysicsObject(this.Position + new Vector2(-3f, -3f), subtexture, true, Sounds.sfx_endropWings);
			this.Level.Add<FloatyPhysicsObject>(entity);
			entity = new FloatyPhysicsObject(this.Position + new Vector2(3f, -3f), subtexture, false, Sounds.sfx_endropWings);
			this.Level.Add<FloatyPhysicsObject>(entity);
		}

		protected override void OnCollideH(Platform platform)
		{
			base.OnCollideH(platform);
			// Horizontal hit: thin and tall squash, eased back in Update.
			this.sprite.Scale.X = 0.6f;
			this.sprite.Scale.Y = 1.2f;
			if (this.State == 1)
			{
				this.swoopTargetSpeed.X = (this.Speed.X = 0f);
				return;
			}
			else if (this.State == 2)
			{
				// A falling corpse bounces off walls at half speed, so 2 becomes -1.
				this.Speed.X = this.Speed.X * -0.5f;
			}
		}

		protected override void OnCollideV(Platform platform)
		{
			base.OnCollideV(platform);
			this.sprite.Scale.X = 1.2f;
			this.sprite.Scale.Y = 0.6f;
			if (this.State == 1)
			{
				this.swoopTargetSpeed.Y = (this.Speed.Y = 0f);
				return;
			}
			else if (this.State == 2)
			{
				// A corpse landing at 0.5 or faster hops back up at 0.5. A slower one settles.
				if (this.Speed.Y >= 0.5f)
				{
					this.Speed.Y = -0.5f;
					return;
				}
				this.Speed.Y = 0f;
			}
		}

		/// <summary>
		/// This is reached only while the enemy is in a level. Only Bomb and SuperBomb spawn an
		/// explosion, but every type still releases its arrows with its current speed and is
		/// removed.
		/// </summary>
		private void Explode()
		{
			if (this.Level != null)
			{
				if (this.batType == Bat.BatType.Bomb)
				{
					Sounds.pu_bombArrowExplode.Play(this.X, 1f);
					Explosion.Spawn(this.Level, this.Position, this.KillerIndex, false, false, false);
				}
				else if (this.batType == Bat.BatType.SuperBomb)
				{
					Sounds.pu_superBombExplode.Play(this.X, 1f);
					Explosion.SpawnSuper(this.Level, this.Position, this.KillerIndex, false);
				}
				this.arrowCushion.ReleaseArrows(this.Speed);
				this.RemoveSelf();
				return;
			}
		}

		private int IdleUpdate()
		{
			// Eases toward a slow 0.5 drift in the facing direction and a vertical bob of the sine
			// value times 0.3, changing by at most 0.2 per step.
			this.Speed = Calc.Approach(this.Speed, new Vector2((float)this.Facing * 0.5f, this.bobSine.Value * 0.3f), 0.2f * Engine.TimeMult);
			// Turns around when a solid is one unit ahead.
			if (this.CollideCheck(GameTags.Solid, this.Position + Vector2.UnitX * (float)this.Facing))
			{
				this.Facing = (Facing)(-(int)this.Facing);
			}
			return 0;
		}

		private IEnumerator IdleCoroutine()
		{
			for (; ; )
			{
				yield return 10;
				// Checks only after the cooldown has finished. A target is taken when it is within
				// detectXRange horizontally and its vertical difference is not below -10.
				if (!this.swoopCooldown)
				{
					// The 14400 limit is passed straight to the sight search.
					this.target = this.GetClosestPlayerWithSight(14400f);
					if (this.target != null && WrapMath.AbsDiffX(this.X, this.target.X) <= (float)this.detectXRange && WrapMath.DiffY(this.Y, this.target.Y) >= -10f)
					{
						this.State = 1;
					}
				}
				yield return 5;
			}
		}

		private void IdleEnter()
		{
			this.bobSine.Restart();
		}

		private void IdleLeave()
		{
			this.bobSine.Active = false;
		}

		private void SwoopEnter()
		{
			this.swoopCooldown.Set(60);
			this.sprite.Play("swoop", false);
		}

		private int SwoopUpdate()
		{
			this.Speed = Calc.Approach(this.Speed, this.swoopTargetSpeed, 0.5f * Engine.TimeMult);
			return 1;
		}

		private IEnumerator SwoopCoroutine()
		{
			// Crows dive twice, and every other type once.
			int attackCount = (this.batType != Bat.BatType.Bird) ? 1 : 2;
			int i = 0;
			while (i < attackCount)
			{
				float diffX = WrapMath.DiffX(this.X, this.target.X);
				if (diffX != 0f)
				{
					this.Facing = (Facing)Math.Sign(diffX);
				}
				WrapMath.ShortestOpen(this.Level, this.Position, this.target.Position, out this.swoopTargetSpeed);
				// A negative length points the wind-up away from the target, so the bat backs off
				// at 0.3 for the 10-step wait.
				this.swoopTargetSpeed = Calc.SafeNormalize(this.swoopTargetSpeed, -0.3f);
				if (this.batType == Bat.BatType.Bird && i == 0)
				{
					Sounds.en_crowPreDive.Play(this.X, 1f);
				}
				yield return 10;
				if (this.batType == Bat.BatType.Eye)
				{
					Sounds.en_eyeBatSwoop.Play(this.X, 1f);
					// Bomb types pass Explode as the attack's callback. Eye and crow attacks pass
					// none.
					EnemyAttack.Spawn(this.Level, this, new Vector2(5f, 5f), 10, 10, 18, null);
				}
				else if (this.batType == Bat.BatType.Bomb)
				{
					Sounds.en_bombBatSwoop.Play(this.X, 1f);
					EnemyAttack.Spawn(this.Level, this, new Vector2(5f, 5f), 10, 10, 18, new Action(this.Explode));
				}
				else if (this.batType == Bat.BatType.SuperBomb)
				{
					Sounds.en_superBombBatSwoop.Play(this.X, 1f);
					EnemyAttack.Spawn(this.Level, this, new Vector2(5f, 5f), 10, 10, 18, new Action(this.Explode));
				}
				else
				{
					if (i == 0)
					{
						Sounds.en_crowDive1.Play(this.X, 1f);
					}
					else
					{
						Sounds.en_crowDive2.Play(this.X, 1f);
					}
					EnemyAttack.Spawn(this.Level, this, new Vector2(6f, 5f), 12, 10, 18, null);
				}
				Vector2 toTarget;
				// 6400 is 80 squared. If no open path is found or the target is 80 or more away,
				// the wind-up vector is renormalised to -swoopSpeed, which flips it into a forward
				// dive at 2.2 along the original line. Otherwise the dive aims at where the target
				// is now.
				if (!WrapMath.ShortestOpen(this.Level, this.Position, this.target.Position, out toTarget) || toTarget.LengthSquared() >= 6400f)
				{
					this.swoopTargetSpeed = Calc.SafeNormalize(this.swoopTargetSpeed, -this.swoopSpeed);
				}
				else
				{
					this.swoopTargetSpeed = Calc.SafeNormalize(toTarget, this.swoopSpeed);
				}
				yield return 20;
				// Stops after the last attack, or early when the target's vertical difference
				// falls below -20 or sight is lost.
				if (i >= attackCount - 1 || WrapMath.DiffY(this.Y, this.target.Y) < -20f || !this.CanSeePlayer(this.target))
				{
					break;
				}
				i++;
			}
			this.State = 0;
		}

		private void SwoopLeave()
		{
			// The target is cleared on every exit, including collisions and death.
			this.target = null;
			this.sprite.Play("fly", false);
		}

		private void SwoopCollideH(Solid solid)
		{
			// Any solid hit ends the swoop dead still, back in Idle.
			this.Speed = Vector2.Zero;
			this.State = 0;
		}

		private void SwoopCollideV(Solid solid)
		{
			this.Speed = Vector2.Zero;
			this.State = 0;
		}

		private void DeadEnter()
		{
			// Removing all tags drops the light-source tag. Collidable stays true, and LightFade
			// is handed this entity to fade its light. The corpse stops ignoring jump-throughs so
			// it can land on them.
			this.UntagAll();
			this.Collidable = true;
			this.LightVisible = false;
			LightFade entity = Cache.Create<LightFade>();
			entity.Init(this, this);
			this.Level.Add<LightFade>(entity);
			this.IgnoreJumpThrus = false;
		}

		private int DeadUpdate()
		{
			// Crows pick a falling animation from the sign of vertical speed. Bats always show
			// "dead".
			if (this.batType == Bat.BatType.Bird)
			{
				if (this.Speed.Y < 0f)
				{
					this.sprite.Play("fallingUp", false);
				}
				else if (this.Speed.Y > 0f)
				{
					this.sprite.Play("fallingDown", false);
				}
				else
				{
					this.sprite.Play("dead", false);
				}
			}
			else
			{
				this.sprite.Play("dead", false);
			}
			if (this.CheckBelow())
			{
				this.Speed.X = Calc.Approach(this.Speed.X, 0f, 0.2f * Engine.TimeMult);
				// On the ground, friction is 0.2 per step and stuck arrows point straight down (pi
				// over 2).
				this.arrowCushion.Rotation = 1.5707964f;
			}
			else
			{
				this.Speed.X = Calc.Approach(this.Speed.X, 0f, 0.1f * Engine.TimeMult);
				// In the air, gravity is 0.225 per step and fall speed is capped at 2.7. Stuck
				// arrows follow the motion angle.
				this.Speed.Y = Math.Min(this.Speed.Y + 0.22500001f * Engine.TimeMult, 2.6999998f);
				this.arrowCushion.Rotation = Calc.Angle(this.Speed);
			}
			return 2;
		}

		private IEnumerator DeadCoroutine()
		{
			// Bomb types explode 10 after dying. Others wait 60, then wait in steps of 10 until no
			// arrows remain in the cushion, then fade the sprite to transparent over 120 and
			// remove themselves.
			if (this.batType == Bat.BatType.Bomb || this.batType == Bat.BatType.SuperBomb)
			{
				yield return 10;
				this.Explode();
			}
			else
			{
				yield return 60;
				while (this.arrowCushion.Count > 0)
				{
					yield return 10;
				}
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 120, true);
				tween.OnUpdate = delegate(Tween t)
				{
					this.sprite.Color = Color.White * (1f - t.Eased);
				};
				tween.OnComplete = delegate(Tween t)
				{
					this.RemoveSelf();
				};
				this.Add(tween);
			}
		}
	}
}
