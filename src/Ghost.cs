/*
 * An enemy that patrols a list of nodes, rests with a bobbing drift, chases a player it can see
 * and sidesteps incoming arrows. Its constructor picks a sprite and light per GhostTypes value and
 * registers five numbered states, while Update, rendering and the state methods share targetSpeed,
 * target, alpha and canDodgeCounter. Each state's update method eases Speed toward targetSpeed or
 * toward zero, and the coroutines and event handlers change targetSpeed and State. Green ghosts
 * fade with player distance, and fire types set arrows alight and move faster.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Ghost : Enemy
	{
		/// <summary>
		/// The order matters: every check written as ghostType &gt;= GhostTypes.Fire or &lt;
		/// GhostTypes.Fire treats Fire and GreenFire as the fire group, so a new value must be
		/// placed with that in mind.
		/// </summary>
		public enum GhostTypes
		{
			Blue,
			Green,
			Fire,
			GreenFire
		}

		private const int ST_PATROL = 0;
		private const int ST_IDLE = 1;
		private const int ST_CHASE = 2;
		private const int ST_DODGE = 3;
		private const int ST_DIE = 4;

		private static int GetBounty(GhostTypes type)
		{
			switch (type)
			{
				// Blue falls to the default branch and is worth 200.
				default:
					return 200;
				case GhostTypes.Green:
					return 300;
				case GhostTypes.Fire:
				case GhostTypes.GreenFire:
					return 400;
			}
		}
		
		private Sprite<string> sprite;
		private Vector2 targetSpeed;
		private Player target;
		private SineWave bobSine;
		private Counter canDodgeCounter;
        private Vector2[] nodes;
        private GhostTypes ghostType;
		private float alpha;

		public Ghost(Vector2 position, Facing facing, Vector2[] nodes, GhostTypes ghostType)
			: base(position, facing, 5, 1, GetBounty(ghostType))
		{
            this.nodes = nodes;
            this.ghostType = ghostType;
			// Starting alpha above 1 draws the black outline from DoWrapRender at full strength;
			// dodging and dying reset it to 2.
			alpha = 2f;
			IgnoreJumpThrus = true;
			Collider = new WrapHitbox(14, 14, -7, -7);
			TargetCollider = new WrapHitbox(14, 16, -7, -8);
			Tag(GameTags.LightSource);

			switch (ghostType)
			{
				case GhostTypes.Blue:
					sprite = TFGame.SpriteData.GetSpriteString("Ghost");
					LightColor = Calc.Invert(Calc.HexToColor("2277FF"));
					break;
				case GhostTypes.Green:
					sprite = TFGame.SpriteData.GetSpriteString("GreenGhost");
					LightColor = Calc.Invert(Calc.HexToColor("B1FF9E"));
					break;
				case GhostTypes.Fire:
					sprite = TFGame.SpriteData.GetSpriteString("FireElemental");
					LightColor = Calc.Invert(Calc.HexToColor("FF5E5B"));
					LightRadius = 90f;
					Flaming = true;
					break;
				case GhostTypes.GreenFire:
					sprite = TFGame.SpriteData.GetSpriteString("GreenFireElemental");
					LightColor = Calc.Invert(Calc.HexToColor("55FF69"));
					LightRadius = 90f;
					Flaming = true;
					break;
			}

			sprite.Play("idle");
			// The death animation finishing is what removes the entity, so DieEnter only has to
			// play "death".
			sprite.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (sprite.CurrentAnimID == "death")
				{
					RemoveSelf();
				}
				else if (sprite.CurrentAnimID == "dodge")
				{
					sprite.Play("idle");
				}
			};
			Add(sprite);

			Add(bobSine = new SineWave(90));

			DefineState(ST_PATROL, "Patrol");
			DefineState(ST_IDLE, "Idle");
			DefineState(ST_CHASE, "Chase");
			DefineState(ST_DODGE, "Dodge");
			DefineState(ST_DIE, "Die");

			canDodgeCounter = new Counter();
			Vector2 cooldownDisplayPos = new Vector2(0, -15);
			Add(new CooldownDisplay(cooldownDisplayPos, delegate()
			{
				// The cooldown indicator shows while the dodge counter reads true and the ghost is
				// not dying.
				return canDodgeCounter && State != ST_DIE;
			}));
		}

		public override void Update()
		{
			base.Update();

			if (State != ST_DODGE && State != ST_DIE)
			{
				if (ghostType == GhostTypes.Green)
				{
					float goalAlpha;

					if (State == ST_DIE)
						goalAlpha = 1f;
					else
						goalAlpha = Calc.Percent(GetClosestPlayerDistSq(), 1600, 10000) + 0.5f;

					alpha = Calc.Approach(alpha, goalAlpha, 0.02f * Engine.TimeMult);
				}
			}

			SetFacing(Speed.X);
			sprite.Scale.X = Calc.Approach(sprite.Scale.X, 1f, 0.05f * Engine.TimeMult);
			sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1f, 0.05f * Engine.TimeMult);

			// The counter is frozen during a dodge, so the 60 set in DodgeEnter counts down only
			// after the dodge ends.
			if (canDodgeCounter && State != ST_DODGE)
			{
				canDodgeCounter.Update();
			}
		}

		public override void DoWrapRender()
		{
			// This multiply is undone by the matching one after base.DoWrapRender, so the facing
			// flip lasts only for this draw and the easing in Update sees the unflipped scale.
			sprite.Scale.X *= (int)Facing;
			if (Alive && alpha > 1f)
			{
				// Outline opacity is (alpha - 1) * 5, so it is full from alpha 1.2 upward and
				// fades out as alpha falls toward 1.
				sprite.DrawOutline(Color.Black * ((alpha - 1f) * 5f), 1);
			}
			sprite.Color = Color.White * alpha;
			base.DoWrapRender();
			sprite.Scale.X *= (int)Facing;
		}

		protected override void OnPlayerTouch(Player player)
		{
			// Touch hurts the player while the ghost is moving in a dodge, or whenever the dodge
			// cooldown is not running.
			if ((State == ST_DODGE && Speed != Vector2.Zero) || !canDodgeCounter)
			{
				player.Hurt(DeathCause.Enemy, Position);
			}

			base.OnPlayerTouch(player);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			State = ST_DIE;
		}

		public override void OnArrowSeeking(Arrow arrow)
		{
			if (Alive && !canDodgeCounter)
			{
				float distSquared = WrapMath.WrapDistanceSquared(Position, arrow.Position);
				// The ghost dodges only when the seeking arrow is between 20 and 40 pixels away,
				// using wrap-aware distance.
				if (distSquared > 400 && distSquared < 1600)
				{
					Dodge(arrow);
				}
			}
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			if (ghostType >= GhostTypes.Fire && arrow.CanCatchFire)
				arrow.Fire.Start();

			return base.OnArrowHit(arrow);
		}

		private int PatrolUpdate()
		{
			Speed = Calc.Approach(Speed, targetSpeed, 0.1f * Engine.TimeMult);
			target = GetClosestPlayerWithSight(100 * 100);
			if (target != null)
				return ST_CHASE;
			return ST_PATROL;
		}

		private IEnumerator PatrolCoroutine()
		{
			yield return 4;
			for (int i = 0; i < nodes.Length; i++)
			{
				// The speed is recomputed once per node from the current position, then kept until
				// the ghost is within 10 pixels of that node.
				targetSpeed = nodes[i] - Position;
				if (ghostType < GhostTypes.Fire)
					targetSpeed = Calc.SafeNormalize(targetSpeed, 0.6f);
				else
					targetSpeed = Calc.SafeNormalize(targetSpeed, 0.8f);

				while (Vector2.DistanceSquared(Position, nodes[i]) >= 100)
					yield return 5;
			}
			State = ST_IDLE;
		}

		private int IdleUpdate()
		{
			sprite.Play("idle");
			// Bobbing comes from the sine wave, with its Y component taken from ValueOverTwo.
			Speed = Calc.Approach(Speed, new Vector2(bobSine.Value * 0.3f, bobSine.ValueOverTwo * 0.3f), 0.04f * Engine.TimeMult);
			target = GetClosestPlayerWithSight(120 * 120);
			if (target != null)
				return ST_CHASE;
			return ST_IDLE;
		}

		private int ChaseUpdate()
		{
			Speed = Calc.Approach(Speed, targetSpeed, 0.1f * Engine.TimeMult);
			return ST_CHASE;
		}

		private IEnumerator ChaseCoroutine()
		{
			int fails = 0;
			while (true)
			{
				yield return 15;
				// Four failed checks in a row, seeing no live target, send the ghost back to Idle.
				// A single success resets the count.
				if (target.Dead || !CanSeePlayer(target))
				{
					fails++;
					if (fails >= 4)
					{
						State = ST_IDLE;
					}
				}
				else
				{
					fails = 0;

					float distSquared = WrapMath.WrapDistanceSquared(Position, target.Position);
					float speedMulti;
					if (ghostType < GhostTypes.Fire)
					{
						// At 55 pixels the squared distance is 3025, which is about 0.39 of the
						// way from 900 to 6400, so a blue or green ghost moves at about 0.69
						// speed.
						speedMulti = MathHelper.Lerp(0.5f, 1f, Calc.Percent(distSquared, 30 * 30, 80 * 80));
					}
					else
					{
						speedMulti = MathHelper.Lerp(1f, 1.4f, Calc.Percent(distSquared, 30 * 30, 80 * 80));
					}

					// WrapMath.Shortest aims through the screen wrap whenever that route is
					// shorter.
					targetSpeed = WrapMath.Shortest(Position, target.Position);
					targetSpeed = Calc.SafeNormalize(targetSpeed, speedMulti);
					if (distSquared <= 60 * 60)
						sprite.Play("alert");
					else
						sprite.Play("idle");
				}
			}
		}

		private void ChaseEnter()
		{
			targetSpeed = Vector2.Zero;
		}

		private void ChaseLeave()
		{
		}

		private void Dodge(Arrow arrow)
		{
			alpha = 2f;
			// The push is perpendicular to the line toward the arrow. If a solid lies three steps
			// of that speed ahead, the direction is reversed.
			Speed = Calc.Perpendicular(arrow.Position - Position);
			Speed = Calc.SafeNormalize(Speed, 3f);
			if (CollideCheck(GameTags.Solid, Position + Speed * 3f))
				Speed *= -1;

			State = ST_DODGE;
		}

		private int DodgeUpdate()
		{
			// Speed is eased back to zero by GRAVITY each frame, so the burst of 3 dies away
			// before the coroutine returns the ghost to Idle.
			Speed = Calc.Approach(Speed, Vector2.Zero, GRAVITY * Engine.TimeMult);
			return ST_DODGE;
		}

		private IEnumerator DodgeCoroutine()
		{
			yield return 40;
			State = ST_IDLE;
		}

		private void DodgeEnter()
		{
			canDodgeCounter.Set(60);
			if (ghostType >= GhostTypes.Fire)
				Sounds.en_fireElementalDodge.Play(X);
			else if (ghostType == GhostTypes.Blue)
				Sounds.en_ghostDodge.Play(X);
			else
				Sounds.en_greenGhostDodge.Play(X);
			sprite.Play("dodge");
		}

		private void DieEnter()
		{
			alpha = 2f;

			// With its tags removed and collisions off, the dying ghost can neither be hit again
			// nor hurt anyone while it drifts.
			UntagAll();
			Collidable = false;
			Speed = Calc.SafeNormalize(Speed, 0.4f);

			LightVisible = false;
			LightFade fade = Cache.Create<LightFade>();
			fade.Init(this, this);
			Level.Add(fade);

			// Only the non-fire ghosts drop a halo.
			if (ghostType < GhostTypes.Fire)
				Level.Add(new HeavyPhysicsObject(Position + Vector2.UnitY * -5, TFGame.Atlas["enemies/ghost/halo"], Sounds.sfx_endropHalo));

			if (ghostType >= GhostTypes.Fire)
				Sounds.en_fireElementalDeath.Play(X);
			else if (ghostType == GhostTypes.Blue)
				Sounds.en_ghostDeath.Play(X);
			else
				Sounds.en_greenGhostDeath.Play(X);
			sprite.Play("death");
		}

		private int DieUpdate()
		{
			// DieUpdate dims the light each frame and clamps it at zero.
			LightAlpha = Math.Max(LightAlpha - 0.02f * Engine.TimeMult, 0f);
			return ST_DIE;
		}
	}
}
