/*
 * Arrow that explodes only when its detonator, a player or an enemy, sets it off, or when it
 * touches lava. While it has a detonator it cannot be collected, cycles eye animations and pings
 * every 120 ticks; a catch releases a player detonator. For enemy detonators, the arrow itself
 * checks every 30 ticks and may go off when a visible player is close while the enemy is far away
 * or behind a wall. RemoveDetonator releases the link and runs on catch, on removal, on explosion
 * and when an enemy detonator dies.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class TriggerArrow : Arrow
    {
        private Player playerDetonator;

        private Enemy enemyDetonator;

        private Alarm primed;

        private Alarm enemyDetonateCheck;

        private Sprite<int> normalSprite;

        private Sprite<int> buriedSprite;

        private Sprite<int> eyeballSprite;

        private Sprite<int> pupilSprite;

        public TriggerArrow()
        {
            LightRadius = 70f;
            // Both alarms are added as components, so they tick with the entity: primed loops
            // every 120 ticks and the enemy check every 30.
            primed = Alarm.Create(Alarm.AlarmMode.Looping, Ping, 120, false);
            Add(primed);
            enemyDetonateCheck = Alarm.Create(Alarm.AlarmMode.Looping, EnemyDetonateCheck, 30, false);
            Add(enemyDetonateCheck);
        }

        protected override void Init(LevelEntity owner, Vector2 position, float direction)
        {
            base.Init(owner, position, direction);
            LightVisible = true;
            playerDetonator = null;
            enemyDetonator = null;
            normalSprite.Rate = 1f;
            normalSprite.Play(0);
            // The ping alarm runs for every arrow, but Ping does nothing until a detonator is set.
            // The enemy check stays stopped until SetDetonator(Enemy) starts it.
            primed.Start();
            enemyDetonateCheck.Stop();
            // An arrow shot by an enemy is armed by that enemy straight away.
            if (owner is Enemy)
            {
                SetDetonator(owner as Enemy);
            }
        }

        public override void Update()
        {
            base.Update();
            // A dead enemy can no longer detonate, so the arrow is released and becomes
            // collectible again.
            if (enemyDetonator != null && !enemyDetonator.Alive)
            {
                RemoveDetonator();
            }
        }

        public override void Render()
        {
            int currentFrame;
            Sprite<int> pupil = pupilSprite;
            Sprite<int> eyeball = eyeballSprite;
            // Copies the eye animation frame to the buried, eyeball and pupil sprites before
            // drawing, so all four layers always show the same frame.
            buriedSprite.CurrentFrame = (currentFrame = normalSprite.CurrentFrame);
            int frame = currentFrame;
            eyeball.CurrentFrame = frame;
            pupil.CurrentFrame = frame;
            base.Render();
        }

        public override void Removed()
        {
            // Releasing here removes the arrow from a player detonator's list when it leaves the
            // scene.
            base.Removed();
            RemoveDetonator();
        }

        public override void OnPlayerCatch(Player player)
        {
            base.OnPlayerCatch(player);
            // Only a player-armed arrow counts as defused; as with bombs, catching one still in
            // flight is not counted.
            if (playerDetonator != null)
            {
                playerDetonator.RemoveTriggerArrow(this);
                RemoveDetonator();
                if (State != ArrowStates.Shooting)
                {
                    ref MatchStats reference = ref base.Level.Session.MatchStats[player.PlayerIndex];
                    reference.BombsDefused = reference.BombsDefused + 1u;
                }
            }
        }

        public void SetDetonator(Player player)
        {
            playerDetonator = player;
            PlayEyeAnim();
        }

        public void SetDetonator(Enemy enemy)
        {
            enemyDetonator = enemy;
            PlayEyeAnim();
            enemyDetonateCheck.Start();
        }

        public void Detonate()
        {
            // Clearing both links first means Explode's RemoveDetonator will not call back into
            // the player's RemoveTriggerArrow. The scene check skips arrows that are already gone
            // or marked for removal.
            enemyDetonator = null;
            playerDetonator = null;
            if (Scene != null && !MarkedForRemoval)
            {
                Explode();
            }
        }

        public void RemoveDetonator()
        {
            LightVisible = false;
            // The field is cleared before calling RemoveTriggerArrow, so any call back into this
            // method finds no player and stops.
            Player player = playerDetonator;
            playerDetonator = null;
            if (player != null)
            {
                player.RemoveTriggerArrow(this);
            }
            enemyDetonator = null;
            normalSprite.Rate = 1f;
            normalSprite.Play(0);
        }

        /// <summary>
        /// Runs on the 30-tick loop with a one-in-two chance each time. It detonates only if the
        /// enemy is more than 45 units (squared 2025) from the blast point or cut off from it by
        /// solids, and some detectable player is within squared distance 2041 of that point with a
        /// clear line. The first such player found triggers it.
        /// </summary>
        private void EnemyDetonateCheck()
        {
            if (enemyDetonator != null && Calc.Chance(Calc.Random, 0.5f) && enemyDetonator != null)
            {
                // The same point Explode uses as its blast centre: 10 units behind the arrow's
                // position.
                Vector2 point = Calc.Floor(Position + Calc.AngleToVector(Direction + (float)System.Math.PI, 10f));
                if ((enemyDetonator.Position - point).LengthSquared() > 2025f || WrapMath.WrapLineHit(Level, GameTags.Solid, point, enemyDetonator.Position))
                {
                    foreach (Player player in Level.Players)
                    {
                        if (player.Detectable(Position) && (player.Position - point).LengthSquared() <= 2041f && !WrapMath.WrapLineHit(Level, GameTags.Solid, point, player.Position))
                        {
                            Detonate();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detonates every other trigger arrow whose enemy detonator equals this one's. When this
        /// arrow has none, that includes every other trigger arrow without an enemy detonator.
        /// </summary>
        private void EnemyDetonateOtherArrowsCheck()
        {
            foreach (Arrow item in Level[GameTags.Arrow])
            {
                if (item != this && item.ArrowType == ArrowTypes.Trigger && ((item as TriggerArrow).enemyDetonator == enemyDetonator))
                {
                    (item as TriggerArrow).Detonate();
                }
            }
        }

        private void Ping()
        {
            // Pings only while armed, so unarmed arrows stay silent even though the alarm always
            // runs.
            if (playerDetonator != null || enemyDetonator != null)
            {
                Sounds.pu_triggerArrowPrimed.Play(base.X);
                StartWiggle();
            }
        }

        /// <summary>
        /// True when the given enemy is this arrow's detonator; a null enemy matches arrows with no
        /// enemy detonator.
        /// </summary>
        public override bool TriggerBelongsTo(Enemy enemy)
        {
            return enemyDetonator == enemy;
        }

        protected override void CreateGraphics()
        {
            normalSprite = TFGame.SpriteData.GetSpriteInt("TriggerArrow");
            // Each completion of a non-idle animation chains into another random one, so an armed
            // arrow keeps varying its eye until RemoveDetonator plays animation 0.
            normalSprite.OnAnimationComplete = delegate(Sprite<int> s)
            {
                if (s.CurrentAnimID != 0)
                {
                    PlayEyeAnim();
                }
            };
            buriedSprite = TFGame.SpriteData.GetSpriteInt("TriggerArrowBuried");
            eyeballSprite = TFGame.SpriteData.GetSpriteInt("TriggerArrowEyeball");
            pupilSprite = TFGame.SpriteData.GetSpriteInt("TriggerArrowPupil");
            Graphics = new Image[4]
            {
                normalSprite,
                buriedSprite,
                eyeballSprite,
                pupilSprite
            };
            Add(Graphics);
        }

        protected override void InitGraphics()
        {
            normalSprite.Visible = true;
            buriedSprite.Visible = false;
            // The eyeball is the archer's second colour blended 75% toward white; the pupil uses
            // the first colour.
            eyeballSprite.Color = Color.Lerp(ArcherData.GetColorB(CharacterIndex, ArcherData.ArcherTypes.Normal, TeamColor), Color.White, 0.75f);
            pupilSprite.Color = ArcherData.GetColorA(CharacterIndex, ArcherData.ArcherTypes.Normal, TeamColor);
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

        private void PlayEyeAnim()
        {
            // Picks any animation except 0, the idle look that RemoveDetonator restores; with 4
            // animations, Next(3) gives 0 to 2, so IDs 1 to 3.
            int animID = Calc.Random.Next(normalSprite.TotalAnimations - 1) + 1;
            normalSprite.Rate = Calc.Range(Calc.Random, 0.8f, 0.2f);
            normalSprite.Play(animID, true);
        }

        public override void HitLava()
        {
            Explode();
        }

        private Explosion Explode()
        {
            // Releases the detonator before blowing up, so the player's trigger list no longer
            // holds this arrow.
            RemoveDetonator();
            // Same corpse rule and blast point as the bomb arrow: burrowed only inside a
            // non-friendly player's corpse. The blast is tried first 10 units behind the arrow,
            // then at its own position if SpawnGet returns null.
            bool burrowed = State == Arrow.ArrowStates.Buried && BuriedIn.Entity is PlayerCorpse && !Level.Session.MatchSettings.IsFriendly((BuriedIn.Entity as PlayerCorpse).PlayerIndex, PlayerIndex);
            Vector2 vector = Calc.Floor(Position + Calc.AngleToVector(Direction + (float)Math.PI, 10f));
            Explosion explosion = Explosion.SpawnGet(Level, vector, PlayerIndex, burrowed, true, false);
            if (explosion == null)
            {
                explosion = Explosion.SpawnGet(Level, Position, PlayerIndex, burrowed, true, false);
            }
            // A frozen arrow's FrozenPlayer is hurt directly, pushed away from the blast centre,
            // with Vector2.UnitY as the direction when the two positions coincide.
            if (Frozen && FrozenPlayer != null)
            {
                FrozenPlayer.Hurt(explosion, Calc.SafeNormalize(FrozenPlayer.Position - explosion.Position, Vector2.UnitY));
            }
            RemoveSelf();
            Sounds.pu_bombArrowExplode.Play(base.X, 1f);
            return explosion;
        }

        public override bool IsCollectible
        {
            get
            {
                // Collectible only when no detonator of either kind is attached.
                if (playerDetonator == null && enemyDetonator == null)
                {
                    return base.IsCollectible;
                }
                return false;
            }
        }

        public override ArrowTypes ArrowType
        {
            get
            {
                return ArrowTypes.Trigger;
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
