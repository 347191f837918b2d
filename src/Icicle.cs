/*
 * Handles an icicle hazard that hangs until a player, player ghost, arrow or explosion disturbs
 * it, then shakes briefly and falls, hurting what it lands on. Each trigger goes through
 * FallRoutine, which records the triggering player's index as owner, clears canFall so later
 * triggers are ignored, and sets falling after the shake. Update then accelerates the icicle and
 * ends it on the first solid, enemy or treasure chest. cannotHit and cannotHitArrow keep the
 * entity or arrow that started the fall from being struck by it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using System.Xml;

namespace TowerFall
{
	public class Icicle : LevelEntity
	{
        /// <summary>
        /// Top fall speed per frame; with 0.3 added each frame, the cap is reached after about 17
        /// frames.
        /// </summary>
        private const float MAX_FALL = 5f;

        /// <summary>
        /// Entity that started the fall and is spared. It is kept until cannotHitCounter runs out
        /// and the icicle no longer overlaps it.
        /// </summary>
        private LevelEntity cannotHit;
        private Counter cannotHitCounter;
        private Arrow cannotHitArrow;
		
		private MotionBlurSprite<int> sprite;
		private int ownerIndex;
        private bool falling;
		private bool canFall;
        private float vSpeed;

        /// <summary>
        /// Starts hanging (canFall true, falling false). The target hitbox is 4 px wider and taller
        /// than the body hitbox.
        /// </summary>
        public Icicle(Vector2 position)
            : base(position)
        {
            Collider = new WrapHitbox(8f, 12f, -4f, 0f);
            TargetCollider = new WrapHitbox(12f, 16f, -6f, 0f);
            Tag(GameTags.PlayerCollider, GameTags.ExplosionCollider, GameTags.PlayerGhostCollider);
            EnableTarget(false, 0, Allegiance.Neutral);
            ScreenWrap = true;

            sprite = TFGame.SpriteData.GetMotionBlurSpriteInt("icicle", 2);
            sprite.Play(0, false);
            Add(sprite);

            canFall = true;
            cannotHitCounter = new Counter(20);
        }

        public Icicle(XmlElement xml)
			: this(Calc.Position(xml))
		{}

		public override void Added()
		{
			base.Added();
			// Level is only available once the entity is in a level, so the solo-mode setting is
			// read here, not in the constructor.
			Seek = Level.Session.MatchSettings.SoloMode;
		}

        public override void Update()
        {
            base.Update();

            if (falling)
            {
                // Gravity is scaled by TimeMult and capped at MAX_FALL; the capped speed is then
                // applied, also scaled by TimeMult.
                vSpeed = Math.Min(vSpeed + 0.3f * Engine.TimeMult, MAX_FALL);
                Y += vSpeed * Engine.TimeMult;

                if (CollideCheck(GameTags.Solid))
                {
                    Explode();
                    // Each hit returns at once, so at most one target is struck per frame.
                    return;
                }
                
                var enemy = CollideFirst(GameTags.Enemy) as Enemy;
                if (enemy && enemy != cannotHit)
                {
                    enemy.Hurt(Vector2.UnitY * 3, 1, ownerIndex, null, null, null);
                    Explode();
                    return;
                }

                var chest = CollideFirst(GameTags.TreasureChest) as TreasureChest;
                if (chest)
                {
                    chest.OpenChest(ownerIndex);
                    Explode();
                    return;
                }
                
                // The counter only advances while falling. Once it no longer reports true, the
                // spared entity loses its exemption as soon as the icicle stops overlapping it.
                if (cannotHitCounter)
                    cannotHitCounter.Update();
                else if (cannotHit && !CollideCheck(cannotHit))
                    cannotHit = null;
            }
            else if (!canFall)
            {
                // Shaking state: canFall is cleared but falling is not yet set, so shift particles
                // are emitted.
                Level.Particles.Emit(Particles.IcicleShift, 1, Position, Vector2.UnitX * 5);
            }

            // Blur scales with speed. At rest both strengths are 0; at MAX_FALL they are 0.3 and
            // 0.1.
            sprite.BlurSpeed = new Vector2(0f, -vSpeed);
            sprite.SetBlurData(0, vSpeed / MAX_FALL * 0.3f, 2f);
            sprite.SetBlurData(1, vSpeed / MAX_FALL * 0.1f, 2f);
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            if (canFall)
            {
                // The arrow that knocks the icicle loose drops and is remembered so it can't
                // shatter it while it falls. Any other arrow that hits while falling shatters it.
                // During the shake, arrows hit without effect. The method returns true in every
                // case.
                arrow.EnterFallMode(true, false, true);
                cannotHitArrow = arrow;
                Add(new Coroutine(FallRoutine(arrow.PlayerIndex)));
            }
            else if (falling && arrow != cannotHitArrow)
            {
                arrow.EnterFallMode(true, false, true);
                Explode();
            }
            return true;
        }

        public override void OnPlayerCollide(Player player)
        {
            if (canFall)
            {
                cannotHit = player;
                Add(new Coroutine(FallRoutine(player.PlayerIndex)));
            }
            else if (falling && player != cannotHit && Bottom - vSpeed < player.Y - player.Speed.Y - 2f && player.CanHurt)
            {
                player.Hurt(DeathCause.FallingObject, Position, ownerIndex, null);
                Explode();
            }
        }

        public override void OnPlayerGhostCollide(PlayerGhost ghost)
        {
            if (canFall)
            {
                cannotHit = ghost;
                Add(new Coroutine(FallRoutine(ghost.PlayerIndex)));
            }
        }

        public override void OnExplodePush(Explosion explosion, Vector2 normal)
        {
            // Explosions start the fall without setting cannotHit, so the icicle can strike any
            // entity.
            if (canFall)
                Add(new Coroutine(FallRoutine(explosion.PlayerIndex)));
            else if (falling)
                Explode();
        }

        private IEnumerator FallRoutine(int ownerIndex)
        {
            this.ownerIndex = ownerIndex;
            // Cleared first, so overlapping triggers during the shake can't start a second
            // routine.
            canFall = false;

            if (ownerIndex != -1)
                TFGame.PlayerInputs[ownerIndex].Rumble(0.5f, 10);

            Sounds.sfx_icicleTouch.Play(X, 1f);

            // Shake: five steps of 2 frames each. The sprite jumps between 0 and ±1 px, or back to
            // 0 or the mirrored offset.
            for (int i = 0; i < 5; i++)
            {
                if (sprite.X == 0f)
                    sprite.X = Calc.Choose(Calc.Random, 1, -1);
                else
                    sprite.X = Calc.Choose(Calc.Random, 0f, -sprite.X);
                yield return 2;
            }
            // Recentres the sprite before the fall starts.
            sprite.X = 0;
            falling = true;
        }

        private void Explode()
        {
            Sounds.sfx_icicleHit.Play(X, 1f);

            this.Level.Particles.Emit(Particles.IcicleBreak, 12, Position + new Vector2(0f, 6f), Vector2.One * 8f);
            for (int i = 0; i < 6; i++)
                this.Level.Add(new BombParticle(Position + new Vector2(0f, 6f) + Calc.Range(Calc.Random, -Vector2.One * 4f, Vector2.One * 8f), Calc.NextAngle(Calc.Random), BombParticle.Type.Icicle));
            
            // Effects are spawned at a point 6 px below Position before the entity removes itself.
            RemoveSelf();
        }
    }
}
