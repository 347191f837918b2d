/*
 * Runs one flying bat-style enemy, in four variants, through an idle, swoop and dead state
 * machine. Idle drifts and bobs while a coroutine polls for a visible nearby player; once the
 * shared swoop cooldown has run out and the player is in range, it switches to Swoop. The swoop
 * coroutine winds up, dives and returns to Idle. Dying shrinks the hitbox, plays variant effects
 * and enters Dead, where gravity, a delayed explosion for bomb types and a fade-out end with
 * removal. Arrow hits stick in the ArrowCushion until the bat explodes or its arrows are gone.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	/// <summary>
	/// Enemy base arguments 3 and 1 are passed through unchanged; the bounty comes from GetBounty
	/// so it matches the variant.
	/// </summary>
	public class Bat : Enemy
	{
        private const int ST_IDLE = 0;
        private const int ST_SWOOP = 1;
        private const int ST_DEAD = 2;

        /// <summary>
        /// Chosen once in the constructor and read by every variant switch: Bird swoops twice, and
        /// only Bomb and SuperBomb explode.
        /// </summary>
        private BatType batType;
        /// <summary>
        /// Kept as a typed reference to the same object as Collider so Die can shrink it in place.
        /// </summary>
        private WrapHitbox hitbox;
        private Sprite<string> sprite;
        private SineWave bobSine;
        /// <summary>
        /// Set by the idle coroutine just before entering Swoop and cleared in SwoopLeave, so it is
        /// only non-null while swooping.
        /// </summary>
        private Player target;
        private ArrowCushion arrowCushion;

        /// <summary>
        /// Set to 30 at construction and 60 on every swoop start; Update advances it only outside
        /// Swoop, so the pause runs after each swoop ends.
        /// </summary>
        private Counter swoopCooldown;
        /// <summary>
        /// Every variant sets 2.2; it is the length of the dive velocity in SwoopCoroutine.
        /// </summary>
        private float swoopSpeed;
        /// <summary>
        /// Horizontal distance within which IdleCoroutine starts a swoop: 80 for the bats, 100 for
        /// Bird.
        /// </summary>
        private int detectXRange;
        /// <summary>
        /// Velocity that SwoopUpdate eases Speed toward; the swoop coroutine sets it and horizontal
        /// and vertical collisions zero one axis of it.
        /// </summary>
        private Vector2 swoopTargetSpeed;

        /// <summary>
        /// Returns the score for a variant, for example 300 for Bomb; any value outside the enum
        /// gets 100, like Eye.
        /// </summary>
        public static int GetBounty(BatType batType)
        {
            switch (batType)
            {
                default: return 100;
                case BatType.Eye: return 100;
                case BatType.Bomb: return 300;
                case BatType.SuperBomb: return 400;
                case BatType.Bird: return 200;
            }
        }

        public enum BatType
        {
            Eye,
            Bomb,
            SuperBomb,
            Bird
        }

        /// <summary>
        /// Only the hitbox sizes, sprite and detect range differ by variant; the shared setup
        /// follows the switch.
        /// </summary>
        public Bat(Vector2 position, Facing facing, BatType batType)
            : base(position, facing, 3, 1, GetBounty(batType))
        {
            Tag(GameTags.LightSource);

            this.batType = batType;

            switch (batType)
            {
                case BatType.Eye:
                    Collider = hitbox = new WrapHitbox(14, 8, -7, -6);
                    TargetCollider = new WrapHitbox(18, 14, -9, -7);
                    sprite = TFGame.SpriteData.GetSpriteString("EyeBat");
                    swoopSpeed = 2.2f;
                    detectXRange = 80;
                    break;
                case BatType.Bomb:
                    Collider = hitbox = new WrapHitbox(14, 8, -7, -6);
                    TargetCollider = new WrapHitbox(18, 14, -9, -7);
                    sprite = TFGame.SpriteData.GetSpriteString("BomBat");
                    swoopSpeed = 2.2f;
                    detectXRange = 80;
                    break;
                case BatType.SuperBomb:
                    Collider = hitbox = new WrapHitbox(14, 8, -7, -6);
                    TargetCollider = new WrapHitbox(18, 14, -9, -7);
                    sprite = TFGame.SpriteData.GetSpriteString("SuperBomBat");
                    swoopSpeed = 2.2f;
                    detectXRange = 80;
                    break;
                case Bat.BatType.Bird:
                    // Bird's boxes are 2 wider in the body and 2 wider in the target box than the
                    // bat variants, with offsets kept centered.
                    Collider = hitbox = new WrapHitbox(16, 8, -8, -6);
                    TargetCollider = new WrapHitbox(20, 14, -10, -7);
                    sprite = TFGame.SpriteData.GetSpriteString("Crow");
                    swoopSpeed = 2.2f;
                    detectXRange = 100;
                    break;
            }

            // Explosions are tested against one point, the collider's center.
            ExplosionCheckOffsets = new Vector2[] { Collider.Center, };

            sprite.Play("fly");
            Add(sprite);

            Add(bobSine = new SineWave(60));

            Add(arrowCushion = new ArrowCushion(true, true));
            
            swoopCooldown = new Counter(30);

            // The Idle, Swoop and Dead method groups below share these state names.
            DefineState(ST_IDLE, "Idle");
            DefineState(ST_SWOOP, "Swoop");
            DefineState(ST_DEAD, "Dead");
        }

        protected override void OnPlayerTouch(Player player)
        {
            base.OnPlayerTouch(player);

            // Only Bomb explodes on contact; SuperBomb and the others only run the base touch
            // handling.
            if (batType == BatType.Bomb)
                Explode();
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            // The bat takes the arrow's velocity, and the cushion is turned to that heading so the
            // stuck arrow points the way it flew.
            Speed = arrow.Speed;
            arrowCushion.Rotation = Calc.Angle(Speed);
            arrowCushion.AddArrow(arrow);

            Die(arrow.PlayerIndex);

            return true;
        }

        public override void Update()
        {
            base.Update();

            // The cooldown advances only outside Swoop and only while the counter reads true, so
            // it stops once it has run down.
            if (State != ST_SWOOP && swoopCooldown)
                swoopCooldown.Update();

            // Recovers squash and stretch toward 1 at 0.04 per step while keeping the sign of
            // Facing; after a wall hit sets X to 0.6, about 10 steps at TimeMult 1 bring it back
            // to 1.
            sprite.Scale.X = Calc.Approach(Math.Abs(sprite.Scale.X), 1, 0.04f * Engine.TimeMult) * (int)Facing;
            sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1, 0.04f * Engine.TimeMult);
        }

        public override void DoWrapRender()
        {
            if (Alive)
                sprite.DrawOutline();
            base.DoWrapRender();
        }

        public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
        {
            base.Die(killerIndex, arrow, explosion);

            // Shrinks the body to a 6x6 box centered on the origin for the falling corpse.
            hitbox.Width = 6;
            hitbox.Position.X = -3;
            hitbox.Height = 6;
            hitbox.Position.Y = -3;

            switch (batType)
            {
                case BatType.Eye:
                    Sounds.en_eyeBatDeath.Play(X);
                    CreateWings(TFGame.Atlas["enemies/bat/eyeBatWing"]);
                    break;
                case BatType.Bomb:
                    Sounds.en_bombBatDeath.Play(X);
                    CreateWings(TFGame.Atlas["enemies/bat/bomBatWing"]);
                    break;
                case BatType.SuperBomb:
                    Sounds.en_superBombBatDeath.Play(X);
                    CreateWings(TFGame.Atlas["enemies/bat/bomBatWing"]);
                    break;
                case BatType.Bird:
                    Sounds.en_crowDeath.Play(X);
                    Level.ParticlesBG.Emit(Particles.EnBirdDie, 20, sprite.RenderPosition, Vector2.One * 10);
                    break;
            }

            // Untagging happens after the base Die and the effects, and is followed by the switch
            // to Dead, whose enter hook handles the light.
            UntagAll();
            State = ST_DEAD;
        }

        private void CreateWings(Subtexture subtexture)
        {
            // Spawns a pair of wings 3 pixels left and right of center and 3 up; the boolean
            // differs between the two.
            FloatyPhysicsObject wing = new FloatyPhysicsObject(Position + new Vector2(-3, -3), subtexture, true, Sounds.sfx_endropWings);
            Level.Add(wing);

            wing = new FloatyPhysicsObject(Position + new Vector2(3, -3), subtexture, false, Sounds.sfx_endropWings);
            Level.Add(wing);
        }

        protected override void OnCollideH(Solid solid)
        {
            base.OnCollideH(solid);
            // A horizontal hit squashes the sprite narrow and tall; Update eases it back.
            sprite.Scale.X = 0.6f;
            sprite.Scale.Y = 1.2f;

            // A swoop loses its horizontal motion both now and as a target, while a corpse bounces
            // back at half speed, for example 2 becomes -1.
            if (State == ST_SWOOP)
                swoopTargetSpeed.X = Speed.X = 0;
            else if (State == ST_DEAD)
                Speed.X *= -0.5f;
        }

        protected override void OnCollideV(Solid solid)
        {
            base.OnCollideV(solid);
            // A vertical hit squashes the sprite wide and flat.
            sprite.Scale.X = 1.2f;
            sprite.Scale.Y = 0.6f;

            if (State == ST_SWOOP)
                swoopTargetSpeed.Y = Speed.Y = 0;
            else if (State == ST_DEAD)
            {
                // A corpse landing at 0.5 or faster hops up at -0.5; slower landings stop, so the
                // bounce can't repeat forever.
                if (Speed.Y >= .5f)
                    Speed.Y = -.5f;
                else
                    Speed.Y = 0;
            }
        }

        private void Explode()
        {
            // Nothing happens without a Level. Eye and Bird spawn no explosion but still drop
            // arrows and remove themselves.
            if (Level != null)
            {
                if (batType == BatType.Bomb)
                {
                    Sounds.pu_bombArrowExplode.Play(X);
                    Explosion.Spawn(Level, Position, KillerIndex, false);
                }
                else if (batType == BatType.SuperBomb)
                {
                    Sounds.pu_superBombExplode.Play(X);
                    Explosion.SpawnSuper(Level, Position, KillerIndex, false);
                }
                // Stuck arrows are released with the bat's current velocity before the bat is
                // removed.
                arrowCushion.ReleaseArrows(Speed);
                RemoveSelf();
            }
        }

        private int IdleUpdate()
        {
            // Eases toward 0.5 horizontally in the facing direction and a vertical bob of 0.3
            // times the sine value, at 0.2 per step.
            Speed = Calc.Approach(Speed, new Vector2((int)Facing * 0.5f, bobSine.Value * 0.3f), 0.2f * Engine.TimeMult);
            
            // Probes one pixel ahead and turns around on touching a solid.
            if (CollideCheck(GameTags.Solid, Position + Vector2.UnitX * (int)Facing))
                Facing = (Facing)(-(int)Facing);

            return ST_IDLE;
        }

        private IEnumerator IdleCoroutine()
        {
            // Waits 10 before the first check, then polls every 5.
            yield return 10;

            while (true)
            {
                if (!swoopCooldown)
                {
                    // Passes 120 squared, so the search limit is given as a squared value.
                    target = GetClosestPlayerWithSight(120 * 120);
                    if (target != null)
                    {
                        // A swoop starts only within detectXRange horizontally and when the
                        // vertical difference is at least -10.
                        if (WrapMath.AbsDiffX(X, target.X) <= detectXRange && WrapMath.DiffY(Y, target.Y) >= -10)
                            State = ST_SWOOP;
                    }
                }
                yield return 5;
            }
        }

        private void IdleEnter()
        {
            bobSine.Restart();
        }

        private void IdleLeave()
        {
            // The bob stops outside Idle and IdleEnter restarts it.
            bobSine.Active = false;
        }

        private void SwoopEnter()
        {
            // The cooldown is set at the start, but Update only advances it once the swoop is
            // over.
            swoopCooldown.Set(60);
            sprite.Play("swoop");
        }

        private int SwoopUpdate()
        {
            // Eases toward the target velocity at 0.5 per step, faster than the idle 0.2.
            Speed = Calc.Approach(Speed, swoopTargetSpeed, 0.5f * Engine.TimeMult);
            return ST_SWOOP;
        }

        private IEnumerator SwoopCoroutine()
        {
            // Bird makes up to two dives, the others one.
            int swoops = (batType == BatType.Bird ? 2 : 1);
            for (int i = 0; i < swoops; i++)
            {
                float diffX = WrapMath.DiffX(X, target.X);
                // Turns to face the target unless it is exactly level horizontally.
                if (diffX != 0)
                    Facing = (Facing)Math.Sign(diffX);

                WrapMath.ShortestOpen(Level, Position, target.Position, out swoopTargetSpeed);
                // A length of -0.3 points the velocity slightly away from the target, a small
                // recoil before the dive.
                swoopTargetSpeed = Calc.SafeNormalize(swoopTargetSpeed, -0.3f);

                if (batType == BatType.Bird && i == 0)
                    Sounds.en_crowPreDive.Play(X);

                yield return 10;
                
                switch (batType)
                {
                    case BatType.Eye:
                        Sounds.en_eyeBatSwoop.Play(X);
                        // Each variant spawns an attack with its own size and numbers; the bomb
                        // types pass Explode as a callback.
                        EnemyAttack.Spawn(Level, this, new Vector2(5), 10, 10, 18);
                        break;
                    case BatType.Bomb:
                        Sounds.en_bombBatSwoop.Play(X);
                        EnemyAttack.Spawn(Level, this, new Vector2(5), 10, 10, 18, Explode);
                        break;
                    case BatType.SuperBomb:
                        Sounds.en_superBombBatSwoop.Play(X);
                        EnemyAttack.Spawn(Level, this, new Vector2(5), 10, 10, 18, Explode);
                        break;
                    case BatType.Bird:
                        if (i == 0)
                            Sounds.en_crowDive1.Play(X);
                        else
                            Sounds.en_crowDive2.Play(X);
                        EnemyAttack.Spawn(Level, this, new Vector2(6, 5), 12, 10, 18);
                        break;
                }

                Vector2 shortest;
                // Within 80 units (6400 is 80 squared) and with an open path, it dives straight at
                // the target at swoopSpeed. Otherwise the recoil vector is rescaled by -2.2,
                // turning the recoil round into a dive along the original line.
                if (WrapMath.ShortestOpen(Level, Position, target.Position, out shortest) && shortest.LengthSquared() < 6400)
                    swoopTargetSpeed = Calc.SafeNormalize(shortest, swoopSpeed);
                else
                    swoopTargetSpeed = Calc.SafeNormalize(swoopTargetSpeed, -swoopSpeed);

                yield return 20;

                // Before Bird's second dive it gives up if the vertical difference is below -20 or
                // the target is out of sight.
                if (i < swoops - 1)
                {
                    if (WrapMath.DiffY(Y, target.Y) < -20 || !CanSeePlayer(target))
                        break;
                }
            }

            State = ST_IDLE;
        }

        private void SwoopLeave()
        {
            target = null;
            sprite.Play("fly");
        }

        private void SwoopCollideH(Solid solid)
        {
            // Any solid hit during a swoop stops the bat and ends the swoop.
            Speed = Vector2.Zero;
            State = ST_IDLE;
        }

        private void SwoopCollideV(Solid solid)
        {
            Speed = Vector2.Zero;
            State = ST_IDLE;
        }

        private void DeadEnter()
        {
            // The bat's own light turns off and a pooled LightFade takes its place.
            LightVisible = false;
            LightFade light = Cache.Create<LightFade>();
            light.Init(this, this);
            Level.Add(light);
        }

        private int DeadUpdate()
        {
            if (batType == BatType.Bird)
            {
                // Bird's corpse shows rising, falling or resting frames from the sign of vertical
                // speed; the bats always play "dead".
                int hSign = Math.Sign(Speed.Y);
                if (hSign < 0)
                    sprite.Play("fallingUp");
                else if (hSign > 0)
                    sprite.Play("fallingDown");
                else
                    sprite.Play("dead");
            }
            else
                sprite.Play("dead");

            // On ground, one pixel below, horizontal speed fades twice as fast and the arrows
            // point straight down.
            if (CollideCheck(GameTags.Solid, this.Position + Vector2.UnitY))
            {
                Speed.X = Calc.Approach(Speed.X, 0, 0.2f * Engine.TimeMult);
                arrowCushion.Rotation = (float)(Math.PI * 0.5f);
            }
            else
            {
                Speed.X = Calc.Approach(Speed.X, 0, 0.1f * Engine.TimeMult);
                // In the air, gravity adds 0.225 per step up to 2.7, so a fall from rest reaches
                // the cap after 12 steps.
                Speed.Y = Math.Min(Speed.Y + 0.225f * Engine.TimeMult, 2.7f);
                arrowCushion.Rotation = Calc.Angle(Speed);
            }

            return ST_DEAD;
        }

        private IEnumerator DeadCoroutine()
        {
            // Bomb and SuperBomb corpses explode 10 after death.
            if (batType == BatType.Bomb || batType == BatType.SuperBomb)
            {
                yield return 10;
                Explode();
            }

            yield return 60;

            // The fade waits until every stuck arrow has left the cushion.
            while (arrowCushion.Count > 0)
                yield return 10;

            // The fade lasts 120, scaling the color from full to transparent, and then removes the
            // bat.
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 120, true);
            tween.OnUpdate = delegate(Tween t)
            {
                sprite.Color = Color.White * (1 - t.Eased);
            };
            tween.OnComplete = delegate(Tween t)
            {
                RemoveSelf();
            };
            Add(tween);
        }
	}
}
