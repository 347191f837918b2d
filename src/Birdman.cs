/*
 * A flying enemy drifts under gravity, flaps upward on a timer and, when a player or arrow comes
 * near, stops to launch a tornado at it. Behaviour is split into an idle state and an attack
 * state, registered under the names "Idle" and "Attack", which match the IdleUpdate/IdleCoroutine
 * and AttackUpdate/AttackCoroutine pairs below. The coroutines choose targetSpeed, the update
 * methods steer Speed toward it, and the wall and floor collision handlers flip it. attackCooldown
 * and canArrowAttack are shared by both triggers, player sight and arrow proximity, so one attack
 * delays the next from either source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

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
        /// <summary>
        /// Starts true so the first arrow can trigger an attack even while the initial 60-step
        /// attackCooldown is still running. AttackEnter clears it and nothing sets it again.
        /// </summary>
        private bool canArrowAttack;
        /// <summary>
        /// Either the player found by PlayerAttackCheck or the arrow passed to OnArrowSeeking;
        /// AttackCoroutine aims the tornado and the recoil at it.
        /// </summary>
        private LevelEntity target;
        private bool darkWorld;
        private ParticleType featherType;

        public Birdman(Vector2 position, Facing facing, bool darkWorld)
            : base(position, facing, 2, 1, 500)
        {
            Collider = new WrapHitbox(14, 16, -7, -8);
            TargetCollider = new WrapHitbox(18, 18, -9, -9);
            Tag(GameTags.LightSource);
            this.darkWorld = darkWorld;

            ExplosionCheckOffsets = new Vector2[]{
                Collider.BottomCenter, Collider.TopCenter,
                Collider.CenterLeft, Collider.CenterRight
            };

            if (darkWorld)
            {
                sprite = TFGame.SpriteData.GetSpriteString("BirdmanAlt");
                featherType = Particles.EnDarkBirdman;
            }
            else
            {
                sprite = TFGame.SpriteData.GetSpriteString("Birdman");
                featherType = Particles.EnBirdDie;
            }
            sprite.Play("idle");
            // The upward push is applied on frame 12 of whatever animation is playing, so the lift
            // matches the wing stroke rather than the moment Flap is called.
            sprite.OnAnimate = delegate(Sprite<string> s)
            {
                if (sprite.CurrentFrame == 12)
                    FlapMove();
            };
            // Flap and attack animations fall back to idle when they finish; idle itself is left
            // to loop.
            sprite.OnAnimationComplete = delegate(Sprite<string> s)
            {
                if (sprite.CurrentAnimID != "idle")
                    sprite.Play("idle");
            };
            Add(sprite);

            DefineState(ST_IDLE, "Idle");
            DefineState(ST_ATTACK, "Attack");

            canArrowAttack = true;

            flapCooldown = new Counter();
            attackCooldown = new Counter(60);
            // The indicator shows only while the cooldown runs, the free arrow attack is used up
            // and no attack is in progress.
            Add(new CooldownDisplay(new Vector2(0, -14), delegate() {
                return attackCooldown && !canArrowAttack && State != ST_ATTACK;
            }));
        }

        public override void Update()
        {
            // The scale magnitude eases back to 1 and is then multiplied by the facing sign, so a
            // flip mirrors the sprite without losing the squash. For example, -1.2 facing left
            // becomes 1.15 × -1 = -1.15.
            sprite.Scale.X = Calc.Approach((float)Math.Abs(sprite.Scale.X), 1, 0.05f * Engine.TimeMult) * (int)Facing;
            sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1, 0.05f * Engine.TimeMult);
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
            // This replaces any falling speed outright rather than adding to it.
            Speed.Y = -1.5f;
            Level.Particles.Emit(featherType, 6, Position + new Vector2(0, -6), Vector2.One * 6);
            Sounds.en_birdmanWingflap.Play(X);
        }

        protected override void OnCollideH(Platform platform)
        {
            // The turn is made only while Speed still points the same way as targetSpeed. Speed
            // reaches a new target gradually, so a second hit before it turns round does not flip
            // the target back.
            if (Math.Sign(Speed.X) == Math.Sign(targetSpeed.X))
            {
                targetSpeed.X *= -1;
                FlipFacing();
            }
            base.OnCollideH(platform);
        }

        protected override void OnCollideV(Platform platform)
        {
            // Idle never steers Speed.Y toward this value; its sign only decides whether
            // IdleUpdate flaps. A ceiling hit while rising turns it positive and stops the
            // flapping, and a floor hit turns it negative and starts flapping again.
            if (Math.Sign(Speed.Y) == Math.Sign(targetSpeed.Y))
            {
                targetSpeed.Y *= -1;
            }
            base.OnCollideV(platform);
        }

        public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
        {
            base.Die(killerIndex, arrow, explosion, shock);
            Sounds.en_birdmanDeath.Play(X);
            var col = darkWorld ? PlayerCorpse.EnemyCorpses.DarkBirdman : PlayerCorpse.EnemyCorpses.Birdman;
            PlayerCorpse corpse = new PlayerCorpse(col, Position + new Vector2(0, -8), Facing, killerIndex);
            // The corpse takes the first cause present, in the order arrow, explosion, shock; with
            // none, it reacts as if jumped on. An explosion pushes it along the wrap-aware
            // direction from the blast to this enemy.
            if (arrow)
                corpse.DieByArrow(arrow, 0);
            else if (explosion)
                corpse.DieByExplosion(explosion, Calc.SafeNormalize(WrapMath.Shortest(explosion.Position, Position)));
            else if (shock)
                corpse.Speed = Speed;
            else
                corpse.DieByJumpedOn();
            Level.Add(corpse);
            LightFade fade = Cache.Create<LightFade>();
            fade.Init(this, corpse);
            Level.Add(fade);
            Level.ParticlesBG.Emit(featherType, 20, Position, Vector2.One * 10);
            RemoveSelf();
        }

        public override void OnArrowSeeking(Arrow arrow)
        {
            // Distances are compared squared, so the arrow must be between 30 and 60 units away:
            // 900 < d < 3600. An arrow 40 away gives d = 1600 and starts an attack.
            if ((canArrowAttack || !attackCooldown) && State == ST_IDLE)
            {
                float d = WrapMath.WrapDistanceSquared(Position, arrow.Position);
                if (d < 60 * 60 && d > 30 * 30)
                {
                    target = arrow;
                    State = ST_ATTACK;
                }
            }
        }

        private int IdleUpdate()
        {
            Speed.X = Calc.Approach(Speed.X, targetSpeed.X, 0.1f * Engine.TimeMult);
            // Gravity of 0.06 per step, capped at a fall speed of 0.72.
            Speed.Y = Math.Min(Speed.Y + 0.06f * Engine.TimeMult, 0.72f);
            // With an upward target the enemy flaps again each time the 30-step cooldown set by
            // Flap runs out.
            if (flapCooldown)
                flapCooldown.Update();
            else
            {
                if (targetSpeed.Y < 0)
                    Flap();
            }
            // The attack cooldown only ticks here, so it stays frozen during an attack.
            if (attackCooldown)
                attackCooldown.Update();
            return ST_IDLE;
        }

        private IEnumerator IdleCoroutine()
        {
            while (true)
            {
                if (Calc.Chance(Calc.Random, 0.2f))
                    FlipFacing();
                // The horizontal target uses the facing just chosen, so a flip also reverses
                // drift. The vertical sign only picks between flapping and sinking.
                targetSpeed = new Vector2((int)Facing * 0.5f, Calc.Choose(Calc.Random, 1, -1));
                yield return 40;

                PlayerAttackCheck();
            }
        }

        private void PlayerAttackCheck()
        {
            // Skipped while the cooldown runs.
            if (attackCooldown)
                return;
            this.target = GetClosestPlayerWithSight(10000);
            if (target && VisionCone(Facing, 120, target.Position))
            {
                // The point 20 units toward the target must be free of solids, so the enemy does
                // not attack straight into an adjacent wall.
                if (!CollideCheck(GameTags.Solid, Position + Calc.SafeNormalize(WrapMath.Shortest(Position, target.Position), 20)))
                    State = ST_ATTACK;
            }
        }

        private void AttackEnter()
        {
            SetFacing(target.Position);
            canArrowAttack = false;
            // This 120-step cooldown starts counting down only after the return to idle.
            attackCooldown.Set(120);
        }

        private int AttackUpdate()
        {
            // Both axes are steered here, with no gravity, so the enemy hovers and the recoil set
            // by AttackCoroutine fades. At 0.1 per step, a speed of 3 reaches zero in 30 steps.
            Speed = Calc.Approach(Speed, targetSpeed, 0.1f * Engine.TimeMult);
            return ST_ATTACK;
        }

        private IEnumerator AttackCoroutine()
        {
            targetSpeed = Vector2.Zero;
            // An arrow gets a 4-step wind-up; a player gets 6 plus 4, giving more time to react.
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
            Level.Particles.Emit(featherType, 12, Position + new Vector2(0, -6), Vector2.One * 6);
            Sounds.en_birdmanTornado.Play(X);
            Level.Add(new Tornado(Position, target));
            // A negative length gives a speed of 3 pointing away from the target, as a recoil.
            Speed = Calc.SafeNormalize(WrapMath.Shortest(Position, target.Position), -3);
            yield return 60;
            State = ST_IDLE;
        }
    }
}
