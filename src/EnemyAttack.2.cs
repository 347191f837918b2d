/*
 * Spawns a short-lived, invisible hitbox that follows an enemy and hurts any player who touches
 * it. Spawn takes an instance from Cache, Init sizes and places it, and the level adds it. On each
 * Update the box moves back to the enemy's side, and it removes itself when the enemy dies or its
 * timer runs out. Removed hands the instance back to Cache. The box can also knock dangerous
 * arrows into falling mode.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class EnemyAttack : LevelEntity
    {
        private Enemy enemy;
        private Vector2 offset;
        private WrapHitbox hitbox;
        private Counter timer;
        private Action onHit;
        private bool deflectsArrows;
        private Vector2? deflectionDirection;

        /// <summary>
        /// This overload always passes false for deflectsArrows, so arrows pass through. The
        /// overload below always passes true, even when deflectionDirection is null.
        /// </summary>
        public static EnemyAttack Spawn(Level level, Enemy enemy, Vector2 offset, int width, int height, int time, Action onHit = null)
        {
            var entity = Cache.Create<EnemyAttack>();
            entity.Init(enemy, offset, width, height, time, false, null, onHit);
            level.Add(entity);
            return entity;
        }

        public static EnemyAttack Spawn(Level level, Enemy enemy, Vector2 offset, int width, int height, int time, Action onHit, Vector2? deflectionDirection)
        {
            var entity = Cache.Create<EnemyAttack>();
            entity.Init(enemy, offset, width, height, time, true, deflectionDirection, onHit);
            level.Add(entity);
            return entity;
        }

        public EnemyAttack()
        {
            Collider = hitbox = new WrapHitbox(1, 1);
            Visible = false;
            Tag(GameTags.PlayerCollider);
            EnableTarget(false, 0, Allegiance.Neutral);
            timer = new Counter();
        }

        public void Init(Enemy enemy, Vector2 offset, int width, int height, int time, bool deflectsArrows, Vector2? deflectionDirection, Action onHit)
        {
            this.enemy = enemy;
            this.offset = offset;
            this.onHit = onHit;
            this.deflectsArrows = deflectsArrows;
            this.deflectionDirection = deflectionDirection;
            // Init runs on reused instances, so it sets every field again rather than relying on
            // constructor defaults.
            Position = enemy.Position + AdjustedOffset;
            hitbox.Width = width;
            hitbox.Height = height;
            timer.Set(time);
        }
        /// <summary>
        /// Mirrors offset.X by the enemy's facing and subtracts half the box size so the offset
        /// marks the box's centre. Example: offset (10, -4), a 20x8 box and Facing cast to -1 give
        /// (-10, -4) + (-10, -4) = (-20, -8).
        /// </summary>
        private Vector2 AdjustedOffset
        {
            get
            {
                return new Vector2(offset.X * (int)enemy.Facing, offset.Y) + new Vector2(-hitbox.Width / 2, -hitbox.Height / 2);
            }
        }

        public override void Removed()
        {
            base.Removed();
            Cache.Store(this);
        }

        public override void Update()
        {
            // The position is refreshed before the alive check so the box tracks the enemy on
            // every frame it survives.
            Position = enemy.Position + AdjustedOffset;

            if (!enemy.Alive)
            {
                RemoveSelf();
                return;
            }

            timer.Update();
            if (!timer)
                RemoveSelf();
        }

        public override void OnPlayerCollide(Player player)
        {
            player.Hurt(DeathCause.Enemy, enemy.Position, -1, null);
            if (onHit != null)
                onHit();
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            if (deflectsArrows && arrow.Dangerous)
            {
                arrow.EnterFallMode(true, false, true);
                // With no direction the arrow keeps whatever speed EnterFallMode leaves it.
                if (deflectionDirection != null)
                    arrow.Speed = deflectionDirection.Value * 2f;
                // True reports that the arrow was deflected. Non-deflecting boxes and harmless
                // arrows return false.
                return true;
            }
            return false;
        }
    }
}
