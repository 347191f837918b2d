/*
 * A reusable shock burst that damages things within 28 pixels of its centre at the moment it is
 * added. It removes itself when its animation ends and stores itself back in the cache. Init sets
 * the owner and position, and it must run before the burst is added, since Added uses both.
 * Players other than the owner are hurt, arrows in range are made to fall, and enemies are hurt
 * only when the owner index is not -1.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class ShockCircle : LevelEntity
    {
        private const int RADIUS = 28;

        public int PlayerIndex { get; private set; }

        private Sprite<int> sprite;
        private Player player;

        public ShockCircle()
        {
            Depth = -101;
            // The 56-pixel square bounds the circle for the overlap test; CanHurt then checks the
            // true radius.
            Collider = new Hitbox(56f, 56f, -28f, -28f);
            sprite = TFGame.SpriteData.GetSpriteInt("Shock");
            sprite.OnAnimationComplete = (Action<Sprite<int>>)(s =>
            {
                RemoveSelf();
            });
            Add((Component)sprite);
        }

        public void Init(Vector2 position, int playerIndex, Player player)
        {
            this.player = player;
            Position = position;
            PlayerIndex = playerIndex;
            // Animation rate and a quarter-turn rotation are randomized on every Init.
            sprite.Rate = Calc.Range(Calc.Random, 0.9f, 0.2f);
            sprite.Rotation = Calc.Choose<int>(Calc.Random, 0, 90, 180, 270) * 0.017453292f;
            // Restarts the animation, whose completion removes the entity.
            sprite.Play(0, true);
        }

        public override void Added()
        {
            base.Added();
            foreach (Player player in Level.Players)
            {
                // The owner is skipped. Each other overlapping player is hurt at most once, at the
                // first check offset found in range.
                if (CollideCheck(player) && player.PlayerIndex != (int)PlayerIndex)
                {
                    foreach (Vector2 position in player.ExplosionCheckOffsets)
                    {
                        if (CanHurt(player.Position + position))
                        {
                            player.Hurt(DeathCause.Shock, Position, PlayerIndex, (SFX)null);
                            break;
                        }
                    }
                }
            }
            foreach (Arrow arrow in Level[GameTags.Arrow])
            {
                // Arrows in range are knocked into falling.
                if (CollideCheck(arrow) && CanHurt(arrow.Position))
                    arrow.EnterFallMode(true, false, false);
            }
            // Shocks with owner index -1 leave enemies untouched.
            if (PlayerIndex != -1)
            {
                foreach (Enemy enemy in Level[GameTags.Enemy])
                {
                    if (CollideCheck(enemy))
                    {
                        // Enemies with check offsets are tested at each offset, others only at
                        // their position; a hit enemy is knocked from the centre at speed 5.
                        if (enemy.ExplosionCheckOffsets != null)
                        {
                            foreach (Vector2 position in enemy.ExplosionCheckOffsets)
                            {
                                if (CanHurt(enemy.Position + position))
                                {
                                    Vector2 vector2 = Calc.SafeNormalize(enemy.Position - Position, 5f);
                                    enemy.Hurt(vector2, PlayerIndex, (Arrow)null, (Explosion)null);
                                    break;
                                }
                            }
                        }
                        else if (CanHurt(enemy.Position))
                        {
                            Vector2 vector2 = Calc.SafeNormalize(enemy.Position - Position, 5f);
                            enemy.Hurt(vector2, PlayerIndex, (Arrow)null, (Explosion)null);
                            continue;
                        }
                    }
                }
            }
        }

        public override void Render()
        {
            base.Render();
            // When the linked player is present and alive, BlackRender draws them after the shock.
            if (!this.player || this.player.Dead)
                return;
            player.BlackRender();
        }

        public override void Removed()
        {
            base.Removed();
            // Goes back to the cache on removal so a later Init can reuse it.
            Cache.Store<ShockCircle>(this);
        }

        private bool CanHurt(Vector2 pos)
        {
            // Compares squared WrapMath distance with 28 squared, 784, so no square root is
            // needed.
            return WrapMath.WrapDistanceSquared(this.Position, pos) <= 28f * 28f;
        }
    }
}
