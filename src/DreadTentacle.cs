/*
 * Runs one tentacle attack that bursts up from a base line and kills players it touches. Attack
 * picks a random X on a 10 px grid between the spawn X and maxX, then runs AttackSequence. The
 * tentacle rises 24 px while flashing and playing a warning loop, waits a time that shrinks with
 * the controller's difficulty, then becomes collidable and shoots up. After 60 frames it recedes.
 * Retract can cut the sequence short, and Attacking reports whether a strike is in progress.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class DreadTentacle : LevelEntity
	{
		private DreadwoodBossControl control;

		private Subtexture subtexture;
		private Subtexture flashSubtexture;

		private float minX;
		private float maxAddX;
		private float startY;
        private float sineCounter;

		private Coroutine attackCoroutine;

		private bool drawFlash;
		private bool flashVisible;
		private float flashInterval;
        private float lastY;

        private SFXLooped warningSFX;
        private bool showLight;

		public bool Attacking { get; private set; }

		public DreadTentacle(DreadwoodBossControl control, Vector2 position, float maxX)
			: base(position)
		{
			this.control = control;
            Tag(GameTags.PlayerCollider, GameTags.LightSource);
			EnableTarget(allegiance: Allegiance.Neutral);
            LightRadius = 40;
            LightAlpha = 0;
            
            // X range: minX is the spawn X, and maxAddX is the distance to maxX.
            maxAddX = maxX - X;
            minX = X;
            lastY = startY = Y;
			// A 12 px wide box that starts 10 px below the tip and runs 200 px down the body.
			Collider = new Hitbox(12, 200, -6, 10);
			Collidable = false;

			subtexture = TFGame.BossAtlas["dreadwood/tentacle"];
            flashSubtexture = TFGame.BossAtlas["dreadwood/tentacleFlash"];
            sineCounter = Calc.NextAngle(Calc.Random);

            // The warning loop is picked by spawn X: under 100 left, under 200 center, otherwise
            // right.
            if (X < 100)
                warningSFX = Sounds.en_flowerbossTentacleSproutLoopLeft;
            else if (X < 200)
                warningSFX = Sounds.en_flowerbossTentacleSproutLoopCenter;
            else
                warningSFX = Sounds.en_flowerbossTentacleSproutLoopRight;
        }

		public override void Update()
		{
			base.Update();
            sineCounter += Engine.TimeMult / 8f;
            sineCounter %= MathHelper.TwoPi;

            if (drawFlash)
            {
                flashInterval -= Engine.TimeMult;
                if (flashInterval <= 0)
                {
                    flashInterval = 3;
                    flashVisible = !flashVisible;
                }
            }
            if (showLight)
                LightAlpha = Calc.Approach(LightAlpha, 1, .10f * Engine.TimeMult);
            else
                LightAlpha = Calc.Approach(LightAlpha, 0, .01f * Engine.TimeMult);

            // Emits particles at the base line, not at the tip, on frames where the tentacle moved
            // at least 1 px vertically.
            if (Level.OnInterval(1) && Math.Abs(lastY - Y) >= 1)
                Level.ParticlesFG.Emit(Particles.EnDreadTentacle, new Vector2(X - 10 + Calc.Random.Next(20), startY));
            lastY = Y;
		}

		public override void Render()
		{
			base.Render();
            Draw.SineTextureV(subtexture, Position, new Vector2(subtexture.Width / 2, 0), Color.White, sineCounter, 1, 4, (float)Math.PI / 16f);
            if (drawFlash && flashVisible)
                Draw.SineTextureV(flashSubtexture, Position, new Vector2(subtexture.Width / 2, 0), Color.White, sineCounter, 1, 4, (float)Math.PI / 16f);
		}

        public override void DrawLight(LightingLayer layer)
        {
            float origY = Y;
            // The light is drawn every 10 px from the tip down to startY, then Y is restored. A
            // tip 40 px above the base draws it five times.
            while (Y <= startY)
            {
                base.DrawLight(layer);
                Y += 10;
            }
            Y = origY;
        }

		public override void OnPlayerCollide(Player player)
		{
			// The death point is at the tentacle's X and at least 10 px below the player's Y.
			Vector2 deathPosition = new Vector2(X, Math.Max(Y, player.Y + 10));
			player.Hurt(DeathCause.Enemy, deathPosition, -1);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
            // Only arrows still in flight are knocked into falling and reported as a hit.
            if (arrow.State == Arrow.ArrowStates.Shooting)
            {
                arrow.EnterFallMode();
                return true;
            }
            return false;
		}

		public void Attack()
		{
			Attacking = true;
			Collidable = false;
			// With maxAddX 45, Next(5) gives 0 to 4, so dX is one of 0, 10, 20, 30 or 40.
			int dX = Calc.Random.Next((int)(maxAddX / 10f) + 1) * 10;
			X = minX + dX;
            // Restarts from the base whatever height an earlier recede left.
            Y = startY;
			Add(attackCoroutine = new Coroutine(AttackSequence()));
		}

		IEnumerator AttackSequence()
		{
			float attackStartAt = startY - 24;
            float attackTo = startY - 120;

            drawFlash = true;
            showLight = true;
			flashVisible = true;
			flashInterval = 3;

            warningSFX.Play(X);
            Sounds.en_flowerbossTentacleSproutBeginning.Play(X);

			Tween tweenIn = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 40, start: true);
			tweenIn.OnUpdate = (t) =>
			{
				Y = MathHelper.Lerp(startY, attackStartAt, t.Eased);
			};
			Add(tweenIn);

            // Higher difficulty shortens the warning; a DifficultyValue of 2 gives 70.
            yield return (int)(90 - 10 * control.DifficultyValue);

            Collidable = true;
            drawFlash = false;
            warningSFX.Stop(true);

            DarkWorldBoss.ShakeLevel(15);
            Sounds.en_flowerbossTentacleShootUp.Play(X);

            // The peak height is randomized around 120 px above the base.
            attackTo += Calc.Range(Calc.Random, -20, 30);
			Tween tweenAttack = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, start: true);
			tweenAttack.OnUpdate = (t) =>
			{
				Y = MathHelper.Lerp(attackStartAt, attackTo, t.Eased);
			};
			Add(tweenAttack);

            yield return 60;

            showLight = false;
            // Cleared before receding, so a Retract during the last 30 frames only resets flags;
            // it does not stop the coroutine or restart the tween.
            attackCoroutine = null;
            Sounds.en_flowerbossTentacleRecede.Play(X);
            TweenOut();

            yield return 30;
            Collidable = false;
            Attacking = false;
		}

		void TweenOut()
		{
            float from = Y;
			Tween tweenOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 60, start: true);
			tweenOut.OnUpdate = (t) =>
			{
                Y = MathHelper.Lerp(from, startY, t.Eased);
			};
			Add(tweenOut);
		}

		public void Retract()
		{
            warningSFX.Stop(true);
            drawFlash = false;
            showLight = false;
			// Only a strike still in its warning or rise phase is stopped, with its tweens removed
			// and a recede started from the current height.
			if (attackCoroutine != null)
			{
				attackCoroutine.Active = false;
				Remove<Tween>();
				TweenOut();
			}
			Collidable = false;
			Attacking = false;
		}
	}
}
