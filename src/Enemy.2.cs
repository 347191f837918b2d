/*
 * Provides the base for enemies. It holds a state machine whose Update, Coroutine, Enter and Leave
 * handlers are found by name through DefineState. It also handles movement with collision
 * callbacks, health and death with quest kill registration, and the rules for bouncing on,
 * touching and trading arrows with players. Each frame, Update runs components, then the current
 * state's update, then movement and arrow pickup, and only afterwards applies any state change
 * requested during the frame. Player queries measure wrapped distances from Position plus
 * SightCheckOffset and test line of sight against solids.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace TowerFall
{
	public abstract class Enemy : Actor
	{
		/// <summary>
		/// Converts each character of a code string into an arrow type, one for one. For example,
		/// "AB" gives Normal, Bomb.
		/// </summary>
		public static ArrowTypes[] ParseArrows(string str)
		{
			var arrows = new ArrowTypes[str.Length];
			for (int i = 0; i < str.Length; i++)
				arrows[i] = ParseArrow(str[i]);
			return arrows;
		}
		public static ArrowTypes ParseArrow(char chr)
		{
			switch (chr)
			{
				case 'A':
					return ArrowTypes.Normal;
				case 'B':
					return ArrowTypes.Bomb;
				case 'L':
					return ArrowTypes.Laser;
				case 'R':
					return ArrowTypes.Bramble;
				case 'D':
					return ArrowTypes.Drill;
				case 'T':
					return ArrowTypes.Bolt;
                
				// Codes 'C' and 'S' throw like any unknown character.
				case 'C':
				case 'S':
					throw new Exception("Unrecognized Arrow Code!");
				default:
					throw new Exception("Unrecognized Arrow Code!");
			}
		}

		public EnemyArrowList Arrows { get; private set; }
		public bool Aiming { get; protected set; }
		public float AimingAngle { get; protected set; }

		public bool CanBounceOn { get; protected set; }
		public bool BouncesOnPlayer { get; protected set; }
		public int Bounty { get; private set; }

		public const float GRAVITY = 0.15f;
		/// <summary>
		/// Equals 1.8.
		/// </summary>
		public const float MAX_FALL = 180f / 100f;

		private static readonly Vector2 BouncedOnForce = new Vector2(0f, 3f);
		private const float TOUCH_PUSH_SPEED = 2;
		private const float EXPLODE_PUSH = 4f;

		public WrapHitbox CollectArrowsHitbox { get; protected set; }

		public int KillerIndex { get; private set; }
		public int LaserBounceStart { get; protected set; }

		public int ColorIndex { get; protected set; }

		public int PreviousState { get; private set; }
		public bool Drilling { get; protected set; }

		public Vector2 Speed;

		private EnemyArrowHUD arrowHUD;
		private Subtexture aimer;
		private Coroutine coroutine;
		private int currentState;
		private int switchToState;
		private string[] names;
		private Action[] leaves;
		private Action[] enters;
		private Func<int>[] updates;
		private Func<IEnumerator>[] coroutines;
		private Action<Solid> onCollideH;
		private Action<Solid> onCollideV;
		private bool updating;
		private Vector2 previousPosition;
		private bool dead;

		static readonly Vector2 DefaultArrowHUDOffset = new Vector2(0, -22f);
		public Vector2 ArrowHUDOffset;
		public bool Flaming { get; protected set; }
		public bool ExplosionsPush { get; protected set; }
		public Vector2 SightCheckOffset;
		public Facing Facing;

		/// <summary>
		/// states sizes the handler tables, so every DefineState index must be below it. Arrows,
		/// the arrow HUD and the aimer exist only when at least one arrow type is passed, which
		/// HoldsArrows reports.
		/// </summary>
		public Enemy(Vector2 position, Facing facing, int states, int health, int bounty, params ArrowTypes[] arrows)
			: base(position)
		{
			Depth = -90;
			ArrowHUDOffset = DefaultArrowHUDOffset;

			Tag(GameTags.Enemy, GameTags.PlayerCollider, GameTags.ExplosionCollider);
			EnableTarget(true, 50, Allegiance.Red);

			Health = health;
			ScreenWrap = true;
			CanBounceOn = true;
			this.Facing = facing;
			Bounty = bounty;
			ColorIndex = -1;

            coroutine = new Coroutine();
			// The coroutine component stays attached after finishing, so SetState can reuse it for
			// every state.
			coroutine.RemoveOnComplete = false;
			Add(coroutine);

			names = new string[states];
			leaves = new Action[states];
			enters  = new Action[states];
			updates = new Func<int>[states];
			coroutines = new Func<IEnumerator>[states];

			// The collision handlers are stored as delegates once so Move does not build new ones
			// each frame.
			onCollideH = OnCollideH;
			onCollideV = OnCollideV;

			if (arrows != null && arrows.Length > 0)
			{
				Arrows = new EnemyArrowList(arrows);
				arrowHUD = new EnemyArrowHUD(this);
				aimer = TFGame.Atlas["player/aimer", new Rectangle(0, 90, 30, 10)];
			}
		}

		public override void Added()
		{
			base.Added();
			// Setting -1 first makes the State setter see a change and run SetState for state 0.
			// PreviousState then becomes -1, so no Leave handler runs.
			currentState = -1;
			State = 0;
		}

		public override void Removed()
		{
            // An enemy removed without dying still registers with the quest logic, with killer -1
            // and no bounty. Die sets dead so a killed enemy is not counted twice.
            if (!this.dead && this.Level.Session.RoundLogic is QuestRoundLogic)
            {
                (this.Level.Session.RoundLogic as QuestRoundLogic).RegisterEnemyKill(this.Position + SightCheckOffset, -1);
            }

			base.Removed();
		}

		public override void Update()
		{
			// While updating is set, State assignments only record switchToState, so a state
			// cannot change in the middle of a frame.
			updating = true;
            previousPosition = Position;
			base.Update();

			// The state's update runs only if no switch was requested earlier this frame, for
			// example by the coroutine during base.Update. Its return value is the next state.
			if (switchToState == currentState && updates[currentState] != null)
				switchToState = updates[currentState]();

			Move(Speed * Engine.TimeMult, onCollideH, onCollideV);

            if (HoldsArrows && !Arrows.Full)
            {
                // The collect hitbox, if set, replaces the collider just for the arrow checks, and
                // the normal collider is restored afterwards.
                Collider normal = Collider;
                if (CollectArrowsHitbox != null)
                    Collider = CollectArrowsHitbox;
                foreach (var arrow in Level[GameTags.Arrow])
                {
                    if (CollideCheck(arrow))
                    {
                        if ((arrow as Arrow).IsCollectible)
                            CollectArrow(arrow as Arrow);
                        else if (CatchArrowCheck(arrow as Arrow))
                            CatchArrow(arrow as Arrow);
                    }
                }
                Collider = normal;
            }

			updating = false;

			// A pending change is applied after the frame's movement, running Leave, Enter and the
			// new coroutine then.
			if (switchToState != currentState)
				State = switchToState;
		}

		public override void Render()
		{
            if (Aiming)
            {
                // Eight copies offset by one pixel in black draw an outline, and then the white
                // aimer is drawn on top.
                for (int i = -1; i < 2; i++)
                {
                    for (int j = -1; j < 2; j++)
                    {
                        if (i == 0 && j == 0)
                            continue;
                        Draw.Texture(aimer, Position + new Vector2(i, j), Color.Black, new Vector2(0, 5f), 1f, AimingAngle);
                    }
                }
                Draw.Texture(aimer, Position, Color.White, new Vector2(0, 5f), 1f, AimingAngle);
            }

			base.Render();
		}

		public void HUDRender()
		{
			arrowHUD.Render();
		}

        protected virtual void OnCollideH(Solid solid)
        {
            Speed.X = 0;
        }

        protected virtual void OnCollideV(Solid solid)
        {
            Speed.Y = 0;
        }

		protected void PushOutsideEnemies()
		{
			foreach (Enemy e in Level[GameTags.Enemy])
			{
				if (e != this && CollideCheck(e))
				{
					// Adds 0.1 per frame, scaled by TimeMult, pointing away from each overlapping
					// enemy. Several overlaps add up.
					Vector2 push = WrapMath.Shortest(e.Position, Position);
                    push = push.SafeNormalize(0.1f * Engine.TimeMult);
					Speed += push;
				}
			}
		}

		public override void OnSquishRight(Solid solid)
		{
			DoSquish(Vector2.UnitX);
		}

		public override void OnSquishLeft(Solid solid)
		{
			DoSquish(-Vector2.UnitX);
		}

		public override void OnSquishDown(Solid solid)
		{
			DoSquish(Vector2.UnitY);
		}

		public override void OnSquishUp(Solid solid)
		{
			DoSquish(-Vector2.UnitY);
		}

		void DoSquish(Vector2 direction)
		{
			// The crushing mover is made collidable during the checks so the escape test counts
			// it, and it is reset on both exits.
			Solid.mover.Collidable = true;

			// Tries the eight neighbours 6 pixels away. At the first free one the enemy jumps
			// there and then moves back toward its old spot, stopping at whatever blocks it. Only
			// if none is free does OnSquish run.
			for (int xx = -1; xx <= 1; xx++)
			{
				for (int yy = -1; yy <= 1; yy++)
				{
					if (xx == 0 && yy == 0)
						continue;
					if (!CollideCheck(GameTags.Solid, X + xx * 6, Y + yy * 6))
					{
						X += xx * 6;
						Y += yy * 6;
						if (xx != 0)
							MoveExactH(-6 * xx);
						if (yy != 0)
							MoveExactV(-6 * yy);

						Solid.mover.Collidable = false;
						return;
					}
				}
			}

			OnSquish();
			Solid.mover.Collidable = false;
		}

		protected virtual void OnSquish()
		{
			RemoveSelf();
		}

		public int State
		{
			get
			{
				return currentState;
			}
			// Outside Update, assigning the current state does nothing, and any other value
			// switches at once.
			set
			{
				if (updating)
					switchToState = value;
				else if (value != currentState)
					SetState(value);
			}
		}

		void SetState(int newState)
		{
			// Setting both currentState and switchToState keeps Update from seeing a pending
			// change for the new state.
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
		/// Binds the methods named name plus Update, Coroutine, Enter and Leave. For example,
		/// "Idle" binds IdleUpdate and IdleCoroutine. The bound entries are null-checked before
		/// each call.
		/// </summary>
		protected void DefineState(int state, string name)
		{
            names[state] = name;
            
            updates[state] = Calc.GetMethod<Func<int>>(this, name + "Update");
            coroutines[state] = Calc.GetMethod<Func<IEnumerator>>(this, name + "Coroutine");
            enters[state] = Calc.GetMethod<Action>(this, name + "Enter");
            leaves[state] = Calc.GetMethod<Action>(this, name + "Leave");
		}

		public override void OnPlayerCollide(Player player)
		{
			if (Flaming)
				player.Fire.Start();
			// Order sets priority. A stomp from above wins, then the enemy landing on the player
			// if BouncesOnPlayer is set, and otherwise plain contact.
			if (CanBounceOn && PlayerBounceCheck(player))
			{
				player.Bounce(Top, false);
                OnPlayerBounce(player);
			}
			else if (BouncesOnPlayer && PlayerBounceOnCheck(player))
				OnBounceOnPlayer(player);
			else
				OnPlayerTouch(player);
		}

        public virtual bool PlayerBounceCheck(Player player)
		{
			// Compares the enemy's top from before this frame's move with the player's bottom
			// before the player's last step. A gap of up to 6 pixels counts as a stomp.
			return WrapMath.DiffY(previousPosition.Y + Collider.Top, player.Bottom - player.Speed.Y) <= 6;
		}

		public virtual bool PlayerBounceOnCheck(Player player)
		{
            // Same test from below, with a 5-pixel margin, between the player's top and the
            // enemy's previous bottom.
            return WrapMath.DiffY(player.Top - player.Speed.Y, previousPosition.Y + Collider.Bottom) <= 5;
		}

		protected virtual void OnPlayerBounce(Player player)
		{
			Hurt(BouncedOnForce, player.PlayerIndex);
		}

		protected virtual void OnBounceOnPlayer(Player player)
		{
            BounceFromPlayer(player);
			player.HurtBouncedOn();
		}

		protected virtual void OnPlayerTouch(Player player)
		{
            BounceFromPlayer(player);

			player.InvisOpacity = 1f;
			// Speed now holds the push from BounceFromPlayer, so its negation sends the player
			// away from the enemy at the same speed of 2.
			player.Speed = -Speed;

			// steal/give arrows
			if (HoldsArrows)
			{
				// Arrows move only one way: an empty enemy takes one arrow from a player who has
				// some, and an armed enemy gives one to an empty player. Otherwise the two just
				// collide.
				if (player.Arrows.HasArrows && Arrows.Empty)
				{
					Arrows.AddArrow(player.Arrows.UseArrow());
					Sounds.char_arrowSteal[0].Play(X);
				}
				else if (!player.Arrows.HasArrows && !Arrows.Empty)
					player.StealArrow(this);
				else
					Sounds.sfx_collide.Play(player.X);
			}
			else
			{
				Sounds.sfx_collide.Play(player.X);
			}
		}

        public void BounceFromPlayer(Player player)
        {
            // Points from the player toward the enemy's sight point, scaled to length 2.
            Speed = Position + SightCheckOffset - player.Position;
            Speed = Speed.SafeNormalize(2f);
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
            // CanCatchArrow returns false in the base class, so only subclasses that override it
            // catch arrows. An arrow with CannotHit set to this enemy is never caught.
            return HoldsArrows && !Arrows.Full && arrow.CanCatch && arrow.CannotHit != this && CanCatchArrow(arrow);
        }

        public virtual bool CanCatchArrow(Arrow arrow)
        {
            return false;
        }

        public virtual void CatchArrow(Arrow arrow)
        {
            Arrows.AddArrow(arrow.ArrowType);
            arrow.RemoveSelf();
            arrow.Collidable = false;
			if (arrow is BoltArrow)
				(arrow as BoltArrow).OnEnemyCatch(this);
            // A ColorIndex of -1 uses team colour 1 for the shine.
            Level.Add(Cache.Create<CatchShine>().Init(ColorIndex == -1 ? Player.TeamColors[1] : Player.LightColors[ColorIndex], arrow.Position));
			Sounds.char_arrowGrab[0].Play(X);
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
            // Returning false while Flashing lets the arrow pass through. Otherwise the arrow
            // counts as hitting, whether it is caught or deals damage.
            if (Flashing)
                return false;

            if (CatchArrowCheck(arrow))
                CatchArrow(arrow);
            else
                Hurt(arrow);

            return true;
        }

        // UTILITY METHODS

        public Player GetHorizontalPlayer(float maxDist, Vector2 from, Facing direction)
        {
            // Scans in 5-pixel steps in the given direction, probing the row itself plus 10 below,
            // 10 above and 20 above. The scan stops with null at the first solid. With maxDist 320
            // that is up to 64 steps.
            float check = 5 * (int)direction;
            float add = check;
            while (Math.Abs(check) <= maxDist)
            {
                Vector2 position = WrapMath.ApplyWrap(from + Vector2.UnitX * check);
                Entity player = Level.CollideFirst(position, GameTags.Player);

                if (player != null)
                    return player as Player;

                player = Level.CollideFirst(position + Vector2.UnitY * 10f, GameTags.Player);
                if (player != null)
                    return player as Player;

                player = Level.CollideFirst(position - Vector2.UnitY * 10f, GameTags.Player);
                if (player != null)
                    return player as Player;

                player = Level.CollideFirst(position - Vector2.UnitY * 10f * 2f, GameTags.Player);
                if (player != null)
                    return player as Player;
                
                if (Level.CollideCheck(position, GameTags.Solid))
                    return null;

                check += add;
            }

            return null;
        }

        public Player GetHorizontalPlayer(Vector2 from, Facing direction)
        {
            return GetHorizontalPlayer(320, from, direction);
        }

        // Reports distance as squared.
        public Player GetClosestPlayer(out float distSq)
        {
            // Only players detectable from the sight point count. With none, distSq comes back as
            // float.MaxValue.
            Player closest = null;
            float closestDistSq = float.MaxValue;
            foreach (Player player in Level[GameTags.Player])
            {
                if (player.Detectable(this.Position + this.SightCheckOffset))
                {
                    var pdsq = WrapMath.WrapDistanceSquared(this.Position + this.SightCheckOffset, player.Position);
                    if (pdsq < closestDistSq)
                    {
                        closestDistSq = pdsq;
                        closest = player;
                    }
                }
            }

            distSq = closestDistSq;
            return closest;
        }

        public Player GetClosestPlayer(float maxDistSq)
        {
            Player closest = null;
            // Starting at maxDistSq with a strict comparison excludes players exactly at the
            // limit. The limit is squared, so 10000 means 100 pixels.
            float closestDistSq = maxDistSq;
            foreach (Player player in Level[GameTags.Player])
            {
                if (player.Detectable(this.Position + this.SightCheckOffset))
                {
                    var pdsq = WrapMath.WrapDistanceSquared(this.Position + this.SightCheckOffset, player.Position);
                    if (pdsq < closestDistSq)
                    {
                        closestDistSq = pdsq;
                        closest = player;
                    }
                }
            }
            return closest;
        }

        // Only reports distance squared.
        public float GetClosestPlayerDistSq()
        {
            // This check skips Detectable and measures from Position without SightCheckOffset.
            float closestDistSq = float.MaxValue;
            foreach (Player player in Level[GameTags.Player])
                closestDistSq = Math.Min(closestDistSq, WrapMath.WrapDistanceSquared(this.Position, player.Position));
            return closestDistSq;
        }

        public Player GetClosestPlayer()
        {
            return this.GetClosestPlayer(float.MaxValue);
        }

        // Reports distance as squared.
        public Player GetClosestPlayerWithSight(out float distSq)
        {
            Player closest = null;
            float closestDistSq = float.MaxValue;
            foreach (Player player in Level[GameTags.Player])
            {
                if (player.Detectable(this.Position + this.SightCheckOffset))
                {
                    var pdsq = WrapMath.WrapDistanceSquared(this.Position + this.SightCheckOffset, player.Position);
                    // Line of sight is tested only for players closer than the best so far.
                    if (pdsq < closestDistSq && CanSeePlayer(player))
                    {
                        closestDistSq = pdsq;
                        closest = player;
                    }
                }
            }
            distSq = closestDistSq;
            return closest;
        }

        public Player GetClosestPlayerWithSight(float maxDistSq)
        {
            Player closest = null;
            float closestDistSq = maxDistSq;
            foreach (Player player in Level[GameTags.Player])
            {
                if (player.Detectable(this.Position + this.SightCheckOffset))
                {
                    var pdsq = WrapMath.WrapDistanceSquared(this.Position + this.SightCheckOffset, player.Position);
                    if (pdsq < closestDistSq && CanSeePlayer(player))
                    {
                        closestDistSq = pdsq;
                        closest = player;
                    }
                }
            }
            return closest;
        }

        public Player GetClosestPlayerWithSight(float maxDistSq, Facing side, float minOverrideSq)
        {
            Player closest = null;
            float closestDistSq = maxDistSq;
            foreach (Player player in Level[GameTags.Player])
            {
                if (player.Detectable(this.Position + this.SightCheckOffset))
                {
                    var pdsq = WrapMath.WrapDistanceSquared(this.Position + this.SightCheckOffset, player.Position);
                    // Players on the given side qualify, and so do players on either side closer
                    // than minOverrideSq.
                    if (WrapMath.SignX(this.X + SightCheckOffset.X, player.X) == (int)side || pdsq < minOverrideSq)
                    {
                        if (pdsq < closestDistSq && CanSeePlayer(player))
                        {
                            closestDistSq = pdsq;
                            closest = player;
                        }
                    }
                }
            }
            return closest;
        }

        public Player GetClosestPlayerWithSight()
        {
            return this.GetClosestPlayerWithSight(float.MaxValue);
        }

        public bool CanSeePlayer(Player player)
        {
            return player != null
                && player.Detectable(this.Position + this.SightCheckOffset)
                && !WrapMath.WrapLineHit(this.Level, GameTags.Solid, this.Position + this.SightCheckOffset, player.Position);
        }

        public bool CanSeePlayer(Player player, float maxDistance)
        {
            return player != null
                && player.Detectable(this.Position + this.SightCheckOffset)
                && WrapMath.WrapDistanceSquared(Position + SightCheckOffset, player.Position) <= maxDistance * maxDistance
                && !WrapMath.WrapLineHit(this.Level, GameTags.Solid, this.Position + this.SightCheckOffset, player.Position);
        }

        public int Health { get; private set; }

        public bool Alive
        {
            get
            {
                return Health > 0;
            }
        }

		public override void OnExplode(Explosion explosion, Vector2 normal)
		{
			if (ExplosionsPush)
			{
				// The explosion hurts here only when ExplosionsPush is set. OnExplodePush applies
				// the opposite condition.
				if (explosion != null)
					Hurt(EXPLODE_PUSH * normal, explosion.PlayerIndex, null, explosion);
			}
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			// The push of length 4 along the normal is always applied, whatever ExplosionsPush is.
			Speed = EXPLODE_PUSH * normal;
			if (!ExplosionsPush && explosion != null)
				Hurt(EXPLODE_PUSH * normal, explosion.PlayerIndex, null, explosion);
		}

		public override void OnSqueakyBounce(Arrow arrow, Vector2 normal)
		{
			Speed = EXPLODE_PUSH * normal;
		}

        public void Hurt(Arrow arrow)
        {
            Hurt(arrow.Speed, arrow.PlayerIndex, arrow);
            OnArrowHurt(arrow);
        }

        public virtual void Hurt(Vector2 force, int killerIndex, Arrow arrow = null, Explosion explosion = null)
        {
			// Knockback is applied even to an enemy already dead. Health falls by one per hit, and
			// Die runs when it reaches zero, so health 1 dies to a single hit.
			this.Speed = force;
            if (this.Alive)
            {
                this.Health--;
                if (this.Health <= 0)
                    this.Die(killerIndex, arrow, explosion);
            }
        }

        public virtual void OnArrowHurt(Arrow arrow)
        {

        }

		public void HurtBouncedOn(int killerIndex)
		{
			Hurt(BouncedOnForce, killerIndex);
		}

        public virtual void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
        {
            KillerIndex = killerIndex;
            this.Health = 0;
            this.Collidable = false;

            // Marks the kill so Removed does not register it again. Only the quest logic records
            // killer and bounty.
            this.dead = true;
            if (this.Level.Session.RoundLogic is QuestRoundLogic)
            {
                (this.Level.Session.RoundLogic as QuestRoundLogic).RegisterEnemyKill(this.Position + SightCheckOffset, killerIndex, Bounty);
            }
        }

		public void UntagAll()
		{
			Untag(GameTags.Enemy, GameTags.PlayerCollider, GameTags.Target);
		}

        public void FlipFacing()
        {
            
            // Negating the integer value mirrors the facing, which relies on Facing values being
            // opposite signs, as the casts elsewhere assume.
            Facing = (Facing)(-(int)Facing);
        }

        public void SetFacing(Vector2 lookAt)
        {
			SetFacing(WrapMath.SignX(X, lookAt.X));
        }

        public void SetFacing(int dir)
        {
            // A zero direction, such as a target straight above, keeps the current facing.
            if (dir != 0)
            {
                Facing = (Facing)dir;
            }
        }
		
		public void SetFacing(float dir)
		{
			SetFacing(Math.Sign(dir));
		}

        public bool VisionCone(float angle, float range, Vector2 check)
        {
            return Calc.AbsAngleDiff(angle, WrapMath.WrapAngle(Position + SightCheckOffset, check)) <= range;
        }

        public bool VisionCone(Facing facing, float range, Vector2 check)
        {
            // Left faces along angle π and any other facing along 0. The angle to check is
            // measured from the sight point across the wrap.
            return Calc.AbsAngleDiff(facing == Facing.Left ? (float)Math.PI : 0f, WrapMath.WrapAngle(Position + SightCheckOffset, check)) <= range;
        }

        public void SwapAimer(int characterIndex)
        {
            Rectangle r = TFGame.Atlas["player/aimer"].Rect;
            // Aimer images are stacked in rows 10 pixels tall, so character 2 reads the row 20
            // pixels below the first.
            aimer.Rect = new Rectangle(r.X, r.Y + characterIndex * 10, 30, 10);
        }

        public void DodgeParticleEmit(Vector2 offset)
        {
            // A ColorIndex of -1 uses the team dash particles for team 1.
            Level.Particles.Emit(ColorIndex == -1 ? Particles.TeamDash[1] : Particles.Dash[ColorIndex], 2, Position + offset, Vector2.One * 4f);
        }

        public override void DebugRender()
        {
            if (CollectArrowsHitbox != null)
            {
                Collider normal = Collider;
                // The collect hitbox is attached briefly so it renders at the enemy's position,
                // and the normal collider is restored afterwards.
                Collider = CollectArrowsHitbox;
                CollectArrowsHitbox.Render(Color.Lime);
                Collider = normal;
            }
            base.DebugRender();
        }
	}
}
