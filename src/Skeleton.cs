/*
 * An enemy archer that patrols, spots players, chases, shoots and dodges, driven by four states
 * (idle, alert, shoot, dodge) registered by name in the constructor. Each frame, Update applies
 * gravity, steering and animation, then runs the base update, then makes random dodge rolls
 * against visible players and nearby arrows. Flags chosen at construction add wings, a one-hit
 * shield, a mimic form that copies a player's archer on first contact, or a jester form that warps
 * between event points. Counters shared across states gate dodging, shooting, jumping, flapping
 * and gliding. failChanceAdd rises with each dodge and decays while idle.
 */
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using System;
using System.Collections;

namespace TowerFall
{
	public class Skeleton : Enemy
	{
		/// <summary>
		/// Sprite choice is by priority: jester first, then mimic, then the arrow type. Both
		/// arrow-type slots of the base are filled with the same value.
		/// </summary>
		public Skeleton(Vector2 position, Facing facing, ArrowTypes arrows = ArrowTypes.Normal, bool special = false, bool wings = false, bool mimic = false, bool jester = false, bool boss = false) : base(position, facing, 4, 1, GetBounty(arrows, boss), arrows, arrows)
		{
			Collider = new WrapHitbox(10f, 12f, -5f, -4f);
			// The target hitbox is 2 px larger on each axis than the collision hitbox.
			TargetCollider = new WrapHitbox(12f, 14f, -6f, -7f);
			Tag(GameTags.LightSource);
			LightRadius = 60f;
			this.canMimic = mimic;
			this.jester = jester;
			CollectArrowsHitbox = new WrapHitbox(20f, 24f, -10f, -12f);
			// Explosions are tested at the four edge midpoints of the collider.
			ExplosionCheckOffsets = new Vector2[]
			{
				Collider.TopCenter,
				Collider.BottomCenter,
				Collider.CenterLeft,
				Collider.CenterRight
			};
            BouncesOnPlayer = true;
            LaserBounceStart = 6;
			if (wings)
			{
				this.wings = new PlayerWings(this);
				Add(this.wings);
				this.wings.Gain();
			}
			// A jester uses archer data 6. It renders as red team, and gets no aimer, if any of
			// the first four player slots is active with character 6.
			if (jester)
			{
                mimicArcherData = ArcherData.Get(6, ArcherData.ArcherTypes.Normal);
                jesterRedTeam = false;
                for (int i = 0; i < 4; i++)
                {
                    if (TFGame.Players[i] && TFGame.Characters[i] == 6)
                    {
                        jesterRedTeam = true;
                        break;
                    }
                }
				// The comparison is created once and reused by every warp sort in DodgeCoroutine.
				warpSorter = new Comparison<Vector2>(WarpSorter);
                body = new HumanoidEnemyRenderer(this, mimicArcherData, jesterRedTeam);
                if (!jesterRedTeam) SetAimer(mimicArcherData.Aimer);
			}
			else if (canMimic)
			{
				this.body = new HumanoidEnemyRenderer(this, "", "ShadowBody", "ShadowHead", "SkeletonBow", false);
				this.body.BowVisible = false;
			}
			else
			{
                switch (arrows)
                {
                    case ArrowTypes.Bomb:
				        this.body = new HumanoidEnemyRenderer(this, "", "BombSkeletonBody", "BombSkeletonHead", "SkeletonBow", false);
				        break;
                    case ArrowTypes.Normal:
                    default:
				        this.body = new HumanoidEnemyRenderer(this, "", "SkeletonBody", "SkeletonHead", "SkeletonBow", false);
				        break;
                }
			}
			Add(this.body);
			// The shield is only added here; it is gained in Added, once the skeleton is in the
			// scene.
			if (special)
			{
				this.shield = new PlayerShield(this);
				Add(this.shield);
			}
			DefineState(ST_IDLE, "Idle");
			DefineState(ST_ALERT, "Alert");
			DefineState(ST_SHOOT, "Shoot");
			DefineState(ST_DODGE, "Dodge");
			jumpCooldown = new Counter();
			dodgeCooldown = new Counter();
			// canShootCounter starts at 60, and AlertUpdate only shoots once it reads false, which
			// delays the first shot after spawning.
			canShootCounter = new Counter(60);
			flapCounter = new Counter(30);
			glideCounter = new Counter();
			canFakeOutCounter = new Counter(30);
			// The icon condition is the same predicate as act().
			Add(new CooldownDisplay(new Vector2(0f, -11f), delegate
			{
				return (bool)dodgeCooldown && State != ST_DODGE && !hasMimiced;
			}));
		}

		/// <summary>
		/// Bosses give no bounty and every other skeleton gives 1000; the arrow type does not
		/// change the result.
		/// </summary>
		static int GetBounty(ArrowTypes arrows, bool boss)
		{
			if (boss) return 0;
			else return 1000;
		}
		public override void Added()
		{
			base.Added();
			if (shield) shield.Gain();
			if (jester)
			{
				Sounds.sfx_cyanWarp.Play(X, 1f);
				DoMimicExplodeEffect(true);
				// The "Event" positions become the warp targets for DodgeCoroutine, so they must
				// be loaded before a jester can dodge.
				warpPoints = Level.GetXMLPositions("Event");
			}
		}

		public override void Update()
		{
			StartPrismCheck();
			this.onGround = CheckBelow();
			if (wings)
			{
				// Flap zeroes gravityMult; it climbs back by 0.05 per frame, so full gravity
				// returns after 20 frames at TimeMult 1.
				this.gravityMult = Calc.Approach(this.gravityMult, 1f, 0.05f * Engine.TimeMult);
				if (!this.wings.Flapping)
				{
					// The glide counter only runs down while the wings are not flapping.
					if (glideCounter)
					{
						this.glideCounter.Update();
						this.wings.Glide();
					}
					else wings.Normal();
				}
			}
			if (State != ST_DODGE)
			{
				// While gliding, the fall speed cap is halved.
				float modifier = glideCounter ? 0.5f : 1f;
				if (!onGround) Speed.Y = Math.Min(Speed.Y + GRAVITY * gravityMult * Engine.TimeMult, MAX_FALL * modifier);
				Speed.X = Calc.Approach(Speed.X, targetSpeedX, 0.1f * Engine.TimeMult);
				// The sign of the horizontal speed (-1 or 1) is cast straight to Facing, the same
				// convention used where Facing is multiplied as a direction.
				if (Speed.X != 0f) Facing = (Facing)Math.Sign(Speed.X);
				if (onGround)
				{
					if (Speed.X == 0f) body.Play("stand");
					else body.Play("run");
				}
				else
				{
					// Vertical speed within ±0.5 counts as the peak of the arc and plays "glide".
					if (Speed.Y < -0.5f) body.Play("jump");
					else if (Speed.Y > 0.5f) body.Play("fall");
					else body.Play("glide");
				}
			}
			else body.Play("dodge");
			base.Update();
			// Cooldowns and random dodges freeze while dodging or flashing.
			if (State != ST_DODGE && !Flashing)
			{
				if (dodgeCooldown) dodgeCooldown.Update();
				if (canShootCounter) canShootCounter.Update();
                canFakeOutCounter.Update();
            
                float chance;
                // Every FAKE_OUT_INTERVAL (10) frames there is one fake-out roll for each visible
                // player in a 110° cone. For example, a non-jester facing a player who aims within
                // 50° of it, with its own quiver empty, has 0.4 + 0.2 = 0.6 chance.
                if (!canFakeOutCounter)
                {
                    canFakeOutCounter.Set(FAKE_OUT_INTERVAL);
                    if (!dodgeCooldown && !shield)
                    {
                        foreach (Player player in Level.Players)
                        {
                            if (!player.Dead && VisionCone(Facing, 110f * Calc.DEG_TO_RAD, player.Position) && CanSeePlayer(player, 100f))
                            {
                                //If aiming, they're more likely to dodge, otherwise reduce the chance
                                if (!jester && player.Aiming && Calc.AbsAngleDiff(player.AimDirection, WrapMath.WrapAngle(player.Position, Position)) <= 50f * Calc.DEG_TO_RAD)
                                    chance = 0.4f;
                                else
                                    chance = 0.2f;
    
                                if (Arrows.Arrows.Count == 0)
                                    chance += 0.2f;
    
                                if (Calc.Chance(Calc.Random, chance))
                                {
                                    Aiming = false;
                                    State = ST_DODGE;
                                    target = player;
                                    Speed = player.Position - Position;
                                    Speed = Calc.SafeNormalize(Speed, 3f);
                                    SetFacing(Speed.X);
                                    // This early return skips the closing EndPrismCheck at the
                                    // end, so the check is ended here to keep it paired with
                                    // StartPrismCheck.
                                    EndPrismCheck();
                                    return;
                                }
                            }
                        }
                    }
                }

                // An arrow triggers a reaction when another owner fired it and it is dangerous, or
                // it is a catchable bomb, super bomb or trigger arrow, and it is within 42 px
                // (1764 = 42²).
                if (!dodgeCooldown && !shield)
				{
					foreach (Arrow arrow in Level[GameTags.Arrow])
					{
						if (arrow.Owner != this && (arrow.Dangerous || (arrow.CanCatch(this) && (arrow is BombArrow || arrow is SuperBombArrow || arrow is TriggerArrow))) && WrapMath.WrapDistanceSquared(Position, arrow.Position) <= 1764f)
						{
                            // A non-jester may fail to react: 0.1 chance if the arrow is in its
                            // 100° cone, 0.2 otherwise, plus failChanceAdd. A failure sets a
                            // 20-frame dodge cooldown and stops the scan. A jester never fails.
                            if (!jester)
                            {
                                if (VisionCone(Facing, 100f * Calc.DEG_TO_RAD, arrow.Position)) chance = 0.1f;
                                else chance = 0.2f;
                                chance += failChanceAdd;
    
                                //Chance for killing arrow to reveal me
                                if (Calc.Chance(Calc.Random, chance))
                                {
                                    dodgeCooldown.Set(20);
                                    break;
                                }
                            }

							Aiming = false;
                            if (canMimic && arrow.Owner is Player) MimicPlayer(arrow.Owner as Player);
							State = ST_DODGE;
							if (arrow.Owner is Player) target = arrow.Owner as Player;
							// It dodges toward the arrow at speed 3, which lets it catch the
							// arrow, since CanCatchArrow holds during a dodge.
							Speed = arrow.Position - Position;
							Speed = Calc.SafeNormalize(Speed, 3f);
							SetFacing(Speed.X);
							break;
						}
					}
				}
			}
			EndPrismCheck();
		}
		/// <summary>
		/// The wing outline is drawn before the body, so the body draws over it.
		/// </summary>
		public override void DoWrapRender()
		{
			if (this.wings && this.wings.Visible)
				this.wings.DrawOutline();
			base.DoWrapRender();
		}
		protected override void OnCollideH(Platform platform)
		{
			base.OnCollideH(platform);
			// While patrolling, hitting a wall reverses both the walk direction and the facing.
			if (State == ST_IDLE)
			{
				targetSpeedX *= -1f;
				Facing = (Facing)(-(int)Facing);
			}
		}
		protected override void OnCollideV(Platform platform)
		{
			base.OnCollideV(platform);
			SFXLand();
			// Landing squashes the body sprite to 1.2 × 0.8.
			body.Scale = new Vector2(1.2f, 0.8f);
		}

		/// <summary>
		/// A shield absorbs a single hit. The skeleton is knocked back and flashes for 30 frames,
		/// the shield is removed, the arrow drops, and no damage is applied.
		/// </summary>
		public override void Hurt(Vector2 force, int damage, int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			if (shield != null)
			{
				Speed = force;
				Flash(30, null);
				shield.Lose();
				Remove(shield);
				shield = null;
				if (arrow != null) arrow.EnterFallMode(true, false, true);
			}	
			else base.Hurt(force, damage, killerIndex, arrow, explosion, shock);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			// An arrow drawn at death is dropped instead of being lost.
			if (Aiming && Arrows.Arrows.Count > 0)
			{
				Arrow arrow2 = Arrow.Create(Arrows.UseArrow(), this, Position, AimingAngle, null, null);
				arrow2.Drop(-(int)Facing);
				Scene.Add(arrow2);
				Sounds.sfx_dropDrawn.Play(X, 1f);
			}
			if (wings) Level.ParticlesBG.Emit(Particles.WingsDie, 20, Position, Vector2.One * 10f);
			PlayerCorpse corpse;
            ArcherData ad;
			Hat hat;
			// A jester leaves a character-6 corpse and hat, red or neutral to match jesterRedTeam.
			if (jester)
			{
                ad = ArcherData.Get(6, ArcherData.ArcherTypes.Normal);
                if (jesterRedTeam)
                {
                    corpse = new PlayerCorpse(Position, ArcherData.Get(6, ArcherData.ArcherTypes.Normal), TowerFall.Allegiance.Red, Facing,
                        -1, killerIndex);
                    hat = Hat.CreateHat(ad, TowerFall.Allegiance.Red, Player.HatStates.Normal, Position + Vector2.UnitY * -7f, arrow, Facing == Facing.Left, -1);
                    if (hat != null) Level.Add<Hat>(hat);
                }
                else
                {
                    corpse = new PlayerCorpse(Position, ArcherData.Get(6, ArcherData.ArcherTypes.Normal), TowerFall.Allegiance.Neutral, Facing,
                        -1, killerIndex);
                    hat = Hat.CreateHat(ad, TowerFall.Allegiance.Neutral, Player.HatStates.Normal, Position + Vector2.UnitY * -7f, arrow, Facing == Facing.Left, -1);
                    if (hat != null) Level.Add<Hat>(hat);
                }

			}
            else if (mimicArcherData != null)
            {
                corpse = new PlayerCorpse(Position, mimicArcherData, TowerFall.Allegiance.Neutral, Facing,
                       -1, killerIndex);
                //Hat
                if (mimicArcherData.Hat.Normal != null)
                {
                    hat = Hat.CreateHat(mimicArcherData, TowerFall.Allegiance.Neutral, Player.HatStates.Normal, Position + Vector2.UnitY * -7f, arrow, Facing == Facing.Left, -1);
                    if (hat != null) Level.Add<Hat>(hat);
                }
            }
            else if (canMimic)
            {
                corpse = new PlayerCorpse(PlayerCorpse.EnemyCorpses.Mimic, Position, Facing, killerIndex);
            }
			else
			{
				corpse = new PlayerCorpse(PlayerCorpse.EnemyCorpses.Skeleton, Position, Facing, killerIndex);
				HeavyPhysicsObject loosehead = new HeavyPhysicsObject(Position + new Vector2(0f, -6f), TFGame.Atlas["enemies/skeleton/looseHead"], Sounds.sfx_endropSkull);
				Level.Add(loosehead);
			}
			// The corpse's reaction is picked by priority: arrow, then explosion, then shock, then
			// being jumped on.
			if (arrow != null) corpse.DieByArrow(arrow, 0);
			else if (explosion != null) corpse.DieByExplosion(explosion, Calc.SafeNormalize(WrapMath.Shortest(explosion.Position, Position)));
			else if (shock != null) corpse.Speed = Speed;
			else corpse.DieByJumpedOn();
			Level.Add(corpse);
			SFXDeath();

            // A transformed mimic bursts in the shadow colour on death.
            if (hasMimiced) DoMimicExplodeEffect(false);

			LightFade light = Cache.Create<LightFade>();
			light.Init(this, corpse);
			Level.Add(light);
			// RemoveSelf runs last, after the corpse and light already hold this skeleton's state.
			RemoveSelf();
		}

		//Wings
		private void Flap()
		{
			Speed.Y = -2f;
			gravityMult = 0f;
			flapCounter.Set(30);
			glideCounter.Set(Calc.Choose(Calc.Random, 30, 60));
			Sounds.pu_wingFlySkel.Play(X, 1f);
			wings.Flap();
		}

		public override float DarkWorldDifficulty { get { return 1f; } }

		//Skeleton SFX
		private void SFXJump()
		{
            if (jester || hasMimiced)
                mimicArcherData.SFX.Jump.Play(X, 1f);
            else
			    Sounds.en_skelJump.Play(X, 1f);
		}
		private void SFXDraw()
		{
            if (jester || hasMimiced)
                mimicArcherData.SFX.Aim.Play(X, 1f);
            else
			    Sounds.en_skelDraw.Play(X, 1f);
		}
		private void SFXShoot()
		{
            if (jester || hasMimiced)
                mimicArcherData.SFX.FireArrow.Play(X, 1f);
            else
			    Sounds.en_skelShoot.Play(X, 1f);
		}
		/// <summary>
		/// Death sound priority is jester, then shadow (before or after the transformation), then
		/// skeleton.
		/// </summary>
		private void SFXDeath()
		{
            if (jester)
                mimicArcherData.SFX.Die.Play(X, 1f);
			else if (hasMimiced || canMimic)
				Sounds.en_shadowDeath.Play(X, 1f);
			else
                Sounds.en_skelDeath.Play(X, 1f);
		}
		private void SFXLand()
		{
            if (jester || hasMimiced)
                mimicArcherData.SFX.Land.Play(X, 1f);
			else if (canMimic)
				Sounds.en_shadowLand.Play(X, 1f);
			else
                Sounds.en_skelLand.Play(X, 1f);
		}


        //Idle
        private int IdleUpdate()
		{
			// failChanceAdd decays by 0.002 per frame, so 0.1 returns to 0 after 50 frames.
			failChanceAdd = Calc.Approach(failChanceAdd, 0f, 0.002f * Engine.TimeMult);
			target = GetClosestPlayerWithSight(14400f, Facing, 2500f);
			if (target) return ST_ALERT;
			return ST_IDLE;
		}
		/// <summary>
		/// The patrol walks at 0.3 for 60, 120 or 180 frames, then pauses for 40 or 60. It then
		/// picks a random facing and turns back if a solid is 6 px ahead.
		/// </summary>
		private IEnumerator IdleCoroutine()
		{
			while (true)
			{
				targetSpeedX = (int)Facing * 0.3f;
				yield return Calc.Choose(Calc.Random, 60, 120, 180);
				targetSpeedX = 0f;
				yield return Calc.Choose(Calc.Random, 40, 60);
				Facing = Calc.Choose(Calc.Random, Facing.Left, Facing.Right);
				if (CollideCheck(GameTags.Solid, Position + Vector2.UnitX * (float)(int)Facing * 6f)) Facing = (Facing)(-(int)Facing);
			}
		}

		//Alert and Shoot
		private void AlertEnter()
		{
			// A mimic transforms into the player it first spots.
			targetSpeedX = 0;
            if (canMimic) MimicPlayer(target);
		}
		private bool CanShoot(Player target)
		{
			// The angle is snapped to 22.5° steps (π/8). The shot counts as blocked if a solid
			// sits 20 px along it.
			float angle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), 0.3926991f);
			return CanShoot(angle);
		}
		private bool CanShoot(float angle)
		{
			return !CollideCheck(GameTags.Solid, Position + Calc.AngleToVector(angle, 20f));
		}
		/// <summary>
		/// Checks run in order: a dead target sends it to idle. With arrows, no shot cooldown and a
		/// clear line, it shoots. Otherwise it chases at 0.8, reversing when within 40 px
		/// horizontally and dY ≥ 5.
		/// </summary>
		private int AlertUpdate()
		{
			if (target.Dead) return ST_IDLE;
			else if (!Arrows.Empty && !canShootCounter && CanShoot(target)) return ST_SHOOT;
			else
			{
				targetSpeedX = WrapMath.SignX(X, target.X) * 0.8f;
				float aX = WrapMath.AbsDiffX(X, target.X);
				float dY = WrapMath.DiffY(target.Y, Y);
				if (aX <= 40f && dY >= 5f) targetSpeedX *= -1f;
				// When the target is 10 to 40 px in dY and within 20 px horizontally, it dashes
				// sideways at speed 3 if the dodge cooldown allows.
				if (!dodgeCooldown && dY >= 10f && dY <= 40f && aX <= 20f)
				{
					Speed = Vector2.UnitX * (float)WrapMath.SignX(target.X, X) * 3f;
					return ST_DODGE;
				}
				if (flapCounter) flapCounter.Update();
				if (onGround)
				{
					if (jumpCooldown)
					{
						jumpCooldown.Update();
						return ST_ALERT;
					}
					// On the ground, it jumps when dY ≥ -12 or a solid sits 1 px ahead. Each jump
					// locks further jumps for 10 frames.
					if (dY >= -12f || CollideCheck(GameTags.Solid, Position + Vector2.UnitX * (float)(int)Facing))
					{
						this.SFXJump();
						Speed.Y = -3.5f;
						jumpCooldown.Set(FAKE_OUT_INTERVAL);
						// Team dust is used while ColorIndex is -1, that is, before any mimicry
						// sets a player colour.
						ParticleType type = ColorIndex == -1 ? Particles.TeamDust[1] : Particles.PlayerDust[ColorIndex];
						Level.Particles.Emit(type, 5, Position + new Vector2(0f, 6f), Vector2.One * 5f);
					}
				}
				else if (!flapCounter && wings)
				{
					// Airborne winged skeletons flap when dY ≤ -12 or a wall is ahead, once
					// flapCounter runs out.
					if (dY <= -12f || CollideCheck(GameTags.Solid, Position + Vector2.UnitX * (float)(int)Facing)) Flap();
				}
			}
			return ST_ALERT;
		}
		/// <summary>
		/// Sight is checked every 30 frames. The target is given up only after a further 30-frame
		/// grace check also fails.
		/// </summary>
		private IEnumerator AlertCoroutine()
		{
			while (CanSeePlayer(target))
			{
				while (CanSeePlayer(target)) yield return 30;
				yield return 30;
			}
			target = null;
			State = ST_IDLE;
		}
		private void ShootLeave()
		{
			Aiming = false;
		}
		/// <summary>
		/// The first aim adds a random -22.5°, 0° or +22.5° offset to the snapped angle, with 0
		/// twice as likely. After 10 frames the loop fires until the skeleton runs out of arrows or
		/// loses sight.
		/// </summary>
		private IEnumerator ShootCoroutine()
		{
			SFXDraw();
			Aiming = true;
			AimingAngle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), 0.3926991f) + Calc.Choose(Calc.Random, new float[]
			{
				-22.5f * Calc.DEG_TO_RAD,
				0f,
                0f,
				22.5f * Calc.DEG_TO_RAD
			});
			yield return FAKE_OUT_INTERVAL;
			while (!Arrows.Empty && CanSeePlayer(target))
			{
                if (!Aiming)
                    SFXDraw();
                Aiming = true;
				// Targets at 30 px or farther get a fresh jittered aim and another 10-frame pause.
				if (WrapMath.WrapDistanceSquared(Position, target.Position) >= 30f * 30f)
				{
					AimingAngle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), 0.3926991f) + Calc.Choose(Calc.Random, new float[]
					{
						-22.5f * Calc.DEG_TO_RAD,
						0f,
						0f,
						22.5f * Calc.DEG_TO_RAD
					});
					yield return FAKE_OUT_INTERVAL;
				}
				// The skeleton holds between 0 and 4 extra 5-frame aims at the exact angle before
				// releasing, with 4/9 chance of none.
				int dodges = Calc.Choose(Calc.Random, new int[]
				{
					0,
					0,
					0,
					0,
					1,
					1,
					2,
					3,
					4
				});
				for (int i = 0; i < dodges; i = i + 1)
				{
					AimingAngle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), 0.3926991f);
					yield return 5;
				}
				Aiming = false;
				AimingAngle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), 0.3926991f);
				if (Arrows.Empty) break;
				// Drill arrows skip the wall and sight check.
				if (!(Arrows.Next == ArrowTypes.Drill) && (!CanShoot(AimingAngle) || !CanSeePlayer(target))) break;
				SFXShoot();
				Level.Add(Arrow.Create(Arrows.UseArrow(), this, Position, AimingAngle, ColorIndex, null));
				yield return 5;
			}
			State = ST_ALERT;
		}

		//Shield Stuff
		public override bool CanCatchArrow(Arrow arrow)
		{
			return State == ST_DODGE && !shield;
		}
		public override void CatchArrow(Arrow arrow)
		{
			base.CatchArrow(arrow);
			// Catching ends the dodge's motion at once.
			Speed = Vector2.Zero;
		}

		//Dodge
		private void DodgeEnter()
		{
			// failChanceAdd is raised to at least 0.1: 0 becomes 0.1, and 0.15 becomes 0.25. The
			// next arrow reaction is therefore more likely to fail.
			failChanceAdd = Math.Max(0.1f, failChanceAdd + 0.1f);
			canShootCounter.Set(20);
			// Jesters recover from a dodge in 30 frames, others in 90.
			dodgeCooldown.Set(jester ? 30 : 90);
			Player.PlayDodgeSound(X, Speed);
		}
		private int DodgeUpdate()
		{
			// Dodge speed decays toward zero by GRAVITY each frame while particles trail behind.
			Speed = Calc.Approach(Speed, Vector2.Zero, GRAVITY * Engine.TimeMult);
			if (Level.OnInterval(1)) DodgeParticleEmit(Vector2.Zero);
			return ST_DODGE;
		}
		/// <summary>
		/// After 20 frames a jester with a target warps to warpPoints[1], the second entry after
		/// sorting, so at least two event points are needed.
		/// </summary>
		private IEnumerator DodgeCoroutine()
		{
			yield return 20;
			if (jester && target)
			{
                DoMimicExplodeEffect(true);
				Sounds.sfx_cyanWarp.Play(X, 1f);
				LightFade lightFade = Cache.Create<LightFade>();
				lightFade.Init(this, null);
				Level.Add(lightFade);
				warpPoints.Sort(warpSorter);
				Position = warpPoints[1];
				Level.Particles.Emit(Particles.TeamDust[1], 12, Position, new Vector2(5f, 8f));
				yield return FAKE_OUT_INTERVAL;
			}
            
            if (target) State = ST_ALERT;
            else State = ST_IDLE;
		}

        //Jester stuff

		private int WarpSorter(Vector2 a, Vector2 b)
		{
			if (Vector2.DistanceSquared(a, Position) <= 400f) return 1;
			if (Vector2.DistanceSquared(b, Position) <= 400f) return -1;
			return (int)(WrapMath.WrapDistanceSquared(a, target.Position) - WrapMath.WrapDistanceSquared(b, target.Position));
		}

        //Mimic
        private void MimicPlayer(Player player)
        {
            Sounds.en_shadowTransform.Play(X, 1f);
            canMimic = false;
            hasMimiced = true;
            body.BowVisible = true;
            ColorIndex = player.CharacterIndex;
            mimicArcherData = player.ArcherData;
            body.SwapSprites(mimicArcherData, false);
            body.Scale = new Vector2(1.5f, 0.5f);
            SetAimer (mimicArcherData.Aimer);
            DoMimicExplodeEffect(false);
        }
        /// <summary>
        /// A one-shot effect entity is drawn just in front of the skeleton (Depth - 1) and removes
        /// itself when its animation completes.
        /// </summary>
        private void DoMimicExplodeEffect(bool red)
        {
            Entity entity = new Entity();
            entity.Position = Position;
            entity.Depth = Depth - 1;
            Sprite<int> sprite;
            if (red)
                sprite = TFGame.SpriteData.GetSpriteInt("RedExplosion");
            else
                sprite = TFGame.SpriteData.GetSpriteInt("ShadowExplosion");
            sprite.Play(0, false);
            sprite.OnAnimationComplete = ((Sprite<int> s) =>
            {
                entity.RemoveSelf();
            });
            entity.Add(sprite);
            Level.Add(entity);
        }
        /// <summary>
        /// Same predicate as the cooldown icon in the constructor.
        /// </summary>
        private bool act() { return (bool)dodgeCooldown && State != ST_DODGE && !hasMimiced; }

		/// <summary>
		/// Ten frames, used for the fake-out roll period, the jump cooldown and the aim pauses.
		/// </summary>
		private const int FAKE_OUT_INTERVAL = 10;
		private const int ST_IDLE = 0;
		private const int ST_ALERT = 1;
		private const int ST_SHOOT = 2;
		private const int ST_DODGE = 3;
		private PlayerShield shield;
		private PlayerWings wings;
		private HumanoidEnemyRenderer body;
		private bool onGround;
		private float targetSpeedX;
		private Player target;
		private Counter jumpCooldown;
		private Counter dodgeCooldown;
		private Counter canShootCounter;
		private Counter flapCounter;
		private Counter glideCounter;
		private bool jester;
		private bool jesterRedTeam;
		private bool canMimic;
        private bool hasMimiced;
		/// <summary>
		/// Extra chance of failing to react to an arrow. It is raised by DodgeDodgeEnter and
		/// decayed by IdleUpdate.
		/// </summary>
		private float failChanceAdd;
		private float gravityMult = 1f;
		/// <summary>
		/// Jester warp targets, re-sorted in place on each warp.
		/// </summary>
		private List<Vector2> warpPoints;
		private Comparison<Vector2> warpSorter;
		private Counter canFakeOutCounter;
        private ArcherData mimicArcherData;

	}
}
