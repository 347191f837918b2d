/*
 * A ghost created from a player's corpse and steered by that player's input, floating with a
 * slight wobble. Its state machine runs Spawn, drifting from the corpse while the halo fades in,
 * and then Normal, which is aim-driven flight that speeds up while one direction is held. Dodge is
 * a fast decaying dash that returns to Normal and starts a cooldown. Dead drops the halo as a
 * physics object and plays the death animation. Touching a player of another side hurts them and
 * counts a ghost kill, while same-team players are pushed apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class PlayerGhost : Enemy
    {
        private const float SPAWN_SPEED = 2f;
        private const float SPAWN_FRICTION = 0.05f;
        private const float MOVE_NORMAL = 1.6f;
        private const float MOVE_MAX = 2.6f;
        private const float MOVE_BOUNCE = 2.1f;
        private const float MOVE_INCREASE = 0.02f;
        private const float MOVE_ACCEL = 0.2f;
        private const float BOUNCE_SPEED = 3f;
        private const float DODGE_SPEED = 5.8f;
        private const float DODGE_FRICTION = 0.4f;
        /// <summary>
        /// State ids registered with DefineState in the constructor; the update methods return the
        /// id of the state to be in next.
        /// </summary>
        private const int ST_SPAWN = 0;
        private const int ST_NORMAL = 1;
        private const int ST_DODGE = 2;
        private const int ST_DEAD = 3;

        public int PlayerIndex { get; private set; }

        private Sprite<string> sprite;
        private InputState input;
        private SineWave sine;
        /// <summary>
        /// Aim direction seen on the previous Normal update, null when none was held; compared to
        /// detect a held direction.
        /// </summary>
        private float? lastDir;
        /// <summary>
        /// Current top speed in Normal, ranging from 1.6 up to 2.6.
        /// </summary>
        private float moveMax;
        private Counter dodgeCooldown;
        private Image halo;
        private SineWave alphaSine;
        /// <summary>
        /// Base team or character colour, rescaled each Render by alphaSine.
        /// </summary>
        private Color blendColor;

        public PlayerGhost(PlayerCorpse corpse)
            : base(corpse.Position + new Vector2(0f, 4f), corpse.Facing, 4, 1, 0)
        {
            this.PlayerIndex = corpse.PlayerIndex;
            // A still corpse sends the ghost straight up at speed 2; otherwise the corpse's
            // velocity, passed through SafeNormalize with -2, sets the launch.
            if (corpse.Speed == Vector2.Zero)
                this.Speed = new Vector2(0f, -2f);
            else
                this.Speed = Calc.SafeNormalize(corpse.Speed, -2f);
            // Body and target boxes are centred squares of 8 and 12 pixels.
            this.Collider = new WrapHitbox(8f, 8f, -4f, -4f);
            this.TargetCollider = new WrapHitbox(12f, 12f, -6f, -6f);
            this.Tag(GameTags.LightSource, GameTags.PlayerGhost);
            // Harmless and untargetable while spawning; SpawnLeave turns both back on.
            this.Seek = this.Collidable = false;
            this.Add((Component)(this.sine = new SineWave(60)));
            this.moveMax = 1.6f;
            this.dodgeCooldown = new Counter();
            this.sprite = TFGame.SpriteData.GetSpriteString("PlayerGhost");
            // The end of the death animation removes the ghost; the end of any other non-looping
            // animation, such as spawn or happy, returns it to normal.
            this.sprite.OnAnimationComplete = (Action<Sprite<string>>)(s =>
            {
                if (s.CurrentAnimID == "death")
                {
                    this.RemoveSelf();
                    return;
                }
                if (!(s.CurrentAnimID != "normal"))
                    return;
                s.Play("normal", false);
            });
            this.sprite.Play("spawn", false);
            this.Add((Component)this.sprite);
            this.halo = new Image(TFGame.Atlas["enemies/ghost/halo"], new Rectangle?());
            this.halo.CenterOrigin();
            this.halo.Color = Color.Transparent;
            this.halo.Position = new Vector2(0f, -9f);
            this.Add((Component)this.halo);
            this.alphaSine = new SineWave(120);
            this.Add((Component)this.alphaSine);
            this.DefineState(0, "Spawn");
            this.DefineState(1, "Normal");
            this.DefineState(2, "Dodge");
            this.DefineState(3, "Dead");
        }

        protected override void OnSquish()
        {
            // Being crushed kills the ghost with no killer index.
            this.Die(-1, (Arrow)null, (Explosion)null);
        }

        public override void Added()
        {
            base.Added();
            // Allegiance is set here because it reads the level's session settings.
            this.Allegiance = this.Level.Session.MatchSettings.GetPlayerAllegiance(this.PlayerIndex);
            // A neutral ghost takes its character's light colour; a team ghost takes its team
            // colour.
            if (this.Allegiance == Allegiance.Neutral)
                this.sprite.Color = this.blendColor = Player.LightColors[TFGame.Characters[this.PlayerIndex]];
            else
                this.sprite.Color = this.blendColor = Player.TeamColors[(int)this.Allegiance];
        }

        public override void Update()
        {
            // Input is fetched before base.Update so state code run during this frame reads the
            // current state.
            this.input = TFGame.PlayerInputs[this.PlayerIndex].GetState();
            base.Update();
            if (this.Collidable)
            {
                // Each overlapping enemy and the ghost are pushed directly apart at speed 2.
                foreach (Enemy entity in this.Level[GameTags.Enemy])
                {
                    if (this.CollideCheck((Entity)entity))
                    {
                        Vector2 vector2 = Calc.SafeNormalize(entity.Position - this.Position);
                        this.Speed = -vector2 * 2f;
                        entity.Speed = vector2 * 2f;
                    }
                }
                foreach (LevelEntity entity in this.Level[GameTags.PlayerGhostCollider])
                {
                    if (this.CollideCheck((Entity)entity))
                    {
                        entity.OnPlayerGhostCollide(this);
                        // Stops as soon as a handler has turned off the ghost's collision, so
                        // later entities don't react to it.
                        if (!this.Collidable)
                            break;
                    }
                }
            }
            // Squash and stretch relax toward 1 by 0.02 per frame; X is read as absolute because
            // Render re-applies Facing as its sign.
            this.sprite.Scale.X = Calc.Approach(Math.Abs(this.sprite.Scale.X), 1f, 0.02f * Engine.TimeMult);
            this.sprite.Scale.Y = Calc.Approach(this.sprite.Scale.Y, 1f, 0.02f * Engine.TimeMult);
        }

        public override void Render()
        {
            // With the sine between -1 and 1, opacity pulses between 0.6 and 1 of the base colour.
            this.sprite.Color = this.blendColor * (0.8f + this.alphaSine.Value * 0.2f);
            this.sprite.Scale.X = Math.Abs(this.sprite.Scale.X) * (int)this.Facing;
            base.Render();
        }

        protected override void OnCollideH(Solid solid)
        {
            // Squash grows with impact speed: at 2.6 it is 0.3, giving scale 0.7 by 1.3 on a wall
            // hit.
            float num = Math.Abs(this.Speed.X) / 2.6f * 0.3f;
            if ((double)Math.Abs(this.Speed.X) >= 0.5)
            {
                this.sprite.Scale.X = 1f - num;
                this.sprite.Scale.Y = 1f + num;
            }
            // Above 2.1 the ghost rebounds at 60% of its speed; otherwise it just stops on that
            // axis.
            if ((double)Math.Abs(this.Speed.X) > 2.10000002384186)
                this.Speed.X *= -0.6f;
            else
                this.Speed.X = 0f;
        }

        protected override void OnCollideV(Solid solid)
        {
            // Same squash and rebound rule as OnCollideH, with the axes swapped.
            float num = Math.Abs(this.Speed.Y) / 2.6f * 0.3f;
            if ((double)Math.Abs(this.Speed.Y) >= 0.5)
            {
                this.sprite.Scale.X = 1f + num;
                this.sprite.Scale.Y = 1f - num;
            }
            if ((double)Math.Abs(this.Speed.Y) > 2.10000002384186)
                this.Speed.Y *= -0.6f;
            else
                this.Speed.Y = 0f;
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            // Under no friendly fire, arrows from the ghost's own player, or from its team when it
            // has one, are ignored by returning false.
            if ((bool)this.Level.Session.MatchSettings.Variants.NoFriendlyFire && (this.Allegiance != Allegiance.Neutral && arrow.Allegiance == this.Allegiance || (int)arrow.PlayerIndex == this.PlayerIndex))
                return false;
            return base.OnArrowHit(arrow);
        }

        protected override void OnPlayerBounce(Player player)
        {
            // A teammate stomping the ghost pushes it down at 3 with a flat squash, instead of the
            // usual enemy bounce.
            if (this.Allegiance != Allegiance.Neutral && player.Allegiance == this.Allegiance)
            {
                this.Speed.Y = 3f;
                this.sprite.Scale.X = 1.5f;
                this.sprite.Scale.Y = 0.5f;
            }
            else
                base.OnPlayerBounce(player);
        }

        protected override void OnPlayerTouch(Player player)
        {
            // Neutral players are always hurt, even by a neutral ghost; only a shared non-neutral
            // team is spared.
            if (player.Allegiance == Allegiance.Neutral || player.Allegiance != this.Allegiance)
            {
                player.Hurt(DeathCause.Enemy, this.Position, this.PlayerIndex, (SFX)null);
                ++this.Level.Session.MatchStats[this.PlayerIndex].GhostKills;
                this.sprite.Play("happy", false);
                Sounds.en_varGhostKill.Play(this.X, 1f);
            }
            else
                player.Speed = Calc.SafeNormalize(player.Position - this.Position, 3.2f);
            // In both cases the ghost recoils from the player at speed 3.
            this.Speed = Calc.SafeNormalize(this.Position - player.Position, 3f);
        }

        public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
        {
            base.Die(killerIndex, arrow, explosion);
            // Tags are cleared so the dead ghost drops out of tag lookups such as the enemy list,
            // then the Dead state runs.
            this.UntagAll();
            this.State = 3;
        }

        private void SpawnLeave()
        {
            // Spawn protection ends when the ghost leaves Spawn.
            this.Seek = this.Collidable = true;
        }

        private int SpawnUpdate()
        {
            // Spawn drift slows by 0.05 per frame; from speed 2 the ghost comes to rest after
            // about 40 frames.
            this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 0.05f * Engine.TimeMult);
            return 0;
        }

        private IEnumerator SpawnCoroutine()
        {
            Sounds.en_varGhostSpawn.Play(this.X, 1f);
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, (Ease.Easer)null, 30, true);
            tween.OnUpdate = (Action<Tween>)(t =>
            {
                this.halo.Color = Color.White * t.Eased;
            });
            this.Add((Component)tween);
            // The halo fades in over the 30-unit tween that runs alongside this wait, then Normal
            // begins.
            yield return (object)30;
            this.State = 1;
        }

        private int NormalUpdate()
        {
            float? nullable1 = PlayerInput.GetAimDirection(this.input.AimAxis, true);
            // Top speed grows by 0.02 per frame only while the same direction is held and squared
            // speed is within 1 of moveMax squared; any other case resets it to 1.6. Holding
            // steady, it takes 50 frames to go from 1.6 to 2.6.
            if (nullable1.HasValue && nullable1 == this.lastDir && this.Speed.LengthSquared() >= this.moveMax * this.moveMax - 1f)
                this.moveMax = Math.Min(this.moveMax + 0.02f * Engine.TimeMult, 2.6f);
            else
                this.moveMax = 1.6f;
            this.lastDir = nullable1;
            this.SetFacing(this.input.AimAxis.X);
            Vector2 zero = Vector2.Zero;
            if (nullable1.HasValue)
                zero = Calc.AngleToVector(nullable1.Value, this.moveMax);
            // Velocity eases toward the aimed target, or toward zero with no aim, by 0.2 per
            // frame.
            this.Speed = Calc.Approach(this.Speed, zero, 0.2f * Engine.TimeMult);
            // The cooldown ticks only in Normal, so no dash is possible until 30 updates after the
            // previous dash ends.
            if ((bool)this.dodgeCooldown)
            {
                this.dodgeCooldown.Update();
            }
            else
            {
                if (this.input.DodgePressed)
                {
                    // With no aim the dash goes straight along Facing.
                    if (zero == Vector2.Zero)
                        zero = Vector2.UnitX * (float)this.Facing;
                    this.Speed = Calc.SafeNormalize(zero, 5.8f);
                    this.SetFacing(this.Speed.X);
                    return 2;
                }
            }
            // A small sine-driven offset of at most 0.2 per axis is applied each Normal frame to
            // make the ghost float.
            this.Move(new Vector2(this.sine.Value * 0.2f, this.sine.ValueOverTwo * 0.2f), (Platform)null, (Action)null);
            return 1;
        }

        private ParticleType DashParticleType
        {
            get
            {
                if (this.Allegiance != Allegiance.Neutral)
                    return Particles.TeamDash[(int)this.Allegiance];
                return Particles.Dash[TFGame.Characters[this.PlayerIndex]];
            }
        }

        private void DodgeEnter()
        {
            Sounds.en_varGhostDash.Play(this.X, 1f);
            this.sprite.Play("dodge", false);
            // Mostly vertical dashes stretch the sprite tall; horizontal ones stretch it wide.
            if ((double)Math.Abs(this.Speed.X) < 0.5)
            {
                this.sprite.Scale = new Vector2(0.6f, 1.4f);
            }
            else
            {
                this.sprite.Scale = new Vector2(1.4f, 0.6f);
            }
        }

        private void DodgeLeave()
        {
            // The cooldown starts when the dash ends, not when it begins.
            this.dodgeCooldown.Set(30);
        }

        private int DodgeUpdate()
        {
            // Dash particles use the team colour on a team, otherwise the character's colour.
            this.Level.Particles.Emit(this.DashParticleType, 2, this.Position, Vector2.One * 5f);
            // The 5.8 dash speed decays by 0.4 per frame until the coroutine returns to Normal
            // after 10.
            this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 0.4f * Engine.TimeMult);
            return 2;
        }

        private IEnumerator DodgeCoroutine()
        {
            yield return (object)10;
            this.State = 1;
        }

        private void DeadEnter()
        {
            this.halo.Color = Color.Transparent;
            // The drawn halo is hidden and replaced by a falling physics copy at its world
            // position.
            this.Level.Add<HeavyPhysicsObject>(new HeavyPhysicsObject(this.Position + this.halo.Position, TFGame.Atlas["enemies/ghost/halo"], Sounds.sfx_endropHalo));
            Sounds.en_varGhostDie.Play(this.X, 1f);
            this.sprite.Play("death", false);
            if (this.Speed == Vector2.Zero)
                return;
            // Any remaining motion is normalized, keeping its direction, and DeadUpdate then
            // decays it.
            this.Speed = Calc.SafeNormalize(this.Speed);
        }

        private int DeadUpdate()
        {
            this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 0.2f * Engine.TimeMult);
            return 3;
        }

        private IEnumerator DeadCoroutine()
        {
            // The ghost is removed after this wait or when the death animation completes,
            // whichever happens first.
            yield return (object)30;
            this.RemoveSelf();
        }
    }
}
