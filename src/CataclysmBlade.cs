/*
 * A spinning blade flies from its spawn point to a target point along a 60-step cube-out tween,
 * unwinding three full turns on the way. On arrival it becomes dangerous: it patrols horizontally
 * between x = 25 and x = 295 at 1 unit per step, pausing 20 steps at each end, and bobs 3 units
 * around the target height on a 120-step sine. Hitting a player or blocking an arrow freezes the
 * bob for 30 steps and shakes the sprite for 60. Die flattens it over 10 steps, then hands its
 * light to a LightFade and removes it.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class CataclysmBlade : LevelEntity
    {
        private Sprite<string> sprite;
        private float shakeCounter;
        private SineWave moveSine;
        private float pauseCounter;
        /// <summary>
        /// False during the fly-in and after Die; while false it ignores players and arrows.
        /// </summary>
        private bool dangerous;
        /// <summary>
        /// A value of 1 heads right toward 295; any other value heads left toward 25.
        /// </summary>
        private int dir;
        /// <summary>
        /// Steps left in the pause at a patrol end.
        /// </summary>
        private float stopCounter;
        /// <summary>
        /// The baseline for the vertical bob once the blade has arrived.
        /// </summary>
        private float targetY;
        private Wiggler wiggler;
        private bool sfx;
        public CataclysmBlade(Vector2 position, Vector2 target, int dir, bool sfx = true)
            : base(position)
        {
            Collider = new Hitbox(4, 4, -2, -2);
            Tag(GameTags.LightSource, GameTags.PlayerCollider);
            EnableTarget(false, 0, Allegiance.Neutral);
            LightRadius = 50;
            this.dir = dir;
            this.sfx = sfx;

            sprite = TFGame.BossSpriteData.GetSpriteString("CataclysmBlade");
            sprite.Play("idle");
            Add(sprite);

            targetY = target.Y;
            var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
            tween.OnUpdate = delegate(Tween t)
            {
                // The start and end points are captured from the constructor, and the rotation
                // falls from 6π to 0, which is three full turns that end upright.
                Position = Vector2.Lerp(position, target, t.Eased);
                sprite.Rotation = MathHelper.Lerp((float)Math.PI * 6, 0, t.Eased);
            };
            tween.OnComplete = delegate(Tween t)
            {
                dangerous = true;
                moveSine.Active = true;
                wiggler.Start();
                Depth = -250;
                if (sfx)
                    Sounds.en_finalbossBladeLoop.Play(160);
            };
            Add(tween);

            // The bob stays inactive until the tween completes, so it cannot fight the fly-in.
            Add(moveSine = new SineWave(120));
            moveSine.Active = false;

            wiggler = Wiggler.Create(30, 5, null, delegate(float v)
            {
                sprite.Scale = Vector2.One * (1 + 0.2f * v);
            });
            Add(wiggler);

            if (sfx)
                Sounds.en_finalbossBladeSpawn.Play(160);
        }

        public override void Update()
        {
            base.Update();
            if (dangerous)
            {
                // π/30 per step gives one full turn every 60 steps.
                sprite.Rotation += (float)Math.PI / 30 * Engine.TimeMult;
                if (stopCounter > 0)
                    stopCounter -= Engine.TimeMult;
                else
                {
                    if (dir == 1)
                    {
                        // At X = 294.5 this lands on 295. The direction then flips to -1 and a
                        // 20-step pause starts.
                        X = Calc.Approach(X, 295, 1 * Engine.TimeMult);
                        if (X >= 295)
                        {
                            dir *= -1;
                            stopCounter = 20;
                        }
                    }
                    else
                    {
                        X = Calc.Approach(X, 25, 1 * Engine.TimeMult);
                        if (X <= 25)
                        {
                            dir *= -1;
                            stopCounter = 20;
                        }
                    }
                }
                // Y is rewritten every step from targetY, so the bob never drifts.
                Y = targetY + moveSine.Value * 3;
            }
            if (shakeCounter > 0)
            {
                shakeCounter -= Engine.TimeMult;
                // The offset is reset to zero when the shake ends so the sprite settles back on
                // the entity.
                if (shakeCounter <= 0)
                    sprite.Position = Vector2.Zero;
                else
                    sprite.Position = Calc.Range(Calc.Random, Vector2.One * -2, Vector2.One * 4);
            }
            if (pauseCounter > 0)
            {
                pauseCounter -= Engine.TimeMult;
                // The bob restarts after 30 steps while the shake runs on to 60.
                if (pauseCounter <= 0)
                    moveSine.Active = true;
            }
        }

        public override void Render()
        {
            sprite.DrawOutline();
            base.Render();
        }

        public override void OnPlayerCollide(Player player)
        {
            // The blade is not consumed by hitting the player; only its bob pauses.
            if (dangerous && player.CanHurt)
            {
                Sounds.en_finalbossBladeHit.Play(X);
                player.Hurt(DeathCause.Enemy, Position, -1, null);
                pauseCounter = 30;
                shakeCounter = 60;
                moveSine.Active = false;
            }
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            if (dangerous)
            {
                // A blocked arrow is removed, and returning true reports the hit as handled.
                // Before arrival the method returns false and leaves the arrow alone.
                arrow.EnterFallMode(true, false, true);
                arrow.RemoveSelf();
                pauseCounter = 30;
                shakeCounter = 60;
                moveSine.Active = false;
                return true;
            }
            else
                return false;

        }

        public void Die()
        {
            // Acts only once and only after arrival, so a blade still flying in ignores Die.
            if (dangerous)
            {
                dangerous = false;
                // Turning collision off first stops further hits during the 10-step collapse.
                Collidable = false;
                Sounds.en_finalbossBladeLoop.Stop();
                var tween = Tween.Create(Tween.TweenMode.Oneshot, null, 10, true);
                tween.OnUpdate = delegate(Tween t)
                {
                    sprite.Scale.X = MathHelper.Lerp(1f, 1.2f, t.Eased);
                    sprite.Scale.Y = MathHelper.Lerp(1f, 0f, t.Eased);
                };
                tween.OnComplete = delegate(Tween t)
                {
                    Level.Add(Cache.Create<LightFade>().Init(this, null));
                    RemoveSelf();
                };
                Add(tween);
            }
        }
    }
}
