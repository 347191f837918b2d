/*
 * Runs one boss eye that can be damaged only while open, and only when its controller's
 * CanHurtEyes allows. The controller drives Open and Close; a closed eye bounces arrows off and
 * ignores Hurt. Each accepted Hurt sets a 20-frame feedback window, which Update counts down to
 * blink the flash overlay and jitter the eye and the stuck arrows. Arrows held in the cushion are
 * released on Close, Die and Burst. BurstPrep, then Burst, plays a stretch-flash-explode sequence
 * that ends on the die animation.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class DreadEye : DarkWorldBoss
    {
		private DreadwoodBossControl control;
		private Sprite<string> eye;
        private Image flash;
		private ArrowCushion arrows;
		private bool open;
		private Wiggler wiggler;
		/// <summary>
		/// flashCounter is frames left in the hit feedback; flashInterval is frames until the flash
		/// overlay toggles again.
		/// </summary>
		private float flashCounter, flashInterval;
        /// <summary>
        /// Shared by Render, which offsets the eye and the flash, and by the arrow cushion.
        /// </summary>
        private Vector2 shakeOffset;

		/// <summary>
		/// Limits the critical-hit sound to once per opening; Open resets it.
		/// </summary>
		private bool playedCriticalSound;

        public bool Alive;
        public bool CurrentlyDamaged;
        public bool AlwaysShake;

		public DreadEye(DreadwoodBossControl control, Vector2 position, int difficulty)
            : base(position, Facing.Right, 1, 0, difficulty)
        {
            this.control = control;
			// A 30 px wide box centered on X that reaches 8 px below the position.
			Collider = new Hitbox(30, 8, -15, 0);
            Depth = -69;
            ExplosionCheckOffsets = new Vector2[]
            {
                new Vector2(0, 5),
                new Vector2(-12, 3),
                new Vector2(12, 3),
            };

            Tag(GameTags.LightSource);
            LightRadius = 100;
            LightAlpha = 0;

			// Graphics
			eye = TFGame.BossSpriteData.GetSpriteString("DreadEye");
			eye.Play("startClosed");
			// Only the opening animation rolls into the idle loop; other animations stop on their
			// last frame.
			eye.OnAnimationComplete = (s) => { if (s.CurrentAnimID == "open") s.Play("idle"); };
            Add(eye);
            flash = new Image(TFGame.BossAtlas["dreadwood/eyeFlash"]);
            flash.Origin = eye.Origin;
            flash.Visible = false;
            Add(flash);
            arrows = new ArrowCushion(false, false);
			Add(arrows);

            // Logic
            Seek = false;
            AutoSpawnMidwayTreasure = false;
            DoEnemyHurtLogic = false;
            Alive = true;
            // Scales the eye by 1 + 0.1·v, so a wiggle value of 1 gives 110% size.
            Add(wiggler = Wiggler.Create(40, 4, null, (float v) => { eye.Scale = Vector2.One * (1 + 0.1f * v); }));
		}

		public override void Update()
		{
            // Zeroing Speed each frame keeps the base update from moving the eye.
            Speed = Vector2.Zero;
			base.Update();
            // The light fades in at 0.10 per frame (about 10 frames) and out at 0.02 (about 50
            // frames).
            if (open)
                LightAlpha = Calc.Approach(LightAlpha, 1, .10f * Engine.TimeMult);
            else
                LightAlpha = Calc.Approach(LightAlpha, 0, .02f * Engine.TimeMult);
            if (flashCounter > 0)
            {
                flashCounter -= Engine.TimeMult;
                if (flashCounter <= 0)
                {
                    // When the window expires, the flash, shake and blink timer are reset together
                    // so nothing is left offset.
                    flashInterval = 0;
                    flash.Visible = false;
                    shakeOffset = Vector2.Zero;
                }
                else
                {
                    shakeOffset = Calc.Range(Calc.Random, -Vector2.One * 2, Vector2.One * 4);
                    flashInterval -= Engine.TimeMult;
                    if (flashInterval <= 0)
                    {
                        // Toggling every 3 frames blinks the overlay about six or seven times
                        // across the 20-frame window.
                        flashInterval = 3;
                        flash.Visible = !flash.Visible;
                    }
                }
                arrows.Offset = shakeOffset;
                // Negative vertical jitter is cut to 0, so the arrows only ever shift down.
                if (arrows.Offset.Y < 0)
                    arrows.Offset = new Vector2(arrows.Offset.X, 0);
            }
            // During a burst the jitter runs every frame, whatever flashCounter holds.
            if (AlwaysShake)
            {
                shakeOffset = Calc.Range(Calc.Random, -Vector2.One * 2, Vector2.One * 4);
                arrows.Offset = shakeOffset;
            }
		}

        public override void Render()
        {
            eye.Position = flash.Position = shakeOffset;
            if (flash.Visible)
                flash.Scale = eye.Scale;
            // The outline is skipped while the death animation plays.
            if (eye.CurrentAnimID != "die")
                eye.DrawOutline();
            base.Render();
        }

        public override void OnPlayerCollide(Player player)
        {
            base.OnPlayerCollide(player);
            wiggler.Start();
        }

        /// <summary>
        /// Explosions do no damage here; they only make the eye wiggle through OnExplodePush.
        /// </summary>
        public override void OnExplode(Explosion explosion, Vector2 normal)
        {
        }

        public override void OnExplodePush(Explosion explosion, Vector2 normal)
        {
            wiggler.Start();
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            // A closed eye reports no hit: it wiggles, plays the null sound and knocks the arrow
            // into falling.
            if (open)
                return base.OnArrowHit(arrow);
            else
            {
                wiggler.Start();
                Sounds.en_flowerbossEyeHitNull.Play(X);
                arrow.EnterFallModeBounceFrom(Position, false);
                return false;
            }
        }

        public override void OnArrowHurt(Arrow arrow)
        {
            base.OnArrowHurt(arrow);
            // Arrows stay stuck only while the eye is alive; after death they bounce away.
            if (Alive)
                arrows.AddArrow(arrow);
            else
                arrow.EnterFallModeBounceFrom(Position, false);
        }

        public override void Hurt(Vector2 force, int damage, int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
        {
            // A closed eye gives no feedback at all, not even a sound.
            if (!open)
                return;
            // Damage and the per-player BossHits tally happen only when the controller allows it;
            // killerIndex -1 is not counted.
            if (control.CanHurtEyes)
            {
                base.Hurt(force, damage, killerIndex, arrow, explosion, shock);
                if (killerIndex != -1)
                    Level.Session.DarkWorldState.BossHits[killerIndex] += 1;
            }
            // Sound effect feedback
            if (!control.CanHurtEyes)
                Sounds.en_flowerbossEyeHitNull.Play(X);
            else if (control.HealthBelowThreshold && !playedCriticalSound)
            {
                playedCriticalSound = true;
                Sounds.en_flowerbossEyeHitCritical.Play(X);
            }
            else if (CurrentlyDamaged)
                Sounds.en_flowerbossEyeHitSecondary.Play(X);
            else
                Sounds.en_flowerbossEyeHit.Play(X);
			// The wiggle, the damaged flag and the 20-frame flash run even when the controller
			// blocks the damage.
			wiggler.Start();
            CurrentlyDamaged = true;
            flashCounter = 20;
        }

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
            base.Die(killerIndex, arrow, explosion, shock);
            Untag(GameTags.DarkWorldBoss);
            DisableTarget();
			Collidable = false;
			Alive = false;
			eye.Play("die");
            arrows.ReleaseArrows(new Vector2(-1.6f, 0), new Vector2(3.2f, 0.6f));
		}

		public void Close()
		{
			// Close and Open both do nothing once the eye is dead.
			if (Alive)
			{
				if (open)
				{
                    wiggler.Start();
                    Sounds.en_flowerbossEyeClose.Play(X);
				}
				eye.Play("close");
				// Closing drops every arrow stuck in the eye.
				arrows.ReleaseArrows(new Vector2(-1.6f, 0), new Vector2(3.2f, 0.6f));
				open = false;
                Seek = false;
			}
		}

		public void Open()
		{
			if (Alive)
			{
				if (!open)
				{
					wiggler.Start();
					Sounds.en_flowerbossEyeOpen.Play(X);
				}
				// This skips restarting the open animation if the eye is already looping idle.
				if (eye.CurrentAnimID != "idle")
					eye.Play("open");
                // Each opening starts with fresh hit-sound state: the next hit plays the normal
                // sound and the critical sound can play again.
                CurrentlyDamaged = false;
				playedCriticalSound = false;
                open = true;
                Seek = true;
			}
		}

        public void BurstPrep()
        {
            // Shakes the eye every frame and triples its animation speed until BurstSequence
            // clears AlwaysShake.
            AlwaysShake = true;
            eye.Rate = 3;
        }

        public void Burst()
        {
            Add(new Coroutine(BurstSequence()));
        }

        /// <summary>
        /// Makes the eye untargetable and stretches it toward (1.1, 2) over 60 ticks. After the 40
        /// wait it starts the 20-frame flash, and after the further 20 it spawns an explosion just
        /// below the eye, resets the scale and plays the death animation.
        /// </summary>
        System.Collections.IEnumerator BurstSequence()
        {
            eye.Rate = 5;
            DisableTarget();
            Collidable = false;
            wiggler.Stop();
            arrows.ReleaseArrows(new Vector2(-1.6f, 0), new Vector2(3.2f, 0.6f));

            Tween scaleTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, start: true);
            scaleTween.OnUpdate = (t) =>
            {
                eye.Scale = Vector2.Lerp(Vector2.One, new Vector2(1.1f, 2), t.Eased);
            };
            Add(scaleTween);

            yield return 40;

            flashCounter = 20;

            yield return 20;

            Explosion.Spawn(Level, Position + new Vector2(0, 10), -1, false, false, false);
            arrows.ReleaseArrows(new Vector2(-1.6f, 0), new Vector2(3.2f, 0.6f));
            AlwaysShake = false;
            eye.Scale = Vector2.One;
            eye.Play("die");
            // Clearing open lets the light fade out and makes later hits be ignored.
            open = false;
        }
    }
}
