/*
 * A floating enemy that follows its node path, then idles, and chases the nearest player it can
 * see before blowing up near them. Its behaviour runs through states defined in the constructor,
 * with per-state update, coroutine, enter and leave methods below. A player's touch after a
 * 60-tick grace period, closing within 30 pixels during a chase, or being killed each lead to a
 * 30-tick swelling tween and then Explode, which spawns an explosion credited to armerIndex. Dead
 * and armed are numbered above chase, so Update tests State < ST_DEAD to pick out living states.
 */
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Exploder : Enemy
	{
		const int ST_PATROL = 0;
		const int ST_IDLE = 1;
		const int ST_CHASE = 2;
		const int ST_DEAD = 3;
		const int ST_ARMED = 4;

		Sprite<int> sprite;
		Vector2[] nodes;
		/// <summary>
		/// Player index credited with the explosion; it stays -1 until a player arms the enemy or a
		/// kill sets it.
		/// </summary>
		int armerIndex = -1;
		Vector2 targetSpeed;
		Player target;
		SineWave bobSine;
		Wiggler bodyWiggler;
		SineWave angleSine;
		Tween explodeTween;
		/// <summary>
		/// Ticks before a touch or close approach can arm it; it starts at 60 and counts down in
		/// Update.
		/// </summary>
		float canArmCounter;
		float chaseSoundCounter;

		public Exploder(Vector2 position, Facing facing, Vector2[] nodes)
			: base(position, facing, 5, 1, 300)
		{
			this.nodes = nodes;

			Collider = new WrapHitbox(14, 8, -7, -3);
			TargetCollider = new WrapHitbox(16, 16, -8, -8);
			Tag(GameTags.LightSource);

			sprite = TFGame.SpriteData.GetSpriteInt("Exploder");
			sprite.Play(0);
			Add(sprite);

			Add(bobSine = new SineWave(120));

			DefineState(ST_PATROL, "Patrol");
			DefineState(ST_IDLE, "Idle");
			DefineState(ST_CHASE, "Chase");
			DefineState(ST_DEAD, "Dead");
			DefineState(ST_ARMED, "Armed");

			bodyWiggler = Wiggler.Create(30, 4);
			Add(bodyWiggler);
			angleSine = new SineWave(120);
			Add(angleSine);

			canArmCounter = 60;
		}

		int PatrolUpdate()
		{
			Speed = Calc.Approach(Speed, targetSpeed, 0.1f * Engine.TimeMult);

			target = GetClosestPlayerWithSight(10000);
			if (target != null)
				return ST_CHASE;
			return ST_PATROL;
		}

		IEnumerator PatrolCoroutine()
		{
			yield return 4;

			for (int i = 0; i < nodes.Length; i++)
			{
				// Heads for each node at speed 0.5; a node counts as reached within 10 pixels,
				// since 100 is a squared distance.
				targetSpeed = nodes[i] - Position;
				targetSpeed = Calc.SafeNormalize(targetSpeed, 0.5f);

				while (Vector2.DistanceSquared(Position, nodes[i]) >= 100)
				{
					yield return 5;
				}
			}

			// After the last node, or at once when there are no nodes, it idles.
			State = ST_IDLE;
		}

		int IdleUpdate()
		{
			// Eases toward a slow drift of 0.3 times the sine values.
			Speed = Calc.Approach(Speed, new Vector2(bobSine.Value * 0.3f, bobSine.ValueOverTwo * 0.3f), 0.04f * Engine.TimeMult);

			target = GetClosestPlayerWithSight(14400);
			if (target != null)
				return ST_CHASE;
			return ST_IDLE;
		}

		int ChaseUpdate()
		{
			if (chaseSoundCounter > 0)
				chaseSoundCounter -= Engine.TimeMult;
			else
			{
				Sounds.en_blowfishMove.Play(X);
				// While chasing, the movement sound replays every 20 ticks.
				chaseSoundCounter = 20;
			}

			Speed = Calc.Approach(Speed, targetSpeed, 0.1f * Engine.TimeMult);

			if (Level.OnInterval(3))
				Level.Particles.Emit(Particles.EnExploderChase, 1, Position, Vector2.One * 4);

			return ST_CHASE;
		}

		IEnumerator ChaseCoroutine()
		{
			int chasePlayerLostCounter = 0;

			yield return 15;

			while (true)
			{
				if (target.Dead || !CanSeePlayer(target))
				{
					// The target must be missed on 4 checks in a row before the chase gives up;
					// any sighting resets the count.
					chasePlayerLostCounter++;
					if (chasePlayerLostCounter >= 4)
						State = ST_IDLE;
				}
				else
				{
					chasePlayerLostCounter = 0;

					float dist = WrapMath.WrapDistanceSquared(Position, target.Position);
					// Speed runs from 0.8 near 30 pixels to 1.2 near 80, interpolated on squared
					// distance; e.g. at 55 pixels, 3025 lies 2125/5500 ≈ 0.39 of the way from 900
					// to 6400, giving about 0.95.
					float moveSpeed = MathHelper.Lerp(0.8f, 1.2f, Calc.Percent(dist, 30 * 30, 80 * 80));
					targetSpeed = WrapMath.Shortest(Position, target.Position);
					targetSpeed = Calc.SafeNormalize(targetSpeed, moveSpeed);

					// Arms once the grace period is over and the target is within 30 pixels,
					// crediting that player.
					if (canArmCounter <= 0 && dist <= 30 * 30)
					{
						armerIndex = target.PlayerIndex;
						State = ST_ARMED;
					}
				}

				yield return 4;
			}
		}

		void ChaseEnter()
		{
			chaseSoundCounter = 0;
			// The wobble rate is doubled here and halved in ChaseLeave, so it stays the same
			// across repeated chases.
			angleSine.Rate *= 2;
			bodyWiggler.Start();
			targetSpeed = Vector2.Zero;
			sprite.Rate = 3;
		}

		void ChaseLeave()
		{
			angleSine.Rate /= 2;
			sprite.Rate = 1;
		}

		void DeadEnter()
		{
			Sounds.en_blowfishDeath1.Play(X);
			bodyWiggler.Start();
			sprite.Play(1, false);
			sprite.Rate = 1;
			// Any earlier swell tween is removed first, so that dying while already armed does not
			// leave two tweens driving the scale.
			if (explodeTween != null && Contains(explodeTween))
				Remove(explodeTween);
			explodeTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30);
			explodeTween.OnUpdate = (t) =>
			{
				sprite.Scale = Vector2.One * MathHelper.Lerp(1, 1.4f, t.Eased);
			};
			Add(explodeTween);
		}

		int DeadUpdate()
		{
			// GRAVITY serves here as the braking rate toward a standstill.
			Speed = Calc.Approach(Speed, Vector2.Zero, GRAVITY * Engine.TimeMult);
			return ST_DEAD;
		}

		IEnumerator DeadCoroutine()
		{
			yield return 30;
			Explode();
		}

		void ArmedEnter()
		{
			Sounds.en_blowfishDeath1.Play(X);
			bodyWiggler.Start();
			sprite.Play(1, false);
			sprite.Rate = 1;
			if (explodeTween != null && Contains(explodeTween))
				Remove(explodeTween);
			explodeTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30);
			explodeTween.OnUpdate = (t) =>
			{
				sprite.Scale = Vector2.One * MathHelper.Lerp(1, 1.4f, t.Eased);
			};
			Add(explodeTween);
		}

		int ArmedUpdate()
		{
			Speed = Calc.Approach(Speed, Vector2.Zero, 0.02f * Engine.TimeMult);
			return ST_ARMED;
		}

		IEnumerator ArmedCoroutine()
		{
			yield return 30;
			Explode();
		}

		public override void Update()
		{
			base.Update();

			if (canArmCounter > 0)
				canArmCounter -= Engine.TimeMult;

			// Only patrol, idle and chase turn to face their movement and wobble, by up to 15
			// degrees times the sine value, converted to radians.
			if (State < ST_DEAD)
				SetFacing(Speed.X);

			if (State < ST_DEAD)
				sprite.Rotation = angleSine.Value * 15 * 0.017453292f;
			else
				sprite.Rotation = 0;
		}

		public override void DoWrapRender()
		{
			Vector2 originalScale = sprite.Scale;
			// The scale is changed only for drawing and restored afterwards, so the wiggle and
			// flip do not build up.
			sprite.Scale *= 1 + bodyWiggler.Value * 0.2f;
			sprite.Scale.X *= (int)this.Facing;
			sprite.DrawOutline();
			base.DoWrapRender();
			sprite.Scale = originalScale;
		}

		protected override void OnPlayerTouch(Player player)
		{
			base.OnPlayerTouch(player);
			// A touch slows it to 60% whether or not it arms.
			Speed *= 0.6f;

			// Arm
			if (canArmCounter <= 0)
			{
				target = player;
				armerIndex = player.PlayerIndex;
				State = ST_ARMED;
			}
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			base.OnArrowHit(arrow);
			// Every arrow is knocked into fall mode and reported as handled.
			arrow.EnterFallMode();
			return true;
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			// The killer is credited with the explosion that follows 30 ticks later.
			armerIndex = killerIndex;
			DisableTarget();
			State = ST_DEAD;
		}

		void Explode()
		{
			Sounds.en_blowfishDeath2.Play(X);
			Explosion.Spawn(Level, Position, armerIndex);
			RemoveSelf();
		}
	}
}
