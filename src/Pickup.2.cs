/*
 * Chest treasures rise from a spawn point to a target over a 30-frame tween, which calls the
 * subclass's TweenUpdate each step and FinishUnpack at the end, while an alarm makes them
 * collidable after 10 frames. CreatePickup maps a Pickups value to its concrete subclass, and
 * DoCollectStats is the shared tally subclasses call on collection.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace TowerFall
{
    public abstract class Pickup : LevelEntity
    {
        public const int UNPACK_TIME = 30;
        public const int COLLIDABLE_TIME = 10;

        public Pickup(Vector2 position, Vector2 targetPosition)
            : base(position)
        {
            this.Depth = -160;
            this.Collidable = false;
            this.ScreenWrap = true;
            // Clamps the target to a Y of at least 6, so a computed Y of 2 becomes 6.
            targetPosition.Y = Math.Max(6f, targetPosition.Y);
            var t = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Monocle.Ease.BackOut, Pickup.UNPACK_TIME, true);
            // Set as both OnStart and OnUpdate so the first frame is already placed; the subclass
            // visuals update before the position is lerped from the captured spawn point.
            t.OnStart = t.OnUpdate = (Monocle.Tween tween) =>
            {
                TweenUpdate(tween);
                this.Position = Vector2.Lerp(position, targetPosition, tween.Eased);
            };
            t.OnComplete = FinishUnpack;
            this.Add(t);
            // Collision turns on at frame 10 of the 30-frame rise, so a player can grab the pickup
            // mid-animation.
            Monocle.Alarm.Set(this, Pickup.COLLIDABLE_TIME, () => { Collidable = true; }, Monocle.Alarm.AlarmMode.Oneshot);
        }

        public static Pickup CreatePickup(Vector2 position, Vector2 targetPosition, Pickups type, int playerIndex)
        {
            switch (type)
            {
                case Pickups.Bomb: return new BombPickup(position, targetPosition, playerIndex);
                case Pickups.SpaceOrb: return new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Space);
                case Pickups.LavaOrb: return new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Lava);
                case Pickups.TimeOrb: return new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Time);
                case Pickups.DarkOrb: return new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Dark);
                case Pickups.ChaosOrb: return new OrbPickup(position, targetPosition, OrbPickup.OrbTypes.Chaos);
                case Pickups.Shield: return new ShieldPickup(position, targetPosition);
                case Pickups.Wings: return new WingsPickup(position, targetPosition);
                case Pickups.Mirror: return new MirrorPickup(position, targetPosition);
                case Pickups.Arrows: return new ArrowTypePickup(position, targetPosition, ArrowTypes.Normal);
                case Pickups.BombArrows: return new ArrowTypePickup(position, targetPosition, ArrowTypes.Bomb);
                case Pickups.SuperBombArrows: return new ArrowTypePickup(position, targetPosition, ArrowTypes.SuperBomb);
                case Pickups.LaserArrows: return new ArrowTypePickup(position, targetPosition, ArrowTypes.Laser);
                case Pickups.BrambleArrows: return new ArrowTypePickup(position, targetPosition, ArrowTypes.Bramble);
                case Pickups.DrillArrows: return new ArrowTypePickup(position, targetPosition, ArrowTypes.Drill);
                case Pickups.BoltArrows: return new ArrowTypePickup(position, targetPosition, ArrowTypes.Bolt);
                case Pickups.FeatherArrows: return new ArrowTypePickup(position, targetPosition, ArrowTypes.Feather);
            }
            // Any Pickups value without a case above throws instead of returning a pickup.
            throw new Exception("Pickup type not registered!");
        }

        public static Vector2 GetTargetPositionFromChest(Level level, Vector2 position)
        {
            // Climbs up to four 8-pixel steps, stopping when a 4x8 box spanning 4 to 12 pixels
            // above the current point hits a solid. In open space a chest at Y 100 yields 68.
            Vector2 targetPosition = position;
            for (int i = 0; i < 4; i++)
            {
                var rect = new Rectangle((int)targetPosition.X - 2, (int)targetPosition.Y - 8 - 4, 4, 8);

                if (level.CollideCheck(rect, Monocle.GameTags.Solid))
                    break;
                targetPosition -= Vector2.UnitY * 8f;
            }

            return targetPosition;
        }

        protected void DoCollectStats(int playerIndex)
        {
            // playerIndex must be a valid index into MatchStats; the per-match and saved lifetime
            // counts always rise together.
            Level.Session.MatchStats[playerIndex].TreasuresTaken += 1;
            SaveData.Instance.Stats.TreasuresTaken += 1;
        }

        /// <summary>
        /// Empty hook run once when the unpack tween completes.
        /// </summary>
        public virtual void FinishUnpack(Monocle.Tween t)
        { }

        /// <summary>
        /// Called on every tween step, before the position is updated, to drive the subclass's own
        /// unpack visuals.
        /// </summary>
        protected abstract void TweenUpdate(Monocle.Tween tween);
    }
}
