/*
 * Drives a flying enemy with two states. Idle adds gravity and timed flaps, while its coroutine
 * picks a new drift direction every 40 frames and then looks for a player. Attack stops the bird,
 * spawns a Tornado aimed at the target and recoils away from it. Enemy's state machine finds the
 * Idle and Attack methods by name. An arrow passing nearby can also start an attack through
 * OnArrowSeeking. The upward push of a flap comes from frame 12 of the animation, and one
 * attackCooldown gates both ways of attacking.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace TowerFall
{
	public class Birdman : Enemy
	{
		private const int ST_IDLE = 0;
		private const int ST_ATTACK = 1;

		private Sprite<string> sprite;
		private Vector2 targetSpeed;
		private Counter flapCooldown;
		private Counter attackCooldown;
		private bool canArrowAttack;
		private LevelEntity target;

		public Birdman(Vector2 position, Facing facing)
			: base(position, facing, 2, 1, 500)
		{
            // Constructor arguments give two states, one health point and a bounty of 500, with no
            // arrows, so the bird never collects or exchanges arrows.
            Collider = new WrapHitbox(14, 16, -7, -8);
            TargetCollider = new WrapHitbox(18, 18, -9, -9);
            Tag(GameTags.LightSource);

            ExplosionCheckOffsets = new Vector2[] { Collider.BottomCenter, Collider.TopCenter, Collider.CenterLeft, Collider.CenterRight };

			sprite = TFGame.SpriteData.GetSpriteString("Birdman");
            sprite.Play("idle");
			// Lift comes from reaching frame 12 of the playing animation, not from calling Flap,
			// so a flap pushes only once that frame is shown.
			sprite.OnAnimate = delegate(Sprite<string> s)
			{
				if (sprite.CurrentFrame == 12)
					FlapMove();
			};
			sprite.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (sprite.CurrentAnimID != "idle")
					sprite.Play("idle");
			};
			Add(sprite);
            DefineState(0, "Idle");
            DefineState(1, "Attack");

			canArrowAttack = true;
			flapCooldown = new Counter();
			attackCooldown = new Counter(60);
			// The indicator shows only while attackCooldown is running, an attack has already been
			// used, and the bird is not attacking.
			Add(new CooldownDisplay(new Vector2(0, -14f), () => attackCooldown && !canArrowAttack && State != ST_ATTACK));
		}

		public override void Update()
		{
			// Eases the squash set by FlapMove back to 1 at 0.05 per frame. For example, a scale
			// of 1.2 returns to 1 in 4 frames at TimeMult 1. X is multiplied by the facing sign so
			// the sprite mirrors.
			sprite.Scale.X = Calc.Approach(Math.Abs(sprite.Scale.X), 1f, 0.05f * Engine.TimeMult) * (int)this.Facing;
			sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1f, 0.05f * Engine.TimeMult);
			base.Update();
		}

		private void Flap()
		{
			flapCooldown.Set(30);
            sprite.Play("flap", true);
		}

		private void FlapMove()
		{
			sprite.Scale.X = 1.2f;
			sprite.Scale.Y = 0.8f;
			Speed.Y = -3f / 2f;
			Level.Particles.Emit(Particles.EnBirdDie, 6, Position + new Vector2(0, -6), Vector2.One * 6f);
			Sounds.en_birdmanWingflap.Play(X);
		}

		protected override void OnCollideH(Solid solid)
		{
			// Reverses the wander direction and facing only if the bird was moving the same way as
			// its target, so a wall turns it around. The base method then zeroes Speed.X.
			if (Math.Sign(Speed.X) == Math.Sign(targetSpeed.X))
			{
				targetSpeed.X *= -1;
				FlipFacing();
			}
			base.OnCollideH(solid);
		}

		protected override void OnCollideV(Solid solid)
		{
			// Same turn-around vertically, so floors and ceilings flip between rising and sinking.
			if (Math.Sign(Speed.Y) == Math.Sign(targetSpeed.Y))
			{
				targetSpeed.Y *= -1;
			}
			base.OnCollideV(solid);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
		{
			base.Die(killerIndex, arrow, explosion);
			
			Sounds.en_birdmanDeath.Play(X);
			PlayerCorpse corpse = new PlayerCorpse(Position + new Vector2(0, -8), Facing, 4, killerIndex);
			// Picks the corpse's death animation from the cause. With neither an arrow nor an
			// explosion, the death is treated as being jumped on.
			if (arrow)
				corpse.DieByArrow(arrow, 0);
			else if (explosion)
				corpse.DieByExplosion(explosion, Calc.SafeNormalize(WrapMath.Shortest(explosion.Position, Position)));
			else
				corpse.DieByJumpedOn();
			Level.Add(corpse);
			LightFade fade = Cache.Create<LightFade>();
			fade.Init(this, corpse);
			Level.Add(fade);
			Level.ParticlesBG.Emit(Particles.EnBirdDie, 20, Position, Vector2.One * 10f);
			
			RemoveSelf();
		}

		public override void OnArrowSeeking(Arrow arrow)
		{
			// canArrowAttack is cleared by the first attack and not set again here, so later arrow
			// reactions wait for attackCooldown to run out.
			if (!canArrowAttack && attackCooldown)
				return;
			if (State == ST_IDLE)
			{
				float dist = WrapMath.WrapDistanceSquared(Position, arrow.Position);
				// Only arrows between 30 and 60 pixels away trigger an attack, compared squared as
				// 900 to 3600.
				if (dist < 60 * 60 && dist > 30 * 30)
				{
					target = arrow;
					State = ST_ATTACK;
				}
			}
		}

		// IDLE
		int IdleUpdate()
		{
			Speed.X = Calc.Approach(Speed.X, targetSpeed.X, 0.1f * Engine.TimeMult);
			// Gravity adds 0.06 per frame, and falling speed is capped at 0.72.
			Speed.Y = Math.Min((Speed.Y + 0.06f * Engine.TimeMult), 0.72f);
			// Flaps repeat every 30 frames only while the target direction is upward.
			if (flapCooldown)
				flapCooldown.Update();
			else if (targetSpeed.Y < 0)
				Flap();
			// The cooldown counts down only while idle, so time spent attacking does not shorten
			// it.
			if (attackCooldown)
				attackCooldown.Update();
			return ST_IDLE;
		}

		IEnumerator IdleCoroutine()
		{
			while (true)
			{
				if (Calc.Chance(Calc.Random, 0.2f))
					FlipFacing();
				// Horizontal drift is 0.5 in the facing direction. Vertical drift is randomly 1 or
				// -1, and a negative value makes IdleUpdate flap.
				targetSpeed = new Vector2((int)this.Facing * 1f / 2f, Calc.Choose(Calc.Random, 1, -1));
				yield return 40;
				PlayerAttackCheck();
			}
		}

		void PlayerAttackCheck()
		{
			if (attackCooldown)
				return;
			// 10000 is a squared limit, so only players within 100 pixels qualify.
			target = GetClosestPlayerWithSight(10000f);
			// Besides the vision cone, the point 20 pixels toward the target must be free of
			// solids.
			if (target && VisionCone(Facing, 120f, target.Position)
				&& !CollideCheck(GameTags.Solid, Position + Calc.SafeNormalize(WrapMath.Shortest(Position, target.Position), 20f)))
			{
				State = ST_ATTACK;
			}
		}

		// ATTACK
		void AttackEnter()
		{
			SetFacing(target.Position);
			canArrowAttack = false;
			attackCooldown.Set(120);
		}

		int AttackUpdate()
		{
			// Speed eases toward targetSpeed, which AttackCoroutine sets to zero, so a recoil of 3
			// decays over 30 frames at 0.1 per frame.
			Speed = Calc.Approach(Speed, targetSpeed, 0.1f * Engine.TimeMult);
			return ST_ATTACK;
		}

		IEnumerator AttackCoroutine()
		{
			targetSpeed = Vector2.Zero;
			// An arrow target gets no wind-up, while players get 6 extra frames before the attack
			// animation starts.
			if (target is Arrow)
			{
                sprite.Play("attack");
				yield return 4;
			}
			else
			{
				yield return 6;
                sprite.Play("attack");
				yield return 4;
			}
			Level.Particles.Emit(Particles.EnBirdDie, 12, Position + new Vector2(0, -6f), Vector2.One * 6f);
			Sounds.en_birdmanTornado.Play(X);
			Level.Add(new Tornado(Position, target));
			// The negative length points the recoil away from the target, at speed 3.
			Speed = Calc.SafeNormalize(WrapMath.Shortest(Position, target.Position), -3f);
			yield return 60;
			State = ST_IDLE;
		}
	}
}
