/*
 * Base class for enemies. Each enemy runs its own numbered state machine, whose update, enter,
 * leave and coroutine handlers are bound by name through DefineState. It moves by Speed every
 * frame and settles contact with players, arrows, explosions and crushing platforms. Update runs
 * the current state's update handler, moves, picks up arrows if the enemy holds any, and only then
 * applies a state switch that was queued during the frame. Kills are reported to quest or dark
 * world round logic along with Bounty, and a living enemy removed from a quest is reported with no
 * killer and no bounty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using TowerFall;

namespace TowerFall
{
	public abstract class Enemy : Actor
	{
		public Vector2 Speed;
		public Facing Facing;
		public Vector2 ArrowHUDOffset;
		public Prism Prism;

		public EnemyArrowList Arrows { get; private set; }

		public bool Aiming { get; protected set; }
		public float AimingAngle { get; protected set; }
		public bool CanBounceOn { get; protected set; }
		public bool BouncesOnPlayer { get; protected set; }
		public int Bounty { get; private set; }
		public WrapHitbox CollectArrowsHitbox { get; protected set; }
		public int KillerIndex { get; private set; }
		public int LaserBounceStart { get; protected set; }
		public int ColorIndex { get; protected set; }
		public int PreviousState { get; private set; }
		public bool Drilling { get; protected set; }
		public bool Flaming { get; protected set; }
		public bool ExplosionsPush { get; protected set; }

		/// <summary>
		/// True only while Update is running; the State setter reads it to defer switches until the
		/// frame's work is done.
		/// </summary>
		private bool updating;
		private EnemyArrowHUD arrowHUD;
		private Subtexture aimer;

		private Coroutine coroutine;
		/// <summary>
		/// Set to -1 by Added so the first SetState runs no leave handler. switchToState equals it
		/// unless a switch is pending.
		/// </summary>
		private int currentState;
		private int switchToState;
		/// <summary>
		/// Arrays indexed by state number and sized by the constructor's states argument. Entries
		/// that stay null are skipped wherever they would be called.
		/// </summary>
		private string[] names;
		private Action[] leaves;
		private Action[] enters;
		private Func<int>[] updates;
		private Func<IEnumerator>[] coroutines;

		/// <summary>
		/// Counts down by Engine.TimeMult each Update. Collide and steal sounds play only once it
		/// reaches zero.
		/// </summary>
		private const float COLLIDE_SFX_TIME = 10f;
		private const float TOUCH_PUSH_SPEED = 2f;
		private const float EXPLODE_PUSH = 4f;
		public const float GRAVITY = 0.15f;
		public const float MAX_FALL = 1.8f;

		/// <summary>
		/// The handlers are cached once, so each Move call reuses the same delegates instead of
		/// converting the method groups every frame.
		/// </summary>
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		/// <summary>
		/// Position at the start of the frame, before this frame's Move. The bounce checks compare
		/// against it.
		/// </summary>
		private Vector2 previousPosition;
		/// <summary>
		/// Set only by Die. Removed uses it to tell a killed enemy from one removed while still
		/// alive.
		/// </summary>
		private bool dead;
		private float collideSfxCounter;

		public Vector2 SightCheckOffset;

		private static readonly Vector2 DefaultArrowHUDOffset = new Vector2(0f, -22f);
		public static readonly Vector2 BouncedOnForce = new Vector2(0f, 3f);
		public int StompDamage = 1;
		public bool ResetStateOnAddToScene = true;

		/// <summary>
		/// When true, Update moves through solids, so OnCollideH and OnCollideV never fire.
		/// </summary>
		public bool NaiveMove = false;

		public bool CanHurt = true;

		/// <summary>
		/// states fixes the size of every handler array, so DefineState indices must be below it. A
		/// non-empty arrows list creates the arrow list, HUD and aimer; otherwise Arrows stays null
		/// and HoldsArrows is false.
		/// </summary>
		public Enemy(Vector2 position, Facing facing, int states, int health, int bounty, params ArrowTypes[] arrows)
			: base(position)
		{
			Depth = -90;
			ArrowHUDOffset = DefaultArrowHUDOffset;
			Tag(
				GameTags.Enemy,
				GameTags.PlayerCollider,
				GameTags.ExplosionCollider
			);
			EnableTarget(true, 50, Allegiance.Red);
			Health = health;
			ScreenWrap = true;
			CanBounceOn = true;
			
			Facing = facing;
			Bounty = bounty;

			// -1 means no archer color: DodgeParticleEmit then falls back to team dash particles,
			// and CatchArrow passes -1 to the color lookup.
			ColorIndex = -1;

			coroutine = new Coroutine();
			// The coroutine stays attached across state changes; SetState swaps or cancels its
			// routine.
			coroutine.RemoveOnComplete = false;
			Add(coroutine);

			names = new string[states];
			leaves = new Action[states];
			enters = new Action[states];
			updates = new Func<int>[states];
			coroutines = new Func<IEnumerator>[states];

			onCollideH = OnCollideH;
			onCollideV = OnCollideV;

			if (arrows != null && arrows.Length > 0)
			{
				Arrows = new EnemyArrowList(arrows);
				arrowHUD = new EnemyArrowHUD(this);
				aimer = ArcherData.Enemies.Aimer;
			}
		}

		protected void SetAimer(Subtexture subtexture)
		{
			aimer = subtexture;
		}

		/// <summary>
		/// Resetting to -1 makes SetState(0) enter state 0 fresh, without calling a leave handler,
		/// each time the enemy joins a scene.
		/// </summary>
		public override void Added()
		{
			base.Added();
			if (ResetStateOnAddToScene)
			{
				currentState = -1;
				SetState(0);
			}
		}

		public override void Removed()
		{
			if (!dead && Level.Session.RoundLogic is QuestRoundLogic)
				(Level.Session.RoundLogic as QuestRoundLogic).RegisterEnemyKill(Position + SightCheckOffset, -1, 0);

			base.Removed();
		}

		protected void StartPrismCheck()
		{
			if (Prism != null)
				Prism.Collidable = true;
		}

		protected void EndPrismCheck()
		{
			if (Prism != null)
				Prism.Collidable = false;
		}

		/// <summary>
		/// Order matters: the state update picks the next state, movement applies Speed, arrows are
		/// gathered, and the queued switch is applied last. Enter handlers therefore run after the
		/// frame's movement.
		/// </summary>
		public override void Update()
		{
			updating = true;

			previousPosition = Position;
			if (collideSfxCounter > 0f)
				collideSfxCounter -= Engine.TimeMult;

			base.Update();

			// The update handler is skipped if a switch is already queued this frame. Its return
			// value is the requested next state, so returning currentState keeps the state.
			if (switchToState == currentState && updates[currentState] != null)
				switchToState = updates[currentState]();

			if (NaiveMove)
				MoveIgnoreSolids(Speed * Engine.TimeMult);
			else
				Move(Speed * Engine.TimeMult, onCollideH, onCollideV);

			if (HoldsArrows && !Arrows.Full)
			{
				// The collider is swapped so pickup can use CollectArrowsHitbox, then restored
				// after the loop so other collisions use the normal body.
				var origCollider = Collider;
				if (CollectArrowsHitbox != null)
					Collider = CollectArrowsHitbox;

				foreach (Arrow arrow in Level[GameTags.Arrow])
				{
					if (CollideCheck(arrow))
					{
						// Collectible arrows are picked up whatever CanCatchArrow says. Other
						// touching arrows are taken only if CatchArrowCheck passes.
						if (arrow.IsCollectible)
							CollectArrow(arrow);
						else if (CatchArrowCheck(arrow))
							CatchArrow(arrow);
					}
				}

				Collider = origCollider;
			}

			// Cleared before SetState, so State assignments made inside enter or leave handlers
			// apply at once instead of being queued.
			updating = false;
			if (switchToState != currentState)
				SetState(switchToState);

			if (arrowHUD != null)
				arrowHUD.Update();
		}

		public override void Render()
		{
			if (Aiming)
			{
				// Draws the aimer in black at the eight one-pixel offsets around Position, forming
				// an outline, then draws it in white on top. The origin is (0,5) and the rotation
				// is AimingAngle.
				for (int x = -1; x < 2; x++)
					for (int y = -1; y < 2; y++)
						if (x != 0 || y != 0)
							Draw.Texture(aimer, Position + new Vector2(x, y), Color.Black, new Vector2(0f, 5f), 1f, AimingAngle);
				Draw.Texture(aimer, Position, Color.White, new Vector2(0f, 5f), 1f, AimingAngle);
			}
			base.Render();
		}

		public void HUDRender()
		{
			// arrowHUD exists only for enemies built with arrows, so only those may call this.
			arrowHUD.Render();
		}

		protected virtual void OnCollideH(Platform platform)
		{
			Speed.X = 0f;
		}

		protected virtual void OnCollideV(Platform platform)
		{
			Speed.Y = 0f;
		}

		/// <summary>
		/// For each other enemy it overlaps, adds a small push of length 0.1 × TimeMult along the
		/// wrapped shortest vector between the two positions. Several overlaps add up within one
		/// frame.
		/// </summary>
		protected void PushOutsideEnemies()
		{
			foreach (Enemy enemy in Level[GameTags.Enemy])
			{
				if (enemy != this && CollideCheck(enemy))
				{
					Vector2 shortest = WrapMath.Shortest(enemy.Position, Position);
					shortest = Calc.SafeNormalize(shortest, 0.1f * Engine.TimeMult);
					Speed += shortest;
				}
			}
		}

		public virtual float DarkWorldDifficulty { get { return 0.5f; } }

		public override void OnSquishRight(Platform platform)
		{
			DoSquish(platform, Vector2.UnitX);
		}

		public override void OnSquishLeft(Platform platform)
		{
			DoSquish(platform, -Vector2.UnitX);
		}

		public override void OnSquishDown(Platform platform)
		{
			DoSquish(platform, Vector2.UnitY);
		}

		public override void OnSquishUp(Platform platform)
		{
			DoSquish(platform, -Vector2.UnitY);
		}

		/// <summary>
		/// Tries the eight neighbouring spots 6 pixels away and takes the first free of solids. It
		/// jumps there, then moves back toward the start by exact steps, stopping wherever solids
		/// allow. Example: if x = -1, y = 0 is free, X drops by 6, then MoveExactH(6) returns it.
		/// The mover is made collidable during the check so the crushing platform counts as solid,
		/// and it is reset on both exits.
		/// </summary>
		private void DoSquish(Platform platform, Vector2 direction)
		{
			Solid.Mover.Collidable = true;

			for (int x = -1; x <= 1; x++)
			{
				for (int y = -1; y <= 1; y++)
				{
					if (x != 0 || y != 0)
					{
						if (!CollideCheck(GameTags.Solid, X + x * 6, Y + y * 6))
						{
							X += x * 6;
							Y += y * 6;
							if (x != 0)
								MoveExactH(-6 * x);
							if (y != 0)
								MoveExactV(-6 * y);

							Solid.Mover.Collidable = false;
							return;
						}
					}
				}
			}

			// No free neighbour was found, so the enemy is crushed.
			OnSquish(platform);
			Solid.Mover.Collidable = false;
		}

		/// <summary>
		/// The kill is credited to the mover's SquisherIndex only when that index is not -1 and the
		/// enemy is alive. The enemy is removed in every case.
		/// </summary>
		protected virtual void OnSquish(Platform platform)
		{
			if (Alive)
			{
				int platformKillerIndex = -1;
				if (Solid.Mover != null)
					platformKillerIndex = Solid.Mover.SquisherIndex;

				if (platformKillerIndex != -1)
				{
					if (Level.Session.RoundLogic is QuestRoundLogic)
						(Level.Session.RoundLogic as QuestRoundLogic).RegisterEnemyKill(Position + SightCheckOffset, platformKillerIndex, Bounty);
					else if (Level.Session.RoundLogic is DarkWorldRoundLogic)
						(Level.Session.RoundLogic as DarkWorldRoundLogic).RegisterEnemyKill(Position + SightCheckOffset, platformKillerIndex, Bounty);
				}
			}

			RemoveSelf();
		}

		public int State
		{
			get
			{
				return currentState;
			}
			set
			{
				// During Update the change is only queued; outside it, a different state applies
				// at once, and setting the same state does nothing.
				if (updating)
					switchToState = value;
				else if (value != currentState)
					SetState(value);
			}
		}

		/// <summary>
		/// previousState is recorded and both currentState and the pending switch are set before
		/// any handler runs. Then the old state's leave runs, the new state's enter runs, and the
		/// coroutine starts, so it sees whatever enter set up. A state with no coroutine cancels
		/// the running one.
		/// </summary>
		private void SetState(int newState)
		{
			PreviousState = currentState;
			currentState = switchToState = newState;

			if (PreviousState != -1 && leaves[PreviousState] != null)
				leaves[PreviousState]();
			if (enters[currentState] != null)
				enters[currentState]();

			if (coroutines[currentState] != null)
				coroutine.Replace(coroutines[currentState]());
			else
				coroutine.Cancel();
		}

		/// <summary>
		/// Binds the methods named name plus Update, Coroutine, Enter and Leave. Example:
		/// DefineState(0, "Idle") looks up IdleUpdate, IdleCoroutine, IdleEnter and IdleLeave. It
		/// must be called before Added enters state 0.
		/// </summary>
		protected void DefineState(int state, string name)
		{
			names[state] = name;
			Type type = GetType();
			updates[state] = Calc.GetMethod<Func<int>>(this, name + "Update");
			coroutines[state] = Calc.GetMethod<Func<IEnumerator>>(this, name + "Coroutine");
			enters[state] = Calc.GetMethod<Action>(this, name + "Enter");
			leaves[state] = Calc.GetMethod<Action>(this, name + "Leave");
		}

		/// <summary>
		/// Catching fire applies on any contact. After that, a stomp takes priority over the enemy
		/// landing on the player, which in turn takes priority over a plain touch.
		/// </summary>
		public override void OnPlayerCollide(Player player)
		{
			if (Flaming)
				player.Fire.Start();

			if (CanBounceOn && PlayerBounceCheck(player))
			{
				player.Bounce(Top, false);
				OnPlayerBounce(player);
			}
			else
			{
				if (BouncesOnPlayer && PlayerBounceOnCheck(player))
					OnBounceOnPlayer(player);
				else
					OnPlayerTouch(player);
			}
		}

		public virtual bool PlayerBounceCheck(Player player)
		{
			// Compares, through WrapMath.DiffY, the enemy's top at its previous position with the
			// player's bottom minus the player's vertical speed, roughly where the player was
			// before moving. A result of 6 or less counts as a stomp.
			return WrapMath.DiffY(previousPosition.Y + Collider.Top, (player.Bottom - player.Speed.Y)) <= 6f;
		}

		public virtual bool PlayerBounceOnCheck(Player player)
		{
			return WrapMath.DiffY((player.Top - player.Speed.Y), previousPosition.Y + Collider.Bottom) <= 5f;
		}

		protected virtual void OnPlayerBounce(Player player)
		{
			TFGame.PlayerInputs[player.PlayerIndex].Rumble(0.4f, 15);
			Hurt(BouncedOnForce, StompDamage, player.PlayerIndex);
		}

		protected virtual void OnBounceOnPlayer(Player player)
		{
			BounceFromPlayer(player);
			player.HurtBouncedOn(-1);
		}

		/// <summary>
		/// BounceFromPlayer first sets Speed to length 2 away from the player, and the player is
		/// pushed the opposite way. Example: Speed (2,0) gives (-2,0); X is not under 0.5 but Y is,
		/// so only player.Speed.X becomes -2.
		/// </summary>
		protected virtual void OnPlayerTouch(Player player)
		{
			BounceFromPlayer(player);
			player.InvisOpacity = 1f;
			Vector2 vector = -Speed;
			if (Math.Abs(vector.X) < 0.5f)
				player.Speed.Y = vector.Y;
			else if (Math.Abs(vector.Y) < 0.5f)
				player.Speed.X = vector.X;
			else
				player.Speed = vector;

			if (HoldsArrows)
			{
				// An empty, non-flashing enemy takes one arrow from a player who has some. An
				// empty-handed player steals from an enemy holding arrows. Any other case only
				// plays the collide sound.
				if (player.Arrows.HasArrows && Arrows.Empty && !Flashing)
				{
					Arrows.AddArrow(player.Arrows.UseArrow());
					if (collideSfxCounter <= 0f)
						Sounds.Characters[0].ArrowSteal.Play(X);
				}
				else if (!player.Arrows.HasArrows && !Arrows.Empty)
					player.StealArrow(this);
				else if (collideSfxCounter <= 0f)
					Sounds.sfx_collide.Play(player.X);
			}
			else if (collideSfxCounter <= 0f)
				Sounds.sfx_collide.Play(player.X);

			// Reset on every touch, so during continuous contact the counter never reaches zero
			// and the sound stays silent until contact has been broken for 10 time units.
			collideSfxCounter = COLLIDE_SFX_TIME;
		}

		public void BounceFromPlayer(Player player)
		{
			// The push is measured from the sight point (Position plus SightCheckOffset) and
			// normalised to TOUCH_PUSH_SPEED, 2.
			Speed = Position + SightCheckOffset - player.Position;
			Speed = Calc.SafeNormalize(Speed, TOUCH_PUSH_SPEED);
		}

		public bool HoldsArrows
		{
			get
			{
				return Arrows != null;
			}
		}

		private bool CatchArrowCheck(Arrow arrow)
		{
			// A catch requires room in the arrow list, the arrow's own permission, that the arrow
			// may hit this enemy, and the subclass's CanCatchArrow, which is false by default.
			return HoldsArrows && !Arrows.Full && arrow.CanCatch(this) && arrow.CannotHit != this && CanCatchArrow(arrow);
		}

		public virtual bool CanCatchArrow(Arrow arrow)
		{
			return false;
		}

		public virtual void CatchArrow(Arrow arrow)
		{
			// A prism arrow creates a Prism holding this enemy, or re-snares the existing one, and
			// adds nothing to Arrows.
			if (arrow.PrismCheck())
			{
				if (Prism == null)
				{
					Prism = Cache.Create<Prism>();
					Prism.Init(this.Position, arrow.PlayerIndex, this);
					Level.Add(Prism);
				}
				else
					Prism.CaptiveResnared();
			}
			else
				Arrows.AddArrow(arrow.ArrowType);

			// Collidable is cleared as well, so the arrow cannot touch anything else before the
			// scene removes it.
			arrow.RemoveSelf();
			arrow.Collidable = false;

			if (arrow is BoltArrow)
				(arrow as BoltArrow).OnEnemyCatch(this);

			Color color = ArcherData.GetColorB(ColorIndex, ArcherData.ArcherTypes.Normal, Allegiance.Neutral);
			Level.Add(Cache.Create<CatchShine>().Init(color, arrow.Position));
			Sounds.Characters[0].ArrowGrab.Play(X);
		}

		public void CollectArrow(Arrow arrow)
		{
			Arrows.AddArrow(arrow.ArrowType);
			arrow.RemoveSelf();
			arrow.Collidable = false;
			Sounds.en_skelArrowRecover.Play(X);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// Returns false and does nothing while Flashing. Otherwise the arrow is caught or
			// deals 1 damage, and the method returns true.
			if (Flashing)
				return false;

			if (CatchArrowCheck(arrow))
				CatchArrow(arrow);
			else
				Hurt(arrow);

			return true;
		}

		public Player GetHorizontalPlayer(float maxDist, Vector2 from, Facing direction)
		{
			// Steps 5 pixels at a time in the facing direction. At each wrapped point it probes
			// there, 10 below, 10 above and 20 above for a player, and it stops at the first point
			// inside a solid. Example: maxDist 320 allows 64 steps. Players are probed before the
			// solid check, so one standing at the wall point is still found.
			float pixel = 5f * (int) direction;
			float offset = pixel;
			while (Math.Abs(offset) <= maxDist)
			{
				Vector2 check = WrapMath.ApplyWrap(from + Vector2.UnitX * offset);
				Entity entity = Level.CollideFirst(check, GameTags.Player);
				if (entity != null)
					return entity as Player;
				entity = Level.CollideFirst(check + Vector2.UnitY * COLLIDE_SFX_TIME, GameTags.Player);
				if (entity != null)
					return entity as Player;
				entity = Level.CollideFirst(check - Vector2.UnitY * COLLIDE_SFX_TIME, GameTags.Player);
				if (entity != null)
					return entity as Player;
				entity = Level.CollideFirst(check - Vector2.UnitY * COLLIDE_SFX_TIME * 2f, GameTags.Player);
				if (entity != null)
					return entity as Player;
				if (Level.CollideCheck(check, GameTags.Solid))
					return null;
				offset += pixel;
			}
			return null;
		}

		public Player GetHorizontalPlayer(Vector2 from, Facing direction)
		{
			return GetHorizontalPlayer(320f, from, direction);
		}

		/// <summary>
		/// When no player is detectable, it returns null and distSq is float.MaxValue.
		/// </summary>
		public Player GetClosestPlayer(out float distSq)
		{
			Player player = null;
			float closestSq = float.MaxValue;
			foreach (Player target in Level[GameTags.Player])
			{
				if (target.Detectable(Position + SightCheckOffset))
				{
					float dist = WrapMath.WrapDistanceSquared(Position + SightCheckOffset, target.Position);
					if (dist < closestSq)
					{
						closestSq = dist;
						player = target;
					}
				}
			}
			distSq = closestSq;
			return player;
		}

		public Player GetClosestPlayer(float maxDistSq)
		{
			Player player = null;
			// maxDistSq is an exclusive upper bound: a player at exactly that squared distance is
			// not chosen.
			float closestSq = maxDistSq;
			foreach (Player target in Level[GameTags.Player])
			{
				if (target.Detectable(Position + SightCheckOffset))
				{
					float dist = WrapMath.WrapDistanceSquared(Position + SightCheckOffset, target.Position);
					if (dist < closestSq)
					{
						closestSq = dist;
						player = target;
					}
				}
			}
			return player;
		}

		/// <summary>
		/// Unlike the other searches, this one measures from Position without SightCheckOffset and
		/// ignores Detectable.
		/// </summary>
		public float GetClosestPlayerDistSq()
		{
			float closestSq = float.MaxValue;
			foreach (Entity entity in Level[GameTags.Player])
				closestSq = Math.Min(closestSq, WrapMath.WrapDistanceSquared(Position, entity.Position));
			return closestSq;
		}

		public Player GetClosestPlayer()
		{
			return GetClosestPlayer(float.MaxValue);
		}

		public Player GetClosestPlayerWithSight(out float distSq)
		{
			Player player = null;
			float closestSq = float.MaxValue;
			foreach (Player target in Level[GameTags.Player])
			{
				if (target.Detectable(Position + SightCheckOffset))
				{
					float dist = WrapMath.WrapDistanceSquared(Position + SightCheckOffset, target.Position);
					// Line of sight is tested only for candidates nearer than the current best,
					// which saves line checks.
					if (dist < closestSq && CanSeePlayer(target))
					{
						closestSq = dist;
						player = target;
					}
				}
			}
			distSq = closestSq;
			return player;
		}

		public Player GetClosestPlayerWithSight(float maxDistSq)
		{
			Player player = null;
			float closestSq = maxDistSq;
			foreach (Player target in Level[GameTags.Player])
			{
				if (target.Detectable(Position + SightCheckOffset))
				{
					float dist = WrapMath.WrapDistanceSquared(Position + SightCheckOffset, target.Position);
					if (dist < closestSq && CanSeePlayer(target))
					{
						closestSq = dist;
						player = target;
					}
				}
			}
			return player;
		}

		public Player GetClosestPlayerWithSight(float maxDistSq, Facing side, float minOverrideSq)
		{
			Player player = null;
			float closestSq = maxDistSq;
			foreach (Player target in Level[GameTags.Player])
			{
				if (target.Detectable(Position + SightCheckOffset))
				{
					float dist = WrapMath.WrapDistanceSquared(Position + SightCheckOffset, target.Position);
					// A player counts if it is on the side given by side, or nearer than
					// minOverrideSq whichever side it is on, and it must also be in range and in
					// sight.
					if ((WrapMath.SignX(X + SightCheckOffset.X, target.X) == (int)side || dist < minOverrideSq) && dist < closestSq && CanSeePlayer(target))
					{
						closestSq = dist;
						player = target;
					}
				}
			}
			return player;
		}

		public Player GetClosestPlayerWithSight()
		{
			return GetClosestPlayerWithSight(float.MaxValue);
		}

		public virtual bool CanSeePlayer(Player player)
		{
			// Solids always block sight. Jump-thru platforms block only when the shortest vector
			// to the player has Y above 0, and never when IgnoreJumpThrus is set.
			return player != null && player.Detectable(Position + SightCheckOffset) && !WrapMath.WrapLineHit(Level, GameTags.Solid, Position + SightCheckOffset, player.Position) && (
				(IgnoreJumpThrus || WrapMath.Shortest(Position + SightCheckOffset, player.Position).Y <= 0) ||
				!WrapMath.WrapLineHit(Level, GameTags.JumpThru, Position + SightCheckOffset, player.Position)
			);
		}

		public bool CanSeePlayer(Player player, float maxDistance)
		{
			// Same as CanSeePlayer with an added range limit; squared distances are compared, so
			// maxDistance is squared first.
			return player != null && player.Detectable(Position + SightCheckOffset) && WrapMath.WrapDistanceSquared(Position + SightCheckOffset, player.Position) <= maxDistance * maxDistance &&
				!WrapMath.WrapLineHit(Level, GameTags.Solid, Position + SightCheckOffset, player.Position) && (
				(IgnoreJumpThrus || WrapMath.Shortest(Position + SightCheckOffset, player.Position).Y <= 0) ||
				!WrapMath.WrapLineHit(Level, GameTags.JumpThru, Position + SightCheckOffset, player.Position)
			);
		}

		public int Health { get; protected set; }

		public bool Alive
		{
			get
			{
				return Health > 0;
			}
		}

		public override void OnExplode(Explosion explosion, Vector2 normal)
		{
			// ExplosionsPush chooses which explosion hook deals 1 damage, so for a non-null
			// explosion only one of OnExplode and OnExplodePush hurts.
			if (ExplosionsPush && explosion != null)
				Hurt(EXPLODE_PUSH * normal, 1, explosion.PlayerIndex, null, explosion);
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			// Speed is set even when this hook does not deal damage.
			Speed = EXPLODE_PUSH * normal;
			if (!ExplosionsPush && explosion != null)
				Hurt(EXPLODE_PUSH * normal, 1, explosion.PlayerIndex, null, explosion);
		}

		public override void OnSqueakyBounce(Arrow arrow, Vector2 normal)
		{
			Speed = EXPLODE_PUSH * normal;
		}

		public void Hurt(Arrow arrow)
		{
			Hurt(arrow.Speed, 1, arrow.PlayerIndex, arrow);
			OnArrowHurt(arrow);
		}

		public virtual void Hurt(Vector2 force, int damage, int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			// Speed takes the force even when the enemy is dead or CanHurt is false. Die runs only
			// on the hit that takes Health from positive to 0 or below, since Alive is false
			// afterwards.
			Speed = force;
			if (Alive && CanHurt)
			{
				Health -= damage;
				if (Health <= 0)
					Die(killerIndex, arrow, explosion, shock);
			}
		}

		public virtual void OnArrowHurt(Arrow arrow)
		{

		}

		/// <summary>
		/// Marks the enemy dead and non-collidable but does not remove it from the scene; the
		/// killer index and bounty go to the round logic.
		/// </summary>
		public virtual void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			if (Prism != null)
				Prism.CaptiveDie(Calc.SafeNormalize(Speed));
			KillerIndex = killerIndex;
			Health = 0;
			Collidable = false;
			dead = true;

			if (Level.Session.RoundLogic is QuestRoundLogic)
				(Level.Session.RoundLogic as QuestRoundLogic).RegisterEnemyKill(Position + SightCheckOffset, killerIndex, Bounty);
			else if (Level.Session.RoundLogic is DarkWorldRoundLogic)
				(Level.Session.RoundLogic as DarkWorldRoundLogic).RegisterEnemyKill(Position + SightCheckOffset, killerIndex, Bounty);
		}

		public void UntagAll()
		{
			Untag(
				GameTags.Enemy,
				GameTags.PlayerCollider,
				GameTags.Target,
				GameTags.ExplosionCollider
			);
		}

		public void FlipFacing()
		{
			// Flips facing by negating the enum's integer value.
			Facing = (Facing)(-((int)Facing));
		}

		public void SetFacing(Vector2 lookAt)
		{
			SetFacing(WrapMath.SignX(X, lookAt.X));
		}

		public void SetFacing(int dir)
		{
			// A direction of 0 leaves the facing unchanged.
			if (dir != 0)
				Facing = (Facing)dir;
		}

		public void SetFacing(float dir)
		{
			SetFacing(Math.Sign(dir));
		}

		public bool VisionCone(float angle, float range, Vector2 check)
		{
			// range is compared with the absolute difference between angle and the wrapped angle
			// from the sight point to check.
			return Calc.AbsAngleDiff(angle, WrapMath.WrapAngle(Position + SightCheckOffset, check)) <= range;
		}

		public bool VisionCone(Facing facing, float range, Vector2 check)
		{
			// Left faces angle π and any other facing faces 0.
			return Calc.AbsAngleDiff((facing == Facing.Left ? (float)Math.PI : 0f), WrapMath.WrapAngle(Position + SightCheckOffset, check)) <= range;
		}

		public void DodgeParticleEmit(Vector2 offset)
		{
			Level.Particles.Emit(ColorIndex == -1 ? Particles.TeamDash[1] : Particles.Dash[ColorIndex], 2, Position + offset, Vector2.One * 4f);
		}

		/// <summary>
		/// The collider is swapped so CollectArrowsHitbox draws in lime at its attached position,
		/// then restored before the normal debug render.
		/// </summary>
		public override void DebugRender()
		{
			if (CollectArrowsHitbox != null)
			{
				Collider origCollider = Collider;
				Collider = CollectArrowsHitbox;
				CollectArrowsHitbox.Render(Color.Lime);
				Collider = origCollider;
			}
			base.DebugRender();
		}
	}
}
