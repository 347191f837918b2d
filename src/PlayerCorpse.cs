/*
 * The body a dead archer (or a humanoid enemy) leaves behind. It is flung by what killed it, falls,
 * bounces off walls and slides to a stop; arrows that killed it stay buried in it until collected.
 * Lava burns it away. For players it also carries the death variants: it can explode, drop the
 * archer's arrows, send out a ghost, or get a TeamReviver (co-op modes, or team revive in team
 * deathmatch) that brings the archer back. Sprites come from the corpse sprite data: the archer's
 * <Corpse> id or the EnemyCorpses name, playing "air" while airborne and "ground" when down.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class PlayerCorpse : Actor
	{
		public enum EnemyCorpses { Skeleton, Mimic, Dummy, Birdman, DarkBirdman, RedCultist, GreenCultist, PurpleCultist }

		private const float GRAVITY = 0.3f;
		private const float MAX_FALL = 3.5f;
		private const float FRICTION = 0.15f;
		private const int EXPLODE_DELAY = 60;
		private const int GHOST_DELAY = 30;

		public Vector2 Speed;
		public Facing Facing;
		public int PlayerIndex { get; private set; }
		public int KillerIndex { get; private set; }
		public Allegiance TeamColor { get; private set; }
		public bool Revived;
		public bool BrambleCollidable { get; private set; }
		// Direction the body was thrown in when it died, in radians.
		public float DeathAngle { get; private set; }

		private Sprite<string> sprite;
		private ArrowCushion arrowCushion;
		private ArrowList dropArrows;
		private PlayerGhost ghost;
		private bool burning;
		private bool exploded;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;

		public PlayerCorpse(Player player, int killerIndex)
			: this(player.Position, player.ArcherData, player.Allegiance, player.Facing, player.PlayerIndex, killerIndex)
		{
			TeamColor = player.TeamColor;
			Speed = player.Speed;
			DeathAngle = Calc.Angle(Speed);
			dropArrows = player.Arrows;
		}

		public PlayerCorpse(Vector2 position, ArcherData archerData, Allegiance allegiance, Facing facing, int playerIndex, int killerIndex)
			: this(archerData.Corpse, position, facing, playerIndex, killerIndex)
		{
			Allegiance = TeamColor = allegiance;
		}

		public PlayerCorpse(EnemyCorpses type, Vector2 position, Facing facing, int killerIndex)
			: this(type.ToString(), position, facing, -1, killerIndex)
		{
			Allegiance = TeamColor = Allegiance.Neutral;
		}

		private PlayerCorpse(string spriteID, Vector2 position, Facing facing, int playerIndex, int killerIndex)
			: base(position)
		{
			Facing = facing;
			PlayerIndex = playerIndex;
			KillerIndex = killerIndex;
			Depth = TFGame.DEPTH_CORPSE;
			ScreenWrap = true;
			Tag(GameTags.Corpse, GameTags.ExplosionCollider);
			Collider = new WrapHitbox(10f, 6f, -5f, 2f);

			sprite = TFGame.CorpseSpriteData.GetSpriteString(spriteID);
			Add(sprite);
			sprite.Play("air");
			Add(arrowCushion = new ArrowCushion(false, false));

			onCollideH = OnCollideH;
			onCollideV = OnCollideV;
		}

		public override void Added()
		{
			base.Added();
			if (PlayerIndex == -1)
				return;

			MatchSettings settings = Level.Session.MatchSettings;
			if (settings.Mode == Modes.Quest || settings.Mode == Modes.DarkWorld || (settings.TeamMode && settings.Variants.TeamRevive))
				Level.Add(new TeamReviver(this));

			if (settings.Variants.ExplodingCorpses[PlayerIndex])
				Alarm.Set(this, EXPLODE_DELAY, Explode, Alarm.AlarmMode.Oneshot);

			if (settings.Variants.ReturnAsGhosts[PlayerIndex] && !settings.SoloMode)
				Alarm.Set(this, GHOST_DELAY, () => Level.Add(ghost = new PlayerGhost(this)), Alarm.AlarmMode.Oneshot);

			if (dropArrows != null && settings.Variants.CorpsesDropArrows[PlayerIndex])
			{
				while (dropArrows.Count > 0)
				{
					Arrow arrow = Arrow.Create(dropArrows.UseArrow(), this, Position, -MathHelper.PiOver2);
					arrow.Drop(Calc.Choose(Calc.Random, -1, 1));
					Level.Add(arrow);
				}
			}
			dropArrows = null;
		}

		public override void Removed()
		{
			arrowCushion.ReleaseArrows(Vector2.Zero, Vector2.Zero);
			base.Removed();
		}

		public override void Update()
		{
			base.Update();

			bool onGround = CheckBelow();
			if (onGround)
				Speed.X = Calc.Approach(Speed.X, 0f, FRICTION * Engine.TimeMult);
			else
				Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
			Move(Speed * Engine.TimeMult, onCollideH, onCollideV);

			sprite.Play(onGround && Speed.Y >= 0f ? "ground" : "air");
			sprite.Scale.X = (int)Facing * Math.Abs(sprite.Scale.X);
			sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1f, 0.05f * Engine.TimeMult);

			if (PlayerIndex != -1 && !exploded && !Revived && Level.Session.MatchSettings.Variants.TriggerCorpses[PlayerIndex]
				&& TFGame.PlayerInputs[PlayerIndex] != null && TFGame.PlayerInputs[PlayerIndex].GetState().ShootPressed)
				Explode();
		}

		public override void DoWrapRender()
		{
			sprite.DrawOutline();
			base.DoWrapRender();
		}

		private void OnCollideH(Platform platform)
		{
			Speed.X *= -0.5f;
		}

		private void OnCollideV(Platform platform)
		{
			// A hard landing hops back up a little; a soft one settles.
			if (Speed.Y > 1.5f)
			{
				Speed.Y *= -0.3f;
				sprite.Scale.Y = 0.7f;
			}
			else
				Speed.Y = 0f;
		}

		#region Deaths

		/// <summary>
		/// The killing arrow stays buried in the body. A nonzero side (an archer shot off a ledge)
		/// throws the body that way.
		/// </summary>
		public void DieByArrow(Arrow arrow, int side = 0)
		{
			Speed = Calc.SafeNormalize(arrow.Speed, 3f);
			if (side != 0)
				Speed.X = side * 2f;
			Speed.Y = Math.Min(Speed.Y, -1f);
			DeathAngle = arrow.Direction;
			if (arrow is BrambleArrow)
				BrambleCollidable = true;
			if (arrow.Scene != null && arrow.State == Arrow.ArrowStates.Shooting && !(arrow is LaserArrow))
				arrowCushion.AddArrow(arrow, 4f);
		}

		public void DieByExplosion(Explosion explosion, Vector2 normal)
		{
			Speed = normal * 5f;
			DeathAngle = Calc.Angle(normal);
		}

		public void DieByJumpedOn()
		{
			Speed = new Vector2(0f, 2f);
			DeathAngle = MathHelper.PiOver2;
			sprite.Scale.Y = 0.5f;
		}

		public void DieBySquish(Vector2 direction, bool ducking)
		{
			Speed = Vector2.Zero;
			DeathAngle = Calc.Angle(direction);
			if (direction.Y != 0f && !ducking)
				sprite.Scale.Y = 0.4f;
		}

		#endregion

		public void ArrowTaken()
		{
			sprite.Scale.Y = 0.8f;
			if (CheckBelow())
				Speed.Y = -1f;
		}

		public void Bounce()
		{
			Speed.Y = -3.5f;
			sprite.Scale.Y = 1.3f;
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			Speed = normal * 4f;
		}

		/// <summary>
		/// Burns the body away; with flicker it flashes for a moment first. It may be called straight after
		/// Player.Die, while the body still waits to be added (so Level is not yet set, but Scene is).
		/// </summary>
		public void LavaCollide(bool flicker)
		{
			if (burning)
				return;
			burning = true;
			Collidable = false;
			Speed.Y = -2f;
			(Scene as Level).Particles.Emit(Particles.Fire, 6, Position, Vector2.One * 5f);
			if (flicker)
				Flash(30, RemoveSelf);
			else
				RemoveSelf();
		}

		private void Explode()
		{
			if (exploded || Scene == null)
				return;
			exploded = true;
			Explosion.Spawn(Level, Position, PlayerIndex, false);
			RemoveSelf();
		}

		/// <summary>
		/// Brings the archer back where the body lies. The body leaves the level and its ghost, if
		/// any, returns to it.
		/// </summary>
		public Player Revive()
		{
			Revived = true;
			if (ghost != null && ghost.Scene != null)
				ghost.Despawn(this);
			Player player = new Player(PlayerIndex, Position - Vector2.UnitY * 2f, Allegiance, TeamColor, PlayerInventory.Default, Player.HatStates.NoHat, false, false, false);
			Level.Add(player);
			RemoveSelf();
			return player;
		}
	}
}
