/*
 * A pooled, one-shot circular shock that applies all its effects in Added and then lives only to
 * play its animation. Init sets the owner, type and radius. Added hurts qualifying players, knocks
 * flying arrows down, hurts enemies and calls OnShock on shock colliders. Each of these uses the
 * square hitbox as a quick filter and a wrap-aware distance test as the real check. The sprite
 * removes the entity when its animation ends, and Removed returns it to the cache.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace TowerFall
{
    public class ShockCircle : LevelEntity
    {
        public enum ShockTypes { BoltCatch, TeamRevive }

        private const int RADIUS_BOLT = 28;
        private const int RADIUS_REV = 32;
        private const int RADIUS_EN_REV = 38;

        public int PlayerIndex { get; private set; }
        private Sprite<int> sprite;
        private Player player;
        private ShockTypes shockType;
        /// <summary>
        /// This is the same object as Collider, so resizing it changes what CollideCheck sees.
        /// </summary>
        private WrapHitbox hitbox;
        /// <summary>
        /// Squared radius compared in CanHurt, for example 28 * 28 = 784 for BoltCatch.
        /// </summary>
        private int radiusSq;

        public ShockCircle()
        {
            Depth = -101;
            Collider = hitbox = new WrapHitbox(RADIUS_BOLT * 2, RADIUS_BOLT * 2, -RADIUS_BOLT, -RADIUS_BOLT);

            sprite = TFGame.SpriteData.GetSpriteInt("Shock");
            sprite.OnAnimationComplete = (Sprite<int> s) => { RemoveSelf(); };
            Add(sprite);
        }

        public void Init(Vector2 position, int playerIndex, Player player, ShockTypes shockType)
        {
            this.player = player;
            this.Position = position;
            PlayerIndex = playerIndex;
            this.shockType = shockType;
            sprite.Rate = Calc.Range(Calc.Random, 0.9f, 0.2f);
            sprite.Rotation = Calc.Choose(Calc.Random, 0, 90, 180, 270) * Calc.DEG_TO_RAD;
            sprite.Play(0, true);

            switch (shockType)
            {
                case ShockTypes.BoltCatch:
                    hitbox.Width = hitbox.Height = RADIUS_BOLT * 2;
                    hitbox.Position = Vector2.One * -RADIUS_BOLT;
                    radiusSq = RADIUS_BOLT * RADIUS_BOLT;
                    break;

                case ShockTypes.TeamRevive:
                    hitbox.Width = hitbox.Height = RADIUS_REV * 2;
                    hitbox.Position = Vector2.One * -RADIUS_REV;
                    radiusSq = RADIUS_REV * RADIUS_REV;
                    break;
            }
        }

        /// <summary>
        /// Bolt catches hurt any other player. Team revives hurt nobody in solo mode and otherwise
        /// hurt only players outside the owner's team; a Neutral owner hurts everyone.
        /// </summary>
        private bool CanDamagePlayer(Player player)
        {
            if (shockType == ShockTypes.TeamRevive)
            {
                if (Level.Session.MatchSettings.SoloMode)
                    return false;
                Allegiance allegiance = Level.Session.MatchSettings.Teams[PlayerIndex];
                return allegiance == Allegiance.Neutral || allegiance != player.Allegiance;
            }
            return true;
        }

        public override void Added()
        {
            base.Added();

            foreach (Player p in Level.Players)
            {
                // The owner is never hit. A player takes at most one hit, because the loop stops
                // at the first probe point inside the radius.
                if (p.PlayerIndex != PlayerIndex && CanDamagePlayer(p) && CollideCheck(p))
                {
                    foreach (Vector2 offset in p.ExplosionCheckOffsets)
                    {
                        if (CanHurt(p.Position + offset))
                        {
                            p.Hurt(DeathCause.Shock, Position, PlayerIndex, null);
                            break;
                        }
                    }
                }
            }

            foreach (Arrow arrow in Level[GameTags.Arrow])
            {
                // Only arrows in flight are knocked into falling; stuck and grounded arrows are
                // left alone.
                if (arrow.State != Arrow.ArrowStates.Stuck && arrow.State != Arrow.ArrowStates.LayingOnGround && CollideCheck(arrow) && CanHurt(arrow.Position))
                    arrow.EnterFallMode(true, false, false);
            }

            // From here on a team revive reaches 38 pixels instead of 32, so enemies and shock
            // colliders are caught in a wider circle than players and arrows.
            if (shockType == ShockTypes.TeamRevive)
            {
                hitbox.Width = hitbox.Height = RADIUS_EN_REV * 2;
                hitbox.Position = Vector2.One * -RADIUS_EN_REV;
                radiusSq = RADIUS_EN_REV * RADIUS_EN_REV;
            }

            // Circles with no owning player (PlayerIndex -1) do not hurt enemies.
            if (PlayerIndex != -1)
            {
                foreach (Enemy enemy in Level[GameTags.Enemy])
                {
                    if (CollideCheck(enemy))
                    {
                        if (enemy.ExplosionCheckOffsets != null)
                        {
                            foreach (Vector2 offset in enemy.ExplosionCheckOffsets)
                            {
                                if (CanHurt(enemy.Position + offset))
                                {
                                    // The push has length 5 and points from the circle's centre
                                    // out toward the enemy.
                                    Vector2 force = Calc.SafeNormalize(enemy.Position - Position, 5f);
                                    enemy.Hurt(force, 1, PlayerIndex, null, null, this);
                                    break;
                                }
                            }
                        }
                        else if (CanHurt(enemy.Position))
                        {
                            Vector2 force = Calc.SafeNormalize(enemy.Position - Position, 5f);
                            enemy.Hurt(force, 1, PlayerIndex, null, null, this);
                        }
                    }
                }
            }

            // Entities without probe points are tested by their position alone.
            foreach (LevelEntity entity in Level[GameTags.ShockCollider])
            {
                if (CollideCheck(entity))
                {
                    if (entity.ExplosionCheckOffsets != null)
                    {
                        foreach (Vector2 offset in entity.ExplosionCheckOffsets)
                        {
                            if (CanHurt(entity.Position + offset))
                            {
                                entity.OnShock(this);
                                break;
                            }
                        }
                    }
                    else if (CanHurt(entity.Position))
                        entity.OnShock(this);
                }
            }
        }

        public override void Render()
        {
            base.Render();
            // Draws the owner's black silhouette over the shock while that player is alive.
            if (player && !player.Dead)
                player.BlackRender();
        }

        public override void Removed()
        {
            base.Removed();
            Cache.Store(this);
        }

        private bool CanHurt(Vector2 pos)
        {
            // The distance is measured with WrapMath, so wrapping is taken into account when
            // comparing against the squared radius.
            return WrapMath.WrapDistanceSquared(Position, pos) <= radiusSq;
        }
    }
}
