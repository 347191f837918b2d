/*
 * Arrow with the bomb arrow's fuse: an alarm armed in Init and ticked in Update calls Explode
 * once, lava explodes it at once, and dropping it defuses it. The blast comes from
 * Explosion.SpawnSuper with its own sound. The sprites loop a single three-frame animation, with
 * no separate lit or dropped pose.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class SuperBombArrow : Arrow
    {
        /// <summary>
        /// Makes Explode act only once per launch; Init re-arms it.
        /// </summary>
        private bool canExplode = true;
        private Alarm explodeAlarm;
        private Sprite<int> normalSprite;
        private Sprite<int> buriedSprite;

        public SuperBombArrow()
        {
            // A persistent alarm that calls Explode after 50 of its updates; only Init starts it.
            explodeAlarm = Alarm.Create(Alarm.AlarmMode.Persist, Explode, 50, false);
        }

        protected override void Init(LevelEntity owner, Vector2 position, float direction)
        {
            base.Init(owner, position, direction);

            canExplode = true;
            normalSprite.Play(0, true);
            buriedSprite.Play(0, true);
            explodeAlarm.Start();
        }

        public override void Update()
        {
            base.Update();
            // The fuse advances only through this call, so the fuse stops whenever this Update
            // stops running.
            if (explodeAlarm.Active)
                explodeAlarm.Update();
        }

        protected override void PlayShootSound()
        {
            Sounds.char_fireBombArrow.Play(X);
        }

        protected override void CreateGraphics()
        {
            normalSprite = new Sprite<int>(TFGame.Atlas["arrows/superBombArrow"], 15, 6, 0);
            normalSprite.Add(0, 0.1f, 0, 1, 2);
            normalSprite.Origin = new Vector2(13, 3);

            buriedSprite = new Sprite<int>(TFGame.Atlas["arrows/superBombArrowBuried"], 15, 6, 0);
            buriedSprite.Add(0, 0.1f, 0, 1, 2);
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
                // Treated as on a player only when the arrow is buried in the corpse of an
                // unfriendly player.
                bool onPlayer = State == ArrowStates.Buried && BuriedIn.Entity is PlayerCorpse && !Level.Session.MatchSettings.IsFriendly((BuriedIn.Entity as PlayerCorpse).PlayerIndex, PlayerIndex);

                // First tries 10 units back along the shaft, floored; if that spawn fails, it
                // retries at the arrow's own position.
                if (!Explosion.SpawnSuper(Level, Calc.Floor(Position + Calc.AngleToVector(Direction + (float)Math.PI, 10f)), PlayerIndex, onPlayer))
                {
                    Explosion.SpawnSuper(Level, Position, PlayerIndex, onPlayer);
                }

                RemoveSelf();
                Sounds.pu_superBombExplode.Play(X);
            }
        }

        public override void Drop(int fallSide)
        {
            base.Drop(fallSide);
            // Unlike the plain bomb, the animation keeps running after a drop; only the fuse
            // stops.
            explodeAlarm.Stop();
        }

        public override bool IsCollectible
        {
            // A bomb with a running fuse cannot be collected.
            get { return !explodeAlarm.Active && base.IsCollectible; }
        }

        public override ArrowTypes ArrowType
        {
            get { return ArrowTypes.SuperBomb; }
        }

        public override bool CanCatchFire
        {
            get { return false; }
        }
    }
}
