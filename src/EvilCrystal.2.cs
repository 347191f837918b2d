/*
 * Flying crystal enemy that drifts along a looping list of waypoints. Once its cooldown runs out
 * and it sees a player, it stops, spins and fires at them, then goes back to patrolling. Its
 * behaviour is split into three numbered states, Idle, Shoot and Dead, each with an update that
 * eases Speed and a coroutine that handles timing and switches State. The color chosen at
 * construction fixes the sprite, light color, bounty, sounds and the projectile pattern both when
 * attacking and when dying. On death it fires a last volley, then replaces itself with a debris
 * object.
 */
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using TowerFall;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class EvilCrystal : Enemy
    {
        /// <summary>
        /// State numbers match the DefineState calls in the constructor and the values that the
        /// update methods return and that code assigns to State.
        /// </summary>
        private const int ST_IDLE = 0;
        private const int ST_SHOOT = 1;
        private const int ST_DEAD = 2;
        public enum CrystalColors
        {
            Red,
            Blue,
            Green
        }
        private EvilCrystal.CrystalColors crystalColor;
        private Sprite<string> sprite;
        /// <summary>
        /// Patrol waypoints are visited in order and wrap back to the first; nextNode indexes the
        /// current one.
        /// </summary>
        private Vector2[] nodes;
        private Vector2 targetSpeed;
        private int nextNode;
        private Player target;
        /// <summary>
        /// Shot cooldown starts at 30 and is set to 60 each time Shoot is entered; while idle, the
        /// crystal only looks for a target once it has run out.
        /// </summary>
        private Counter canShootCounter;
        /// <summary>
        /// Each Update eases the sprite scale toward this value, so sudden Scale changes relax back
        /// to it.
        /// </summary>
        private Vector2 targetScale;
        /// <summary>
        /// Holds the direction opposite the crystal's motion at death and aims the green crystal's
        /// death bolt.
        /// </summary>
        private float killAngle;
        /// <summary>
        /// Holds the player position last seen along an open path; Shoot aims here when the current
        /// path to the target is blocked.
        /// </summary>
        private Vector2 spottedAt;
        /// <summary>
        /// Red earns 500 and Blue or Green 600; any other value falls through to 500.
        /// </summary>
        private static int GetBounty(EvilCrystal.CrystalColors color)
        {
            if (color != EvilCrystal.CrystalColors.Blue && color != EvilCrystal.CrystalColors.Green)
            {
                return 500;
            }
            return 600;
        }
        public EvilCrystal(Vector2 position, Facing facing, EvilCrystal.CrystalColors color, Vector2[] nodes) : base(position, facing, 3, 1, EvilCrystal.GetBounty(color), new ArrowTypes[0])
        {
            this.crystalColor = color;
            this.nodes = nodes;
            // A 12x16 box centered on Position, shrunk to 10x10 on death.
            this.Collider = new WrapHitbox(12f, 16f, -6f, -8f);
            base.Tag(GameTags.LightSource);
            switch (color)
            {
            case EvilCrystal.CrystalColors.Red:
                this.sprite = TFGame.SpriteData.GetSpriteString("Crystal");
                this.LightColor = Calc.Invert(Color.Red);
                break;
            case EvilCrystal.CrystalColors.Blue:
                this.sprite = TFGame.SpriteData.GetSpriteString("BlueCrystal");
                this.LightColor = Calc.Invert(Calc.HexToColor("00C4C7"));
                break;
            case EvilCrystal.CrystalColors.Green:
                this.sprite = TFGame.SpriteData.GetSpriteString("GreenCrystal");
                this.LightColor = Calc.Invert(Calc.HexToColor("7AFF99"));
                break;
            }
            this.sprite.Play("idle", false);
            base.Add(this.sprite);
            this.BouncesOnPlayer = false;
            this.canShootCounter = new Counter(30);
            this.LaserBounceStart = 7;
            this.targetScale = Vector2.One;
            base.DefineState(0, "Idle");
            base.DefineState(1, "Shoot");
            base.DefineState(2, "Dead");
        }
        public override bool OnArrowHit(Arrow arrow)
        {
            // After base handling, the arrow is put into fall mode and the hit is reported with
            // true.
            base.OnArrowHit(arrow);
            arrow.EnterFallMode(true, false, true);
            return true;
        }
        public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
        {
            base.Die(killerIndex, arrow, explosion);
            // UntagAll removes the LightSource tag along with any others, and State 2 is the Dead
            // state.
            base.UntagAll();
            base.State = 2;
        }
        public override void Update()
        {
            // Scale moves 0.05 per tick toward targetScale. For example, the 1.5 pop before a
            // second shot takes 14 ticks to settle back to 0.8.
            this.sprite.Scale.X = Calc.Approach(this.sprite.Scale.X, this.targetScale.X, 0.05f * Engine.TimeMult);
            this.sprite.Scale.Y = Calc.Approach(this.sprite.Scale.Y, this.targetScale.Y, 0.05f * Engine.TimeMult);
            base.Update();
        }
        public override void DoWrapRender()
        {
            if (this.Alive)
            {
                this.sprite.DrawOutline(1);
            }
            base.DoWrapRender();
        }
        private int IdleUpdate()
        {
            this.sprite.Play("idle", false);
            // Eases toward the heading that IdleCoroutine sets, changing by 0.04 per tick, so
            // turns at waypoints are gradual.
            this.Speed = Calc.Approach(this.Speed, this.targetSpeed, 0.04f * Engine.TimeMult);
            // Counter converts to bool. It is only ticked while that value is true, and
            // IdleCoroutine looks for a target only once it reads false.
            if (this.canShootCounter)
            {
                this.canShootCounter.Update();
            }
            return 0;
        }
        private IEnumerator IdleCoroutine()
        {
            while (true)
            {
                // Skips each waypoint within 10 units (100 is the squared distance) and wraps the
                // index with modulo so the route loops.
                while (Vector2.DistanceSquared(this.Position, this.nodes[this.nextNode]) < 100f)
                {
                    this.nextNode++;
                    this.nextNode %= this.nodes.Length;
                }
                this.targetSpeed = this.nodes[this.nextNode] - this.Position;
                // Sets the heading toward the waypoint at 0.5 units per tick.
                this.targetSpeed = Calc.SafeNormalize(this.targetSpeed, 0.5f);
                if (!this.canShootCounter)
                {
                    // A seen player is recorded in spottedAt so the first shot has a fallback aim.
                    // The state then switches to Shoot and this coroutine ends.
                    this.target = base.GetClosestPlayerWithSight(10000f);
                    if (this.target != null)
                    {
                        this.spottedAt = this.target.Position;
                        base.State = 1;
                        break;
                    }
                }
                // Re-plans every 10 frames rather than every tick.
                yield return 10;
            }
            yield break;
        }
        private void ShootEnter()
        {
            // Starts a 60-tick cooldown, counted down only while idle, before the next attack.
            this.canShootCounter.Set(60);
        }
        private void ShootLeave()
        {
            // Restores full scale even if Shoot is left before its coroutine does so, for example
            // when Die switches to state 2.
            this.targetScale = Vector2.One;
        }
        private int ShootUpdate()
        {
            // Brakes to a stop while charging and also absorbs the recoil that Shoot applies.
            this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 0.05f * Engine.TimeMult);
            return 1;
        }
        private IEnumerator ShootCoroutine()
        {
            this.targetScale = Vector2.One * 0.8f;
            this.sprite.Play("shoot", true);
            // Picks a random spin direction; the tween turns the sprite one full circle (2π) over
            // 30 frames, matching the 30-frame wait before firing.
            int dir = Calc.Choose<int>(Calc.Random, new int[]
            {
                1,
                -1
            });
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 30, true);
            tween.OnUpdate = delegate(Tween t)
            {
                this.sprite.Rotation = 6.28318548f * t.Eased * (float)dir;
            };
            base.Add(tween);
            if (this.crystalColor == EvilCrystal.CrystalColors.Green)
            {
                Sounds.en_greenCrystalCharge.Play(this.X, 1f);
            }
            else
            {
                Sounds.en_crystalCharge.Play(this.X, 1f);
            }
            yield return 30;
            this.Shoot(this.target, false);
            // Only Red and Blue fire a follow-up, and only if the target is still in sight; the
            // sprite pops to 1.5 scale and eases back.
            if (this.crystalColor != EvilCrystal.CrystalColors.Green && base.CanSeePlayer(this.target))
            {
                yield return 2;
                this.sprite.Scale = Vector2.One * 1.5f;
                this.sprite.Play("shoot", true);
                // Pauses 5 frames two times in three, otherwise 10.
                yield return Calc.Choose<int>(Calc.Random, new int[]
                {
                    5,
                    5,
                    10
                });
                this.Shoot(this.target, true);
            }
            this.targetScale = Vector2.One;
            // Waits 30 frames to recover before returning to Idle, where the 60-tick cooldown is
            // counted down.
            yield return 30;
            this.State = 0;
            yield break;
        }
        private void Shoot(Player target, bool second)
        {
            // If an open wrapped path to the target exists, its vector becomes the aim and the
            // sighting is refreshed. Otherwise the shot aims at the last sighting along the
            // shortest wrapped offset.
            if (WrapMath.ShortestOpen(base.Level, this.Position, target.Position, out this.Speed))
            {
                this.spottedAt = target.Position;
            }
            else
            {
                this.Speed = WrapMath.Shortest(this.Position, this.spottedAt);
            }
            // The angle is taken before Speed is rescaled to length -1, which pushes the crystal
            // one unit per tick away from its aim as recoil.
            float direction = Calc.Angle(this.Speed);
            this.Speed = Calc.SafeNormalize(this.Speed, -1f);
            switch (this.crystalColor)
            {
            case EvilCrystal.CrystalColors.Red:
                Sounds.en_crystalFire.Play(this.X, 1f);
                base.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, this, this.Position, direction, default(int?), default(int?)));
                return;
            case EvilCrystal.CrystalColors.Blue:
                Sounds.en_crystalFire.Play(this.X, 1f);
                if (!second)
                {
                    base.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, this, this.Position, direction, default(int?), default(int?)));
                    return;
                }
                // Blue's second shot splits into two lasers 10 degrees (0.1745 rad) either side of
                // the aim, while Red simply repeats its single laser.
                base.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, this, this.Position, direction + 0.174532935f, default(int?), default(int?)));
                base.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, this, this.Position, direction - 0.174532935f, default(int?), default(int?)));
                return;
            case EvilCrystal.CrystalColors.Green:
                Sounds.en_greenCrystalFire.Play(this.X, 1f);
                base.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Bolt, this, this.Position, direction, default(int?), default(int?)));
                return;
            default:
                return;
            }
        }
        private void DeadEnter()
        {
            // Points opposite the current motion.
            this.killAngle = Calc.Angle(-this.Speed);
            this.Collider.Width = (this.Collider.Height = 10f);
            this.Collider.Position = Vector2.One * -5f;
            // Wiggles the sprite by up to 50 degrees (0.8727 rad) over 40 frames.
            Wiggler wiggler = Wiggler.Create(40, 4f, null, delegate(float v)
            {
                this.sprite.Rotation = 0.8726646f * v;
            }, true, true);
            this.Add(wiggler);
            if (this.crystalColor == EvilCrystal.CrystalColors.Green)
            {
                Sounds.en_greenCrystalDeath.Play(this.X, 1f);
                return;
            }
            Sounds.en_crystalDeath.Play(this.X, 1f);
        }
        private int DeadUpdate()
        {
            // Brakes much harder than in the other states.
            this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 0.2f * Engine.TimeMult);
            return 2;
        }
        private IEnumerator DeadCoroutine()
        {
            this.sprite.Play("die", false);
            if (this.crystalColor == EvilCrystal.CrystalColors.Green)
            {
                yield return 10;
                // Tries the kill direction, then its reverse (plus π), and fires one bolt in the
                // first direction whose point 10 units out is not solid. If both are blocked,
                // nothing fires.
                for (int i = 0; i < 2; i++)
                {
                    float angle = this.killAngle + 3.14159274f * (float)i;
                    if (!this.CollideCheck(GameTags.Solid, this.Position + Calc.AngleToVector(angle, 10f)))
                    {
                        Sounds.en_crystalFire.Play(this.X, 1f);
                        // Death shots pass -1 and the killer's index, where the live attack passes
                        // null for both.
                        Arrow arrow = Arrow.Create(ArrowTypes.Bolt, this, this.Position, angle, new int?(-1), new int?(this.KillerIndex));
                        base.Level.Add<Arrow>(arrow);
                        break;
                    }
                }
                yield return 30;
            }
            else
            {
                yield return 20;
                for (int i = 0; i < 4; i++)
                {
                    // Angles of -45, -135, -225 and -315 degrees give the four diagonals, fired 3
                    // frames apart; each is skipped if something solid lies 10 units out.
                    float lerp = -0.7853982f + -1.57079637f * (float)i;
                    if (!this.CollideCheck(GameTags.Solid, this.Position + Calc.AngleToVector(lerp, 10f)))
                    {
                        Sounds.en_crystalFire.Play(this.X, 1f);
                        Arrow arrow = Arrow.Create(ArrowTypes.Laser, this, this.Position, lerp, new int?(-1), new int?(this.KillerIndex));
                        base.Level.Add<Arrow>(arrow);
                    }
                    yield return 3;
                }
                yield return 20;
            }
            // Leaves a 20x20 debris piece cut from the crystal texture at rest, then removes the
            // enemy.
            HeavyPhysicsObject heavyPhysicsObject = new HeavyPhysicsObject(this.Position, TFGame.Atlas["enemies/crystal/crystal"], new Rectangle(100, 0, 20, 20), Sounds.en_crystalFall);
            heavyPhysicsObject.Speed = Vector2.Zero;
            base.Level.Add<HeavyPhysicsObject>(heavyPhysicsObject);
            base.RemoveSelf();
            yield break;
        }
    }
}
