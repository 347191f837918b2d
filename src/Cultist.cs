/*
 * A walking cultist enemy with three variants. It patrols forward, turns or hops at walls, lunges
 * at players it can see, and counter-slashes arrows homing in on it. The constructor picks the
 * sprite and attack tuning for the variant, and Update eases horizontal speed toward targetXSpeed
 * and applies gravity. Four numbered states are registered by name, matching the Idle, Attack,
 * AttackDown and Jump methods below. attackCooldown is shared by IdleUpdate and OnArrowSeeking: it
 * is set on entering either attack state and ticks down only while idle. Death spawns a corpse, a
 * light fade and the dropped weapon pieces.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;

namespace TowerFall
{
	public class Cultist : Enemy
	{
		private const int ST_IDLE = 0;
		private const int ST_ATTACK = 1;
		private const int ST_ATTACK_DOWN = 2;
		private const int ST_JUMP = 3;
		private Cultist.CultistTypes type;
		private Sprite<string> sprite;
		private bool onGround;
		private float targetXSpeed;
		private Counter attackCooldown;
		private bool turnAttack;
		private float lungeSpeed;
		private int detectRange;
		private int attackCooldownTime;
		/// <summary>
		/// The Boss variant passes 0 instead of 300 as the third base argument; otherwise all
		/// variants share the same base arguments.
		/// </summary>
		public Cultist(Vector2 position, Facing facing, Cultist.CultistTypes type) : base(position, facing, 4, 1, (type != Cultist.CultistTypes.Boss) ? 300 : 0, new ArrowTypes[0])
		{
			this.type = type;
			this.Collider = new WrapHitbox(10f, 16f, -5f, -16f);
			this.Tag(GameTags.LightSource);
			this.LightRadius = 60f;
			this.BouncesOnPlayer = true;
			this.SeekOffset = new Vector2(0f, -8f);
			this.SightCheckOffset = new Vector2(0f, -8f);
			this.ExplosionCheckOffsets = new Vector2[]
			{
				this.Collider.Center + new Vector2(0f, 4f),
				this.Collider.Center + new Vector2(0f, -4f)
			};
			switch (type)
			{
			case Cultist.CultistTypes.Normal:
				this.sprite = TFGame.SpriteData.GetSpriteString("Cultist");
				this.lungeSpeed = 2f;
				this.attackCooldownTime = 60;
				this.detectRange = 1600;
				break;
			case Cultist.CultistTypes.Scythe:
				this.sprite = TFGame.SpriteData.GetSpriteString("ScytheCultist");
				this.lungeSpeed = 3f;
				this.attackCooldownTime = 30;
				this.detectRange = 2116;
				break;
			case Cultist.CultistTypes.Boss:
				this.sprite = TFGame.SpriteData.GetSpriteString("RedCultist");
				this.lungeSpeed = 2f;
				this.attackCooldownTime = 60;
				this.detectRange = 1600;
				break;
			}
			this.Add(this.sprite);
			// Starts at 30 regardless of variant, so a fresh cultist waits before its first lunge.
			this.attackCooldown = new Counter(30);
			base.DefineState(0, "Idle");
			base.DefineState(1, "Attack");
			base.DefineState(2, "AttackDown");
			base.DefineState(3, "Jump");
		}
		public override void Update()
		{
			// Ground state is sampled before base.Update moves the entity, so the mud splash uses
			// last frame's contact.
			this.onGround = this.CheckBelow();
			if (this.onGround && this.Speed.X != 0f)
			{
				Mud mud = this.CollideFirst(GameTags.Mud) as Mud;
				if (mud != null)
				{
					mud.ParticleSplash(this.X);
				}
			}
			base.Update();
			// Speed eases toward the target by 0.1 per frame at TimeMult 1; a lunge at 2 takes
			// about 20 frames to settle to 0.
			this.Speed.X = Calc.Approach(this.Speed.X, this.targetXSpeed, 0.1f * Engine.TimeMult);
			if (!this.onGround)
			{
				this.Speed.Y = Math.Min(this.Speed.Y + Enemy.GRAVITY * Engine.TimeMult, Enemy.MAX_FALL);
			}
			// The magnitude eases back to 1 and is then multiplied by Facing, so this line also
			// applies the left/right flip each frame. A squash of 1.4 wide returns to 1 in about
			// 10 frames.
			this.sprite.Scale.X = Calc.Approach(Math.Abs(this.sprite.Scale.X), 1f, 0.04f * Engine.TimeMult) * (float)this.Facing;
			this.sprite.Scale.Y = Calc.Approach(this.sprite.Scale.Y, 1f, 0.04f * Engine.TimeMult);
		}
		public override void DoWrapRender()
		{
			if (base.Alive)
			{
				this.sprite.DrawOutline(1);
			}
			base.DoWrapRender();
		}
		protected override void OnCollideH(Platform platform)
		{
			base.OnCollideH(platform);
			// Only an idle cultist reacts to walls; attacking or jumping ones just get the squash
			// below.
			if (this.State == 0)
			{
				// Probes 4 px ahead at 12 px above the feet. If that spot is free of solids, the
				// wall is low enough to hop, so it switches to Jump; otherwise it reverses facing.
				if (this.onGround && !this.CollideCheck(GameTags.Solid, new Vector2(this.X + (float)((int)this.Facing * 4), this.Y - 12f)))
				{
					this.State = 3;
				}
				else
				{
					this.Facing = (Facing)(-(int)this.Facing);
				}
			}
			this.sprite.Scale = new Vector2(0.9f, 1.1f);
		}
		protected override void OnCollideV(Platform platform)
		{
			base.OnCollideV(platform);
			Sounds.en_cultLand.Play(this.X, 1f);
			this.sprite.Scale = new Vector2(1.4f, 0.6f);
			Mud mud = this.CollideFirst(GameTags.Mud) as Mud;
			if (mud != null)
			{
				mud.SplashDown(this.X);
			}
		}
		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			PlayerCorpse.EnemyCorpses enemyType;
			// Any unlisted type falls back to the purple corpse.
			switch (this.type)
			{
			case Cultist.CultistTypes.Normal:
				enemyType = PlayerCorpse.EnemyCorpses.PurpleCultist;
				break;
			case Cultist.CultistTypes.Scythe:
				enemyType = PlayerCorpse.EnemyCorpses.GreenCultist;
				break;
			case Cultist.CultistTypes.Boss:
				enemyType = PlayerCorpse.EnemyCorpses.RedCultist;
				break;
			default:
				enemyType = PlayerCorpse.EnemyCorpses.PurpleCultist;
				break;
			}
			PlayerCorpse playerCorpse = new PlayerCorpse(enemyType, this.Position + new Vector2(0f, -8f), this.Facing, killerIndex);
			// Cause of death is checked in order arrow, explosion, shock, and anything else is
			// treated as being jumped on.
			if (arrow)
			{
				playerCorpse.DieByArrow(arrow, 0);
			}
			else
			{
				if (explosion)
				{
					// The push direction runs from the explosion to the cultist along the shortest
					// wrapped path.
					playerCorpse.DieByExplosion(explosion, Calc.SafeNormalize(WrapMath.Shortest(explosion.Position, this.Position)));
				}
				else
				{
					if (shock)
					{
						// A shock kill keeps the cultist's own momentum on the corpse.
						playerCorpse.Speed = this.Speed;
					}
					else
					{
						playerCorpse.DieByJumpedOn();
					}
				}
			}
			this.Level.Add<PlayerCorpse>(playerCorpse);
			LightFade lightFade = Cache.Create<LightFade>();
			lightFade.Init(this, playerCorpse);
			this.Level.Add<LightFade>(lightFade);
			switch (this.type)
			{
			case Cultist.CultistTypes.Normal:
			case Cultist.CultistTypes.Boss:
			{
				// Knife-wielding variants drop a knife 4 px ahead of where they faced.
				HeavyPhysicsObject entity = new HeavyPhysicsObject(this.Position + new Vector2((float)((int)this.Facing * 4), -8f), TFGame.Atlas["enemies/cultist/knife"], Sounds.sfx_endropKnife);
				this.Level.Add<HeavyPhysicsObject>(entity);
				break;
			}
			case Cultist.CultistTypes.Scythe:
			{
				// The scythe breaks into two pieces: the handle at the body and the head 4 px
				// ahead.
				HeavyPhysicsObject entity2 = new HeavyPhysicsObject(this.Position + new Vector2(0f, -8f), TFGame.Atlas["enemies/cultist/scytheHandle"], Sounds.sfx_endropScyHandle);
				this.Level.Add<HeavyPhysicsObject>(entity2);
				HeavyPhysicsObject entity3 = new HeavyPhysicsObject(this.Position + new Vector2((float)((int)this.Facing * 4), -8f), TFGame.Atlas["enemies/cultist/scytheHead"], Sounds.sfx_endropKnife);
				this.Level.Add<HeavyPhysicsObject>(entity3);
				break;
			}
			}
			Sounds.en_cultDeath.Play(this.X, 1f);
			this.RemoveSelf();
		}
		public override void OnArrowSeeking(Arrow arrow)
		{
			// Only a ready, idle cultist reacts; a cooling cultist ignores seeking arrows.
			if (this.State == 0 && !this.attackCooldown)
			{
				float num = WrapMath.WrapDistanceSquared(this.Position, arrow.Position);
				// Squared distance between 900 and 2500 means the arrow is 30 to 50 px away.
				if (num >= 900f && num <= 2500f)
				{
					if (this.VisionCone(this.Facing, 1.134464f, arrow.Position))
					{
						// Pushes backward against its facing while attacking, so the slash recoils
						// away from the arrow.
						this.Speed.X = (float)(-2 * (int)this.Facing);
						this.State = 1;
						return;
					}
					// Only scythe cultists check a cone pointing straight down (π/2 radians) and
					// answer with the low slash.
					if (this.type == Cultist.CultistTypes.Scythe && this.VisionCone(1.57079637f, 0.8726646f, arrow.Position))
					{
						this.State = 2;
					}
				}
			}
		}
		private int IdleUpdate()
		{
			if (this.onGround)
			{
				// The idle animation shows while cooling down, and the alert animation once it can
				// attack again.
				if (this.attackCooldown)
				{
					this.sprite.Play("idle", false);
				}
				else
				{
					this.sprite.Play("alert", false);
				}
			}
			else
			{
				this.sprite.Play("falling", false);
			}
			if (this.onGround)
			{
				// Walks at 0.5 on the ground, slowing to 0.2 while airborne.
				this.targetXSpeed = (float)((int)this.Facing) * 0.5f;
			}
			else
			{
				this.targetXSpeed = (float)((int)this.Facing) * 0.2f;
			}
			if (this.attackCooldown)
			{
				// The cooldown only counts down here, so time spent in other states does not
				// shorten it.
				this.attackCooldown.Update();
			}
			else
			{
				Player closestPlayerWithSight = this.GetClosestPlayerWithSight((float)this.detectRange);
				// The player must be seen within detectRange, and DiffY from the cultist to the
				// player must be at least -8.
				if (closestPlayerWithSight && WrapMath.DiffY(this.Y, closestPlayerWithSight.Y) >= -8f)
				{
					// A scythe cultist slashes downward instead when the player's DiffY exceeds 8
					// and the player is within 15 px horizontally.
					if (this.type == Cultist.CultistTypes.Scythe && WrapMath.DiffY(this.Y, closestPlayerWithSight.Y) > 8f && WrapMath.AbsDiffX(this.X, closestPlayerWithSight.X) < 15f)
					{
						return 2;
					}
					Facing facing = this.Facing;
					// When the X positions are equal the current facing is kept rather than taking
					// a zero sign.
					if (this.X != closestPlayerWithSight.X)
					{
						this.Facing = (Facing)WrapMath.SignX(this.X, closestPlayerWithSight.X);
					}
					this.Speed.X = this.lungeSpeed * (float)((int)this.Facing);
					if (facing != this.Facing)
					{
						// A flip marks the attack so AttackCoroutine pauses before lunging.
						this.turnAttack = true;
					}
					return 1;
				}
			}
			return 0;
		}
		private void AttackEnter()
		{
			// Setting the cooldown on entry means it counts even if the attack is cut short.
			this.attackCooldown.Set(this.attackCooldownTime);
		}
		private IEnumerator AttackCoroutine()
		{
            this.targetXSpeed = 0f;
            if (this.turnAttack)
            {
                // The lunge speed set by IdleUpdate is held and restored after the turn pause, so
                // the dash still happens.
                float num = this.Speed.X;
                this.Speed.X = 0f;
                this.turnAttack = false;
                yield return 10;
                this.Speed.X = num;
            }
            this.Speed.Y = 0f;
            this.sprite.Play("attackA", false);
            if (this.type == Cultist.CultistTypes.Normal || this.type == Cultist.CultistTypes.Boss)
            {
                Sounds.en_cultDash.Play(this.X, 1f);
                // Knife variants spawn their hitbox at once and play the slash sound 8 later.
                EnemyAttack.Spawn(this.Level, this, new Vector2(10f, -8f), 12, 12, 15, null, default(Vector2?));
                yield return 8;
                Sounds.en_cultSlashA.Play(this.X, 1f);
                yield return 27;
            }
            else if (this.type == Cultist.CultistTypes.Scythe)
            {
                Sounds.en_cultScyDash.Play(this.X, 1f);
                yield return 8;
                // The scythe winds up for 8 before its taller 12x18 hitbox appears, and it never
                // does the second hit.
                EnemyAttack.Spawn(this.Level, this, new Vector2(10f, -8f), 12, 18, 15, null, default(Vector2?));
                Sounds.en_cultScySlashSide.Play(this.X, 1f);
                yield return 40;
                this.State = 0;
                yield break;
            }
            // The follow-up slash needs ground contact; the Boss never does it.
            if (!this.onGround || this.type == Cultist.CultistTypes.Boss)
            {
                this.State = 0;
            }
            else
            {
                this.sprite.Play("attackB", false);
                yield return 5;
                Sounds.en_cultSlashB.Play(this.X, 1f);
                // The second hit is larger (24x20) and centred 10 px above the feet rather than
                // ahead.
                EnemyAttack.Spawn(this.Level, this, new Vector2(0f, -10f), 24, 20, 10, null, default(Vector2?));
                yield return 25;
                this.State = 0;
            }
        }
		private void AttackDownEnter()
		{
			this.attackCooldown.Set(this.attackCooldownTime);
		}
        private IEnumerator AttackDownCoroutine()
        {
            this.targetXSpeed = 0f;
            Sounds.en_cultScySlashLow.Play(this.X, 1f);
            this.sprite.Play("attackB", false);
            // The hitbox sits just below the feet and carries a downward direction.
            EnemyAttack.Spawn(this.Level, this, new Vector2(0f, 2f), 20, 12, 15, null, new Vector2?(Vector2.UnitY));
            yield return 20;
            this.State = 0;
        }
		private int JumpUpdate()
		{
			// Leaving the ground ends the jump state, either from the launch below or from walking
			// off an edge during the crouch.
			if (!this.onGround)
			{
				return 0;
			}
			return 3;
		}
		private IEnumerator JumpCoroutine()
		{
			// Backs off at 0.5 against its facing for 20 before leaping.
			this.targetXSpeed = (float)(-(float)((int)((int)this.Facing))) * 0.5f;
			yield return 20;
			// Launches forward at 1.6 and upward at 2, then hands control back to Idle.
			this.Speed.X = (float)((int)this.Facing) * 1.6f;
			this.Speed.Y = -2f;
			this.State = 0;
			Mud mud = this.CollideFirst(GameTags.Mud) as Mud;
			if (mud != null)
			{
				mud.SplashUp(this.X);
			}
			yield break;
		}
		public enum CultistTypes
		{
			/// <summary>
			/// Purple cultist with knife; it can chain a second ground slash.
			/// </summary>
			Normal,
			Scythe,
			Boss
		}
	}
}
