/*
 * Arrow that explodes a fixed time after launch, or at once on touching lava, unless it is dropped
 * first. Init arms an alarm that Update ticks by hand; when the alarm fires, Explode spawns the
 * blast once and removes the arrow. Drop stops the alarm, and the arrow can be collected only once
 * the alarm is no longer running.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class BombArrow : Arrow
    {
        /// <summary>
        /// Guards Explode so that the alarm and lava together cannot cause two blasts; Init resets
        /// it.
        /// </summary>
        private bool canExplode = true;
        private Alarm explodeAlarm;
        private Sprite<int> normalSprite;
        private Sprite<int> buriedSprite;

        public BombArrow()
        {
            // A persistent alarm that calls Explode after 50 of its updates; it is not started
            // here, only in Init.
            explodeAlarm = Alarm.Create(Alarm.AlarmMode.Persist, Explode, 50, false);
        }

        protected override void Init(LevelEntity owner, Vector2 position, float direction)
        {
            base.Init(owner, position, direction);

            canExplode = true;
            normalSprite.Play(0, false);
            buriedSprite.Play(0, false);
            explodeAlarm.Start();
        }

        public override void Update()
        {
            base.Update();
            // Nothing else ticks the alarm, so it advances only through this call.
            if (explodeAlarm.Active)
                explodeAlarm.Update();
        }

        protected override void PlayShootSound()
        {
            Sounds.char_fireBombArrow.Play(X);
        }

        protected override void CreateGraphics()
        {
            // Animation 0 loops frames 0 and 1; animations 1 and 2 are single-frame poses for the
            // lit and dropped states, and their frames differ between the two sheets.
            normalSprite = new Sprite<int>(TFGame.Atlas["arrows/bombArrow"], 15, 6, 0);
            normalSprite.Add(0, 0.1f, 0, 1);
            normalSprite.Add(1, 2);
            normalSprite.Add(2, 0);
            normalSprite.Origin = new Vector2(13, 3);

            buriedSprite = new Sprite<int>(TFGame.Atlas["arrows/bombArrowBuried"], 15, 6, 0);
            buriedSprite.Add(0, 0.1f, 0, 1);
            buriedSprite.Add(1, 2);
            buriedSprite.Add(2, 3);
            buriedSprite.Origin = new Vector2(13, 3);

            Graphics = new Image[]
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

        public override void HitLava()
        {
            Explode();
        }

        private void Explode()
        {
            if (canExplode)
            {
                canExplode = false;
                normalSprite.Play(1, false);
                buriedSprite.Play(1, false);

                // The blast counts as on a player only when the arrow is buried in the corpse of a
                // player who is not friendly to the shooter.
                bool onPlayer = State == ArrowStates.Buried && BuriedIn.Entity is PlayerCorpse && !Level.Session.MatchSettings.IsFriendly((BuriedIn.Entity as PlayerCorpse).PlayerIndex, PlayerIndex);

                // Spawns the blast 10 units back along the shaft, floored to whole units; if that
                // spawn reports failure, it retries at the arrow's own position.
                if (!Explosion.Spawn(Level, Calc.Floor(Position + Calc.AngleToVector(Direction + (float)Math.PI, 10f)), PlayerIndex, onPlayer))
                {
                    Explosion.Spawn(Level, Position, PlayerIndex, onPlayer);
                }

                RemoveSelf();
                Sounds.pu_bombArrowExplode.Play(X);
            }
        }

        public override void Drop(int fallSide)
        {
            base.Drop(fallSide);
            // A dropped bomb stays defused, since only Init starts the alarm again.
            explodeAlarm.Stop();
            normalSprite.Play(2, false);
            buriedSprite.Play(2, false);
        }

        public override bool IsCollectible
        {
            get
            {
                // Not collectible while the fuse is counting, so a live bomb cannot be picked up.
                return !explodeAlarm.Active && base.IsCollectible;
            }
        }

        public override ArrowTypes ArrowType
        {
            get { return ArrowTypes.Bomb; }
        }

        public override bool CanCatchFire
        {
            get { return false; }
        }
    }
}
