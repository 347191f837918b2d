/*
 * An enemy crystal patrols a loop of nodes, pauses to fire at a player it can see, and on death
 * sprays a colour-specific burst before leaving a falling crystal body behind. Three states share
 * the instance fields. Idle steers toward the current node and watches for a target once the shot
 * cooldown has run out. Shoot charges, fires and returns to Idle. Dead fires the parting shots,
 * then spawns the body and removes the crystal. The colour picks the sprite, light colour, bounty,
 * sounds, projectile type and death pattern.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace TowerFall
{
    public class EvilCrystal : Enemy
    {
        /// <summary>
        /// Index into nodes of the node being approached; it wraps modulo nodes.Length once a node
        /// is reached.
        /// </summary>
        private int nextNode;
        private Player target;
        private Counter canShootCounter;
        private Vector2 targetScale;
        private float killAngle;
        /// <summary>
        /// Last position at which the target was seen with an open path. Shoot aims here when no
        /// open path to the target's current position exists.
        /// </summary>
        private Vector2 spottedAt;
        private EvilCrystal.CrystalColors crystalColor;
        private Sprite<string> sprite;
        private Vector2[] nodes;
        /// <summary>
        /// Velocity that Speed eases toward while idle: a 0.5-length vector pointing at the current
        /// node.
        /// </summary>
        private Vector2 targetSpeed;
        private const int ST_IDLE = 0;
        private const int ST_SHOOT = 1;
        private const int ST_DEAD = 2;

        public EvilCrystal(
          Vector2 position,
          Facing facing,
          EvilCrystal.CrystalColors color,
          Vector2[] nodes)
          : base(position, facing, 3, 1, EvilCrystal.GetBounty(color), new ArrowTypes[0])
        {
            this.crystalColor = color;
            this.nodes = nodes;
            // The hitbox is 12 by 16 and centred on Position by its negative offsets. DeadEnter
            // later shrinks it to a centred 10 by 10 box.
            this.Collider = new WrapHitbox(12f, 16f, -6f, -8f);
            this.Tag(GameTags.LightSource);
            switch (color)
            {
                case EvilCrystal.CrystalColors.Red:
                    this.sprite = TFGame.SpriteData.GetSpriteString("Crystal");
                    this.LightColor = Calc.Invert(Color.Red);
                    break;
                case EvilCrystal.CrystalColors.Blue:
                    this.sprite = TFGame.SpriteData.GetSpriteString("BlueCrystal");
                    this.LightColor = Calc.Invert(Calc.HexToColor("00C4C7"));
                    break;
                case EvilCrystal.CrystalColors.Green:
                    this.sprite = TFGame.SpriteData.GetSpriteString("GreenCrystal");
                    this.LightColor = Calc.Invert(Calc.HexToColor("7AFF99"));
                    break;
                case EvilCrystal.CrystalColors.Pink:
                    this.sprite = TFGame.SpriteData.GetSpriteString("PrismCrystal");
                    this.LightColor = Calc.Invert(Calc.HexToColor("FFBDF0"));
                    break;
            }
            this.sprite.Play("idle");
            this.Add(this.sprite);
            this.BouncesOnPlayer = false;
            // Starts at 30, so a freshly spawned crystal waits out a cooldown before it first
            // looks for a target. ShootEnter sets it to 60 after each shot.
            this.canShootCounter = new Counter(30);
            this.LaserBounceStart = 7;
            this.targetScale = Vector2.One;
            // Registers the three states by index and name, matching the Idle, Shoot and Dead
            // method groups below.
            this.DefineState(ST_IDLE, "Idle");
            this.DefineState(ST_SHOOT, "Shoot");
            this.DefineState(ST_DEAD, "Dead");
        }

        /// <summary>
        /// Red, and anything else falling to the default, is worth 500. Blue, Green and Pink are
        /// each worth 600.
        /// </summary>
        private static int GetBounty(EvilCrystal.CrystalColors color)
        {
            switch (color)
            {
                case EvilCrystal.CrystalColors.Blue:
                    return 600;
                case EvilCrystal.CrystalColors.Green:
                    return 600;
                case EvilCrystal.CrystalColors.Pink:
                    return 600;
                default:
                    return 500;
            }
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            base.OnArrowHit(arrow);
            // The arrow always drops into fall mode instead of sticking, and the hit is reported
            // as handled.
            arrow.EnterFallMode(true, false, true);
            return true;
        }

        public override void Die(
          int killerIndex,
          Arrow arrow = null,
          Explosion explosion = null,
          ShockCircle shock = null)
        {
            base.Die(killerIndex, arrow, explosion, shock);
            // Tags are cleared after the base death logic runs, so the crystal stops being a light
            // source before the Dead state starts.
            this.UntagAll();
            this.State = ST_DEAD;
        }

        public override void Update()
        {
            // Each axis moves toward targetScale by at most 0.05 per frame at TimeMult 1. The 1.5
            // flash before Blue's second shot therefore shrinks back to the 0.8 charge scale in 14
            // frames.
            this.sprite.Scale.X = Calc.Approach(this.sprite.Scale.X, this.targetScale.X, 0.05f * Engine.TimeMult);
            this.sprite.Scale.Y = Calc.Approach(this.sprite.Scale.Y, this.targetScale.Y, 0.05f * Engine.TimeMult);
            base.Update();
        }

        public override void DoWrapRender()
        {
            if (this.Alive)
                this.sprite.DrawOutline();
            base.DoWrapRender();
        }

        private int IdleUpdate()
        {
            this.sprite.Play("idle");
            this.Speed = Calc.Approach(this.Speed, this.targetSpeed, 0.04f * Engine.TimeMult);
            // While the counter converts to true it is ticked here. IdleCoroutine only searches
            // for a target once it converts to false, so this is the shot cooldown.
            if ((bool)this.canShootCounter)
                this.canShootCounter.Update();
            return ST_IDLE;
        }

        private IEnumerator IdleCoroutine()
        {
            int lastNode = this.nextNode;
            while (true)
            {
                // Steers until within 10 units of the node, since 10 squared is 100. For example,
                // at (0,0) heading for a node at (30,0), the distance squared is 900, so
                // targetSpeed becomes (0.5,0).
                while (Vector2.DistanceSquared(this.Position, this.nodes[this.nextNode]) >= 100f)
                {
                    this.targetSpeed = this.nodes[this.nextNode] - this.Position;
                    this.targetSpeed = Calc.SafeNormalize(this.targetSpeed, 0.5f);
                    if (!(bool)this.canShootCounter)
                    {
                        // A found target records its position for Shoot's fallback aim and
                        // switches to Shoot. The yield break ends this coroutine, so patrol starts
                        // fresh on the next Idle entry.
                        this.target = this.GetClosestPlayerWithSight(10000f);
                        if (this.target != null)
                        {
                            this.spottedAt = this.target.Position;
                            this.State = ST_SHOOT;
                            yield break;
                        }
                    }
                    lastNode = this.nextNode;
                    yield return 10;
                }
                // The node has been reached, so advance with wrap-around; with three nodes, index
                // 2 goes back to 0.
                ++this.nextNode;
                this.nextNode %= this.nodes.Length;
                if (this.nextNode == lastNode)
                    yield return null;
            }
        }

        /// <summary>
        /// Resetting the cooldown on entry means Idle cannot retarget until 60 ticks of IdleUpdate
        /// have passed.
        /// </summary>
        private void ShootEnter() => this.canShootCounter.Set(60);

        /// <summary>
        /// Restores the normal scale target even if the state is left mid-charge, for example by
        /// Die forcing the Dead state.
        /// </summary>
        private void ShootLeave() => this.targetScale = Vector2.One;

        private int ShootUpdate()
        {
            // The crystal brakes to a stop while charging. Shoot then sets Speed to a recoil
            // vector, which this line bleeds off.
            this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 0.05f * Engine.TimeMult);
            return ST_SHOOT;
        }

        private IEnumerator ShootCoroutine()
        {
            // Shrinks while charging. The tween spins the sprite one full turn in a random
            // direction over 30, matching the 30 waited before the shot.
            this.targetScale = Vector2.One * 0.8f;
            this.sprite.Play("shoot", true);
            int dir = Calc.Choose<int>(Calc.Random, 1, -1);
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 30, true);
            tween.OnUpdate = t => this.sprite.Rotation = MathHelper.TwoPi * t.Eased * (float)dir;
            this.Add(tween);
            // The sound check relies on enum order. Pink is tested first, so ">= Green" only
            // catches Green, and Red and Blue take the plain charge sound.
            if (this.crystalColor == EvilCrystal.CrystalColors.Pink)
                Sounds.en_diamondCrystalCharge.Play(this.X);
            else if (this.crystalColor >= EvilCrystal.CrystalColors.Green)
                Sounds.en_greenCrystalCharge.Play(this.X);
            else
                Sounds.en_crystalCharge.Play(this.X);
            yield return 30;
            this.Shoot(this.target, false);
            // Blue fires a second volley only if the target is still visible after the first. It
            // flashes the sprite to 1.5 scale, then waits 5 or 10, with 5 twice as likely.
            if (this.crystalColor == EvilCrystal.CrystalColors.Blue && this.CanSeePlayer(this.target))
            {
                yield return 2;
                this.sprite.Scale = Vector2.One * 1.5f;
                this.sprite.Play("shoot", true);
                yield return Calc.Choose<int>(Calc.Random, 5, 5, 10);
                this.Shoot(this.target, true);
            }
            this.targetScale = Vector2.One;
            yield return 30;
            this.State = ST_IDLE;
        }

        private void Shoot(Player target, bool second)
        {
            // ShortestOpen writes the wrapped offset to the target into Speed. When it returns
            // false, Speed is overwritten with the wrapped offset to the last spotted position
            // instead.
            if (WrapMath.ShortestOpen(this.Level, this.Position, target.Position, out this.Speed))
                this.spottedAt = target.Position;
            else
                this.Speed = WrapMath.Shortest(this.Position, this.spottedAt);
            // The firing angle is taken before Speed is turned into recoil. SafeNormalize with
            // length -1 gives a unit vector pointing away from the shot.
            float angle = Calc.Angle(this.Speed);
            this.Speed = Calc.SafeNormalize(this.Speed, -1f);
            switch (this.crystalColor)
            {
                case EvilCrystal.CrystalColors.Red:
                    Sounds.en_crystalFire.Play(this.X, 1f);
                    this.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, this, this.Position, angle, new int?(), new int?()));
                    break;
                case EvilCrystal.CrystalColors.Blue:
                    Sounds.en_crystalFire.Play(this.X, 1f);
                    if (!second)
                    {
                        this.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, this, this.Position, angle, new int?(), new int?()));
                        break;
                    }
                    // Blue's second volley is two lasers at a fixed angular offset either side of
                    // the aim line, not one down the middle.
                    this.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, this, this.Position, angle + 0.17453294f, new int?(), new int?()));
                    this.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, this, this.Position, angle - 0.17453294f, new int?(), new int?()));
                    break;
                case EvilCrystal.CrystalColors.Green:
                    Sounds.en_greenCrystalFire.Play(this.X, 1f);
                    this.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Bolt, this, this.Position, angle, new int?(), new int?()));
                    break;
                case EvilCrystal.CrystalColors.Pink:
                    Sounds.en_diamondCrystalFire.Play(this.X, 1f);
                    this.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Prism, this, this.Position, angle, new int?(), new int?()));
                    break;
            }
        }

        private void DeadEnter()
        {
            // Records the direction opposite the crystal's motion at death. Green and Pink aim
            // their parting shots from it, and Red and Blue ignore it.
            this.killAngle = Calc.Angle(-this.Speed);
            this.Collider.Width = this.Collider.Height = 10f;
            this.Collider.Position = Vector2.One * -5f;
            // Wobbles the sprite's rotation as the crystal dies. The main sprite's outline stops
            // being drawn because Alive is now false.
            this.Add(Wiggler.Create(40, 4f, null, v => this.sprite.Rotation = 0.87266463f * v, true, true));
            if (this.crystalColor == EvilCrystal.CrystalColors.Pink)
                Sounds.en_diamondCrystalDeath.Play(this.X);
            else if (this.crystalColor == EvilCrystal.CrystalColors.Green)
                Sounds.en_greenCrystalDeath.Play(this.X);
            else
                Sounds.en_crystalDeath.Play(this.X);
        }

        private int DeadUpdate()
        {
            // Brakes four times harder than in Shoot so the dying crystal stops quickly.
            this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 0.2f * Engine.TimeMult);
            return ST_DEAD;
        }

        private IEnumerator DeadCoroutine()
        {
            this.sprite.Play("die");
            switch (this.crystalColor)
            {
                case EvilCrystal.CrystalColors.Red:
                case EvilCrystal.CrystalColors.Blue:
                    yield return 20;
                    int shotIndex = 0;
                    while (shotIndex < 4)
                    {
                        // shotIndex 0 to 3 gives -π/4, -3π/4, -5π/4 and -7π/4, the four diagonals,
                        // one every 3. A diagonal whose point 10 units out touches a solid is
                        // skipped, but its delay still passes.
                        float angle = -MathHelper.PiOver4 + -MathHelper.PiOver2 * (float)shotIndex;
                        if (!this.CollideCheck(GameTags.Solid, this.Position + Calc.AngleToVector(angle, 10f)))
                        {
                            Sounds.en_crystalFire.Play(this.X);
                            this.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Laser, this, this.Position, angle, new int?(-1), new int?(this.KillerIndex)));
                        }
                        yield return 3;
                        ++shotIndex;
                    }
                    yield return 20;
                    break;
                case EvilCrystal.CrystalColors.Green:
                    yield return 10;
                    // Tries killAngle first, then the opposite direction. Only the first clear
                    // direction fires because of the break, and if both are blocked nothing fires.
                    for (int index = 0; index < 2; ++index)
                    {
                        float angle = this.killAngle + MathHelper.Pi * (float)index;
                        if (!this.CollideCheck(GameTags.Solid, this.Position + Calc.AngleToVector(angle, 10f)))
                        {
                            Sounds.en_greenCrystalFire.Play(this.X);
                            this.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Bolt, this, this.Position, angle, new int?(-1), new int?(this.KillerIndex)));
                            break;
                        }
                    }
                    yield return 30;
                    break;
                case EvilCrystal.CrystalColors.Pink:
                    yield return 10;
                    int sweepDirection = Calc.Choose<int>(Calc.Random, 1, -1);
                    int spreadIndex = -1;
                    while (spreadIndex <= 1)
                    {
                        // spreadIndex -1, 0 and 1 fans three prisms around killAngle. The random
                        // sweepDirection only flips the order in which the two outer shots fire.
                        float angle = this.killAngle + 0.20943952f * (float)sweepDirection * (float)spreadIndex;
                        if (!this.CollideCheck(GameTags.Solid, this.Position + Calc.AngleToVector(angle, 10f)))
                        {
                            Sounds.en_diamondCrystalFire.Play(this.X);
                            this.Level.Add<Arrow>(Arrow.Create(ArrowTypes.Prism, this, this.Position, angle, new int?(-1), new int?(this.KillerIndex)));
                        }
                        yield return 2;
                        ++spreadIndex;
                    }
                    yield return 30;
                    break;
            }
            // The body is spawned before removal so it appears at the crystal's final position.
            this.CreatePhysicsObject();
            this.RemoveSelf();
        }

        private void CreatePhysicsObject()
        {
            HeavyPhysicsObject physicsObject;
            // Green and Pink have their own texture. Red and Blue both use the default crystal
            // texture, cropped to the same 20 by 20 region.
            switch (this.crystalColor)
            {
                case EvilCrystal.CrystalColors.Green:
                    physicsObject = new HeavyPhysicsObject(this.Position, TFGame.Atlas["enemies/crystal/greenCrystal"], new Rectangle(100, 0, 20, 20), Sounds.en_crystalFall);
                    break;
                case EvilCrystal.CrystalColors.Pink:
                    physicsObject = new HeavyPhysicsObject(this.Position, TFGame.Atlas["enemies/crystal/prismCrystal"], new Rectangle(100, 0, 20, 20), Sounds.en_crystalFall);
                    break;
                default:
                    physicsObject = new HeavyPhysicsObject(this.Position, TFGame.Atlas["enemies/crystal/crystal"], new Rectangle(100, 0, 20, 20), Sounds.en_crystalFall);
                    break;
            }
            // The body starts at rest regardless of how the crystal was moving.
            physicsObject.Speed = Vector2.Zero;
            this.Level.Add<HeavyPhysicsObject>(physicsObject);
        }

        /// <summary>
        /// The order matters: ShootCoroutine compares colours with &gt;=, so Pink must stay after
        /// Green.
        /// </summary>
        public enum CrystalColors
        {
            Red,
            Blue,
            Green,
            Pink,
        }
    }
}
