/*
 * Arrow that explodes on its own 50 ticks after Init unless it is dropped first, and explodes at
 * once on lava. explodeAlarm is the fuse and is ticked by hand in Update. Drop stops the fuse,
 * which makes the arrow collectible again and stops a later catch from counting as a defuse.
 * canExplode limits Explode to one run per Init, even if both the alarm and lava fire.
 */
using Monocle;

namespace TowerFall
{
    public class BombArrow : Arrow
    {
        private Alarm explodeAlarm;

        private bool canExplode = true;

        private Sprite<int> normalSprite;

        private Sprite<int> buriedSprite;

        public BombArrow()
        {
            // Fuse of 50 alarm ticks. The alarm is never added as a component, so it advances only
            // in Update below.
            explodeAlarm = Alarm.Create(Alarm.AlarmMode.Persist, Explode, 50);
        }

        protected override void Init(LevelEntity owner, Microsoft.Xna.Framework.Vector2 position, float direction)
        {
            base.Init(owner, position, direction);
            // Resetting the guard, the animations and the fuse here means each Init begins a
            // fresh, unexploded 50-tick countdown.
            canExplode = true;
            normalSprite.Play(0);
            buriedSprite.Play(0);
            explodeAlarm.Start();
        }

        public override void Update()
        {
            base.Update();
            if (explodeAlarm.Active)
            {
                explodeAlarm.Update();
            }
        }

        public override void OnPlayerCatch(Player player)
        {
            base.OnPlayerCatch(player);
            // A defuse is counted for the catcher only when the fuse is still running and the
            // arrow is not in flight, so catching a shot bomb is not counted.
            if (explodeAlarm.Active && State != Arrow.ArrowStates.Shooting)
            {
                ref MatchStats reference = ref base.Level.Session.MatchStats[player.PlayerIndex];
                reference.BombsDefused = reference.BombsDefused + 1u;
            }
        }

        protected override void CreateGraphics()
        {
            normalSprite = new Sprite<int>(TFGame.Atlas["arrows/bombArrow"], 15, 6);
            // Animation 0 flickers frames 0 and 1 every 0.1 while armed; 1 holds frame 2 at the
            // blast; 2 is the still frame of a dropped bomb (frame 0 normal, frame 3 buried).
            normalSprite.Add(0, 0.1f, 0, 1);
            normalSprite.Add(1, 2);
            normalSprite.Add(2, 0);
            normalSprite.Origin = new Microsoft.Xna.Framework.Vector2(13f, 3f);
            buriedSprite = new Sprite<int>(TFGame.Atlas["arrows/bombArrowBuried"], 15, 6);
            buriedSprite.Add(0, 0.1f, 0, 1);
            buriedSprite.Add(1, 2);
            buriedSprite.Add(2, 3);
            buriedSprite.Origin = new Microsoft.Xna.Framework.Vector2(13f, 3f);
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
                normalSprite.Play(1);
                buriedSprite.Play(1);
                // Burrowed only when the arrow is buried in the corpse of a player who is not
                // friendly with its shooter.
                bool burrowed = State == Arrow.ArrowStates.Buried && BuriedIn.Entity is PlayerCorpse && !Level.Session.MatchSettings.IsFriendly((BuriedIn.Entity as PlayerCorpse).PlayerIndex, PlayerIndex);
                // The blast point is 10 units behind the arrow's position, opposite Direction,
                // floored to whole pixels. If Explosion.Spawn reports failure there, it retries at
                // the arrow's own position.
                Microsoft.Xna.Framework.Vector2 vector = Calc.Floor(Position + Calc.AngleToVector(Direction + (float)System.Math.PI, 10f));
                if (!Explosion.Spawn(Level, vector, PlayerIndex, burrowed))
                {
                    Explosion.Spawn(Level, Position, PlayerIndex, burrowed);
                }
                RemoveSelf();
                Sounds.pu_bombArrowExplode.Play(base.X);
            }
        }

        public override void Drop(int fallSide)
        {
            base.Drop(fallSide);
            // Stopping the fuse disarms the bomb: the alarm will no longer call Explode, and
            // IsCollectible defers to the base again.
            explodeAlarm.Stop();
            normalSprite.Play(2);
            buriedSprite.Play(2);
        }

        public override bool IsCollectible
        {
            get
            {
                // An armed bomb can never be collected.
                if (!explodeAlarm.Active)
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
                return ArrowTypes.Bomb;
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
