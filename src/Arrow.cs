/*
 * Provides the shared behavior of every arrow projectile: a pool of reusable instances per arrow
 * type, a per-frame state machine for flight, gravity, falling, sticking, lying, drilling and
 * burial, homing toward targets, and responses to walls and other arrows. Create pops a pooled
 * instance or builds the subclass for the type, then Init resets all per-shot state; Removed
 * pushes the instance back onto its type's stack, so any state that matters between shots must be
 * reset in Init. Each frame, Update handles jump-through pops, fire and counters, ArrowUpdate
 * moves the arrow according to State, and then hits against targets and other arrows are checked.
 * Subclasses supply the images and the ArrowType that indexes the pool.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Monocle;

namespace TowerFall
{
	public abstract class Arrow : Actor
	{
		/// <summary>
		/// When more than 12 arrows exist, EnforceLimit starts a decay, and Update stops an arrow's
		/// flashing once the count is back to 12 or fewer.
		/// </summary>
		private const int ARROW_LIMIT = 12;
		private const float SPEED = 4f;
		private const int LIFE = 25;
		private const float GRAVITY = 0.2f;
		private const float H_DRAG = 0.03f;
		/// <summary>
		/// 4900 is 70 squared, so only targets within a wrapped distance of 70 can be sought.
		/// </summary>
		private const float SEEK_RADIUS_SQ = 4900f;
		/// <summary>
		/// In radians: 0.698 is 40 degrees off the heading, and 0.0349 is a turn of 2 degrees per
		/// frame at a TimeMult of 1.
		/// </summary>
		private const float SEEK_MAX_ANGLE = 0.69813174f;
		private const float SEEK_TURN = 0.034906585f;
		private const int WIGGLE_TIME = 90;
		/// <summary>
		/// 0.314 rad is 18 degrees, the peak wiggle rotation.
		/// </summary>
		private const float WIGGLE_ANGLE = 0.31415927f;
		private const float MAX_FALL = 5.5f;
		private const float FALL_FRICTION_MULT = 0.98f;
		private const int CANNOT_PICKUP_TIME = 15;
		/// <summary>
		/// 400 is 20 squared: CannotHit is cleared once the arrow is 20 units from that entity.
		/// </summary>
		private const float CANNOT_HIT_DIST_SQ = 400f;
		private const float ARROW_LENGTH = 8f;
		private const int BURN_TIME = 180;
		private const float SCRAPE_THRESHOLD = 0.1f;
		private const float DRILL_START_MULT = 0.3f;
		private const float DRILL_SPEED = 3f;
		private const float DRILL_ACCEL = 0.05f;
		private const int DRILL_AFTER_LIFE = 15;
		public const float SUPER_SEEK_MULT = 2f;

		/// <summary>
		/// One slot per ArrowTypes value; this sizes the pool array.
		/// </summary>
		public static readonly int ARROW_TYPES = Calc.EnumLength(typeof(ArrowTypes));
		/// <summary>
		/// One stack of idle arrows per type, indexed by (int)ArrowType. It stays null until
		/// Initialize runs, and Create and Removed both index it.
		/// </summary>
		private static Stack<Arrow>[] cached;

		public static readonly string[] Names = new string[] {
			"+2", "BOMB", "SUPER BOMB", "LASER", "BRAMBLE", "DRILL", "BOLT",
			"TOY", "FEATHER", "TRIGGER", "PRISM"
		};

		public static readonly Color[] Colors = new Color[] {
			Calc.HexToColor("F7EAC3"), 
			Calc.HexToColor("F8B800"),
			Calc.HexToColor("F8B800"),
			Calc.HexToColor("B8F818"),
			Calc.HexToColor("F87858"),
			Calc.HexToColor("8EE8FF"),
			Calc.HexToColor("00FF4C"),
			Calc.HexToColor("FF6DFA"),
			Calc.HexToColor("BC70FF"),
			Calc.HexToColor("1BB7EE"),
			Calc.HexToColor("DB4ADB"),
		};

		public static readonly Color[] ColorsB = new Color[] {
			Calc.HexToColor("FFFFFF"), 
			Calc.HexToColor("F7D883"),
			Calc.HexToColor("F7D883"),
			Calc.HexToColor("D0F76C"),
			Calc.HexToColor("F7B09E"),
			Calc.HexToColor("D8F7FF"),
			Calc.HexToColor("00D33B"),
			Calc.HexToColor("FFB5FC"),
			Calc.HexToColor("D5A5FF"),
			Calc.HexToColor("56D4FF"),
			Calc.HexToColor("FF52FF"),
		};

		public static readonly Color[] NoneColors = new Color[] {
			Calc.HexToColor("F83800"),
			Calc.HexToColor("F87858")
		};


		public static void Initialize()
		{
			cached = new Stack<Arrow>[ARROW_TYPES];
			for (int i = 0; i < cached.Length; i++)
				cached[i] = new Stack<Arrow>();
		}


		/// <summary>
		/// Declaration order matters: TravelFrames, bramble ignition, IsCollectible and StartDecay
		/// all compare the numeric value against Stuck.
		/// </summary>
		public enum ArrowStates
		{
			Shooting,
			Drilling,
			Gravity,
			Falling,
			Stuck,
			LayingOnGround,
			Buried,

			// Order marks for range checks: every state from Falling on is out of flight (a falling arrow was
			// dropped or knocked loose), and every state from Stuck on has come to rest.
			OnGround = Falling,
			Gone = Stuck
		}

		/// <summary>
		/// Walks the arrows in level order and stops at the first one StartDecay accepts, so each
		/// call starts at most one new decay. In-flight arrows are passed over.
		/// </summary>
		public static void EnforceLimit(Level level)
		{
			if (level[GameTags.Arrow].Count > ARROW_LIMIT)
			{
				foreach (Arrow arrow in level[GameTags.Arrow])
				{
					if (arrow.StartDecay())
						break;
				}
			}
		}

		/// <summary>
		/// The override indexes are set before Init because Init reads OverridePlayerIndex. An
		/// unknown type throws.
		/// </summary>
		public static Arrow Create(ArrowTypes type, LevelEntity owner, Vector2 position, float direction, int? overrideCharacterIndex = null, int? overridePlayerIndex = null)
		{
			Arrow arrow;
			if (cached[(int)type].Count > 0)
				arrow = cached[(int)type].Pop();
			else
			{
				switch (type)
				{
					case ArrowTypes.Normal:
						arrow = new DefaultArrow();
						break;
					case ArrowTypes.Bomb:
						arrow = new BombArrow();
						break;
					case ArrowTypes.SuperBomb:
						arrow = new SuperBombArrow();
						break;
					case ArrowTypes.Laser:
						arrow = new LaserArrow();
						break;
					case ArrowTypes.Bramble:
						arrow = new BrambleArrow();
						break;
					case ArrowTypes.Drill:
						arrow = new DrillArrow();
						break;
					case ArrowTypes.Bolt:
						arrow = new BoltArrow();
						break;
					case ArrowTypes.Toy:
						arrow = new ToyArrow();
						break;
					case ArrowTypes.Feather:
						arrow = new FeatherArrow();
						break;
					case ArrowTypes.Trigger:
						arrow = new TriggerArrow();
						break;
					case ArrowTypes.Prism:
						arrow = new PrismArrow();
						break;
					default:
						throw new Exception("Arrow Type not recognized");
				}
			}
			arrow.OverrideCharacterIndex = overrideCharacterIndex;
			arrow.OverridePlayerIndex = overridePlayerIndex;
			arrow.Init(owner, position, direction);
			return arrow;
		}

		/// <summary>
		/// Does nothing if Initialize has not run yet.
		/// </summary>
		public static void FlushCache()
		{
			if (cached != null)
			{
				foreach (Stack<Arrow> stack in cached)
				{
					stack.Clear();
				}
			}
		}

		public ArrowStates State { get; protected set; }
		public Platform StuckTo { get; protected set; }
		public LevelEntity Owner { get; private set; }
		public int PlayerIndex { get; private set; }
		public float TravelFrames { get; private set; }
		public bool HasDrilled { get; private set; }
		public Allegiance TeamColor { get; private set; }
		public ArrowCushion BuriedIn { get; private set; }
		public FireControl Fire { get; private set; }
		public bool CollidedH { get; private set; }
		public bool Frozen { get; private set; }
		public Player FrozenPlayer { get; private set; }

		/// <summary>
		/// Runs once per pooled instance, so only setup that survives reuse belongs here. The
		/// hitboxes are centered squares of size 2, 4 and 6.
		/// </summary>
		public Arrow()
			: base(Vector2.Zero)
		{
			Depth = -70;
			ScreenWrap = true;
			Tag(GameTags.Arrow, GameTags.LightSource);

			shootingCounter = new Counter();
			cannotPickupCounter = new Counter();
			cannotHitEnemiesCounter = new Counter();
			cannotCatchCounter = new Counter();

			Add(Fire = new FireControl(false, new Vector2(), Vector2.One * 2f, BURN_TIME));
			Fire.Interval = 2;
			// When a fire burns out, a LightFade is added to fade this arrow's light.
			Fire.OnFinish = delegate()
			{
				Level.Add<LightFade>(Cache.Create<LightFade>().Init(this, this));
			};

			Collider = NormalHitbox = new WrapHitbox(2f, 2f, -1f, -1f);
			otherArrowHitbox = new WrapHitbox(4f, 4f, -2f, -2f);
			drillingHitbox = new WrapHitbox(6f, 6f, -3f, -3f);
			LightRadius = 40f;
			wiggler = Wiggler.Create(WIGGLE_TIME, 5f, null, null, false, false);
			Add(wiggler);

			drillSine = new SineWave(10);
			drillSine.Active = false;
			Add(drillSine);

			// CreateGraphics must fill Graphics before Init, because the Direction setter called
			// there rotates every image.
			CreateGraphics();
			onCollideH = new Action<Platform>(OnCollideH);
			onCollideV = new Action<Platform>(OnCollideV);
		}

		/// <summary>
		/// Resets every per-shot field, because pooled instances keep the values from their last
		/// use.
		/// </summary>
		protected virtual void Init(LevelEntity owner, Vector2 position, float direction)
		{
			LightVisible = false;
			this.direction = directionAdd = 0f;
			Active = Visible = Collidable = true;
			State = ArrowStates.Shooting;
			HasDrilled = false;
			wiggler.StopAndClear();
			stuckDir = Vector2.Zero;
			BuriedIn = null;
			Frozen = false;
			FrozenPlayer = null;
			NaivePush = false;
			didPopThroughJumpThru = false;
			squished = false;

			// 25 frames of straight flight before ShootUpdate switches the arrow to Gravity.
			shootingCounter.Set(25);
			cannotPickupCounter.Set(0);
			cannotCatchCounter.Set(0);
			Fire.Cancel();
			TravelFrames = 0f;

			// An arrow shot by an enemy cannot hit enemies for its first 10 frames.
			if (owner is Enemy)
				cannotHitEnemiesCounter.Set(10);
			else
				cannotHitEnemiesCounter.Set(0);

			Position = position;
			Allegiance = owner.Allegiance;
			// The shooter starts as CannotHit, so the arrow cannot hit its own owner until Update
			// sees it 20 units away.
			CannotHit = Owner = owner;
			FromHyper = false;
			if (Owner is Player)
			{
				PlayerIndex = (Owner as Player).PlayerIndex;
				TeamColor = (Owner as Player).TeamColor;
				FromHyper = (Owner as Player).IsHyper;
			}
			else if (Owner is PlayerCorpse)
			{
				PlayerIndex = (Owner as PlayerCorpse).PlayerIndex;
				TeamColor = (Owner as PlayerCorpse).TeamColor;
			}
			else
			{
				PlayerIndex = -1;
				TeamColor = Allegiance;
			}

			if (OverridePlayerIndex != null)
				PlayerIndex = OverridePlayerIndex.Value;

			// Speed 4 along the angle. A tiny Y left over from trigonometry is zeroed, so a shot
			// at angle 0 stays exactly level.
			Speed = Calc.AngleToVector(direction, StartSpeed);
			
			if (Math.Abs(Speed.Y) <= 0.01f)
				Speed.Y = 0f;

			InitGraphics();

			Direction = direction;

			// MatchStats is indexed by PlayerIndex, so arrows with no player (-1) get no wrap
			// callback. The callback only counts wraps made while Shooting.
			if (PlayerIndex == -1)
				OnWrap = null;
			else
			{
				OnWrap = (() => {
					if (State == ArrowStates.Shooting)
						Level.Session.MatchStats[PlayerIndex].ArrowScreenWraps++;
				});
			}
		}

		public override bool FinishPushOnSquishRiding
		{
			get
			{
				// Only an arrow stuck to a platform finishes the push when squished while riding.
				return State == ArrowStates.Stuck;
			}
		}

		/// <summary>
		/// Drops references to level entities before the instance goes back onto its type's stack
		/// for reuse.
		/// </summary>
		public override void Removed()
		{
			base.Removed();
			if (BuriedIn != null)
				BuriedIn.ArrowRemoved(this);
			BuriedIn = null;
			StuckTo = null;
			CannotHit = null;
			Owner = null;
			cached[(int)ArrowType].Push(this);
		}

		public override void OnSquishDown(Platform solid)
		{
			DoSquish();
		}

		public override void OnSquishUp(Platform solid)
		{
			DoSquish();
		}

		public override void OnSquishLeft(Platform solid)
		{
			DoSquish();
		}

		public override void OnSquishRight(Platform solid)
		{
			DoSquish();
		}

		/// <summary>
		/// A squished arrow stops and turns non-collidable until Update finds it clear of solids.
		/// While squished, HitWall and EnterFallMode return early.
		/// </summary>
		private void DoSquish()
		{
			squished = true;
			Collidable = false;
			Speed = Vector2.Zero;
			if (State == ArrowStates.Shooting)
				State = ArrowStates.LayingOnGround;
		}

		protected virtual float SeekTurnRate
		{
			get
			{
				return SEEK_TURN;
			}
		}

		protected virtual float StartSpeed
		{
			get
			{
				return SPEED;
			}
		}

		protected virtual bool DrawOutline
		{
			get
			{
				return true;
			}
		}

		public int CharacterIndex
		{
			get
			{
				// The override wins. Otherwise the player's slot in TFGame.Characters is used, or
				// -1 when no player owns the arrow.
				if (OverrideCharacterIndex != null)
					return OverrideCharacterIndex.Value;
				else if (PlayerIndex == -1)
					return -1;
				return TFGame.Characters[PlayerIndex];
			}
		}

		public float Direction
		{
			get
			{
				return direction;
			}
			set
			{
				// Every image's rotation is kept at Direction + DirectionAdd. DoWrapRender adds
				// its wiggle only around the draw.
				direction = value;
				foreach (Image image in Graphics)
				{
					image.Rotation = direction + directionAdd;
				}
			}
		}

		public float DirectionAdd
		{
			get
			{
				return directionAdd;
			}
			set
			{
				directionAdd = value;
				foreach (Image image in Graphics)
				{
					image.Rotation = direction + directionAdd;
				}
			}
		}

		protected virtual void PlayStickSound()
		{
			Sounds.env_arrowStick.Play(X, 1f);
		}

		public virtual void ShootUpdate()
		{
			// With the anti-gravity variant for this player, the counter never runs, so the arrow
			// stays in Shooting.
			if (!Level.Session.MatchSettings.Variants.AntiGravityArrows[PlayerIndex])
			{
				shootingCounter.Update();
				if (!shootingCounter)
					State = ArrowStates.Gravity;
			}
			UpdateSeeking();
		}

		/// <summary>
		/// Turns the heading toward the chosen target by at most SeekTurnRate*TimeMult, which is 2
		/// degrees per frame and 4 with super seeking, and resets the speed to StartSpeed along the
		/// new heading. The target is notified even when seeking is disabled, but true is returned
		/// only when the arrow actually turned.
		/// </summary>
		protected bool UpdateSeeking()
		{
			bool hasHadSeeking = false;
			LevelEntity seekTarget = FindSeekTarget();
			if (seekTarget != null)
			{
				if (!Level.Session.MatchSettings.Variants.NoSeekingArrows[PlayerIndex])
				{
					float seekTurnRate = SeekTurnRate * Engine.TimeMult;
					if (Level.Session.MatchSettings.Variants.SuperSeekingArrows[PlayerIndex])
						seekTurnRate *= SUPER_SEEK_MULT;
					Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, WrapMath.WrapAngle(Position, seekTarget.Position + seekTarget.SeekOffset)), -seekTurnRate, seekTurnRate);
					Speed = Calc.AngleToVector(Direction, StartSpeed);
					hasHadSeeking = true;
				}
				seekTarget.OnArrowSeeking(this);
			}
			return hasHadSeeking;
		}

		/// <summary>
		/// Accelerates toward 3 by 0.05 per frame. For example, StartDrilling leaves 4*0.3 = 1.2,
		/// and the arrow reaches 3 after 36 frames. Seeking here uses the fixed SEEK_TURN and keeps
		/// the current speed magnitude. The target is notified only when seeking is enabled.
		/// </summary>
		public virtual void DrillUpdate()
		{
			float speedAmount = Speed.Length();
			if (speedAmount < DRILL_SPEED)
			{
				speedAmount = Math.Min(speedAmount + DRILL_ACCEL * Engine.TimeMult, DRILL_SPEED);
				Speed.Normalize();
				Speed *= speedAmount;
			}
			if (!Level.Session.MatchSettings.Variants.NoSeekingArrows[PlayerIndex])
			{
				LevelEntity seekTarget = FindSeekTarget();
				if (seekTarget != null)
				{
					float seekTurnRate = SEEK_TURN * Engine.TimeMult;
					if (Level.Session.MatchSettings.Variants.SuperSeekingArrows[PlayerIndex])
						seekTurnRate *= SUPER_SEEK_MULT;
					Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, WrapMath.WrapAngle(Position, seekTarget.Position + seekTarget.SeekOffset)), -seekTurnRate, seekTurnRate);
					Speed = Calc.AngleToVector(Direction, Speed.Length());
					seekTarget.OnArrowSeeking(this);
				}
			}
		}

		/// <summary>
		/// During this arrow's own update, moonglass entities are made non-collidable;
		/// DisableSolids makes them collidable again. Update calls the two as a pair on each exit
		/// path.
		/// </summary>
		public override void EnableSolids()
		{
			foreach (Entity entity in Level[GameTags.Moonglass])
				entity.Collidable = false;
		}

		public override void DisableSolids()
		{
			foreach (Entity entity in Level[GameTags.Moonglass])
				entity.Collidable = true;
		}

		public void ArrowUpdate()
		{
			// Frames are counted in Shooting, Drilling, Gravity and Falling, the states ordered
			// before Stuck.
			if ((int)State < (int)ArrowStates.Stuck)
				TravelFrames += Engine.TimeMult;
			switch (State)
			{
				case ArrowStates.Shooting:
					ShootUpdate();
					MoveH(Speed.X * Engine.TimeMult, onCollideH);
					// MoveH can stick the arrow through OnCollideH and HitWall; the vertical move
					// is then skipped.
					if (State != ArrowStates.Stuck)
						MoveV(Speed.Y * Engine.TimeMult, onCollideV);
					break;

				case ArrowStates.Gravity:
					// Horizontal drag of 0.03 per frame toward zero and gravity of 0.2 up to 5.5,
					// with the arrow pointing along its velocity.
					Speed.X = Calc.Approach(Speed.X, 0f, H_DRAG * Engine.TimeMult);
					Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
					if (Speed != Vector2.Zero)
						Direction = Calc.Angle(Speed);

					MoveH(Speed.X * Engine.TimeMult, onCollideH);
					MoveV(Speed.Y * Engine.TimeMult, onCollideV);
					break;

				case ArrowStates.Falling:
					// Gravity drops to 0.06 near the apex (|Y| <= 1) for a slower top of the arc.
					// Raising 0.98 to TimeMult keeps the friction per unit of time constant.
					float speedAdd = Math.Abs(Speed.Y) <= 1f ? 0.06f : GRAVITY;
					speedAdd *= Engine.TimeMult;
					Speed.Y = Math.Min(Speed.Y + speedAdd, MAX_FALL);
					Speed.X *= (float)Math.Pow(FALL_FRICTION_MULT, Engine.TimeMult);
					
					Move(Speed * Engine.TimeMult, onCollideH, onCollideV);
					if (Speed.Y != 0f)
					{
						if (Speed.Y < 0f)
						{
							// While rising, the arrow spins at least 8 degrees per frame in the
							// direction of X, more when faster. For example, Speed.Y = -2 gives
							// max(1, 3)*8 = 24 degrees.
							int direction = (Speed.X == 0f) ? 1 : Math.Sign(Speed.X);
							Direction += Math.Max(1f, Math.Abs(1f - Speed.Y)) * 8f * direction * 0.017453292f * Engine.TimeMult;
						}
						else
							Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, Calc.Angle(Speed)), -0.06981317f * Engine.TimeMult, 0.06981317f * Engine.TimeMult);
					}
					break;

				case ArrowStates.Stuck:
					// The arrow stays stuck while the platform, or the platform's StuckPair, still
					// touches one stuckDir step ahead. Otherwise it falls without a bounce.
					if (!CollideCheck(StuckTo, Position + stuckDir))
					{
						if (StuckTo.StuckPair == null || !CollideCheck(StuckTo.StuckPair, Position + stuckDir))
							EnterFallMode(false, false, true);
					}
					break;

				case ArrowStates.LayingOnGround:
					if (CheckBelow())
					{
						// Settles toward the angle Calc.ShorterAngleDifference gives for 0 and pi,
						// at most 6 degrees per frame. With nothing below, the arrow falls.
						float directionBy = Calc.ShorterAngleDifference(Direction, 0f, 3.1415927f);
						Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, directionBy), -0.10471976f * Engine.TimeMult, 0.10471976f * Engine.TimeMult);
					}
					else
						EnterFallMode(false, false, true);
					break;

				case ArrowStates.Drilling:
					DrillUpdate();
					// The arrow moves through solids, then tests with the larger 6x6 hitbox
					// whether it is still inside terrain. Collider must be restored on every path
					// out.
					MoveIgnoreSolids(Speed * Engine.TimeMult);
					Collider temp = Collider;
					Collider = drillingHitbox;
					if (!CollideCheck(GameTags.Solid) && !CollideCheck(GameTags.JumpThru))
					{
						Collider = temp;
						EndDrilling();
					}
					else
					{
						Arrow otherArrow = CollideFirst(GameTags.Arrow) as Arrow;
						// Two drilling arrows whose velocity dot product is below 0.5 (head-on or
						// perpendicular) destroy each other. For example, speeds (3,0) and (-3,0)
						// give -9.
						if (otherArrow != null && otherArrow.State == ArrowStates.Drilling && Vector2.Dot(Speed, otherArrow.Speed) < 0.5f)
						{
							Sounds.sfx_drillCollide.Play(X, 1f);
							Collider = temp;
							RemoveSelf();
							otherArrow.RemoveSelf();
						}
						else
						{
							foreach (Enemy enemy in Level[GameTags.Enemy])
							{
								// A drilling enemy met inside terrain takes the hit and the arrow
								// is removed. The return skips the granite check.
								if (enemy.Drilling && CollideCheck(enemy))
								{
									enemy.Hurt(this);
									Sounds.sfx_drillCollide.Play(X, 1f);
									Collider = temp;
									RemoveSelf();
									return;
								}
							}
							Collider = temp;
							if (CollideCheck(GameTags.Granite))
							{
								DrillingHitGranite();
							}
						}
					}
					break;

				default:
					break;
			}
		}


		public override void Update()
		{
			if (squished && !CollideCheck(GameTags.Solid))
			{
				squished = false;
				Collidable = true;
			}
			if (BuriedIn != null && State != ArrowStates.Buried)
				State = ArrowStates.Buried;
			Entity entity = null;
			// An arrow moving upward through a jump-thru pops it every frame, but the sound plays
			// only on the first frame of contact.
			bool popThroughJumpThru = Speed.Y < 0f && (entity = CollideFirst(GameTags.JumpThru)) != null;
			if (popThroughJumpThru)
			{
				(entity as JumpThru).OnArrowPop(X);
				if (!didPopThroughJumpThru)
					Sounds.env_gplatArrowPierce.Play(X, 1f);
			}
			didPopThroughJumpThru = popThroughJumpThru;
			if (Speed != Vector2.Zero && Scene.OnInterval(1) && CollideCheck(GameTags.Moonglass))
				Level.Particles.Emit(Particles.ArrowInMoonglass, 1, Position, Vector2.One * 2f);
			if (cannotCatchCounter)
				cannotCatchCounter.Update();
			if (CanCatchFire)
			{
				if (Fire.OnFire)
				{
					LightVisible = true;
					// Fire sits 8 units behind the arrow's head along Direction, shifted down half
					// a unit.
					Fire.Offset = Calc.AngleToVector(Direction, -ARROW_LENGTH) + new Vector2(0f, 0.5f);
					// Only an arrow that is not at rest sets brambles alight.
					if ((int)State < (int)ArrowStates.Stuck)
					{
						entity = CollideFirst(GameTags.Brambles);
						if (entity)
							(entity as Brambles).Fire.Start();
					}
				}
				else
					LightVisible = false;
			}
			EnableSolids();
			base.Update();
			ArrowUpdate();
			// Laser and bramble arrows keep flashing; others stop once the count is within the
			// limit.
			if (!(this is LaserArrow) && !(this is BrambleArrow) && Flashing && Level[GameTags.Arrow].Count <= ARROW_LIMIT)
				StopFlashing();
			if (cannotPickupCounter)
				cannotPickupCounter.Update();
			if (cannotHitEnemiesCounter)
				cannotHitEnemiesCounter.Update();
			if (Dangerous)
			{
				// A target hit ends the frame early; DisableSolids still runs before the return.
				if (CheckForTargetCollisions())
				{
					DisableSolids();
					return;
				}
				if (CannotHit != null && WrapMath.WrapDistanceSquared(Position, CannotHit.Position) >= CANNOT_HIT_DIST_SQ)
					CannotHit = null;
				// Arrow-to-arrow checks use the 4x4 hitbox. A dot product of -0.4 or less means
				// they are moving toward each other, and both bounce away.
				Collider = otherArrowHitbox;
				Arrow otherArrow = CollideFirst(GameTags.Arrow) as Arrow;
				Collider = NormalHitbox;
				if (otherArrow != null && otherArrow.Dangerous && Vector2.Dot(Speed, otherArrow.Speed) <= -0.4f)
				{
					EnterFallMode(true, false, true);
					otherArrow.EnterFallMode(true, false, true);
					DisableSolids();
					return;
				}
			}
			DisableSolids();
		}

		/// <summary>
		/// Enemies are skipped while cannotHitEnemiesCounter runs. Any other target counts only if
		/// it overlaps, isn't CannotHit, may be hurt and accepts the hit; the first such target
		/// ends the search.
		/// </summary>
		protected virtual bool CheckForTargetCollisions()
		{
			foreach (LevelEntity entity in Level[GameTags.Target])
			{
				if (entity is Enemy && cannotHitEnemiesCounter)
				{
				}
				else if (entity.ArrowCheck(this) && entity != CannotHit && CanHurt(entity) && entity.OnArrowHit(this))
					return true;
			}
			return false;
		}

		public override void DoWrapRender()
		{
			float wiggleAngle;
			// Drilling rocks on the sine at half amplitude (9 degrees); otherwise the wiggler
			// gives up to 18 degrees. The angle is added for drawing and then subtracted, so the
			// stored rotation is unchanged.
			if (State == ArrowStates.Drilling)
				wiggleAngle = drillSine.Value * WIGGLE_ANGLE * 0.5f;
			else
				wiggleAngle = wiggler.Value * WIGGLE_ANGLE;
			Image image;
			foreach (Image image2 in Graphics)
			{
				image = image2;
				image.Rotation += wiggleAngle;
				if (DrawOutline && image.Visible)
					image.DrawOutline(1);
			}
			base.DoWrapRender();
			foreach (Image image2 in Graphics)
			{
				image = image2;
				image.Rotation -= wiggleAngle;
			}
		}


		public virtual void HitLava()
		{
			Sounds.sfx_burn.Play(X, 1f);
			RemoveSelf();
		}

		protected virtual void OnCollideH(Platform platform)
		{
			if (State == ArrowStates.Shooting || State == ArrowStates.Gravity)
			{
				// A steep upward shot scrapes up the wall instead of sticking. For example, X =
				// 0.3 and Y = -4 give 0.075 < 0.1, so X is zeroed.
				if (Speed.Y < 0f && Math.Abs(Speed.X / Speed.Y) < SCRAPE_THRESHOLD)
				{
					Speed.X = 0f;
					Direction = Calc.Angle(Speed);
				}
				else
				{
					// stuckDir points into the wall by at least one unit: a speed of 0.4 becomes
					// 1, and a speed of 3 stays 3.
					if (Math.Abs(Speed.X) < 1f)
						stuckDir = Vector2.UnitX * Math.Sign(Speed.X);
					else
						stuckDir = Vector2.UnitX * Speed.X;
					CollidedH = true;
					HitWall(platform);
				}
			}
			else if (State == ArrowStates.Falling)
			{
				Speed.X *= -1f;
			}
		}

		protected virtual void OnCollideV(Platform platform)
		{
			if (State != ArrowStates.Stuck)
			{
				if (Dangerous)
				{
					// A shallow contact while moving up, or while Shooting, slides along the
					// surface. For example, X = 4 and Y = 0.2 give 0.05 < 0.1, so Y is zeroed.
					bool upwards = Speed.Y < 0f || State == ArrowStates.Shooting;
					if (upwards && Speed.X != 0f && Math.Abs(Speed.Y / Speed.X) < SCRAPE_THRESHOLD)
					{
						Speed.Y = 0f;
						Direction = Calc.Angle(Speed);
					}
					else
					{
						if (Math.Abs(Speed.Y) < 1f)
							stuckDir = Vector2.UnitY * Math.Sign(Speed.Y);
						else
							stuckDir = Vector2.UnitY * Speed.Y;
						CollidedH = false;
						HitWall(platform);
					}
				}
				else if (State == ArrowStates.Falling && Speed.Y < 0f)
				{
					Speed.Y = 0f;
				}
				else
				{
					State = ArrowStates.LayingOnGround;
					Speed = Vector2.Zero;
				}
			}
		}

		/// <summary>
		/// Picks a target within range, in sight and within SeekMaxAngle of the heading. Higher
		/// SeekPriority wins; on equal priority the smaller angle wins.
		/// </summary>
		protected LevelEntity FindSeekTarget()
		{
			LevelEntity entity = null;
			float closest = 0f;
			foreach (LevelEntity target in Level[GameTags.Target])
			{
				Vector2 seekTo = target.Position + target.SeekOffset;
				if (CanSeek(target) && WrapMath.WrapDistanceSquared(Position, seekTo) < SeekRadiusSq && SightCheckTarget(seekTo))
				{
					var angle = Math.Abs(Calc.AngleDiff(Direction, WrapMath.WrapAngle(Position, seekTo)));
					if (angle <= SeekMaxAngle &&
						(entity == null ||
						target.SeekPriority > entity.SeekPriority ||
						(target.SeekPriority == entity.SeekPriority && angle < closest)))
					{
						entity = target;
						closest = angle;
					}
				}
			}
			return entity;
		}

		/// <summary>
		/// Same choice, limited to targets of at least minPriority and at least SeekMinDistSq away.
		/// The distance is tested before the costlier CanSeek and sight checks.
		/// </summary>
		protected LevelEntity FindSeekTarget(int minPriority)
		{
			LevelEntity entity = null;
			float closest = 0f;
			foreach (LevelEntity target in Level[GameTags.Target])
			{
				if (target.SeekPriority >= minPriority)
				{
					Vector2 seekTo = target.Position + target.SeekOffset;
					float distQ = WrapMath.WrapDistanceSquared(Position, seekTo);
					if (distQ < SeekRadiusSq && distQ >= SeekMinDistSq && CanSeek(target) && SightCheckTarget(seekTo))
					{
						var angle = Math.Abs(Calc.AngleDiff(Direction, WrapMath.WrapAngle(Position, seekTo)));
						if (angle <= SeekMaxAngle &&
							(entity == null ||
							target.SeekPriority > entity.SeekPriority ||
							(target.SeekPriority == entity.SeekPriority && angle < closest)))
						{
							entity = target;
							closest = angle;
						}
					}
				}
			}
			return entity;
		}

		protected virtual float SeekMinDistSq
		{
			get
			{
				return 0f;
			}
		}

		protected virtual float SeekRadiusSq
		{
			get
			{
				return SEEK_RADIUS_SQ;
			}
		}

		protected virtual float SeekMaxAngle
		{
			get
			{
				return SEEK_MAX_ANGLE;
			}
		}

		protected virtual bool SightCheckTarget(Vector2 seekTo)
		{
			// When WrapMath.DiffY is positive, jump-thrus block the line as well as solids.
			if (WrapMath.DiffY(Y, seekTo.Y) > 0f)
				return !WrapMath.WrapLineHit(Level, GameTags.Solid, Position, seekTo) && !WrapMath.WrapLineHit(Level, GameTags.JumpThru, Position, seekTo);
			else
				return !WrapMath.WrapLineHit(Level, GameTags.Solid, Position, seekTo);
		}

		private bool SeekPrioritize(LevelEntity target)
		{
			return target is Player && target != CannotHit;
		}

		/// <summary>
		/// The owner is never sought. A neutral arrow may seek any allegiance; any other arrow
		/// seeks only other allegiances.
		/// </summary>
		private bool CanSeek(LevelEntity target)
		{
			return target.Seek && target != Owner && (target.Allegiance != Allegiance || Allegiance == Allegiance.Neutral);
		}

		private bool CanHurt(Entity target)
		{
			// Arrows with no player, and non-player targets, always qualify; the session rules
			// decide between two players.
			return PlayerIndex == -1 || !(target is Player) || Level.Session.CanHurtPlayer(PlayerIndex, (target as Player).PlayerIndex);
		}

		protected virtual void HitWall(Platform platform)
		{
			if (squished)
				return;
			State = ArrowStates.Stuck;
			StuckTo = platform;
			CannotHit = null;
			Speed = Vector2.Zero;
			// For 15 frames after sticking the arrow cannot be picked up (see IsCollectible).
			cannotPickupCounter.Set(15);
			PlayStickSound();
			StartWiggle();
			Mud entity = CollideFirst(GameTags.Mud) as Mud;
			if (entity != null)
			{
				entity.SplashDown(X);
				Sounds.env_mudArrowLand.Play(X, 1f);
			}
		}

		public void StartWiggle()
		{
			wiggler.Start();
		}

		/// <summary>
		/// With bounce, Y becomes between -2 and -3, and X takes the opposite sign at 0.5 to 0.8.
		/// Math.Sign of 0 is 0, so zero X stays zero. Without bounce, the current velocity carries
		/// on.
		/// </summary>
		public virtual void EnterFallMode(bool bounce = true, bool zeroX = false, bool sound = true)
		{
			if (squished || State == ArrowStates.Buried)
				return;
			State = ArrowStates.Falling;
			CannotHit = null;
			if (bounce)
			{
				if (sound)
				{
					if (this is ToyArrow)
						Sounds.env_arrowToyChar.Play(X, 1f);
					else
						Sounds.char_arrowCollide.Play(X, 1f);
				}
				Speed.Y = -2f - Calc.NextFloat(Calc.Random);
				if (zeroX)
					Speed.X = 0f;
				else
					Speed.X = Math.Sign(-Speed.X) * (0.5f + Calc.NextFloat(Calc.Random) * DRILL_START_MULT);
			}
		}

		public void EnterFallModeBounceFrom(Vector2 from, bool sound)
		{
			if (squished)
				return;
			// An arrow moving up is pushed away from the given point at unit speed; otherwise it
			// gets the normal bounce.
			if (Speed.Y >= 0f)
				EnterFallMode(true, false, sound);
			else
			{
				EnterFallMode(false, false, sound);
				Speed = Calc.SafeNormalize(Position - from);
			}
		}

		/// <summary>
		/// fallSide sets the sign of X. For 25 frames the owner cannot catch the arrow again (see
		/// CanCatch).
		/// </summary>
		public virtual void Drop(int fallSide)
		{
			Unfreeze();
			State = ArrowStates.Falling;
			CannotHit = null;
			cannotCatchCounter.Set(25);
			Speed.Y = -2f - Calc.NextFloat(Calc.Random);
			Speed.X = fallSide * (0.5f + Calc.NextFloat(Calc.Random) * DRILL_START_MULT);
		}

		public virtual void OnPlayerCatch(Player player)
		{
		}

		/// <summary>
		/// The DebugFlags mark how far collection got and are reset at both ends. The arrow is
		/// removed only if the player accepts it and it is still in a scene.
		/// </summary>
		public void OnPlayerCollect(Player player, bool force = false)
		{
			DebugFlags.ResetAll();
			DebugFlags.Arrow = this;
			DebugFlags.Player = player;
			DebugFlags.Flag1 = true;
			if (force || IsCollectible)
			{
				DebugFlags.Flag2 = true;
				if (player != null && player.CollectArrows(ArrowType))
				{
					DebugFlags.Flag3 = true;
					if (BuriedIn != null)
						BuriedIn.OnCollect();
					DebugFlags.Flag4 = true;
					if (Scene != null)
						RemoveSelf();
					Collidable = false;
				}
			}
			DebugFlags.ResetAll();
		}

		public override bool IsRiding(Solid solid)
		{
			// A stuck arrow rides only the platform it is stuck to; a lying arrow rides the solid
			// under it only while collidable.
			if (State == ArrowStates.Stuck)
				return solid == StuckTo;
			else if (State == ArrowStates.LayingOnGround)
				return Collidable && base.IsRiding(solid);
			else
				return false;
		}

		public override bool IsRiding(JumpThru jumpThru)
		{
			if (State == ArrowStates.Stuck)
				return jumpThru == StuckTo;
			else
				return base.IsRiding(jumpThru);
		}

		public virtual bool Dangerous
		{
			get
			{
				// A falling arrow is dangerous only at full fall speed 5.5 and within 4 degrees of
				// angle pi/2, the increasing-Y direction gravity pushes toward.
				return State == ArrowStates.Shooting || State == ArrowStates.Gravity ||
					(State == ArrowStates.Falling && Speed.Y >= MAX_FALL && Math.Abs(Calc.AngleDiff(Direction, 1.5707964f)) <= 0.06981317f);
			}
		}

		public virtual bool CanCatch(LevelEntity catcher)
		{
			// The owner is blocked while cannotCatchCounter runs; anyone else can catch at once.
			return !MarkedForRemoval && (!cannotCatchCounter || catcher != Owner);
		}

		public virtual bool IsCollectible
		{
			get
			{
				return !cannotPickupCounter && (int)State >= (int)ArrowStates.Stuck;
			}
		}

		public virtual bool CanCatchFire
		{
			get
			{
				return true;
			}
		}

		public virtual bool TriggerBelongsTo(Enemy enemy)
		{
			return false;
		}

		/// <summary>
		/// Returns true when the arrow is now decaying: either it was already flashing, or it was
		/// at rest and starts a 60-frame flash ending in removal.
		/// </summary>
		public bool StartDecay()
		{
			if (Flashing)
				return true;
			else if ((int)State >= (int)ArrowStates.Stuck)
			{
				Flash(60, new Action(RemoveSelf));
				return true;
			}
			return false;
		}

		/// <summary>
		/// A frozen arrow neither updates nor collides until Unfreeze, which Drop calls first.
		/// </summary>
		public void Freeze(Player killing)
		{
			Active = false;
			Collidable = false;
			Frozen = true;
			FrozenPlayer = killing;
		}

		public void Unfreeze()
		{
			Active = true;
			Collidable = true;
			Frozen = false;
			FrozenPlayer = null;
		}

		protected void StartDrilling()
		{
			Depth = -158;
			// Speed drops to 30% and DrillUpdate builds it back up. HasDrilled stays false under
			// the infinite-drill variant.
			State = ArrowStates.Drilling;
			Speed *= 0.3f;
			if (!Level.Session.MatchSettings.Variants.InfiniteDrills[PlayerIndex])
				HasDrilled = true;
			NaivePush = true;
			drillSine.Active = true;
			drillSine.Restart();
			Sounds.sfx_drillIn.Play(X, 1f);
			Level.Particles.Emit(Particles.DrillArrowDig, 10, Position, Vector2.One * 2f, Direction + 3.1415927f);
		}

		private void EndDrilling()
		{
			Depth = -70;
			// The arrow leaves terrain at full speed with only 15 frames of straight flight before
			// gravity.
			State = ArrowStates.Shooting;
			Speed.Normalize();
			Speed *= SPEED;
			shootingCounter.Set(15);
			NaivePush = false;
			drillSine.Active = false;
			Sounds.sfx_drillOut.Play(X, 1f);
			Level.Particles.Emit(Particles.DrillArrowDig, 10, Position, Vector2.One * 2f, Direction);
		}

		private void DrillingHitGranite()
		{
			Sounds.sfx_drillCollide.Play(X, 1f);
			// An arrow that drills into granite halts in place, inactive and non-collidable.
			Active = Collidable = false;
		}

		public virtual void Bury(ArrowCushion buryIn, float moveIn = 0f, bool drawHead = false)
		{
			BuriedIn = buryIn;
			CannotHit = null;
			// moveIn pushes the arrow along its velocity, so this must happen before Speed is
			// zeroed.
			if (moveIn != 0f)
			{
				Vector2 direction = Speed;
				direction.Normalize();
				Position += direction * moveIn;
			}
			State = ArrowStates.Buried;
			cannotPickupCounter.Set(15);
			Speed = Vector2.Zero;
			if (!drawHead)
			{
				// The graphics swap may change image rotations, so Direction is reapplied
				// afterwards.
				float lastDir = Direction;
				SwapToBuriedGraphics();
				Direction = lastDir;
			}
		}

		public void Unbury()
		{
			// Only a buried arrow is released; it drops into Falling with its unburied graphics.
			if (State == ArrowStates.Buried)
			{
				State = ArrowStates.Falling;
				BuriedIn = null;
				SwapToUnburiedGraphics();
			}
		}

		public bool PrismCheck()
		{
			return ArrowType == ArrowTypes.Prism && Dangerous;
		}

		protected abstract void CreateGraphics();

		protected abstract void InitGraphics();
		
		protected abstract void SwapToBuriedGraphics();

		protected abstract void SwapToUnburiedGraphics();

		public abstract ArrowTypes ArrowType { get; }

		public Nullable<int> OverrideCharacterIndex;
		public Nullable<int> OverridePlayerIndex;
		/// <summary>
		/// The entity this arrow may not hit: the owner at launch, cleared once 20 units away, on
		/// sticking, on falling or on burial.
		/// </summary>
		public LevelEntity CannotHit;
		/// <summary>
		/// Velocity in units per frame; each move multiplies it by Engine.TimeMult.
		/// </summary>
		public Vector2 Speed;
		public bool FromHyper;

		/// <summary>
		/// Offset into the struck platform used by the Stuck state to check whether the arrow is
		/// still attached.
		/// </summary>
		private Vector2 stuckDir;
		private float direction;
		private float directionAdd;
		/// <summary>
		/// Whether the arrow overlapped a jump-thru while rising last frame, so the pierce sound
		/// plays once per pass.
		/// </summary>
		private bool didPopThroughJumpThru;
		private Counter shootingCounter;
		private Counter cannotPickupCounter;
		private Counter cannotHitEnemiesCounter;
		private Counter cannotCatchCounter;
		protected WrapHitbox NormalHitbox;
		private WrapHitbox otherArrowHitbox;
		private WrapHitbox drillingHitbox;
		private Wiggler wiggler;
		private SineWave drillSine;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;
		/// <summary>
		/// Set by DoSquish and cleared in Update once the arrow no longer overlaps a solid.
		/// </summary>
		private bool squished;

		protected Image[] Graphics;
	}
}
