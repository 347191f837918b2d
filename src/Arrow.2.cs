/*
 * Base class for arrow projectiles, with a reusable pool of instances per arrow type. Initialize
 * must run first to build the per-type stacks. Create then pops a stored instance or constructs
 * the matching subclass, and Init resets all per-shot state. Removed clears references and pushes
 * the instance back onto its stack. Each frame, Update runs the ArrowStates machine in
 * ArrowUpdate, then hit checks while the arrow is Dangerous. Subclasses supply graphics and may
 * override speed, seeking limits, sounds, collisions and hit handling.
 */
using Monocle;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public abstract class Arrow : Actor
	{
		/// <summary>
		/// Declaration order matters. ArrowUpdate, Update, IsCollectible and StartDecay compare
		/// states against Stuck, so the states before it (including Drilling) count as in flight
		/// and Stuck onward count as at rest.
		/// </summary>
		public enum ArrowStates
		{
			Shooting,
			Drilling,
			Gravity,
			Falling,
			Stuck,
			LayingOnGround,
			Buried
		}

		/// <summary>
		/// Sizes the pool array in Initialize. Create and Removed index it with the cast enum
		/// value, so those values must fall in 0..ARROW_TYPES-1.
		/// </summary>
		public static readonly int ARROW_TYPES = Calc.EnumLength(typeof(ArrowTypes));

		/// <summary>
		/// Nine display names. Colors and ColorsB below also hold nine entries each, in the same
		/// order.
		/// </summary>
		public static readonly string[] Names = new string[]
		{
			"+2",
			"BOMB",
			"SUPER BOMB",
			"LASER",
			"BRAMBLE",
			"DRILL",
			"BOLT",
			"TOY",
			"FEATHER"
		};

		public static readonly Color[] Colors = new Color[]
		{
			Calc.HexToColor("F7EAC3"),
			Calc.HexToColor("F8B800"),
			Calc.HexToColor("F8B800"),
			Calc.HexToColor("B8F818"),
			Calc.HexToColor("F87858"),
			Calc.HexToColor("8EE8FF"),
			Calc.HexToColor("00FF4C"),
			Calc.HexToColor("FF6DFA"),
			Calc.HexToColor("BC70FF")
		};

		public static readonly Color[] ColorsB = new Color[]
		{
			Calc.HexToColor("FFFFFF"),
			Calc.HexToColor("F7D883"),
			Calc.HexToColor("F7D883"),
			Calc.HexToColor("D0F76C"),
			Calc.HexToColor("F7B09E"),
			Calc.HexToColor("D8F7FF"),
			Calc.HexToColor("00D33B"),
			Calc.HexToColor("FFB5FC"),
			Calc.HexToColor("D5A5FF")
		};

		public static readonly Color[] NoneColors = new Color[]
		{
			Calc.HexToColor("F83800"),
			Calc.HexToColor("F87858")
		};

		/// <summary>
		/// Update stops an arrow's flashing once the level holds this many arrows or fewer.
		/// </summary>
		private const int ARROW_LIMIT = 12;

		private const float SPEED = 4f;

		/// <summary>
		/// Frames of straight flight: Init loads shootingCounter with this, and ShootUpdate
		/// switches to Gravity when it runs out.
		/// </summary>
		private const int LIFE = 25;

		private const float GRAVITY = 0.2f;

		private const float H_DRAG = 0.03f;

		/// <summary>
		/// Squared so it compares directly with squared wrap distances; 4900 is a radius of 70.
		/// </summary>
		private const float SEEK_RADIUS_SQ = 4900f;

		private const float SEEK_MAX_ANGLE = 0.698131740f;

		/// <summary>
		/// Per-frame cap on seeking turns, scaled by Engine.TimeMult in ShootUpdate and
		/// DrillUpdate.
		/// </summary>
		private const float SEEK_TURN = 0.0349065848f;

		private const int WIGGLE_TIME = 90;

		private const float WIGGLE_ANGLE = 0.314159274f; // 18 degrees

		/// <summary>
		/// Caps downward speed in Gravity and Falling. Dangerous also treats a Falling arrow at
		/// this cap, pointing straight down, as able to hit.
		/// </summary>
		private const float MAX_FALL = 5.5f;

		/// <summary>
		/// Raised to the power Engine.TimeMult so damping tracks elapsed time: at TimeMult 2, X is
		/// scaled by 0.9604.
		/// </summary>
		private const float FALL_FRICTION_MULT = 0.98f;

		private const int CANNOT_PICKUP_TIME = 15;

		/// <summary>
		/// The shooter stays immune to its own arrow until the arrow is at least 20 units away.
		/// </summary>
		private const float CANNOT_HIT_DIST_SQ = 400f;

		private const float ARROW_LENGTH = 8f;

		private const int BURN_TIME = 180;

		/// <summary>
		/// Ratio of the along-wall speed to the into-wall speed below which the arrow slides
		/// instead of sticking. For example, Speed (0.2, -3) hitting a wall horizontally gives
		/// 0.067, so X is zeroed and the arrow keeps rising.
		/// </summary>
		private const float SCRAPE_THRESHOLD = 0.1f;

		/// <summary>
		/// Also scales the random horizontal bounce in EnterFallMode and Drop.
		/// </summary>
		private const float DRILL_START_MULT = 0.3f;

		private const float DRILL_SPEED = 3f;

		/// <summary>
		/// Drilling starts at 4 * 0.3 = 1.2 speed, so reaching DRILL_SPEED at this rate takes 36
		/// frames at TimeMult 1.
		/// </summary>
		private const float DRILL_ACCEL = 0.05f;

		private const int DRILL_AFTER_LIFE = 15;

		/// <summary>
		/// One stack of removed instances per arrow type. It is null until Initialize, which
		/// FlushCache tolerates but Create and Removed do not.
		/// </summary>
		private static Stack<Arrow>[] cached;

		/// <summary>
		/// Create writes both overrides before Init, which reads OverridePlayerIndex, so a pooled
		/// instance never keeps stale values.
		/// </summary>
		public int? OverrideCharacterIndex;

		public int? OverridePlayerIndex;

		/// <summary>
		/// Starts as the owner; Update clears it by distance and EnterFallMode and Drop clear it
		/// outright.
		/// </summary>
		public LevelEntity CannotHit;

		public Vector2 Speed;

		public Action OnCollect;

		public ArrowStates State { get; protected set; }

		public Solid StuckTo { get; protected set; }

		public LevelEntity Owner { get; private set; }

		public int PlayerIndex { get; private set; }

		public float TravelFrames { get; private set; }

		public bool HasDrilled { get; private set; }

		public Allegiance TeamColor { get; private set; }
		
		public ArrowCushion BuriedIn { get; private set; }

		public FireControl Fire { get; private set; }

		public bool CollidedH { get; private set; }

		/// <summary>
		/// Probe offset toward the solid the arrow stuck in. The Stuck state falls when StuckTo no
		/// longer overlaps at Position + stuckDir.
		/// </summary>
		private Vector2 stuckDir;

		private Counter shootingCounter;

		private Counter cannotPickupCounter;

		private Counter cannotHitEnemiesCounter;

		/// <summary>
		/// The 2x2 hitbox used normally. Update and the Drilling state swap in the larger boxes
		/// below only for a single check, then restore it.
		/// </summary>
		protected WrapHitbox NormalHitbox;

		private WrapHitbox otherArrowHitbox;

		private WrapHitbox drillingHitbox;

		private Wiggler wiggler;

		private SineWave drillSine;

		/// <summary>
		/// Bound once in the constructor, so every move call reuses the same delegate instances.
		/// </summary>
		private Action<Solid> onCollideH;

		private Action<Solid> onCollideV;

		protected Image[] Graphics;

		protected abstract void CreateGraphics();

		protected abstract void InitGraphics();

		protected abstract void SwapToBuriedGraphics();

		protected abstract void SwapToUnburiedGraphics();

		public abstract ArrowTypes ArrowType { get; }

		/// <summary>
		/// Must run before any Create or Removed, because both index the pool array directly.
		/// </summary>
		public static void Initialize()
		{
			Arrow.cached = new Stack<Arrow>[ARROW_TYPES];
			for (int i = 0; i < Arrow.cached.Length; i++)
			{
				Arrow.cached[i] = new Stack<Arrow>();
			}
		}

		/// <summary>
		/// With more than 12 arrows, walks them in level order and stops at the first that is
		/// already flashing or can start decaying, so at most one new arrow is marked per call. For
		/// example, with 13 arrows where the first two are flying and the third is stuck, the third
		/// flashes for 60 frames, then removes itself.
		/// </summary>
		public static void EnforceLimit(Level level)
		{
			if (level[GameTags.Arrow].Count > 12)
			{
				foreach (Arrow a in level[GameTags.Arrow])
				{
					if (a.StartDecay())
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Pooled instances skip the constructor, so every per-shot value has to be set by Init. An
		/// unrecognized type throws only when its stack is empty.
		/// </summary>
		public static Arrow Create(ArrowTypes type, LevelEntity owner, Vector2 position, float direction, int? overrideCharacterIndex = null, int? overridePlayerIndex = null)
		{
			Arrow arrow;
			if (Arrow.cached[(int)type].Count > 0)
			{
				arrow = Arrow.cached[(int)type].Pop();
			}
			else
			{
				switch (type)
				{
					default:
						throw new Exception("Arrow Type not recognized");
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
				}
			}
			arrow.OverrideCharacterIndex = overrideCharacterIndex;
			arrow.OverridePlayerIndex = overridePlayerIndex;
			arrow.Init(owner, position, direction);
			return arrow;
		}

		/// <summary>
		/// Empties every stack but keeps the array, so Create still works afterward.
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

		/// <summary>
		/// Runs once per instance, not per shot. CreateGraphics is called here so Graphics exists
		/// before Init calls InitGraphics and sets Direction.
		/// </summary>
		public Arrow() : base(Vector2.Zero)
		{
			Depth = -70;
			ScreenWrap = true;
			Tag(GameTags.Arrow, GameTags.LightSource);

			this.shootingCounter = new Counter();
			this.cannotPickupCounter = new Counter();
			this.cannotHitEnemiesCounter = new Counter();

			this.Add(Fire = new FireControl(false, Vector2.Zero, Vector2.One * 2f, BURN_TIME));
			Fire.Interval = 2;
			Fire.OnFinish = delegate
			{
				Level.Add(Cache.Create<LightFade>().Init(this, this));
			};

			this.Collider = (this.NormalHitbox = new WrapHitbox(2f, 2f, -1f, -1f));
			this.otherArrowHitbox = new WrapHitbox(4f, 4f, -2f, -2f);
			this.drillingHitbox = new WrapHitbox(6f, 6f, -3f, -3f);
			this.LightRadius = 40f;

			this.Add(this.wiggler = Wiggler.Create(WIGGLE_TIME, 5f));
			this.Add(this.drillSine = new SineWave(10));
			this.drillSine.Active = false;

			CreateGraphics();
			onCollideH = OnCollideH;
			onCollideV = OnCollideV;
		}

		/// <summary>
		/// Resets every field a previous shot may have changed, since this instance may come from
		/// the pool.
		/// </summary>
		protected virtual void Init(LevelEntity owner, Vector2 position, float direction)
		{
			this.LightVisible = false;
			this.Active = (this.Collidable = (this.Visible = true));
			this.State = ArrowStates.Shooting;
			this.HasDrilled = false;
			this.wiggler.StopAndClear();
			this.stuckDir = Vector2.Zero;
			BuriedIn = null;
			this.shootingCounter.Set(LIFE);
			this.cannotPickupCounter.Set(0);
			this.Fire.Cancel();
			TravelFrames = 0f;
			// Arrows fired by enemies cannot hit enemies for their first 10 frames;
			// CheckForTargetCollisions skips Enemy targets while the counter runs.
			if (owner is Enemy)
			{
				this.cannotHitEnemiesCounter.Set(10);
			}
			else
			{
				this.cannotHitEnemiesCounter.Set(0);
			}
			this.Position = position;
			this.Allegiance = owner.Allegiance;
			// Making the owner CannotHit stops the arrow from hitting its shooter at the muzzle.
			this.CannotHit = (this.Owner = owner);
			if (this.Owner is Player)
			{
				this.PlayerIndex = (this.Owner as Player).PlayerIndex;
				this.TeamColor = (this.Owner as Player).TeamColor;
			}
			else if (this.Owner is PlayerCorpse)
			{
				this.PlayerIndex = (this.Owner as PlayerCorpse).PlayerIndex;
				this.TeamColor = (this.Owner as PlayerCorpse).TeamColor;
			}
			else
			{
				// Owners that are neither a Player nor a PlayerCorpse get index -1 and use the
				// arrow's allegiance as their team color.
				this.PlayerIndex = -1;
				this.TeamColor = this.Allegiance;
			}
			if (OverridePlayerIndex.HasValue)
			{
				PlayerIndex = OverridePlayerIndex.Value;
			}
			this.Speed = Calc.AngleToVector(direction, StartSpeed);
			// Snaps near-zero vertical speed, so a horizontal shot whose angle-to-vector result
			// carries a tiny Y stays exactly level.
			if (Math.Abs(this.Speed.Y) <= 0.01f)
			{
				this.Speed.Y = 0f;
			}
			InitGraphics();
			Direction = direction;
			// Screen-wrap stats are counted only for arrows tied to a player index, because
			// MatchStats is indexed by it.
			if (PlayerIndex == -1)
			{
				OnWrap = null;
				return;
			}
			OnWrap = delegate
			{
				if (State == ArrowStates.Shooting)
				{
					Level.Session.MatchStats[PlayerIndex].ArrowScreenWraps++;
				}
			};
		}

		/// <summary>
		/// Drops references to level objects before pooling, then pushes the instance onto the
		/// stack for its own ArrowType.
		/// </summary>
		public override void Removed()
		{
			base.Removed();
			BuriedIn = null;
			StuckTo = null;
			CannotHit = null;
			Owner = null;
			OnCollect = null;
			Arrow.cached[(int)ArrowType].Push(this);
		}

		protected virtual float StartSpeed
		{
			get
			{
				return SPEED;
			}
		}

		public int CharacterIndex
		{
			get
			{
				if (OverrideCharacterIndex.HasValue)
				{
					return OverrideCharacterIndex.Value;
				}
				if (PlayerIndex == -1)
				{
					return -1;
				}
				return TFGame.Characters[PlayerIndex];
			}
		}

		/// <summary>
		/// Stored in the rotation of Graphics[0]; the setter writes every image so all of them stay
		/// aligned.
		/// </summary>
		public float Direction
		{
			get
			{
				return this.Graphics[0].Rotation;
			}
			set
			{
				foreach (Image image in this.Graphics)
				{
					image.Rotation = value;
				}
			}
		}

		protected virtual void PlayShootSound()
		{
			Sounds.char_fireArrow[(Owner as Player).PlayerIndex].Play(X);
		}

		protected virtual void PlayStickSound()
		{
			Sounds.env_arrowStick.Play(X);
		}

		/// <summary>
		/// The seek turn is clamped per frame: a target 0.2 radians off with maxTurn 0.035 takes
		/// about six frames to line up. Speed is rebuilt at SPEED along the new Direction. The
		/// target is notified even when the NoSeekingArrows variant stops the turn.
		/// </summary>
		public virtual void ShootUpdate()
		{
			this.shootingCounter.Update();
			if (!(bool)this.shootingCounter)
			{
				this.State = ArrowStates.Gravity;
			}
			LevelEntity seekTarget = FindSeekTarget();
			if (seekTarget != null)
			{
				if (!Level.Session.MatchSettings.Variants.NoSeekingArrows[PlayerIndex])
				{
					float maxTurn = SEEK_TURN * Engine.TimeMult;
					Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, WrapMath.WrapAngle(Position, seekTarget.Position + seekTarget.SeekOffset)), -maxTurn, maxTurn);
					Speed = Calc.AngleToVector(Direction, SPEED);
				}
				seekTarget.OnArrowSeeking(this);
			}
		}

		/// <summary>
		/// Accelerates toward DRILL_SPEED while keeping the heading. Seeking here keeps the current
		/// speed magnitude instead of resetting to SPEED.
		/// </summary>
		public virtual void DrillUpdate()
		{
			float speed = Speed.Length();
			if (speed < DRILL_SPEED)
			{
				speed = Math.Min(speed + DRILL_ACCEL * Engine.TimeMult, DRILL_SPEED);
				Speed.Normalize();
				Speed *= speed;
			}
			LevelEntity seekTarget = FindSeekTarget();
			if (seekTarget != null)
			{
				float maxTurn = SEEK_TURN * Engine.TimeMult;
				Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, WrapMath.WrapAngle(Position, seekTarget.Position + seekTarget.SeekOffset)), -maxTurn, maxTurn);
				Speed = Calc.AngleToVector(Direction, Speed.Length());
				seekTarget.OnArrowSeeking(this);
			}
		}

		/// <summary>
		/// Update disables Moonglass before moving arrows that do not collide with it and calls
		/// this on every exit path to restore it.
		/// </summary>
		private void EnableSolids()
		{
			foreach (Entity entity in Level[GameTags.Moonglass])
			{
				entity.Collidable = true;
			}
		}

		private void DisableSolids()
		{
			foreach (Entity entity in Level[GameTags.Moonglass])
			{
				entity.Collidable = false;
			}
		}

		public void ArrowUpdate()
		{
			// Only in-flight states (those before Stuck) accumulate TravelFrames.
			if (State < ArrowStates.Stuck)
			{
				TravelFrames += Engine.TimeMult;
			}
			switch (this.State)
			{
				case ArrowStates.Shooting:
					this.ShootUpdate();
					this.MoveH(this.Speed.X * Engine.TimeMult, onCollideH, null);
					// MoveH can stick the arrow through OnCollideH and HitWall; skipping the
					// vertical move keeps it where it struck.
					if (this.State != ArrowStates.Stuck)
					{
						this.MoveV(this.Speed.Y * Engine.TimeMult, onCollideV, null);
					}
					break;
				case ArrowStates.Gravity:
				{
					// Horizontal drag plus gravity capped at MAX_FALL; the arrow points along its
					// velocity unless that velocity is zero.
					Speed.X = Calc.Approach(Speed.X, 0f, H_DRAG * Engine.TimeMult);
					Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
					if (Speed != Vector2.Zero)
					{
						Direction = Calc.Angle(Speed);
					}
					MoveH(Speed.X * Engine.TimeMult, onCollideH, null);
					MoveV(Speed.Y * Engine.TimeMult, onCollideV, null);
					break;
				}
				case ArrowStates.Falling:
				{
					// Weaker gravity near the top of a bounce: with |Speed.Y| <= 1, each frame
					// adds 0.06 instead of 0.2.
					float gravity = Math.Abs(Speed.Y) <= 1f ? GRAVITY * 0.3f : GRAVITY;
					gravity *= Engine.TimeMult;
					Speed.Y = Math.Min(Speed.Y + gravity, MAX_FALL);
					Speed.X *= (float)Math.Pow(FALL_FRICTION_MULT, Engine.TimeMult);
					Move(Speed * Engine.TimeMult, onCollideH, onCollideV);
					if (Speed.Y != 0f)
					{
						if (Speed.Y < 0f)
						{
							// While rising, the arrow spins toward its horizontal travel. With
							// Speed.Y = -2 the factor is max(1, 3) = 3, giving 24 times the
							// constant per frame.
							int side = Speed.X == 0f ? 1 : Math.Sign(Speed.X);
							Direction += Math.Max(1f, Math.Abs(1f - Speed.Y)) * 8f * side * 0.0174532924f;
						}
						else
						{
							// While falling, it turns toward its velocity, clamped per frame.
							Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, Calc.Angle(Speed)), -0.06981317f, 0.06981317f);
						}
					}
					break;
				}
				case ArrowStates.Stuck:
					// If the solid moved away from the probe offset, the arrow drops without
					// bouncing.
					if (!CollideCheck(StuckTo, Position + stuckDir))
					{
						EnterFallMode(false, false, true);
					}
					break;
				case ArrowStates.LayingOnGround:
					if (CollideCheck(GameTags.Solid, Position + Vector2.UnitY))
					{
						// Settles toward a flat heading at most Pi/30 per frame while there is
						// ground below it, and falls otherwise.
						float angle = Calc.ShorterAngleDifference(Direction, 0f, MathHelper.Pi);
						Direction += MathHelper.Clamp(Calc.AngleDiff(Direction, angle), -MathHelper.Pi / 30, MathHelper.Pi / 30);
					}
					else
					{
						EnterFallMode(false, false, true);
					}
					break;
				case ArrowStates.Drilling:
					// speed
					DrillUpdate();
					// move
					MoveIgnoreSolids(Speed);
					// The larger drilling box tests whether the arrow is still inside a solid.
					// Every exit path below restores the normal collider.
					var normalCollider = Collider;
					Collider = drillingHitbox;
					if (!CollideCheck(GameTags.Solid))
					{
						Collider = normalCollider;
						EndDrilling();
						break;
					}
					// collide against another drill arrow
					var other = (CollideFirst(GameTags.Arrow) as Arrow);
					// Speeds are not normalized, so two opposed drills, for example (3,0) and
					// (-3,0), give a dot product of -9, and both are removed.
					if (other != null && other.State == ArrowStates.Drilling && Vector2.Dot(Speed, other.Speed) < 0.5f)
					{
						Sounds.sfx_drillCollide.Play(X);
						Collider = normalCollider;
						RemoveSelf();
						other.RemoveSelf();
						break;
					}
					// collide against drilling enemies
					foreach (Enemy enemy in Level[GameTags.Enemy])
					{
						if (enemy.Drilling && CollideCheck(enemy))
						{
							enemy.Hurt((Entity)this);
							Sounds.sfx_drillCollide.Play(X);
							Collider = normalCollider;
							RemoveSelf();
							return;
						}
					}
					Collider = normalCollider;
					// Granite halts a drilling arrow by deactivating it in place.
					if (CollideCheck(GameTags.Granite))
					{
						DrillingHitGranite();
					}
					break;
			}
		}

		/// <summary>
		/// Order: fire light, Moonglass off, base update, state machine, flash and counter upkeep,
		/// target hits, arrow clashes, then Moonglass back on.
		/// </summary>
		public override void Update()
		{
			if (CanCatchFire)
			{
				if (Fire.OnFire)
				{
					LightVisible = true;
					Fire.Offset = Calc.AngleToVector(Direction, -ARROW_LENGTH) + new Vector2(0, 0.5f);
					if (State < ArrowStates.Stuck)
					{
						var brambles = CollideFirst(GameTags.Brambles);
						if (brambles)
							(brambles as Brambles).Fire.Start();
					}
				}
				else
				{
					LightVisible = false;
				}
			}
			if (!CollidesMoonglass)
				DisableSolids();
			
			base.Update();
			ArrowUpdate();

			// Laser and Bramble arrows keep flashing even after the level drops back under
			// ARROW_LIMIT.
			if (!(this is LaserArrow) && !(this is BrambleArrow) && Flashing && Level[GameTags.Arrow].Count <= ARROW_LIMIT)
				StopFlashing();
			if ((bool)cannotPickupCounter)
				cannotPickupCounter.Update();
			if ((bool)cannotHitEnemiesCounter)
				cannotHitEnemiesCounter.Update();
			if (Dangerous)
			{
				if (CheckForTargetCollisions())
				{
					EnableSolids();
					return;
				}
				if (CannotHit != null && WrapMath.WrapDistanceSquared(Position, CannotHit.Position) >= CANNOT_HIT_DIST_SQ)
					CannotHit = null;

				// The 4x4 box is used only for arrow-versus-arrow tests. A dot product of -0.4 or
				// less means the arrows meet head-on, and both bounce into Falling.
				Collider = otherArrowHitbox;
				var other = CollideFirst(GameTags.Arrow) as Arrow;
				Collider = NormalHitbox;
				if (other != null && other.Dangerous && Vector2.Dot(Speed, other.Speed) <= -0.4f)
				{
					EnterFallMode(true, false, true);
					other.EnterFallMode(true, false, true);
					EnableSolids();
					return;
				}
			}
			if (!CollidesMoonglass)
				EnableSolids();
		}

		/// <summary>
		/// Returns on the first target that passes every check and accepts the hit through
		/// OnArrowHit.
		/// </summary>
		protected virtual bool CheckForTargetCollisions()
		{
			foreach (LevelEntity entity in Level[GameTags.Target])
			{
				if (!(entity is Enemy) || !(bool)cannotHitEnemiesCounter)
				{
					if (entity.ArrowCheck(this) && entity != CannotHit && CanHurt(entity) && entity.OnArrowHit(this))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The wiggle or drill sway is added for drawing only and subtracted afterward, so
		/// Direction is unchanged.
		/// </summary>
		public override void DoWrapRender()
		{
			float rotate;
			if (State == ArrowStates.Drilling)
				rotate = drillSine.Value * (WIGGLE_ANGLE / 2f);
			else
				rotate = wiggler.Value * WIGGLE_ANGLE;
			foreach (var image in Graphics)
			{
				image.Rotation += rotate;
				if (image.Visible)
					image.DrawOutline();
			}
			base.DoWrapRender();
			foreach (var image in Graphics)
			{
				image.Rotation -= rotate;
			}
		}

		public virtual void HitLava()
		{
			Sounds.sfx_burn.Play(X);
			RemoveSelf();
		}

		/// <summary>
		/// Below speed 1, stuckDir uses the unit sign so the probe still reaches the wall: Speed.X
		/// 0.4 gives (1,0), while Speed.X 4 gives (4,0). A Falling arrow reverses X instead of
		/// sticking.
		/// </summary>
		protected virtual void OnCollideH(Solid solid)
		{
			if (State == ArrowStates.Shooting || State == ArrowStates.Gravity)
			{
				if (Speed.Y < 0f && Math.Abs(Speed.X / Speed.Y) < SCRAPE_THRESHOLD)
				{
					Speed.X = 0f;
					Direction = Calc.Angle(Speed);
				}
				else
				{
					if (Math.Abs(Speed.X) < 1f) stuckDir = Vector2.UnitX * Math.Sign(Speed.X);
					else stuckDir = Vector2.UnitX * Speed.X;
					this.CollidedH = true;
					HitWall(solid);
				}
			}
			else if (State == ArrowStates.Falling)
			{
				Speed.X *= -1f;
			}
		}

		/// <summary>
		/// Dangerous arrows scrape along or stick. A falling arrow moving up stops at the ceiling;
		/// any other case lands and lies on the ground.
		/// </summary>
		protected virtual void OnCollideV(Solid solid)
		{
			if (State == ArrowStates.Stuck)
				return;
			if (Dangerous)
			{
				bool shooting = Speed.Y < 0f || State == ArrowStates.Shooting;
				if (shooting && Speed.X != 0f && Math.Abs(Speed.Y / Speed.X) < SCRAPE_THRESHOLD)
				{
					Speed.Y = 0f;
					Direction = Calc.Angle(Speed);
				}
				else
				{
					if (Math.Abs(Speed.Y) < 1f) stuckDir = Vector2.UnitY * Math.Sign(Speed.Y);
					else stuckDir = Vector2.UnitY * Speed.Y;
					this.CollidedH = false;
					HitWall(solid);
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

		/// <summary>
		/// Candidates must be seekable, within SeekRadiusSq, in line of sight and within
		/// SeekMaxAngle of the heading. Higher SeekPriority wins, and ties go to the smaller angle.
		/// </summary>
		protected LevelEntity FindSeekTarget()
		{
			LevelEntity result = null;
			float best = 0f;
			Vector2 position;
			foreach (LevelEntity entity in Level[GameTags.Target])
			{
				position = entity.Position + entity.SeekOffset;
				if (CanSeek(entity) && WrapMath.WrapDistanceSquared(Position, position) < SeekRadiusSq
					&& SightCheckTarget(position))
				{
					float diff = Math.Abs(Calc.AngleDiff(Direction, WrapMath.WrapAngle(Position, position)));
					if (diff <= SeekMaxAngle)
					{
						if (result == null || entity.SeekPriority > result.SeekPriority || (entity.SeekPriority == result.SeekPriority && diff < best))
						{
							result = entity;
							best = diff;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same selection, but skips targets below minPriority or closer than SeekMinDistSq.
		/// </summary>
		protected LevelEntity FindSeekTarget(int minPriority)
		{
			LevelEntity result = null;
			float best = 0f;
			Vector2 position;
			float distSq;
			foreach (LevelEntity entity in Level[GameTags.Target])
			{
				if (entity.SeekPriority >= minPriority)
				{
					position = entity.Position + entity.SeekOffset;
					distSq = WrapMath.WrapDistanceSquared(Position, position);
					if (distSq < SeekRadiusSq && distSq >= SeekMinDistSq && CanSeek(entity) && SightCheckTarget(position))
					{
						float diff = Math.Abs(Calc.AngleDiff(Direction, WrapMath.WrapAngle(Position, position)));
						if (diff <= SeekMaxAngle)
						{
							if (result == null || entity.SeekPriority > result.SeekPriority || (entity.SeekPriority == result.SeekPriority && diff < best))
							{
								result = entity;
								best = diff;
							}
						}
					}
				}
			}
			return result;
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
			return !WrapMath.WrapLineHit(Level, GameTags.Solid, Position, seekTo);
		}

		private bool SeekPrioritize(LevelEntity target)
		{
			return target is Player && target != CannotHit;
		}

		/// <summary>
		/// Neutral arrows may seek any seekable target except their owner.
		/// </summary>
		private bool CanSeek(LevelEntity target)
		{
			return target.Seek && target != (LevelEntity)Owner && (target.Allegiance != Allegiance || Allegiance == Allegiance.Neutral);
		}

		/// <summary>
		/// Only player-indexed arrows hitting players defer to the session's hurt rules; every
		/// other pairing is allowed.
		/// </summary>
		private bool CanHurt(Entity target)
		{
			return PlayerIndex == -1 || !(target is Player) || Level.Session.CanHurtPlayer(PlayerIndex, (target as Player).PlayerIndex);
		}

		/// <summary>
		/// Stops the arrow in the solid and blocks pickup for CANNOT_PICKUP_TIME frames, so it
		/// cannot be collected the instant it lands.
		/// </summary>
		protected virtual void HitWall(Solid solid)
		{
			State = ArrowStates.Stuck;
			StuckTo = solid;
			Speed = Vector2.Zero;
			cannotPickupCounter.Set(CANNOT_PICKUP_TIME);
			PlayStickSound();
			StartWiggle();
		}

		public void StartWiggle()
		{
			wiggler.Start();
		}

		/// <summary>
		/// The bounce reverses the horizontal direction. If NextFloat returns 0.5, Speed.Y = -2.5
		/// and |Speed.X| = 0.65. When Speed.X is 0 its sign is 0, so X stays 0.
		/// </summary>
		public virtual void EnterFallMode(bool bounce = true, bool zeroX = false, bool sound = true)
		{
			State = ArrowStates.Falling;
			CannotHit = null;
			if (bounce)
			{
				if (sound)
				{
					if (this is ToyArrow)
						Sounds.env_arrowToyChar.Play(X);
					else
						Sounds.char_arrowCollide.Play(X);
				}
				Speed.Y = -2f - Calc.NextFloat(Calc.Random);
				if (zeroX)
					Speed.X = 0f;
				else
					Speed.X = Math.Sign(-Speed.X) * (0.5f + Calc.NextFloat(Calc.Random) * DRILL_START_MULT);
			}
		}

		/// <summary>
		/// Like a bounce, but the caller picks the side. The arrow is unfrozen first, so it moves
		/// again.
		/// </summary>
		public virtual void Drop(int fallSide)
		{
			Unfreeze();
			State = ArrowStates.Falling;
			CannotHit = null;
			Speed.Y = -2f - Calc.NextFloat(Calc.Random);
			Speed.X = fallSide * (0.5f + Calc.NextFloat(Calc.Random) * DRILL_START_MULT);
		}

		public virtual void OnPlayerCatch(Player player)
		{
		}

		/// <summary>
		/// When force is set, the pickup delay and state checks are skipped, but the player must
		/// still accept the arrow type.
		/// </summary>
		public void OnPlayerCollect(Player player, bool force = false)
		{
			if (IsCollectible || force)
			{
				if (player.CollectArrows(ArrowType))
				{
					if (OnCollect != null)
						OnCollect();
					RemoveSelf();
					Collidable = false;
				}
			}
		}

		/// <summary>
		/// Stuck arrows ride only the solid they are embedded in; grounded arrows use the base
		/// rule.
		/// </summary>
		public override bool IsRiding(Solid solid)
		{
			if (State == ArrowStates.Stuck)
				return solid == StuckTo;
			else if (State == ArrowStates.LayingOnGround)
				return base.IsRiding(solid);
			return false;
		}

		public virtual bool Dangerous
		{
			get
			{
				return State == ArrowStates.Shooting || State == ArrowStates.Gravity || (State == ArrowStates.Falling && Speed.Y >= MAX_FALL && Math.Abs(Calc.AngleDiff(Direction, MathHelper.PiOver2)) <= 0.06981317f);
			}
		}

		public virtual bool CanCatch
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// True only at rest (Stuck or later) once the pickup delay has expired.
		/// </summary>
		public virtual bool IsCollectible
		{
			get
			{
				return !(bool)cannotPickupCounter && State >= ArrowStates.Stuck;
			}
		}

		public virtual bool CanCatchFire
		{
			get
			{
				return true;
			}
		}

		public virtual bool CollidesMoonglass
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returning true on an already flashing arrow stops EnforceLimit from marking a second
		/// one.
		/// </summary>
		private bool StartDecay()
		{
			if (this.Flashing)
			{
				return true;
			}
			if (State >= ArrowStates.Stuck)
			{
				Flash(60, RemoveSelf);
				return true;
			}
			return false;
		}

		public void Freeze()
		{
			Active = false;
			Collidable = false;
		}

		public void Unfreeze()
		{
			Active = true;
			Collidable = true;
		}

		/// <summary>
		/// Slows the arrow to 30% and draws it at a different depth until EndDrilling restores -70.
		/// </summary>
		protected void StartDrilling()
		{
			Depth = -158;
			State = ArrowStates.Drilling;
			Speed *= DRILL_START_MULT;
			HasDrilled = true;

			drillSine.Active = true;
			drillSine.Restart();

			Sounds.sfx_drillIn.Play(X);

			Level.Particles.Emit(Particles.DrillArrowDig, 10, Position, Vector2.One * 2f, Direction + MathHelper.Pi);
		}

		/// <summary>
		/// Restores full SPEED along the current heading and allows 15 frames of straight flight
		/// before gravity.
		/// </summary>
		private void EndDrilling()
		{
			Depth = -70;
			State = ArrowStates.Shooting;
			Speed.Normalize();
			Speed *= SPEED;
			shootingCounter.Set(15);

			drillSine.Active = false;

			Sounds.sfx_drillOut.Play(X);

			Level.Particles.Emit(Particles.DrillArrowDig, 10, Position, Vector2.One * 2f, Direction);
		}

		private void DrillingHitGranite()
		{
			Sounds.sfx_drillCollide.Play(X);
			Active = Collidable = false;
		}

		/// <summary>
		/// moveIn pushes the arrow along its travel direction before Speed is zeroed. Direction is
		/// saved around the graphics swap because it lives on Graphics[0].
		/// </summary>
		public virtual void Bury(ArrowCushion buryIn, float moveIn = 0f, bool drawHead = false)
		{
			BuriedIn = buryIn;
			if (moveIn != 0f)
			{
				Vector2 speed = Speed;
				speed.Normalize();
				Position += speed * moveIn;
			}
			State = ArrowStates.Buried;
			cannotPickupCounter.Set(CANNOT_PICKUP_TIME);
			Speed = Vector2.Zero;
			if (!drawHead)
			{
				float direction = Direction;
				SwapToBuriedGraphics();
				Direction = direction;
			}
		}

		/// <summary>
		/// Does nothing unless the arrow is Buried; otherwise it drops into Falling with its normal
		/// graphics.
		/// </summary>
		public void Unbury()
		{
			if (State == ArrowStates.Buried)
			{
				State = ArrowStates.Falling;
				BuriedIn = null;
				SwapToUnburiedGraphics();
			}
		}
	}
}
