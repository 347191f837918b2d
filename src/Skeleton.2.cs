/*
 * Drives a skeleton enemy through four states (idle wandering, alert chasing, shooting and
 * dodging), which the constructor registers and each region below implements. The constructor
 * picks one variant (jester, mimic-capable, bomb or plain), and that choice later drives sprites,
 * sounds, corpse and head drops. Each Update applies gravity, wings and animation, then rolls
 * random dodges toward players in view or nearby arrows. The shared target field is set by idle
 * sensing, dodges or mimicry and read by the alert, shoot and dodge logic. dodgeCooldown,
 * canShootCounter and failChanceAdd carry timing from one state into the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Monocle;

namespace TowerFall
{
	public class Skeleton : Enemy
	{
		/// <summary>
		/// Base unit for most timers here: 10 between fake-out rolls, 20 for a failed-dodge
		/// cooldown and for the dodge itself, 30 for flap lockout and jester dodge cooldown, 90 for
		/// a normal dodge cooldown.
		/// </summary>
		const int FAKE_OUT_INTERVAL = 10;
		const int ST_IDLE = 0;
		const int ST_ALERT = 1;
		const int ST_SHOOT = 2;
		const int ST_DODGE = 3;
		
		/// <summary>
		/// Bosses are worth 0 and every other skeleton 1000.
		/// </summary>
		static int GetBounty(ArrowTypes arrows, bool boss)
		{
			if (boss)
				return 0;
			return 1000;
		}

		PlayerShield shield;
		PlayerWings wings;
		HumanoidEnemyRenderer body;

		bool onGround;

		float targetSpeedX;
		Player target;
		Counter jumpCooldown;
		Counter dodgeCooldown;
		Counter canShootCounter;
		Counter flapCounter;
		Counter glideCounter;

		bool jester;
		bool jesterRedTeam;
		bool canMimic;
		bool hasMimiced;
		/// <summary>
		/// Grows by 0.1 with each dodge (DodgeEnter) and decays by 0.002 per scaled step while
		/// idle; non-jesters add it to their chance of failing an arrow dodge.
		/// </summary>
		float failChanceAdd;

		float gravityMult;
		/// <summary>
		/// Filled only for jesters, from the level's "Event" positions in Added; DodgeCoroutine
		/// sorts it and warps to its second entry.
		/// </summary>
		List<Vector2> warpPoints;
		Comparison<Vector2> warpSorter;
		Counter canFakeOutCounter;
		/// <summary>
		/// Picks the generic corpse sprite: 3 for mimic-capable skeletons and 0 for plain ones;
		/// jester corpses are built from atlas sprites instead.
		/// </summary>
		int corpseIndex;

		public Skeleton(
			Vector2 position, Facing facing,
			ArrowTypes arrows, bool hasShield, bool hasWings,
			bool canMimic, bool jester, bool boss
		) : base (position, facing, 4, 1, GetBounty(arrows, boss), arrows, arrows)
		{
			// Collision
			Collider = new WrapHitbox(10, 12, -5, -4);
			// The target hitbox is 2 px larger on each side than the movement collider, so hits
			// register slightly outside the solid body.
			TargetCollider = new WrapHitbox(12, 14, -6, -7);

			// Light
			Tag(GameTags.LightSource);
			LightRadius = 60f;

			// Init
			this.canMimic = canMimic;
			this.jester = jester;
			gravityMult = 1f;

			// Make Stuff
			CollectArrowsHitbox = new WrapHitbox(20, 24, -10, -12);
			ExplosionCheckOffsets = new Vector2[]
			{
				Collider.TopCenter,
				Collider.BottomCenter,
				Collider.CenterLeft,
				Collider.CenterRight
			};
			BouncesOnPlayer = true;
			LaserBounceStart = 6;
			if (hasWings)
			{
				wings = new PlayerWings(this);
				Add(wings);
				wings.Gain();
			}
			if (jester)
			{
				// The red-team jester look is used when any of the four player slots is active and
				// playing the Jester character.
				jesterRedTeam = false;
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i] && TFGame.Characters[i] == (int)PlayerCharacter.Jester)
					{
						jesterRedTeam = true;
						break;
					}

				warpSorter = WarpSorter;
				corpseIndex = -1;

				body = new HumanoidEnemyRenderer(
					this, "PlayerBody6", "PlayerHeadNormal6", "PlayerBow6", jesterRedTeam
				);
			}
			else if (canMimic)
			{
				body = new HumanoidEnemyRenderer(
					this, "ShadowBody", "ShadowHead", "SkeletonBow"
				);
				// The bow stays hidden until MimicPlayer reveals it along with the copied player's
				// sprites.
				body.BowVisible = false;

				corpseIndex = 3;
			}
			else
			{
				corpseIndex = 0;

				switch (arrows)
				{
					default:
						body = new HumanoidEnemyRenderer(
							this, "SkeletonBody", "SkeletonHead", "SkeletonBow"
						);
						break;
					case ArrowTypes.Bomb:
						body = new HumanoidEnemyRenderer(
							this, "BombSkeletonBody", "BombSkeletonHead", "SkeletonBow"
						);
						break;
				}
			}
			Add(body);
			if (hasShield)
			{
				shield = new PlayerShield(this);
				Add(shield);
			}

			// States
			DefineState(ST_IDLE, "Idle");
			DefineState(ST_ALERT, "Alert");
			DefineState(ST_SHOOT, "Shoot");
			DefineState(ST_DODGE, "Dodge");

			// Cooldown
			jumpCooldown = new Counter();
			dodgeCooldown = new Counter();
			// Shooting is blocked until this count runs out; Update counts it only while the
			// skeleton is neither dodging nor flashing.
			canShootCounter = new Counter(60);
			flapCounter = new Counter(30);
			glideCounter = new Counter();

			canFakeOutCounter = new Counter(FAKE_OUT_INTERVAL);

			// The cooldown icon shows while a dodge cooldown is pending, except during the dodge
			// itself and after mimicking; md() below tests the same condition.
			Add(
				new CooldownDisplay(new Vector2(0f, -11f), () =>
				{
					return dodgeCooldown && State != ST_DODGE && !hasMimiced;
				})
			);
		}

		public override void Added()
		{
			base.Added();

			if (shield)
				shield.Gain();

			if (jester)
			{
				// Sound
				Sounds.sfx_cyanWarp.Play(X);
				// Fade in
				DoMimicExplodeEffect(true);

				// Warp
				warpPoints = Level.GetXMLPositions("Event");
			}
		}

		bool md()
		{
			return dodgeCooldown && State != ST_DODGE && !hasMimiced;
		}

		#region Update

		public override void Update()
		{
			// On Ground
			onGround = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);

			// Flappin'
			if (wings)
			{
				// Flap sets gravityMult to 0, and this restores it toward 1 at 0.05 per scaled
				// step, so full gravity returns after about 20 steps.
				gravityMult = Calc.Approach(gravityMult, 1f, 0.05f * Engine.TimeMult);

				if (!wings.Flapping)
				{
					// The glide counter only runs down while the wings are not mid-flap; while it
					// is nonzero the maximum fall speed is halved.
					if (glideCounter)
					{
						glideCounter.Update();
						wings.Glide();
					}
					else
						wings.Normal();
				}
			}

			// Animations & Gravity
			if (State != ST_DODGE)
			{
				float glideMult = glideCounter ? 0.5f : 1f;

				if (!onGround)
					Speed.Y = Math.Min(Speed.Y + GRAVITY * gravityMult * Engine.TimeMult, MAX_FALL * glideMult);

				// The state methods only set targetSpeedX; the actual horizontal speed eases
				// toward it at 0.1 per scaled step.
				Speed.X = Calc.Approach(Speed.X, targetSpeedX, 0.1f * Engine.TimeMult);

				if (Speed.X != 0)
					Facing = (Facing)Math.Sign(Speed.X);

				if (onGround)
				{
					if (Speed.X == 0)
						body.Play("stand");
					else
						body.Play("run");
				}
				else if (Speed.Y < -0.5f)
				{
					body.Play("jump");
				}
				else if (Speed.Y > 0.5f)
				{
					body.Play("fall");
				}
				else
				{
					body.Play("glide");
				}
			}
			else
				body.Play("dodge");

			base.Update();

			// Cooldowns, Sensing
			if (State != ST_DODGE && !Flashing)
			{
				if (dodgeCooldown)
					dodgeCooldown.Update();

				if (canShootCounter)
					canShootCounter.Update();

				canFakeOutCounter.Update();
				// The player-sight dodge is rolled only once every FAKE_OUT_INTERVAL ticks of this
				// counter, and only when the dodge cooldown is done and no shield is held.
				if (!canFakeOutCounter)
				{
					canFakeOutCounter.Set(FAKE_OUT_INTERVAL);
					if (!dodgeCooldown && !shield)
					{
						foreach (Player player in Level.Players)
							if (!player.Dead && VisionCone(Facing, 1.9198623f, player.Position) && CanSeePlayer(player, 100f))
							{
								float chance;
								// A non-jester whose player is aiming within 0.87266463 rad of the
								// line toward it dodges with chance 0.4, otherwise 0.2; an empty
								// quiver adds 0.2, so an aimed-at, arrowless skeleton dodges 60%
								// of the time.
								if (!jester && player.Aiming && Calc.AbsAngleDiff(player.AimDirection, WrapMath.WrapAngle(player.Position, Position)) <= 0.87266463f)
									chance = 0.4f;
								else
									chance = 0.2f;

								// More aggressive when out of arrows
								if (Arrows.Arrows.Count == 0)
									chance += 0.2f;

								if (Calc.Chance(Calc.Random, chance))
								{
									Aiming = false;
									State = ST_DODGE;
									target = player;
									// Dashes toward the seen player at speed 3, then returns at
									// once, skipping the arrow check for this update.
									Speed = player.Position - Position;
									Speed = Calc.SafeNormalize(Speed, 3); ;
									SetFacing(Speed.X);
									return;
								}
							}
					}
				}

				// Arrow dodges consider any arrow not owned by this skeleton that is dangerous or
				// a catchable bomb arrow within 42 px. Because of the breaks, only the first such
				// arrow is ever judged.
				if (!dodgeCooldown && !shield)
				{
					foreach (Arrow arrow in Level[GameTags.Arrow])
						if (arrow.Owner != this && (arrow.Dangerous || (arrow.CanCatch && (arrow is BombArrow || arrow is SuperBombArrow))))
						{
							if (WrapMath.WrapDistanceSquared(Position, arrow.Position) <= 42 * 42)
							{
								// Non-jesters may fail. The chance is 0.1 if the arrow is inside
								// the 1.7453293 rad cone and 0.2 otherwise, plus failChanceAdd;
								// for example 0.2 + 0.2 = 0.4. A failure sets a 20-tick cooldown
								// instead of dodging, while jesters always dodge.
								if (!jester)
								{
									float chance = VisionCone(Facing, 1.7453293f, arrow.Position) ? 0.1f : 0.2f;
									chance += failChanceAdd;
									if (Calc.Chance(Calc.Random, chance))
									{
										dodgeCooldown.Set(FAKE_OUT_INTERVAL * 2);
										break;
									}
								}

								Aiming = false;

								if (canMimic && arrow.Owner is Player)
									MimicPlayer(arrow.Owner as Player);
								State = ST_DODGE;
								if (arrow.Owner is Player)
									target = arrow.Owner as Player;
								// The dash goes toward the arrow, not away from it. During the
								// dodge CanCatchArrow returns true, and a catch zeroes the speed.
								Speed = arrow.Position - Position;
								Speed = Calc.SafeNormalize(Speed, 3); ;
								SetFacing(Speed.X);
								break; ;
							}
						}
				}
			}
		}

		// Duplicated code from PlayerWings... :(((((
		public override void DoWrapRender()
		{
			if (wings != null && wings.Visible)
				wings.DrawOutline();
			base.DoWrapRender();
		}

		#endregion

		#region Events

		protected override void OnCollideH(Solid solid)
		{
			base.OnCollideH(solid);

			// Only an idle skeleton turns around at walls; in other states targetSpeedX is
			// recomputed each update anyway.
			if (State == ST_IDLE)
			{
				targetSpeedX *= -1;
				this.Facing = (Facing)(-(int)this.Facing);
			}
		}

		protected override void OnCollideV(Solid solid)
		{
			base.OnCollideV(solid);

			SFXLand();

			// Squish
			body.Scale = new Vector2(1.2f, 0.8f);
		}

		public override void Hurt(Vector2 force, int killerIndex, Arrow arrow = null, Explosion explosion = null)
		{
			// A shield absorbs exactly one hit: the force becomes the skeleton's speed, it flashes
			// for 30, and the shield is removed and nulled. A hitting arrow falls away instead of
			// sticking.
			if (shield != null)
			{
				Speed = force;
				base.Flash(30);
				shield.Lose();
				Remove(shield);
				shield = null;

				if (arrow != null)
					arrow.EnterFallMode(true, false, true);
			}
			else
				base.Hurt(force, killerIndex, arrow, explosion);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
		{
			base.Die(killerIndex, arrow, explosion);

			// Arrow Drop
			if (Aiming && Arrows.Arrows.Count > 0)
			{
				Arrow dropped = Arrow.Create(Arrows.UseArrow(), this, Position, AimingAngle);
				dropped.Drop(-(int)Facing);
				Scene.Add(dropped);

				Sounds.sfx_dropDrawn.Play(X);
			}

			// Wing Particles
			if (wings != null)
				Level.ParticlesBG.Emit(Particles.WingsDie, 20, Position, Vector2.One * 10);

			// Death 
			PlayerCorpse corpse;
			if (jester)
			{
				if (jesterRedTeam)
					corpse = new PlayerCorpse(
						Position, TFGame.Atlas["player/corpseRed"], Facing, (int)PlayerCharacter.Jester, killerIndex
					);
				else
					corpse = new PlayerCorpse(
						Position, TFGame.Atlas["player/corpse"], Facing, (int)PlayerCharacter.Jester, killerIndex
					);
			}
			else
				corpse = new PlayerCorpse(Position, Facing, corpseIndex, killerIndex);

			// The corpse reacts to the cause of death: an arrow, an explosion pushing along the
			// direction from the blast to the skeleton, or, when neither is given, a stomp.
			if (arrow)
				corpse.DieByArrow(arrow, 0);
			else if (explosion)
				corpse.DieByExplosion(explosion, Calc.SafeNormalize(WrapMath.Shortest(explosion.Position, Position)));
			else
				corpse.DieByJumpedOn();
			Level.Add(corpse);

			// Spawn Head
			if (!canMimic && !hasMimiced && !jester)
			{
				HeavyPhysicsObject head = 
					new HeavyPhysicsObject(Position + new Vector2(0, -6), TFGame.Atlas["enemies/skeleton/looseHead"], Sounds.sfx_endropSkull);
				Level.Add(head);
			}

			// SFX
			SFXDeath();

			if (hasMimiced)
				DoMimicExplodeEffect(false);

			// Light Fade
			LightFade lightFade = Cache.Create<LightFade>();
			lightFade.Init(this, corpse);
			Level.Add(lightFade);

			RemoveSelf();
		}

		/// <summary>
		/// Launches upward at -2 with gravity switched off, which Update then ramps back. It blocks
		/// the next flap for 30 and glides for 30 or 60.
		/// </summary>
		void Flap()
		{
			Speed.Y = -2f;
			gravityMult = 0;

			flapCounter.Set(FAKE_OUT_INTERVAL * 3);
			glideCounter.Set(Calc.Choose(Calc.Random, 30, 60));

			Sounds.pu_wingFlySkel.Play(X);
			wings.Flap();
		}

		/// <summary>
		/// The sound helpers share one priority: jester sounds first, then the copied player's
		/// sounds by ColorIndex once mimicked, then the skeleton's own.
		/// </summary>
		void SFXJump()
		{
			if (jester)
				Sounds.char_jump[(int)PlayerCharacter.Jester].Play(X);
			else if (hasMimiced)
				Sounds.char_jump[ColorIndex].Play(X);
			else
				Sounds.en_skelJump.Play(X);
		}

		void SFXDraw()
		{
			if (jester)
				Sounds.char_aim[(int)PlayerCharacter.Jester].Play(X);
			else if (hasMimiced)
				Sounds.char_aim[ColorIndex].Play(X);
			else
				Sounds.en_skelDraw.Play(X);
		}

		void SFXShoot()
		{
			if (jester)
				Sounds.char_fireArrow[(int)PlayerCharacter.Jester].Play(X);
			else if (hasMimiced)
				Sounds.char_fireArrow[ColorIndex].Play(X);
			else
				Sounds.en_skelShoot.Play(X);
		}

		/// <summary>
		/// Mimic-capable and mimicked skeletons both use the shadow death sound.
		/// </summary>
		void SFXDeath()
		{
			if (jester)
				Sounds.char_die[(int)PlayerCharacter.Jester].Play(X);
			else if (!hasMimiced && !canMimic)
				Sounds.en_skelDeath.Play(X);
			else
				Sounds.en_shadowDeath.Play(X);
		}

		void SFXLand()
		{
			if (jester)
				Sounds.char_land[(int)PlayerCharacter.Jester].Play(X);
			else if (hasMimiced)
				Sounds.char_land[ColorIndex].Play(X);
			else if (canMimic)
				Sounds.en_shadowLand.Play(X);
			else
				Sounds.en_skelLand.Play(X);
		}

		#endregion

		#region Idle State

		int IdleUpdate()
		{
			// Reduce fail chance
			failChanceAdd = Calc.Approach(failChanceAdd, 0f, 0.002f * Engine.TimeMult);

			// Any player returned here becomes the target and switches the state to alert.
			target = GetClosestPlayerWithSight(14400f, Facing, 2500f);
			if (target)
				return ST_ALERT;
			return ST_IDLE;
		}

		/// <summary>
		/// Wanders forever. It walks at 0.3 in the facing direction for 60, 120 or 180, stands for
		/// 40 or 60, then faces a random side, flipping back if a solid is 6 px ahead.
		/// </summary>
		IEnumerator IdleCoroutine()
		{
			while (true)
			{
				// GOGO
				targetSpeedX = (int)Facing * 0.3f;
				yield return Calc.Choose(Calc.Random, 60, 120, 180);

				// Done
				targetSpeedX = 0f;
				yield return Calc.Choose(Calc.Random, 40, 60);

				// New direction
				Facing = Calc.Choose(Calc.Random, TowerFall.Facing.Left, TowerFall.Facing.Right);

				// Wall stare
				if (CollideCheck(GameTags.Solid, Position + Vector2.UnitX * (int)Facing * 6))
					Facing = (Facing)(-(int)Facing);
			}
		}

		#endregion

		#region Alert State

		void AlertEnter()
		{
			targetSpeedX = 0f;

			// A mimic-capable skeleton copies the player that spotted it, as soon as it becomes
			// alert.
			if (canMimic)
			{
				MimicPlayer(target);
			}
		}

		bool CanShoot(Player target)
		{
			// The aim is snapped to multiples of pi/8; shooting is allowed when the point 20 px
			// along that angle is not inside a solid.
			float target_angle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), MathHelper.Pi * 0.125f);
			return CanShoot(target_angle);
		}

		bool CanShoot(float angle)
		{
			return !CollideCheck(GameTags.Solid, Position + Calc.AngleToVector(angle, 20f));
		}

		/// <summary>
		/// Checks run in priority order: shoot if arrows remain, the shoot delay is over and the
		/// shot is clear; otherwise chase, back off, dodge, then jump or flap.
		/// </summary>
		int AlertUpdate()
		{
			if (target.Dead)
				return ST_IDLE;

			// Shoot!
			if (!Arrows.Empty && !canShootCounter && CanShoot(target))
			{
				return ST_SHOOT;
			}

			// Move
			targetSpeedX = WrapMath.SignX(X, target.X) * 0.8f;

			// Too close to target
			float xDist = WrapMath.AbsDiffX(X, target.X);
			float yDist = WrapMath.DiffY(target.Y, Y);
			// Within 40 px horizontally and with yDist at least 5, the chase direction is reversed
			// so the skeleton backs away.
			if (xDist <= 40 && yDist >= 5)
				targetSpeedX *= -1;

			// Should dodge?
			if (!dodgeCooldown && yDist >= 10 && yDist <= 40 && xDist <= 20)
			{
				// The swapped SignX arguments give the opposite sign of the chase direction. For
				// example, with xDist 15 and yDist 20 and the cooldown ready, the skeleton dashes
				// sideways at speed 3 away from the chase direction.
				Speed = Vector2.UnitX * WrapMath.SignX(target.X, X) * 3;
				return ST_DODGE;
			}

			// Animations & Flap
			if (flapCounter)
				flapCounter.Update();

			if (onGround)
			{
				// While the jump cooldown runs, a grounded skeleton stays alert without jumping.
				if (jumpCooldown)
				{
					jumpCooldown.Update();
					return ST_ALERT;
				}

				// Jump Time
				if (yDist >= -12 || CollideCheck(GameTags.Solid, Position + Vector2.UnitX * (int)Facing))
				{
					SFXJump();
					Speed.Y = -3.5f;
					jumpCooldown.Set(FAKE_OUT_INTERVAL);

					// ColorIndex -1 means nothing has been copied, so team dust is used instead of
					// a player colour.
					ParticleType pt = ColorIndex == -1 ? Particles.TeamDust[1] : Particles.PlayerDust[ColorIndex];
					Level.Particles.Emit(pt, 5, Position + new Vector2(0, 6), Vector2.One * 5);
				}
			}
			else
			{
				if (!flapCounter)
				{
					if (wings)
					{
						// Upward flap
						if (yDist <= -12 || CollideCheck(GameTags.Solid, Position + Vector2.UnitX * (int)Facing))
							Flap();
					}
				}
			}

			return ST_ALERT;
		}

		/// <summary>
		/// Rechecks sight every 30. Once sight is lost it waits one more 30 and rechecks: if the
		/// player is seen again the loop continues, otherwise the target is dropped and the state
		/// goes back to idle.
		/// </summary>
		IEnumerator AlertCoroutine()
		{
			while (CanSeePlayer(target))
			{
				do
					yield return 30;
				while (CanSeePlayer(target));

				yield return 30;
			}
			target = null;
			State = ST_IDLE;
		}

		#endregion

		#region Shoot State

		/// <summary>
		/// Clears the bow whenever the shoot state is left, including a dodge that interrupts the
		/// coroutine mid-draw.
		/// </summary>
		void ShootLeave()
		{
			Aiming = false;
		}

		IEnumerator ShootCoroutine()
		{
			SFXDraw();
			Aiming = true;

			// The first aim is the snapped angle plus a random -pi/8, 0, 0 or +pi/8, so half the
			// time it starts off by one step.
			AimingAngle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), MathHelper.Pi * 0.125f) +
				Calc.Choose(Calc.Random, -MathHelper.Pi * 0.125f, 0, 0, MathHelper.Pi * 0.125f);
			yield return FAKE_OUT_INTERVAL;

			while (!Arrows.Empty && CanSeePlayer(target))
			{
				if (!Aiming)
				{
					SFXDraw();
				}
				Aiming = true;

				// Targets at least 30 px away get a fresh jittered aim and a 10 wait before each
				// shot; closer targets skip straight to correction.
				if (WrapMath.WrapDistanceSquared(Position, target.Position) >= 30 * 30)
				{
					AimingAngle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), MathHelper.Pi * 0.125f) +
						Calc.Choose(Calc.Random, -MathHelper.Pi * 0.125f, 0, 0, MathHelper.Pi * 0.125f);
					yield return FAKE_OUT_INTERVAL;
				}
				// Picks 0 to 4 corrective re-aims, 5 apart (zero in 4 of 9 picks). The shot itself
				// always uses the exact snapped angle.
				int amount = Calc.Choose(Calc.Random, 0, 0, 0, 0, 1, 1, 2, 3, 4);
				for (int i = 0; i < amount; i++)
				{
					AimingAngle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), MathHelper.Pi * 0.125f);
					yield return 5;
				}
				// Aiming is cleared before firing, so the next loop pass replays the draw sound.
				Aiming = false;
				AimingAngle = Calc.Snap(WrapMath.WrapAngle(Position, target.Position), MathHelper.Pi * 0.125f);

				// Shoot
				if (Arrows.Empty || (Arrows.Next == ArrowTypes.Drill ? false : (!CanShoot(AimingAngle) || !CanSeePlayer(target))))
					break;

				SFXShoot();
				Level.Add(Arrow.Create(Arrows.UseArrow(), this, Position, AimingAngle, ColorIndex));
				yield return 5;
			}

			State = ST_ALERT;
		}

		public override bool CanCatchArrow(Arrow arrow)
		{
			return State == ST_DODGE && !shield;
		}

		public override void CatchArrow(Arrow arrow)
		{
			base.CatchArrow(arrow);
			Speed = Vector2.Zero;
		}

		#endregion

		#region Dodging

		void DodgeEnter()
		{
			// From 0 this gives 0.1, and each later dodge adds another 0.1.
			failChanceAdd = Math.Max(0.1f, failChanceAdd + 0.1f);
			canShootCounter.Set(FAKE_OUT_INTERVAL * 2);
			// After a dodge, shooting waits 20. The next dodge waits 30 for jesters and 90 for
			// others.
			dodgeCooldown.Set(jester ? FAKE_OUT_INTERVAL * 3 : FAKE_OUT_INTERVAL * 9);
			Player.PlayDodgeSound(X, Speed);
		}

		int DodgeUpdate()
		{
			// Gravity is not applied during a dodge; instead the dash speed shrinks by GRAVITY per
			// scaled step.
			Speed = Calc.Approach(Speed, Vector2.Zero, GRAVITY * Engine.TimeMult);
			DodgeParticleEmit(Vector2.Zero);

			return ST_DODGE;
		}

		IEnumerator DodgeCoroutine()
		{
			// The dodge lasts 20. A jester with a target then warps, which needs at least two
			// event positions in warpPoints.
			yield return FAKE_OUT_INTERVAL * 2;
			if (jester && target)
			{
				// Vfx
				DoMimicExplodeEffect(true);
				Sounds.sfx_cyanWarp.Play(X);
				LightFade fade = Cache.Create<LightFade>();
				fade.Init(this, null);
				Level.Add(fade);

				// Warp point
				warpPoints.Sort(warpSorter);
				Position = warpPoints[1];

				// Vfx
				Level.Particles.Emit(Particles.TeamDust[1], 12, Position, new Vector2(5, 8));
				yield return FAKE_OUT_INTERVAL;
			}
			if (target)
				State = ST_ALERT;
			else
				State = ST_IDLE;
		}

		/// <summary>
		/// Points within 20 px of the current position sort last, and the rest sort nearest-first
		/// by wrapped distance to the target. Index 1 is therefore the second-closest warp point to
		/// the target that is away from the skeleton.
		/// </summary>
		int WarpSorter(Vector2 a, Vector2 b)
		{
			if (Vector2.DistanceSquared(a, Position) <= 20 * 20)
				return 1;
			if (Vector2.DistanceSquared(b, Position) <= 20 * 20)
				return -1;
			return (int)(WrapMath.WrapDistanceSquared(a, target.Position) - WrapMath.WrapDistanceSquared(b, target.Position));
		}

		#endregion

		#region Mimicry
		/// <summary>
		/// Runs at most once, because it clears canMimic. hasMimiced then switches sounds, the
		/// corpse head drop, the cooldown icon and the death effect, and the sprites and aimer take
		/// the copied player's CharacterIndex.
		/// </summary>
		void MimicPlayer(Player player)
		{
			// SFX & Transformation
			Sounds.en_shadowTransform.Play(X);
			canMimic = false;
			hasMimiced = true;
			body.BowVisible = true;
			ColorIndex = player.CharacterIndex;
			body.SwapSprites(
				"PlayerBody" + ColorIndex,
				"PlayerHeadNormal" + ColorIndex,
				"PlayerBow" + ColorIndex
			);
			// Squish
			body.Scale = new Vector2(1.5f, 0.5f);
			SwapAimer(ColorIndex);

			// VFX
			DoMimicExplodeEffect(false);
		}

		/// <summary>
		/// Spawns a short-lived entity one depth step from the skeleton that plays the red (jester)
		/// or shadow burst once and removes itself when the animation completes.
		/// </summary>
		void DoMimicExplodeEffect(bool red)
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
			sprite.OnAnimationComplete = (s) =>
			{
				entity.RemoveSelf();
			};
			entity.Add(sprite);
			Level.Add(entity);
		}

		#endregion
	}
}
