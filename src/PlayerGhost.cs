/*
 * A ghost that a dead player controls as an enemy, built from that player's corpse and taking its
 * position, facing and player index. It runs a state machine. Spawn drifts to a stop while the
 * halo fades in for 30 frames. Normal steers from the owner's aim input, with a speed cap that
 * grows while one direction is held. Dodge dashes for 10 frames and then starts a cooldown. Dead
 * and Despawn end with the entity removed. Input is cached at the start of Update for the state
 * methods, and the Allegiance set in Added decides whom the ghost can kill, bounce or be hit by.
 */
using Monocle;
using System;
using Microsoft.Xna.Framework;
using System.Collections;

namespace TowerFall
{
	public class PlayerGhost : Enemy
	{
		private const float SPAWN_SPEED = 2f;
		private const float SPAWN_FRICTION = 0.05f;
		private const float MOVE_NORMAL = 1.6f;
		private const float MOVE_MAX = 2.8f;
		private const float MOVE_BOUNCE = 2.2f;
		private const float MOVE_INCREASE = 0.02f;
		private const float MOVE_ACCEL = 0.3f;
		private const float BOUNCE_SPEED = 3f;
		private const float DODGE_SPEED = 6f;
		private const float DODGE_FRICTION = 0.4f;
		private const int KILL_DELAY = 30;
		private const int WALL_WIGGLE = 2;
		private const int WALL_WIGGLE_MULT = 2;
		private const float ALPHA = 0.9f;
		private const float ALPHA_SINE = 0.1f;

		/// <summary>
		/// These ids must match the indices passed to DefineState in the constructor.
		/// </summary>
		private const int ST_SPAWN = 0;
		private const int ST_NORMAL = 1;
		private const int ST_DODGE = 2;
		private const int ST_DEAD = 3;
		private const int ST_DESPAWN = 4;

		public int PlayerIndex { get; private set; }
		private Sprite<string> sprite;
		private InputState input;
		private SineWave sine;
		/// <summary>
		/// Aim angle from the previous NormalUpdate, or null when the stick was idle; it is
		/// compared with the current angle to detect a held direction.
		/// </summary>
		private float? lastDir;
		/// <summary>
		/// Current speed cap, kept between MOVE_NORMAL (1.6) and MOVE_MAX (2.8).
		/// </summary>
		private float moveMax;
		private Counter dodgeCooldown;
		private Image halo;
		private SineWave alphaSine;
		private Color blendColor;
		/// <summary>
		/// Starts at 30 and counts down only once the ghost has left Spawn; while it still converts
		/// to true, touching an enemy player pushes them away instead of killing them.
		/// </summary>
		private Counter killDelayCounter;
		/// <summary>
		/// Set by Despawn and read every frame by the DespawnEnter tween.
		/// </summary>
		private PlayerCorpse despawnCorpse;

		public PlayerGhost(PlayerCorpse corpse)
			: base(corpse.Position + new Vector2(0f, 4f), corpse.Facing, 5, 1, 0)
		{
			Depth = -200;
			PlayerIndex = corpse.PlayerIndex;
			
			// A corpse at rest gives a straight-up launch of 2; otherwise the corpse's speed is
			// rescaled with SafeNormalize(-2f).
			if (corpse.Speed == Vector2.Zero)
				Speed = new Vector2(0f, -2f);
			else
				Speed = corpse.Speed.SafeNormalize(-2f);

			// Both boxes are centred on the position, and the target box reaches 2 pixels further
			// on each side.
			Collider = new WrapHitbox(8, 8, -4, -4);
			TargetCollider = new WrapHitbox(12, 12, -6, -6);
			Tag(GameTags.LightSource, GameTags.PlayerGhost);
			// SpawnLeave turns Seek and Collidable on and adds the PlayerGhostCollider tag, so
			// ghost-to-ghost pushing starts only after spawning.
			Seek = false;
			Collidable = true;

			Add(sine = new SineWave(60));
			moveMax = MOVE_NORMAL;
			dodgeCooldown = new Counter();

			sprite = TFGame.SpriteData.GetSpriteString("PlayerGhost");
			// When "death" ends, the ghost is removed; any other non-normal animation (spawn,
			// happy, dodge, despawn) falls back to "normal".
			sprite.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "death")
					RemoveSelf();
				else if (s.CurrentAnimID != "normal")
					s.Play("normal");
			};
			sprite.Play("spawn");
			Add(sprite);

			halo = new Image(TFGame.Atlas["enemies/ghost/halo"]);
			halo.CenterOrigin();
			halo.Color = Color.Transparent;
			halo.Position = new Vector2(0f, -9f);
			Add(halo);

			alphaSine = new SineWave(120);
			Add(alphaSine);

			DefineState(ST_SPAWN, "Spawn");
			DefineState(ST_NORMAL, "Normal");
			DefineState(ST_DODGE, "Dodge");
			DefineState(ST_DEAD, "Dead");
			DefineState(ST_DESPAWN, "Despawn");

			// Same value as KILL_DELAY.
			killDelayCounter = new Counter(30);
		}

		protected override void OnSquish(Platform platform)
		{
			// A crushing Solid credits its SquisherIndex as the killer; any other platform passes
			// -1, which Die leaves out of the stats.
			var solid = platform as Solid;
			if (solid is Solid)
				Die(solid.SquisherIndex);
			else
				Die(-1);
		}

		public override void Added()
		{
			base.Added();
			// Allegiance needs Level.Session, so it is set here and not in the constructor.
			Allegiance = Level.Session.MatchSettings.GetPlayerAllegiance(PlayerIndex);
			sprite.Color = blendColor = ArcherData.GetColorB(PlayerIndex, Allegiance);
		}

		public override void Update()
		{
			input = TFGame.PlayerInputs[PlayerIndex].GetState();
			base.Update();

			if (State != ST_SPAWN)
			{
				// A light rumble is renewed every frame for as long as the ghost exists after
				// spawning.
				TFGame.PlayerInputs[PlayerIndex].Rumble(ALPHA_SINE, 2);
				if (killDelayCounter)
					killDelayCounter.Update();
			}

			if (Collidable && State != ST_SPAWN)
			{
				// Stops early if a handler has cleared this ghost's Collidable.
				foreach (LevelEntity entity in Level[GameTags.PlayerGhostCollider])
				{
					if (entity != this && CollideCheck(entity))
					{
						entity.OnPlayerGhostCollide(this);
						if (!Collidable)
						{
							break;
						}
					}
				}
			}

			// Abs undoes the facing sign that Render puts on Scale.X; squash eases back by 0.02
			// per frame, so 1.5 returns to 1 in 25 frames.
			sprite.Scale.X = Calc.Approach(Math.Abs(sprite.Scale.X), 1f, MOVE_INCREASE * Engine.TimeMult);
			sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1f, MOVE_INCREASE * Engine.TimeMult);
		}

		public override void OnPlayerGhostCollide(PlayerGhost ghost)
		{
			if (State != ST_SPAWN)
			{
				// The two ghosts are pushed apart at 2 each: the receiver moves away from the
				// caller and the caller away from the receiver.
				Vector2 toGhost = (ghost.Position - Position).SafeNormalize();
				Speed = -toGhost * 2f;
				ghost.Speed = toGhost * 2f;
			}
		}

		public override void Render()
		{
			// Alpha swings around 0.9 by 0.1 times the 120-frame sine value.
			sprite.Color = blendColor * (ALPHA + alphaSine.Value * ALPHA_SINE);
			sprite.Scale.X = Math.Abs(sprite.Scale.X) * (int)Facing;
			base.Render();
		}

		protected override void OnCollideH(Platform platform)
		{
			// Corner slip: offsets of 2 then 4 pixels are tried, up before down; at the first free
			// spot the ghost moves one pixel that way and the bounce is skipped.
			for (int i = 1; i <= 2; i++)
			{
				for (int j = -1; j <= 1; j += 2)
				{
					if (!CollideCheck(GameTags.Solid, Position + new Vector2((float)Math.Sign(Speed.X), (float)(i * j * 2))))
					{
						MoveExactV(j);
						return;
					}
				}
			}
			// At full speed 2.8 the wiggle is 0.3, giving scale 0.7 by 1.3.
			float wiggle = Math.Abs(Speed.X) / MOVE_MAX * MOVE_ACCEL;
			if (Math.Abs(Speed.X) >= 0.5f)
			{
				sprite.Scale.X = 1f - wiggle;
				sprite.Scale.Y = 1f + wiggle;
			}
			// Above 2.2 the ghost rebounds at 60%, so 2.8 becomes -1.68; slower hits just stop.
			if (Math.Abs(Speed.X) > MOVE_BOUNCE)
			{
				Speed.X *= -0.6f;
			}
			else
				Speed.X = 0f;
		}

		protected override void OnCollideV(Platform platform)
		{
			// Same as OnCollideH with the axes swapped: it slides sideways around corners above or
			// below.
			for (int i = 1; i <= 2; i++)
			{
				for (int j = -1; j <= 1; j += 2)
				{
					if (!CollideCheck(GameTags.Solid, Position + new Vector2((float)(i * j * 2), (float)Math.Sign(Speed.Y))))
					{
						MoveExactH(j);
						return;
					}
				}
			}
			float wiggle = Math.Abs(Speed.Y) / MOVE_MAX * MOVE_ACCEL;
			if (Math.Abs(Speed.Y) >= 0.5f)
			{
				sprite.Scale.X = 1f + wiggle;
				sprite.Scale.Y = 1f - wiggle;
			}
			if (Math.Abs(Speed.Y) > MOVE_BOUNCE)
			{
				Speed.Y *= -0.6f;
			}
			else
				Speed.Y = 0f;
		}

		/// <summary>
		/// Arrows pass through while the ghost is spawning.
		/// </summary>
		public override bool OnArrowHit(Arrow arrow)
		{
			if (State == ST_SPAWN)
				return false;

			if (Level.Session.MatchSettings.Variants.NoFriendlyFire)
			{
				// Under NoFriendlyFire, arrows from a non-neutral teammate or from the ghost's own
				// player pass through.
				bool shouldPass = Allegiance != Allegiance.Neutral && arrow.Allegiance == Allegiance;
				shouldPass = shouldPass || arrow.PlayerIndex == PlayerIndex;
				if (shouldPass)
					return false;
			}
			return base.OnArrowHit(arrow);
		}

		protected override void OnPlayerBounce(Player player)
		{
			if (State == ST_SPAWN)
				return;

			// A teammate bounces without killing: the ghost is shoved down at 3 and squashed.
			if (Allegiance != Allegiance.Neutral && player.Allegiance == Allegiance)
			{
				Speed.Y = BOUNCE_SPEED;
				sprite.Scale.X = 1.5f;
				sprite.Scale.Y = 0.5f;
			}
			else
				base.OnPlayerBounce(player);
		}

		protected override void OnPlayerTouch(Player player)
		{
			if (State == ST_SPAWN)
				return;

			// A kill needs the delay to be over and the player to be neutral or on another team;
			// otherwise the player is pushed 3.2 away. In both cases the ghost recoils at 3.
			if (!killDelayCounter && (player.Allegiance == Allegiance.Neutral || player.Allegiance != Allegiance))
			{
				player.Hurt(DeathCause.Enemy, Position, PlayerIndex);
				Level.Session.MatchStats[PlayerIndex].KillsAsGhost += 1U;
				sprite.Play("happy");
				Sounds.en_varGhostKill.Play(X, 1f);
				TFGame.PlayerInputs[PlayerIndex].Rumble(1f, KILL_DELAY);
			}
			else
				player.Speed = (player.Position - Position).SafeNormalize(3.2f);
			Speed = (Position - player.Position).SafeNormalize(BOUNCE_SPEED);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion);
			// Removing every tag stops other ghosts and lights from treating the dead ghost as
			// active.
			UntagAll();
			TFGame.PlayerInputs[PlayerIndex].Rumble(0.6f, KILL_DELAY);
			State = ST_DEAD;

			// A ghost kill is credited only to another player, not to the ghost's own player or to
			// -1.
			if (killerIndex != -1 && killerIndex != PlayerIndex)
			{
				Level.Session.MatchStats[killerIndex].GhostKills += 1U;
			}
		}

		private void SpawnLeave()
		{
			Seek = (Collidable = true);
			Tag(GameTags.PlayerGhostCollider);
		}

		private int SpawnUpdate()
		{
			// Friction of 0.05 per frame means a launch at 2 still has about 0.5 left when the
			// 30-frame spawn ends.
			Speed = Calc.Approach(Speed, Vector2.Zero, SPAWN_FRICTION * Engine.TimeMult);
			// The owner can already nudge the ghost 0.8 per frame by direct moves, apart from
			// Speed.
			if (input.AimAxis != Vector2.Zero)
				Move(input.AimAxis * 0.8f * Engine.TimeMult);
			return ST_SPAWN;
		}

		private IEnumerator SpawnCoroutine()
		{
			Sounds.en_varGhostSpawn.Play(X, 1f);
			// The 30-frame halo fade matches the 30-frame wait before Normal.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 30, true);
			tween.OnUpdate = delegate (Tween t)
			{
				halo.Color = Color.White * t.Eased;
			};
			Add(tween);
			yield return 30;
			State = ST_NORMAL;
			yield break;
		}

		private int NormalUpdate()
		{
			float? aimDirection = PlayerInput.GetAimDirection(input.AimAxis, false);
			// While the same aim is held and speed is near the cap (squared, within 1), the cap
			// rises 0.02 per frame, from 1.6 to 2.8 in 60 frames; anything else resets it.
			if (aimDirection.HasValue && aimDirection == lastDir && Speed.LengthSquared() >= moveMax * moveMax - 1f)
				moveMax = Math.Min(moveMax + MOVE_INCREASE * Engine.TimeMult, MOVE_MAX);
			else
				moveMax = MOVE_NORMAL;
			lastDir = aimDirection;
			SetFacing(input.AimAxis.X);

			Vector2 speedDir = Vector2.Zero;
			if (aimDirection != null)
				speedDir = Calc.AngleToVector(aimDirection.Value, moveMax);
			Speed = Calc.Approach(Speed, speedDir, MOVE_ACCEL * Engine.TimeMult);

			// Button presses are ignored while the cooldown runs.
			if (dodgeCooldown)
				dodgeCooldown.Update();
			else if (input.DodgePressed || input.ShootPressed || input.AltShootPressed)
			{
				// With no aim, the dodge goes horizontally the way the ghost faces.
				if (speedDir == Vector2.Zero)
					speedDir = Vector2.UnitX * (int)Facing;
				Speed = speedDir.SafeNormalize(DODGE_SPEED);
				SetFacing(Speed.X);
				return ST_DODGE;
			}

			// A small idle bob, added as a direct move on top of Speed.
			Vector2 sineWiggle = new Vector2(sine.Value, sine.ValueOverTwo) * 0.2f * Engine.TimeMult;
			Move(sineWiggle);

			return ST_NORMAL;
		}

		private ParticleType DashParticleType
		{
			get
			{
				// Neutral ghosts use their character's dash colour; team ghosts use their team's.
				if (Allegiance == Allegiance.Neutral)
					return Particles.Dash[(int)TFGame.Characters[PlayerIndex]];
				else
					return Particles.TeamDash[(int)Allegiance];
			}
		}

		private void DodgeEnter()
		{
			Sounds.en_varGhostDash.Play(X);
			sprite.Play("dodge");
			// The sprite stretches along the dash axis: tall for vertical dashes, wide otherwise.
			if (Math.Abs(Speed.X) < 0.5f)
				sprite.Scale = new Vector2(0.6f, 1.4f);
			else
				sprite.Scale = new Vector2(1.4f, 0.6f);
		}

		private void DodgeLeave()
		{
			// The 30-frame cooldown starts whenever Dodge is left.
			dodgeCooldown.Set(30);
		}

		private int DodgeUpdate()
		{
			if (Level.OnInterval(1))
				Level.Particles.Emit(DashParticleType, 2, Position, Vector2.One * 5f);
			// Friction of 0.4 slows a dash of 6 to 2 by the end of its 10 frames.
			Speed = Calc.Approach(Speed, Vector2.Zero, DODGE_FRICTION * Engine.TimeMult);

			return ST_DODGE;
		}

		private IEnumerator DodgeCoroutine()
		{
			yield return 10;
			State = ST_NORMAL;
		}

		private void DeadEnter()
		{
			halo.Color = Color.Transparent;
			// The halo drops only if the ghost is not inside a solid.
			if (!CollideCheck(GameTags.Solid))
				Level.Add(new HeavyPhysicsObject(Position + halo.Position, TFGame.Atlas["enemies/ghost/halo"], Sounds.sfx_endropHalo));
			Sounds.en_varGhostDie.Play(X);
			sprite.Play("death");
			// The ghost keeps its direction at speed 1, which the 0.2 friction in DeadUpdate
			// brings to zero in 5 frames.
			if (Speed != Vector2.Zero)
				Speed = Speed.SafeNormalize();
		}

		private int DeadUpdate()
		{
			Speed = Calc.Approach(Speed, Vector2.Zero, 0.2f * Engine.TimeMult);
			return ST_DEAD;
		}

		private IEnumerator DeadCoroutine()
		{
			// The ghost is removed after 30 frames unless the death animation has already done it.
			yield return 30;
			RemoveSelf();
			yield break;
		}

		public void Despawn(PlayerCorpse corpse)
		{
			// A dead ghost ignores despawn requests.
			if (State != ST_DEAD)
			{
				despawnCorpse = corpse;
				State = ST_DESPAWN;
			}
		}

		private void DespawnEnter()
		{
			halo.Color = Color.Transparent;
			Level.Add(new HeavyPhysicsObject(Position + halo.Position, TFGame.Atlas["enemies/ghost/halo"], Sounds.sfx_endropHalo));
			sprite.Play("despawn");

			Vector2 start = Position;
			// The target is read from the corpse every frame, so the ghost follows a moving corpse
			// before removing itself at frame 30.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(start, despawnCorpse.Position, t.Eased);
			};
			tween.OnComplete = delegate(Tween t)
			{
				RemoveSelf();
			};
			Add(tween);
		}
	}
}
