/*
 * A boss enemy driven by a state machine. It stands until the round starts, then rises to a point
 * 75 pixels above its spawn. While hovering it moves toward a spot ahead of the nearest player in
 * sight; when a shot is ready and it is within 20 pixels of that spot, it aims, fires a lightning
 * beam it drags sideways, rests, and hovers again. Explosions and orbs hurt and stun it outside
 * the stunned, rising and phasing states, and an arrow hit makes it phase. A scheduler re-enables
 * shooting 130 frames after spawn and after each shot. Dying toggles the AppearPlatforms found on
 * layer 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class Sorcerer : Enemy
    {
        private const int MAX_HEALTH = 3;
        private const int PHASE_TIME = 40;

        private enum States
        {
            Standing,
            Rising,
            Hovering,
            Aiming,
            Shooting,
            Resting,
            Stunned,
            Phasing
        }

        private static readonly Color GlowColor = Calc.HexToColor("FF0303");

        private StateMachine<States> state;
        private SineSprite<int> sprite;
        private Scheduler scheduler;
        /// <summary>
        /// Set by the scheduler 130 frames after construction and 130 frames after each shot ends.
        /// It is cleared when a shot starts and again when it ends.
        /// </summary>
        private bool canShoot;
        private LightningBeam beam;
        /// <summary>
        /// The downward speed after a hit starts at 3 and drops by 0.15 per frame, so the fall
        /// lasts 20 frames.
        /// </summary>
        private float stunSpeed;
        /// <summary>
        /// The sprite's amplitude eases toward this value by 0.05 per frame. It is 1 before the
        /// round starts and 0 after.
        /// </summary>
        private float targetSpriteSine;
        /// <summary>
        /// Starts 75 pixels above the spawn point. UpdateTarget later replaces X with a predicted
        /// player position and keeps the current Y.
        /// </summary>
        private Vector2 hoverTarget;
        private int shootingDirection;
        private Player target;

        private SineWave sine;
        /// <summary>
        /// Rises from 0 to 1 in 10 frames once the boss leaves Standing, so the vertical bob fades
        /// in instead of jumping.
        /// </summary>
        private float sineMult;

        private int health = MAX_HEALTH;
        /// <summary>
        /// Counts the frames spent in Phasing, and sets how far apart the two copies drawn by
        /// Render are.
        /// </summary>
        private int phaseCounter;

        public Sorcerer(Vector2 position)
            : base(position)
        {
            base.Tag(Tags.BossOrb);
            // A 16 by 20 hitbox, centred on the position.
            base.Collider = new Hitbox(16f, 20f, -8f, -10f);
            this.Seek = false;
            sine = new SineWave(160);
            base.Add(sine);

            // scheduler
            this.scheduler = new Scheduler();
            base.Add(this.scheduler);

            // lightning beam
            this.beam = new LightningBeam(this.Position);

            // sprite
            this.sprite = new SineSprite<int>(Game.Atlas["bosses/sorcerer"], 23, 26, 0);
            this.sprite.Origin = new Vector2(11f, 16f);
            // Animation 0 is used while aiming and animation 1 while shooting. The other states
            // show a fixed frame through CurrentFrame.
            this.sprite.Add(0, 0.1f, 2, 3);
            this.sprite.Add(1, 0.05f, 4, 5);
            this.sprite.Amplitude = 3f;
            base.Add(this.sprite);
            this.targetSpriteSine = 1f;

            // state machine
            this.state = new StateMachine<States>(States.Standing);
            this.state.SetCallbacks(States.Standing, StandingUpdate, null, null);
            this.state.SetCallbacks(States.Rising, RisingUpdate, EnterRising, null);
            this.state.SetCallbacks(States.Hovering, HoveringUpdate, null, null);
            this.state.SetCallbacks(States.Aiming, AimingUpdate, AimingStart, null);
            this.state.SetCallbacks(States.Shooting, ShootingUpdate, ShootingStart, ShootingEnd);
            this.state.SetCallbacks(States.Resting, null, RestingStart, null);
            this.state.SetCallbacks(States.Stunned, StunnedUpdate, StunnedStart, StunnedEnd);
            this.state.SetCallbacks(States.Phasing, PhasingUpdate, PhasingStart, PhasingEnd);
            base.Add(this.state);

            // The first rise target is computed from the spawn position, so EnterRising lifts the
            // boss 75 pixels straight up.
            this.hoverTarget = new Vector2(X, Y - 75);
            scheduler.ScheduleAction(EnableShoot, 130);
        }

        public Sorcerer(XmlElement xml)
            : this(Calc.Position(xml))
        {
        }

        public override void OnRoundStart()
        {
            this.targetSpriteSine = 0f;
            // The boss waits 30 frames after the round starts before it rises.
            state.DelayedStateChange(States.Rising, 30);
        }

        public override void Update()
        {
            base.Update();
            if (state != States.Standing)
                sineMult = Calc.Approach(sineMult, 1, 0.1f);
            // The bob reaches up to 5 pixels, scaled by sineMult.
            sprite.Y = sine.Value * 5 * sineMult;
            sprite.Amplitude = Calc.Approach(sprite.Amplitude, targetSpriteSine, 0.05f);
        }

        public override void Render()
        {
            if (state != States.Phasing)
            {
                base.Render();
                return;
            }

            // While phasing, the sprite is drawn twice, shifted di pixels to each side. di grows
            // by 2 per frame to 10 at counter 5. From counter 6 it is (1 - (counter - 5) / 35) ×
            // 10, which is about 9.7 at 6 and 0 at 40, when Phasing ends.
            float di = 0;
            if (phaseCounter < 6)
                di = phaseCounter * 2;
            else
                di = (1 - ((phaseCounter - 5) / (float)35)) * 10;
            // The shifts of -di, +2di and -di cancel out, so the sprite's stored X is unchanged
            // after rendering.
            sprite.X -= di;
            base.Render();
            sprite.X += di * 2;
            base.Render();
            sprite.X -= di;
        }

        private States StandingUpdate()
        {
            sprite.CurrentFrame = 0;
            return States.Standing;
        }

        private void EnterRising()
        {
            Vector2 start = Position;
            // The rise always takes 60 frames from wherever the boss is, including after a stun,
            // and then switches to Hovering.
            Tween tween = new Tween(Tween.TweenMode.Oneshot, Ease.CubeInOut, 60, true);
            tween.OnUpdate = delegate(Tween t)
            {
                Position = Vector2.Lerp(start, this.hoverTarget, t.Eased);
            };
            tween.OnComplete = delegate(Tween t)
            {
                this.state.State = States.Hovering;
            };
            base.Add(tween);
        }

        private States RisingUpdate()
        {
            this.sprite.CurrentFrame = 1;
            return States.Rising;
        }

        private States HoveringUpdate()
        {
            this.sprite.CurrentFrame = 1;
            this.UpdateTarget();
            // The speed is 8% of the horizontal gap, capped at 2.8. For example, a 20-pixel gap
            // gives 1.6 and a 50-pixel gap gives 2.8.
            this.MoveTowardsWrap(this.hoverTarget, Math.Min(System.Math.Abs((this.hoverTarget.X - base.X)*0.08f), 2.8f));
            // Aiming needs a player in sight, a shot that is ready, and the boss within 20 pixels
            // horizontally of the predicted spot.
            if (this.target != null && this.canShoot && System.Math.Abs(hoverTarget.X - X) <= 20f)
            {
                return States.Aiming;
            }
            return States.Hovering;
        }

        private States AimingUpdate()
        {
            this.sprite.Play(0, false);
            this.UpdateTarget();
            // While aiming, the boss tracks more slowly: 5% of the gap, capped at 1 pixel per
            // frame.
            this.MoveTowardsWrap(this.hoverTarget, Math.Min(System.Math.Abs((this.hoverTarget.X - base.X) * 0.05f), 1f));
            return States.Aiming;
        }

        private void AimingStart()
        {
            // Aiming always lasts 50 frames before the shot, unless a hit or an arrow interrupts
            // it first.
            this.state.DelayedStateChange(States.Shooting, 50);
        }

        private States ShootingUpdate()
        {
            this.sprite.Play(1, false);
            // The boss drifts 0.6 pixels per frame in the firing direction, and the beam is kept
            // on its position.
            this.MoveH(this.shootingDirection * 0.6f);
            this.beam.Position = this.Position;
            return States.Shooting;
        }

        private void ShootingStart()
        {
            this.canShoot = false;
            // A shot lasts 120 frames. Resting then adds 30 more frames before hovering starts
            // again.
            this.state.DelayedStateChange(States.Resting, 120);
            this.UpdateTarget();
            // The boss fires toward the predicted target's side. If the target is at the same X,
            // the direction is picked at random.
            this.shootingDirection = WrapMath.SignX(base.X, this.hoverTarget.X);
            if (this.shootingDirection == 0)
                this.shootingDirection = Calc.Random.Choose(-1, 1);
            this.beam.Position = this.Position;
            this.Level.Add(this.beam);
            LightColor = GlowColor;
        }

        private void ShootingEnd()
        {
            // This runs on any exit from Shooting, including a stun or a phase, so the 130-frame
            // cooldown restarts each time.
            this.canShoot = false;
            scheduler.ScheduleAction(EnableShoot, 130);
            this.Level.Remove(this.beam);
            LightColor = Color.Black;
        }

        private void RestingStart()
        {
            this.state.DelayedStateChange(States.Hovering, 30);
        }

        private States StunnedUpdate()
        {
            sprite.CurrentFrame = 6;
            if (this.stunSpeed > 0f)
            {
                this.MoveV(this.stunSpeed, null);
                // Starting at 3 and dropping by 0.15 each frame, the speed reaches 0 after 20
                // frames, and the boss stops sinking.
                this.stunSpeed = Calc.Approach(this.stunSpeed, 0f, 0.15f);
            }
            return States.Stunned;
        }

        private void StunnedStart()
        {
            this.state.DelayedStateChange(States.Rising, 60);
            // The amplitude jumps to 5 and then eases back toward targetSpriteSine.
            this.sprite.Amplitude = 5f;
            Flash(60);
            this.Level.ScreenShake(20);
            this.stunSpeed = 3f;
        }

        private void StunnedEnd()
        {
            // Death is checked only when the 60-frame stun ends. With MAX_HEALTH 3, the third hit
            // kills the boss after its stun.
            if (this.health == 0)
                Die();
        }

        private States PhasingUpdate()
        {
            sprite.CurrentFrame = 1;
            phaseCounter++;
            return States.Phasing;
        }

        private void PhasingStart()
        {
            phaseCounter = 0;
            sprite.Color = Color.White * 0.5f;
            // Phasing lasts 40 frames, then the boss returns to Hovering.
            state.DelayedStateChange(States.Hovering, 40);
        }

        private void PhasingEnd()
        {
            sprite.Color = Color.White;
        }

        public override void OnExplode(Explosion explosion, Vector2 normal)
        {
            // Explosions do no damage while the boss is stunned, rising or phasing, but they do in
            // every other state, including Standing.
            if ((state != States.Stunned) && (state != States.Rising) && this.state != States.Phasing)
                Hurt();
        }

        public override void OnOrbHit(Orb orb)
        {
            if ((state != States.Stunned) && (state != States.Rising) && this.state != States.Phasing)
            {
                Hurt();
                // The orb is shattered and removed only when the hit counts.
                orb.Shatter();
                orb.RemoveSelf();
            }
        }

        private void EnableShoot()
        {
            this.canShoot = true;
        }

        public override void OnArrowHit(Arrow arrow)
        {
            // An arrow never does damage. It only starts phasing, which also cuts short any aim or
            // shot that is in progress.
            if ((state != States.Standing) && this.state != States.Stunned && this.state != States.Rising)
                state.State = States.Phasing;
        }

        public override void OnPlayerCollide(Player player)
        {
            // Touching the boss while it is stunned has no effect on the player.
            if (this.state != States.Stunned)
                base.OnPlayerCollide(player);
        }

        private void UpdateTarget()
        {
            Player player = FindClosestPlayerSightline(null);
            if (player != null)
            {
                // The boss leads the player by 20 frames of horizontal speed. For example, a
                // player at X 100 moving 2 pixels per frame gives a target X of 140.
                this.hoverTarget = new Vector2(player.X + player.Speed.X * 20f, base.Y);
                this.target = player;
                return;
            }
            // With no player in sight, the target is cleared but hoverTarget keeps its last value,
            // so the boss keeps moving toward it.
            this.target = null;
        }

        private void Hurt()
        {
            // The beam is removed only if it is currently in a level, such as when the boss is hit
            // mid-shot.
            if (this.beam.Level != null)
                Level.Remove(beam);
            health--;
            this.state.State = States.Stunned;
        }

        protected override void Die()
        {
            base.Die();
            // Each AppearPlatform on layer 0 is toggled once when the boss dies.
            foreach (AppearPlatform item in Level.Layers[0].GetList<AppearPlatform>())
                item.Toggle();
        }
    }
}
