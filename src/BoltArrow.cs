/*
 * Arrow that bends gently toward a nearby target each update in flight. Once no target is in its
 * forward search, it makes sharp right-angle turns toward targets found to either side. The
 * turning flag switches the three Seek properties to a wider, longer search and switches
 * SightCheckTarget to a stepped wall test; TryTurn sets the flag only around its FindSeekTarget
 * call. canTurnCounter spaces turns apart and Turns counts the successful ones. Catching the arrow
 * while dangerous, or its entering fall mode, releases a shock instead of leaving a physical
 * arrow.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class BoltArrow : Arrow
    {
        /// <summary>
        /// Largest angle, in radians, that one update of gentle seeking may add to Direction. It is
        /// scaled by Engine.TimeMult and doubled under the super seeking variant.
        /// </summary>
        private const float SEEK_TURN = 0.0174532924f;

        private const int TURN_START_COOLDOWN = 6;

        private const int TURN_COOLDOWN = 5;

        /// <summary>
        /// True only inside TryTurn's call to FindSeekTarget; the Seek properties and
        /// SightCheckTarget read it to switch to the sharp-turn search.
        /// </summary>
        private bool turning;

        /// <summary>
        /// Delay before a sharp turn is allowed. Init sets it to 6 and each turn sets it to 5, and
        /// it is only advanced while no gentle-seek target exists.
        /// </summary>
        private Counter canTurnCounter;

        /// <summary>
        /// 6 by 6 box centred on the arrow, swapped in only while SightCheckTarget walks the path
        /// to a turn target.
        /// </summary>
        private WrapHitbox turnHitbox;

        private Sprite<int> normalSprite;

        private Sprite<int> buriedSprite;

        private int turns;

        /// <summary>
        /// Number of successful sharp turns; incremented in TryTurn and not reset by Init.
        /// </summary>
        public int Turns
        {
            get
            {
                return turns;
            }

            private set
            {
                turns = value;
            }
        }

        public BoltArrow()
        {
            LightRadius = 30f;
            canTurnCounter = new Counter();
            turnHitbox = new WrapHitbox(6f, 6f, -3f, -3f);
        }

        protected override void Init(LevelEntity owner, Vector2 position, float direction)
        {
            base.Init(owner, position, direction);
            LightVisible = true;
            canTurnCounter.Set(TURN_START_COOLDOWN);
            LightColor = Calc.Invert(BoltLightColor);
        }

        public override void ShootUpdate()
        {
            // Gentle seeking takes priority: while a target is in range the cooldown is not
            // advanced and no sharp turn is tried.
            LevelEntity seekTarget = FindSeekTarget();
            if ((bool)seekTarget)
            {
                // Under the no-seeking variant the heading stays fixed, but the target is still
                // notified through OnArrowSeeking.
                if (!Level.Session.MatchSettings.Variants.NoSeekingArrows[PlayerIndex])
                {
                    float maxTurn = SEEK_TURN * Engine.TimeMult;
                    if (Level.Session.MatchSettings.Variants.SuperSeekingArrows[PlayerIndex])
                    {
                        maxTurn *= 2f;
                    }
                    // AngleDiff gives the signed shortest turn to the target point, and clamping
                    // it to plus or minus maxTurn caps each update's bend. Speed is rebuilt from
                    // StartSpeed, so the bend never changes the arrow's speed.
                    Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, Calc.Angle(Position, seekTarget.Position + seekTarget.SeekOffset)), -maxTurn, maxTurn);
                    Speed = Calc.AngleToVector(Direction, StartSpeed);
                }
                seekTarget.OnArrowSeeking(this);
            }
            else if ((bool)canTurnCounter)
            {
                canTurnCounter.Update();
            }
            else if (!TryTurn((float)Math.PI / 2f))
            {
                TryTurn((float)Math.PI / -2f);
            }
        }

        /// <summary>
        /// Probes for a target along Direction rotated by turnAngle. On success the arrow aims
        /// straight at the target using the wrap-aware angle, resets its speed, starts the 5-tick
        /// cooldown and counts the turn. On failure the saved Direction is restored, so the probe
        /// leaves no trace.
        /// </summary>
        private bool TryTurn(float turnAngle)
        {
            float direction = Direction;
            Direction += turnAngle;
            // The flag must be set only during this search, so that the wider radius, the minimum
            // distance and the stepped sight check apply to turns and not to gentle seeking.
            turning = true;
            LevelEntity seekTarget = FindSeekTarget(1);
            turning = false;
            if ((bool)seekTarget)
            {
                SmallShock smallShock = Cache.Create<SmallShock>();
                smallShock.Init(Position);
                Level.Add(smallShock);
                Sounds.sfx_boltArrowTurn.Play(base.X, 1f);
                Direction = WrapMath.WrapAngle(Position, seekTarget.Position + seekTarget.SeekOffset);
                Speed = Calc.AngleToVector(Direction, StartSpeed);
                canTurnCounter.Set(TURN_COOLDOWN);
                Turns++;
                return true;
            }
            Direction = direction;
            return false;
        }

        /// <summary>
        /// The parameters are ignored: instead of falling, the arrow flashes a small shock, plays
        /// the turn sound and removes itself.
        /// </summary>
        public override void EnterFallMode(bool bounce = true, bool zeroX = false, bool sound = true)
        {
            SmallShock smallShock = Cache.Create<SmallShock>();
            smallShock.Init(Position);
            Level.Add(smallShock);
            Sounds.sfx_boltArrowTurn.Play(base.X, 1f);
            RemoveSelf();
        }

        /// <summary>
        /// While turning, targets closer than 10 units (squared 100) are skipped; gentle seeking
        /// has no minimum.
        /// </summary>
        protected override float SeekMinDistSq
        {
            get
            {
                if (!turning)
                {
                    return 0f;
                }
                return 100f;
            }
        }

        /// <summary>
        /// Squared search radius: 80 units for gentle seeking (6400) and 160 units for sharp turns
        /// (25600).
        /// </summary>
        protected override float SeekRadiusSq
        {
            get
            {
                if (!turning)
                {
                    return 6400f;
                }
                return 25600f;
            }
        }

        /// <summary>
        /// Angle limit for the search: pi/6 (30 degrees) for gentle seeking and the tighter pi/7.5
        /// (24 degrees) for turns.
        /// </summary>
        protected override float SeekMaxAngle
        {
            get
            {
                if (!turning)
                {
                    return (float)Math.PI / 6f;
                }
                return (float)Math.PI / 7.5f;
            }
        }

        public override void OnPlayerCatch(Player player)
        {
            // A dangerous catch bursts into a shock circle owned by the catching player.
            if (Dangerous)
            {
                ShockCircle shockCircle = Cache.Create<ShockCircle>();
                shockCircle.Init(player.Position, player.PlayerIndex, player, ShockCircle.ShockTypes.BoltCatch);
                player.Level.Add(shockCircle);
                Sounds.sfx_boltArrowExplode.Play(base.X, 1f);
            }
        }

        public void OnEnemyCatch(Enemy enemy)
        {
            if (Dangerous)
            {
                ShockCircle shockCircle = Cache.Create<ShockCircle>();
                // Shocks from an enemy catch get player index -1 and no owner.
                shockCircle.Init(enemy.Position, -1, null, ShockCircle.ShockTypes.BoltCatch);
                Level.Add(shockCircle);
                Sounds.sfx_boltArrowExplode.Play(base.X, 1f);
            }
        }

        /// <summary>
        /// For turns, after the base check passes, the path is sampled every 3 units with the 6 by
        /// 6 box, skipping the first two samples and the last one. At a wrapped distance of 30, i
        /// is 10, so points 6 to 24 units out are tested. Any solid hit fails the check, and the
        /// collider is put back to NormalHitbox on both exits so later collisions use the normal
        /// box.
        /// </summary>
        protected override bool SightCheckTarget(Vector2 seekTo)
        {
            if (turning)
            {
                if (!base.SightCheckTarget(seekTo))
                {
                    return false;
                }
                Collider = turnHitbox;
                Vector2 step = WrapMath.Shortest(Position, seekTo);
                step.Normalize();
                step *= 3f;
                for (int i = (int)(WrapMath.WrapDistance(Position, seekTo) / 3f), j = 2; j < i - 1; j++)
                {
                    if (CollideCheck(GameTags.Solid, Position + step * (float)j))
                    {
                        Collider = NormalHitbox;
                        return false;
                    }
                }
                Collider = NormalHitbox;
                return true;
            }
            return base.SightCheckTarget(seekTo);
        }

        private Color BoltColor
        {
            get
            {
                return ArcherData.GetColorB(PlayerIndex, TeamColor);
            }
        }

        private Color BoltLightColor
        {
            get
            {
                return ArcherData.GetColorB(PlayerIndex, TeamColor);
            }
        }

        protected override void CreateGraphics()
        {
            // Both sprites cut 13 by 6 frames and loop frames 0 to 3, the buried one slightly
            // slower; the shared origin keeps both pivots on the same point.
            normalSprite = new Sprite<int>(TFGame.Atlas["arrows/boltArrow"], 13, 6);
            normalSprite.Add(0, 0.03f, 0, 1, 2, 3);
            normalSprite.Play(0);
            normalSprite.Origin = new Vector2(11f, 3f);
            buriedSprite = new Sprite<int>(TFGame.Atlas["arrows/boltArrowBuried"], 13, 6);
            buriedSprite.Add(0, 0.04f, 0, 1, 2, 3);
            buriedSprite.Play(0);
            buriedSprite.Origin = new Vector2(11f, 3f);
            Graphics = new Image[2]
            {
                normalSprite,
                buriedSprite
            };
            Add(Graphics);
        }

        protected override void InitGraphics()
        {
            normalSprite.Visible = true;
            buriedSprite.Visible = false;
            // Both sprites take the shooter's player and team colour; Init lights the arrow with
            // the inverse of that colour.
            normalSprite.Color = (buriedSprite.Color = BoltColor);
        }

        protected override void SwapToBuriedGraphics()
        {
            normalSprite.Visible = false;
            buriedSprite.Visible = true;
        }

        protected override void SwapToUnburiedGraphics()
        {
            normalSprite.Visible = true;
            buriedSprite.Visible = false;
        }

        /// <summary>
        /// Empty override: touching lava has no effect on this arrow.
        /// </summary>
        public override void HitLava()
        {
        }

        public override ArrowTypes ArrowType
        {
            get
            {
                return ArrowTypes.Bolt;
            }
        }

        public override bool CanCatchFire
        {
            get
            {
                return false;
            }
        }
    }
}
