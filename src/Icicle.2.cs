/*
 * Implements a hanging icicle that starts falling once something disturbs it and shatters on
 * impact. Arrow hits, contact from a player or ghost, and explosion pushes start FallRoutine.
 * FallRoutine records the owner index, clears canFall, shakes the sprite, and only then sets
 * falling. While the icicle falls, Update accelerates it downward and explodes it on a solid, on
 * an enemy it hurts, or on a treasure chest it opens. OnPlayerCollide hurts players it lands on.
 * cannotHit and cannotHitArrow keep the entity or arrow that triggered the fall from being struck
 * by it straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class Icicle : LevelEntity
    {
        private const float MAX_FALL = 5f;

        private LevelEntity cannotHit;
        private Counter cannotHitCounter;
        private Arrow cannotHitArrow;

        private MotionBlurSprite<int> sprite;
        private int ownerIndex;
        private bool falling;
        private bool canFall;
        private float vSpeed;

        public Icicle(Vector2 position)
            : base(position)
        {
            // The 8x12 body is centred horizontally and hangs down from Position. A wider 12x16
            // target collider is also assigned, and EnableTarget(false) is called right after.
            Collider = new WrapHitbox(8, 12, -4, 0);
            TargetCollider = new WrapHitbox(12, 16, -6, 0);
            Tag(GameTags.PlayerCollider, GameTags.ExplosionCollider, GameTags.PlayerGhostCollider);
            EnableTarget(false);
            ScreenWrap = true;

            sprite = TFGame.SpriteData.GetMotionBlurSpriteInt("icicle", 2);
            sprite.Play(0);
            Add(sprite);

            canFall = true;
            // While this counter reads true, falling frames only count it down and keep cannotHit.
            // After that, cannotHit is cleared as soon as the icicle no longer overlaps that
            // entity.
            cannotHitCounter = new Counter(20);
        }

        public Icicle(System.Xml.XmlElement xml)
            : this(Calc.Position(xml))
        {
        }

        public override void Added()
        {
            base.Added();
            Seek = Level.Session.MatchSettings.SoloMode;
        }

        public override void Update()
        {
            base.Update();

            if (falling)
            {
                // Speed grows by 0.3 per frame up to 5. From rest, at TimeMult 1, the icicle moves
                // 0.3, 0.6, then 0.9 pixels on successive frames.
                vSpeed = Math.Min(vSpeed + .3f * Engine.TimeMult, MAX_FALL);
                Y += vSpeed * Engine.TimeMult;

                // Checks run in a fixed order: solid, then enemy, then chest. The first match
                // explodes the icicle and ends the frame.
                if (CollideCheck(GameTags.Solid))
                {
                    Explode();
                    return;
                }

                Enemy enemy = CollideFirst(GameTags.Enemy) as Enemy;
                // An enemy stored in cannotHit is skipped. Any other enemy takes a downward hurt
                // credited to ownerIndex.
                if (enemy && enemy != cannotHit)
                {
                    enemy.Hurt(Vector2.UnitY * 3f, ownerIndex, null, null);
                    Explode();
                    return;
                }
                
                TreasureChest chest = CollideFirst(GameTags.TreasureChest) as TreasureChest;
                if (chest)
                {
                    chest.OpenChest(ownerIndex);
                    Explode();
                    return;
                }

                // The counter runs only on falling frames, so the 20 counts begin once the shake
                // has finished.
                if ((bool)cannotHitCounter)
                {
                    cannotHitCounter.Update();
                }
                else if (cannotHit && !CollideCheck(cannotHit))
                {
                    cannotHit = null;
                }
            }
            else if (!canFall)
            {
                // This branch runs while canFall is cleared but falling is not yet set, which is
                // during the FallRoutine shake.
                Level.Particles.Emit(Particles.IcicleShift, 1, Position, Vector2.UnitX * 5);
            }

            // Blur grows with fall speed. At the full speed of 5, the two blur layers get 0.3 and
            // 0.1, and at rest both are 0.
            sprite.BlurSpeed = new Vector2(0, -vSpeed);
            sprite.SetBlurData(0, vSpeed / MAX_FALL * .3f, 2);
            sprite.SetBlurData(1, vSpeed / MAX_FALL * .1f, 2);
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            // The first arrow starts the fall, drops into fall mode and becomes cannotHitArrow, so
            // it cannot shatter the icicle it loosened. A different arrow during the fall shatters
            // it. The method returns true in every case.
            if (canFall)
            {
                arrow.EnterFallMode();
                cannotHitArrow = arrow;
                Add(new Coroutine(FallRoutine(arrow.PlayerIndex)));
            }
            else if (falling && arrow != cannotHitArrow)
            {
                arrow.EnterFallMode();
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
            else if (falling && player != cannotHit && Bottom - vSpeed < player.Y - player.Speed.Y - 2 && player.CanHurt)
            {
                player.Hurt(DeathCause.FallingObject, Position, ownerIndex);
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
            // A fall started by an explosion sets no cannotHit, so any entity can be struck.
            if (canFall)
            {
                Add(new Coroutine(FallRoutine(explosion.PlayerIndex)));
            }
            else if (falling)
            {
                Explode();
            }
        }

        private IEnumerator<int> FallRoutine(int ownerIndex)
        {
            this.ownerIndex = ownerIndex;
            canFall = false;

            Sounds.sfx_icicleTouch.Play(X);
            
            // The sprite's X hops among -1, 0 and 1 every 2 frames, five times, then resets to 0
            // before the fall begins.
            for (int i = 0; i < 5; i++)
            {
                if (sprite.X == 0f)
                {
                    sprite.X = Calc.Choose(Calc.Random, 1, -1);
                }
                else
                {
                    sprite.X = Calc.Choose(Calc.Random, 0f, -sprite.X);
                }

                yield return 2;
            }

            sprite.X = 0f;

            falling = true;
        }

        private void Explode()
        {
            Sounds.sfx_icicleHit.Play(X);
            // Debris spawns 6 pixels below Position, at the middle of the 12-pixel-tall body.
            Level.Particles.Emit(Particles.IcicleBreak, 12, Position + new Vector2(0f, 6f), Vector2.One * 8);
            for (int i = 0; i < 6; i++)
                Level.Add(new BombParticle(Position + new Vector2(0f, 6f) + Calc.Range(Calc.Random, -Vector2.One * 4, Vector2.One * 8), Calc.NextAngle(Calc.Random), BombParticle.Type.Icicle));
            RemoveSelf();
        }
    }
}
