/*
 * Defines a floating enemy in three variants that follows a node route, then hovers, chases a
 * player it sees, sidesteps approaching arrows and fades out on death. The state update methods
 * ease Speed toward targetSpeed, and the patrol and chase coroutines set that target. The chase
 * reuses the player picked when the chase began. canDodgeCounter gates dodges and also decides
 * whether touching the ghost hurts a player. alpha drives both the sprite tint and a black outline
 * in DoWrapRender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Ghost : Enemy
	{
        public enum GhostTypes
        {
            Blue,
            Green,
            Fire
        }
		const int ST_PATROL = 0,
				ST_IDLE = 1,
				ST_CHASE = 2,
				ST_DODGE = 3,
                ST_DIE = 4;

		Sprite<string> sprite;
		Vector2 targetSpeed;
		Player target;
		SineWave bobSine;
        Counter canDodgeCounter;
        Vector2[] nodes;
        GhostTypes ghostType;

        /// <summary>
        /// Starts at 2 and is reset to 2 on dodge and death. Only Green ghosts lower it, so Blue
        /// and Fire ghosts always draw at White * 2 with an outline of Black * 5.
        /// </summary>
        float alpha;

        /// <summary>
        /// Supplies the last base argument: 200, 300 or 400, with any unlisted type treated as
        /// Blue.
        /// </summary>
        private static int GetBounty(GhostTypes type)
        {
            switch (type)
            {
                case GhostTypes.Blue: default: return 200;
                case GhostTypes.Green: return 300;
                case GhostTypes.Fire: return 400;
            }
        }
		
		public Ghost(Vector2 position, Facing facing, Vector2[] nodes, GhostTypes ghostType)
				: base(position, facing, 5, 1, GetBounty(ghostType))
		{
            this.nodes = nodes;
            this.ghostType = ghostType;
            alpha = 2;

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
                    LightRadius = 90;
                    Flaming = true;
                    break;
            }

			sprite.Play("idle");
			// The end of the death animation removes the ghost, and a finished dodge animation
			// returns to idle.
			sprite.OnAnimationComplete = (s) => {
                if (sprite.CurrentAnimID == "death")
                    RemoveSelf();
                else if (sprite.CurrentAnimID == "dodge")
                    sprite.Play("idle");
            };
			Add(sprite);

			Add(bobSine = new SineWave(90));

			DefineState(ST_PATROL, "Patrol", PatrolUpdate, null, PatrolCoroutine, null);
			DefineState(ST_IDLE, "Idle", IdleUpdate, null, null, null);
			DefineState(ST_CHASE, "Chase", ChaseUpdate, ChaseEnter, ChaseCoroutine, ChaseLeave);
            DefineState(ST_DODGE, "Dodge", DodgeUpdate, DodgeEnter, DodgeCoroutine, null);
            DefineState(ST_DIE, "Die", DieUpdate, DieEnter, null, null);

            canDodgeCounter = new Counter();
            
            // Shows the dodge cooldown above the ghost while it runs, except while dying.
            Add(new CooldownDisplay(new Vector2(0, -15), () => canDodgeCounter && State != ST_DIE));
		}

		public override void Update()
		{
			base.Update();

            // A Green ghost eases alpha by 0.02 per scaled frame toward Percent of the squared
            // distance to the closest player over the 40-to-100 range, plus 0.5, so its opacity
            // follows how near players are. Dodging and dying keep the value they set.
            if (State != ST_DODGE && State != ST_DIE && ghostType == GhostTypes.Green)
            {
                float to;
                if (State == ST_DIE)
                    to = 1;
                else
                    to = Calc.Percent(GetClosestPlayerDistSq(), 40 * 40, 100 * 100) + 0.5f;
                alpha = Calc.Approach(alpha, to, 0.02f * Engine.TimeMult);
            }

            // Facing follows horizontal speed; Scale.X stays unsigned here, and the facing sign is
            // applied only in DoWrapRender.
            SetFacing(Speed.X);
            sprite.Scale.X = Calc.Approach(sprite.Scale.X, 1, 0.05f * Engine.TimeMult);
            sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1, 0.05f * Engine.TimeMult);

            // The cooldown does not tick during a dodge, so the 60 starts counting after the
            // 40-long dodge ends.
            if (canDodgeCounter && State != ST_DODGE)
                canDodgeCounter.Update();
		}
		
		public override void DoWrapRender()
		{
            // Applies the facing sign for drawing; the second multiply afterwards leaves the scale
            // as Update eased it.
            sprite.Scale.X *= (int)Facing;

            // Outline strength rises five times as fast as alpha passes 1, so alpha 1.2 gives
            // Black * 1.
            if (Alive && alpha > 1)
                sprite.DrawOutline(Color.Black * ((alpha - 1) * 5));
            sprite.Color = Color.White * alpha;
            base.DoWrapRender();

            sprite.Scale.X *= (int)Facing;
		}

		protected override void OnPlayerTouch(Player player)
		{
			// The touch hurts the player while the ghost is dodging or while a dodge is ready;
			// during the cooldown after a dodge, only the base handling runs.
			if (State == ST_DODGE || !canDodgeCounter)
				player.Hurt(DeathCause.Enemy, this.Position);
			base.OnPlayerTouch(player);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
		{
			base.Die(killerIndex, arrow, explosion);
            State = ST_DIE;
		}

		public override void OnArrowSeeking(Arrow arrow)
		{
            // Dodges only when a dodge is ready and the arrow is between 20 and 40 units away,
            // compared as squared distances.
            if (!canDodgeCounter)
            {
                float dsq = WrapMath.WrapDistanceSquared(this.Position, arrow.Position);
                if (dsq > 20 * 20 && dsq < 40 * 40)
                    Dodge(arrow);
            }
		}

        public override bool OnArrowHit(Arrow arrow)
        {
            // A Fire ghost sets burnable arrows alight before the base hit handling.
            if (ghostType == GhostTypes.Fire && arrow.CanCatchFire)
                arrow.Fire.Start();

            return base.OnArrowHit(arrow);
        }

		int PatrolUpdate()
		{
			Speed = Calc.Approach(Speed, targetSpeed, 0.1f * Engine.TimeMult);
            // Any player in sight within the 100 * 100 argument starts a chase and becomes its
            // target.
            target = GetClosestPlayerWithSight(100 * 100);
            if (target != null)
                return ST_CHASE;
			return ST_PATROL;
		}
		
		IEnumerator PatrolCoroutine()
		{
			// Each leg's velocity is aimed once toward its node, at length 0.6 (0.8 for Fire), and
			// is not re-aimed while the ghost polls every 5 until it is within 10 of the node.
			// With no nodes, the ghost goes idle after the first wait.
			yield return 4;

			for (int i = 0; i < nodes.Length; i++)
			{
                targetSpeed = nodes[i] - this.Position;
                if (ghostType == GhostTypes.Fire)
                    targetSpeed = Calc.SafeNormalize(targetSpeed, 0.8f);
                else
				    targetSpeed = Calc.SafeNormalize(targetSpeed, 0.6f);
				while (Vector2.DistanceSquared(this.Position, nodes[i]) >= 10 * 10)
					yield return 5;
			}

			State = ST_IDLE;
		}

		int IdleUpdate()
		{
			sprite.Play("idle");
			// Drifts along the bob sine at 0.3 times its values and watches a wider 120 * 120
			// range than patrol does.
			Speed = Calc.Approach(Speed, new Vector2(bobSine.Value * 0.3f, bobSine.ValueOverTwo * 0.3f), 0.04f * Engine.TimeMult);
			target = GetClosestPlayerWithSight(120 * 120);
			if (target != null)
				return ST_CHASE;
            return ST_IDLE;
		}

		int ChaseUpdate()
		{
			Speed = Calc.Approach(Speed, targetSpeed, 0.1f * Engine.TimeMult);
            return ST_CHASE;
		}
		
		IEnumerator ChaseCoroutine()
		{
			// Counts consecutive checks, run every 15, in which the target is dead or out of
			// sight; the fourth in a row returns to idle, and any sighting resets the count.
			int missedSightChecks = 0;
			while (true)
			{
				if (target.Dead || !CanSeePlayer(target))
				{
					missedSightChecks++;
					if (missedSightChecks >= 4)
						State = ST_IDLE;
				}
				else
				{
					missedSightChecks = 0;
					float dsq = WrapMath.WrapDistanceSquared(this.Position, target.Position);
                    float size;
                    // Chase speed grows with distance over the 30-to-80 range, from 0.5 up to 1,
                    // or from 1 up to 1.4 for Fire, and is aimed along the shortest wrapped path.
                    if (ghostType == GhostTypes.Fire)
                        size = MathHelper.Lerp(1, 1.4f, Calc.Percent(dsq, 30 * 30, 80 * 80));
                    else
					    size = MathHelper.Lerp(0.5f, 1, Calc.Percent(dsq, 30 * 30, 80 * 80));
                    targetSpeed = WrapMath.Shortest(this.Position, target.Position);
					targetSpeed = Calc.SafeNormalize(targetSpeed, size);
					if (dsq <= 60 * 60)
						sprite.Play("alert");
					else
						sprite.Play("idle");
				}
				yield return 15;
			}
		}

		void ChaseEnter()
		{
            // Clears the leftover patrol or idle target so the ghost eases toward a stop until the
            // chase coroutine first aims it.
            targetSpeed = Vector2.Zero;
		}

		void ChaseLeave()
		{
		}

		void Dodge(Arrow arrow)
		{
            alpha = 2;
            // Moves sideways to the line toward the arrow at speed 3; if a solid lies at Speed *
            // 3, 9 units ahead, the dodge flips to the other side.
            Speed = Calc.Perpendicular(arrow.Position - this.Position);
			Speed = Calc.SafeNormalize(Speed, 3);
            
			if (CollideCheck(GameTags.Solid, this.Position + Speed * 3))
				Speed *= -1f;

			State = ST_DODGE;
		}

		int DodgeUpdate()
		{
			// Brakes by GRAVITY per scaled frame until the dodge speed reaches zero.
			Speed = Calc.Approach(Speed, Vector2.Zero, GRAVITY * Engine.TimeMult);
			return ST_DODGE;
		}

		IEnumerator DodgeCoroutine()
		{
			// The dodge lasts 40 before the ghost goes idle.
			yield return 40;
			State = ST_IDLE;
		}

		void DodgeEnter()
		{
			// Starts the 60 dodge cooldown, which Update holds until the dodge ends.
			canDodgeCounter.Set(60);
            switch (ghostType)
            {
                case GhostTypes.Blue: Sounds.en_ghostDodge.Play(X); break;
                case GhostTypes.Fire: Sounds.en_fireElementalDodge.Play(X); break;
                case GhostTypes.Green: Sounds.en_greenGhostDodge.Play(X); break;
            }
            sprite.Play("dodge");
		}

        void DieEnter()
        {
            alpha = 2;
            // The dead ghost stops colliding and keeps drifting at 0.4 along its last direction
            // while the death animation plays; the end of that animation removes it.
            UntagAll();
            Collidable = false;
            Speed = Calc.SafeNormalize(Speed, 0.4f);
            LightVisible = false;

            var fade = Cache.Create<LightFade>();
            fade.Init(this, this);
            Level.Add(fade);

            // Blue and Green drop a halo; Fire drops nothing.
            if (ghostType != GhostTypes.Fire)
                Level.Add(new HeavyPhysicsObject(Position + Vector2.UnitY * -5, TFGame.Atlas["enemies/ghost/halo"], Sounds.sfx_endropHalo));
            switch (ghostType)
            {
                case GhostTypes.Blue: Sounds.en_ghostDeath.Play(X); break;
                case GhostTypes.Fire: Sounds.en_fireElementalDeath.Play(X); break;
                case GhostTypes.Green: Sounds.en_greenGhostDeath.Play(X); break;
            }
            sprite.Play("death");
        }

        int DieUpdate()
        {
            // Lowers LightAlpha by 0.02 per scaled frame, stopping at 0, until the ghost is
            // removed.
            LightAlpha = Math.Max(LightAlpha - 0.02f * Engine.TimeMult, 0);
            return ST_DIE;
        }
	}
}
