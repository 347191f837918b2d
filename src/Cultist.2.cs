/*
 * Defines a walking enemy in three variants that walks back and forth, lunges at players it spots
 * and strikes at seeking arrows that come near. Update refreshes onGround before base.Update runs
 * and then eases horizontal speed toward targetXSpeed, which the states set. Idle hands off to
 * Attack or AttackDown. Each attack's enter method starts attackCooldown, but only IdleUpdate
 * counts it down, so the cooldown runs only once the cultist is idle again. Die replaces the
 * cultist with a corpse, a light fade and dropped weapon pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections;

namespace TowerFall
{
	public class Cultist : Enemy
	{
		public enum CultistTypes
		{
			Normal,
            Scythe,
            Boss
		}
		/// <summary>
		/// State ids; each is registered with DefineState in the constructor and is what the update
		/// methods return or assign.
		/// </summary>
		const int ST_IDLE = 0,
				ST_ATTACK = 1,
                ST_ATTACK_DOWN = 2;

        CultistTypes type;
		Sprite<string> sprite;
		bool onGround;
		/// <summary>
		/// Update eases Speed.X toward this by 0.1 per scaled frame; IdleUpdate sets a slow walk,
		/// and the attack coroutines set it to 0 so a lunge decays to a stop.
		/// </summary>
		float targetXSpeed;
		/// <summary>
		/// Set when IdleUpdate turned the cultist to face its target; AttackCoroutine then holds
		/// still for 10 before lunging and clears the flag.
		/// </summary>
		bool turnAttack;

		/// <summary>
		/// Blocks new attacks while set; it is constructed at 30, so a newly placed cultist waits
		/// before its first attack.
		/// </summary>
		Counter attackCooldown;

        float lungeSpeed;
        /// <summary>
        /// Passed to GetClosestPlayerWithSight; Normal and Boss use 1600, which equals 40 * 40, the
        /// same form as the Scythe's 46 * 46.
        /// </summary>
        int detectRange;
        int attackCooldownTime;
        
		public Cultist(Vector2 position, Facing facing, CultistTypes type)
				: base(position, facing, 3, 1, (type == CultistTypes.Boss) ? 0 : 300)
		{
            this.type = type;

            Collider = new WrapHitbox(10, 16, -5, -16);
            Tag(GameTags.LightSource);
            LightRadius = 60;

            BouncesOnPlayer = true;
            SeekOffset = new Vector2(0, -8);
            SightCheckOffset = new Vector2(0, -8);
            ExplosionCheckOffsets = new Vector2[] {
                Collider.Center + new Vector2(0, 4),
                Collider.Center + new Vector2(0, -4)
            };

            // The Scythe lunges faster (3 against 2) and re-arms in 30 instead of 60; Normal and
            // Boss share these stats and differ here only in sprite.
            switch (type)
            {
                case CultistTypes.Normal:
                default:
                    sprite = TFGame.SpriteData.GetSpriteString("Cultist");

                    lungeSpeed = 2f;
                    attackCooldownTime = 60;
                    detectRange = 1600;
                    break;

                case CultistTypes.Scythe:
                    sprite = TFGame.SpriteData.GetSpriteString("ScytheCultist");

                    lungeSpeed = 3f;
                    attackCooldownTime = 30;
                    detectRange = 46 * 46;
                    break;

                case CultistTypes.Boss:
                    sprite = TFGame.SpriteData.GetSpriteString("RedCultist");

                    lungeSpeed = 2f;
                    attackCooldownTime = 60;
                    detectRange = 1600;
                    break;
            }

			Add(sprite);
			attackCooldown = new Counter(30);

            DefineState(ST_IDLE, "Idle", IdleUpdate, null, null, null);
            DefineState(ST_ATTACK, "Attack", null, AttackEnter, AttackCoroutine, null);
            DefineState(ST_ATTACK_DOWN, "AttackDown", null, AttackDownEnter, AttackDownCoroutine, null);
		}

		public override void Update()
		{
			// Probed one pixel below the feet before base.Update runs, so the code after it reads
			// this frame's ground contact.
			onGround = CollideCheck(GameTags.Solid, this.Position + Vector2.UnitY);
			base.Update();

            Speed.X = Calc.Approach(Speed.X, targetXSpeed, 0.1f * Engine.TimeMult);
            // Gravity applies only while airborne and is capped at MAX_FALL.
            if (!onGround)
                Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);

            // update scale
            sprite.Scale.X = Calc.Approach(Math.Abs(sprite.Scale.X), 1, 0.04f * Engine.TimeMult) * (int)Facing;
            // Both axes relax toward 1 by 0.04 per scaled frame. The X line above works on the
            // magnitude and reapplies the facing sign, so a stretch of 1.4 while facing left
            // becomes -1.36 on the next frame.
            sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1, 0.04f * Engine.TimeMult);
		}

		public override void DoWrapRender()
		{
			if (Alive)
                sprite.DrawOutline(1);
			base.DoWrapRender();
		}

		protected override void OnCollideH(Solid solid)
		{
			base.OnCollideH(solid);
			// Only an idle cultist turns around at a wall, so idle walking bounces between walls;
			// an attacking one keeps its facing.
			if (State == ST_IDLE)
				Facing = (Facing)(-(int)Facing);

			// Squashes the sprite sideways; Update eases it back to 1.
			sprite.Scale = new Vector2(0.9f, 1.1f);
		}

		protected override void OnCollideV(Solid solid)
		{
			base.OnCollideV(solid);
            // Plays on any vertical collision, with a flat squash of 1.4 by 0.6.
            Sounds.en_cultLand.Play(X);
			sprite.Scale = new Vector2(1.4f, 0.6f);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
		{
			base.Die(killerIndex, arrow, explosion);

            // Corpse sprite index per variant; 1 is kept if type matches no case.
            int corpseSprite = 1;
            switch (type)
            {
                case CultistTypes.Normal: corpseSprite = 1; break;
                case CultistTypes.Scythe: corpseSprite = 2; break;
                case CultistTypes.Boss: corpseSprite = 5; break;
            }
            var corpse = new PlayerCorpse(Position + new Vector2(0, -8), Facing, corpseSprite, killerIndex);
			// The corpse's death style follows what killed the cultist: an arrow if given;
			// otherwise an explosion, using the direction from the blast to the cultist across
			// screen wrap; otherwise a stomp.
			if (arrow)
				corpse.DieByArrow(arrow);
			else if (explosion)
				corpse.DieByExplosion(explosion, Calc.SafeNormalize(WrapMath.Shortest(explosion.Position, this.Position)));
			else
				corpse.DieByJumpedOn();
			Level.Add(corpse);

            var fade = Cache.Create<LightFade>();
            fade.Init(this, corpse);
            Level.Add(fade);

            // Normal and Boss drop a knife 4 units ahead in the facing direction; the Scythe drops
            // its handle at the body and its head ahead.
            switch (type)
            {
                case CultistTypes.Normal:
                case CultistTypes.Boss:
                	Level.Add(new HeavyPhysicsObject(Position + new Vector2((int)Facing * 4, -8), TFGame.Atlas["enemies/cultist/knife"], Sounds.sfx_endropKnife));
                    break;
                case CultistTypes.Scythe:
                	Level.Add(new HeavyPhysicsObject(Position + new Vector2(0, -8), TFGame.Atlas["enemies/cultist/scytheHandle"], Sounds.sfx_endropScyHandle));
                	Level.Add(new HeavyPhysicsObject(Position + new Vector2((int)Facing * 4, -8), TFGame.Atlas["enemies/cultist/scytheHead"], Sounds.sfx_endropKnife));
                    break;
            }
            Sounds.en_cultDeath.Play(X);
			RemoveSelf();
		}

		public override void OnArrowSeeking(Arrow arrow)
		{
			// Reacts to a seeking arrow only when idle and off cooldown.
			if (State == ST_IDLE && !attackCooldown)
			{
				float dsq = WrapMath.WrapDistanceSquared(this.Position, arrow.Position);
				// The squared distances are compared, so the arrow must be 30 to 50 units away;
				// arrows nearer or farther are ignored.
				if (dsq >= 30 * 30 && dsq <= 50 * 50)
				{
					// An arrow inside the 65-degree cone in front sets the cultist sliding
					// backward at 2 before it attacks. Scythe cultists also answer arrows in a
					// 50-degree cone around HALF_PI, which points down because screen Y grows
					// downward, by using the down attack.
					if (VisionCone(Facing, 65 * Calc.D2R, arrow.Position))
					{
						Speed.X = -2 * (int)Facing;
						State = ST_ATTACK;
					}
					else if (type == CultistTypes.Scythe
						     && VisionCone(Calc.HALF_PI, 50 * Calc.D2R, arrow.Position))
					{
                        State = ST_ATTACK_DOWN;
					}
				}
			}
		}

		int IdleUpdate()
		{
			if (onGround)
			{
				if (attackCooldown)
					sprite.Play("idle");
				else
					sprite.Play("alert");
			}
			else
				sprite.Play("falling");

			// Walks in its facing direction, slower in the air (0.2) than on the ground (0.5).
			if (onGround)
                targetXSpeed = (int)Facing * 0.5f;
            else
                targetXSpeed = (int)Facing * 0.2f;

            // The cooldown counts down only here, so it stays frozen during attacks.
            if (attackCooldown)
                attackCooldown.Update();
            else
            {
                Player target = GetClosestPlayerWithSight(detectRange);
				// A found player counts only when DiffY of the two Y values is at least -8.
				if (target && WrapMath.DiffY(this.Y, target.Y) >= -8)
				{
                    // A Scythe cultist uses the down attack, whose hitbox sits below it, when
                    // DiffY to the target exceeds 8 and the target is within 15 horizontally.
                    if (type == CultistTypes.Scythe && WrapMath.DiffY(this.Y, target.Y) > 8 && WrapMath.AbsDiffX(X, target.X) < 15)
                        return ST_ATTACK_DOWN;

                    Facing was = Facing;
                    // Facing is kept when X equals the target's X.
                    if (X != target.X)
                        Facing = (Facing)WrapMath.SignX(X, target.X);

                    Speed.X = lungeSpeed * (int)Facing;

					// A turn sets turnAttack so that the attack pauses before moving.
					if (was != Facing)
						turnAttack = true;
					return ST_ATTACK;
				}
            }
			return ST_IDLE;
		}

        void AttackEnter()
        {
            attackCooldown.Set(attackCooldownTime);
        }

		IEnumerator AttackCoroutine()
		{
			// Clears the walk target so that the lunge speed from IdleUpdate or OnArrowSeeking
			// decays through Update's easing.
			targetXSpeed = 0;

			if (turnAttack)
			{
				// Saves the lunge speed, holds still for 10 and then restores it.
				float was = Speed.X;
				Speed.X = 0;
				turnAttack = false;
				yield return 10;
				Speed.X = was;
			}

			// Clears vertical speed as the slash starts; Update adds gravity again afterwards
			// while airborne.
			Speed.Y = 0;
			sprite.Play("attackA");

			if (type == CultistTypes.Normal
                || type == CultistTypes.Boss)
			{
                Sounds.en_cultDash.Play(X);
				// Normal and Boss put the hitbox out at once and play the slash sound after 8. The
				// Scythe waits 8 before its hitbox and ends after 40 with no follow-up.
				EnemyAttack.Spawn(Level, this, new Vector2(10, -8), 12, 12, 15);
				yield return 8;
                Sounds.en_cultSlashA.Play(X);
				yield return 27;
			}
            else if (type == CultistTypes.Scythe)
            {
                Sounds.en_cultScyDash.Play(X);
                yield return 8;
                EnemyAttack.Spawn(Level, this, new Vector2(10, -8), 12, 18, 15);
                Sounds.en_cultScySlashSide.Play(X);
                yield return 40;
                State = ST_IDLE;
                yield break;
            }

			// A grounded Normal cultist follows up with a second slash above itself at offset (0,
			// -10); an airborne one, or the Boss, returns to idle.
			if (!onGround || type == CultistTypes.Boss)
				State = ST_IDLE;
			else
			{
				sprite.Play("attackB");
				yield return 5;
                Sounds.en_cultSlashB.Play(X);
                EnemyAttack.Spawn(Level, this, new Vector2(0, -10), 24, 20, 10);
				yield return 25;
				State = ST_IDLE;
			}
		}

        void AttackDownEnter()
        {
            attackCooldown.Set(attackCooldownTime);
        }

        IEnumerator AttackDownCoroutine()
        {
            targetXSpeed = 0;

            Sounds.en_cultScySlashLow.Play(X);
            sprite.Play("attackB");
            // Spawns a hitbox just below the feet with UnitY as its last argument, then returns to
            // idle after 20.
            EnemyAttack.Spawn(Level, this, new Vector2(0, 2), 20, 12, 15, null, Vector2.UnitY);
            
            yield return 20;
            State = ST_IDLE;
        }
	}
}
