/*
 * Runs a floating orb that bobs on a sine wave until a player, ghost, explosion or arrow knocks it
 * down, and records who did it as the owner. While falling it speeds up under gravity and breaks
 * on landing, or on hitting another orb, an enemy, a chest or a player below it. The exploding
 * variant spawns an explosion where the plain one scatters shards. CannotHit keeps the entity that
 * started the fall from being struck by it until that entity is more than 20 pixels away.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
	public class Orb : Actor
	{
		private static readonly Color Light = Calc.HexToColor("078707");
		private static readonly Color ExplodesLight = Calc.HexToColor("088686");

		private const int BOUNCE_PAD = 6;
		private const float MAX_FALL = 4f;
		private const float GRAVITY = 0.2f;
		private const int FLASH_TIME = 40;
		/// <summary>
		/// This is a squared distance compared against Vector2.DistanceSquared, so 400 means 20
		/// pixels.
		/// </summary>
		private const int CANNOT_HIT_DIST_SQ = 400;

		private MotionBlurImage image;
		private MotionBlurSprite<int> sprite;
		
		private float startY;
		private SineWave sine;
		
		private float vSpeed = 0f;
		private bool falling = false;
		private int ownerIndex;
		private bool explodes;
		private bool killed;

		private Action<Platform> shatter;

		public LevelEntity CannotHit;

		public Orb(Vector2 position, bool explodes)
			: base(position)
		{
			this.explodes = explodes;

			// Set collider
			Collider = new Hitbox(12, 8, -6, -4);
			TargetCollider = new Hitbox(12, 12, -6, -6);
			ScreenWrap = true;
			Tag(GameTags.Orb, GameTags.PlayerCollider, GameTags.ExplosionCollider, GameTags.LightSource, GameTags.PlayerGhostCollider);
			EnableTarget(true, 0, Allegiance.Neutral);

			// Add graphic
			startY = Y;
			if (explodes)
			{
				LightColor = ExplodesLight;
				sprite = TFGame.SpriteData.GetMotionBlurSpriteInt("ExplodingOrb", 2);
				// Idle eye animations chain into new random ones. Once Fall plays animation 0 this
				// stops, so the falling look stays.
				sprite.OnAnimationComplete = (s) =>
				{
					if (sprite.CurrentAnimID != 0)
						PlayEyeAnim();
				};
				PlayEyeAnim();
				Add(sprite);
			}
			else
			{
				LightColor = Light;
				image = new MotionBlurImage(TFGame.Atlas["orb"], 2);
				image.CenterOrigin();
				Add(image);
			}
			
			// Add move sine
			sine = new SineWave(80);
			sine.Randomize();
			Add(sine);

			// Built once and reused as MoveV's landing callback; Shatter's Platform parameter
			// exists only to fit that signature.
			shatter = new Action<Platform>(Shatter);
		}

		public Orb(XmlElement xml, bool explodes)
			: this(Calc.Position(xml), explodes)
		{
		}

		public override void Added()
		{
			base.Added();
			Seek = Level.Session.MatchSettings.SoloMode;
		}

		private void PlayEyeAnim()
		{
			// Picks from 1 to TotalAnimations - 1 and never 0, which is kept for the fall. With 4
			// animations this gives 1, 2 or 3.
			int anim = Calc.Random.Next(sprite.TotalAnimations - 1) + 1;
			sprite.Rate = Calc.Range(Calc.Random, 0.9f, 0.2f);
			sprite.Play(anim, true);
		}

		public override void Update()
		{
			base.Update();

			if (falling)
			{
				// At TimeMult 1, speed grows by 0.2 per tick and reaches the cap of 4 after 20
				// ticks.
				vSpeed = Math.Min(vSpeed + GRAVITY * Engine.TimeMult, MAX_FALL);
				MoveV(vSpeed * Engine.TimeMult, shatter);

				var orb = CollideFirst(GameTags.Orb) as Orb;
				if (orb != null)
				{
					// Breaking this orb also drops the one it hit under the same owner, so orbs
					// can knock each other down in a chain.
					Shatter();
					orb.Fall(ownerIndex);
					return;
				}

				var enemy = CollideFirst(GameTags.Enemy) as Enemy;
				if (enemy && enemy != CannotHit)
				{
					Shatter();
					enemy.Hurt(Vector2.UnitY * 3, 1, ownerIndex, null, null, null);
					return;
				}
				var chest = CollideFirst(GameTags.TreasureChest) as TreasureChest;
				if (chest != null)
				{
					Shatter();
					chest.OpenChest(ownerIndex);
					return;
				}
			}
			else
				Y = startY + sine.Value * 2;
			
			if (Level.OnInterval(6))
				Level.Particles.Emit(explodes ? Particles.ExplodingOrbGlow : Particles.OrbGlow, 1, Position, Vector2.One * 6);

			if (CannotHit && Vector2.DistanceSquared(Position, CannotHit.Position) > CANNOT_HIT_DIST_SQ)
				CannotHit = null;

			if (image != null)
			{
				image.BlurSpeed = new Vector2(0, -vSpeed);
				// Blur strength scales with fall speed: at the cap of 4 the two layers get 0.3 and
				// 0.1, and at rest both are 0.
				image.SetBlurData(0, vSpeed / MAX_FALL * 0.3f, 2);
				image.SetBlurData(1, vSpeed / MAX_FALL * 0.1f, 4);
			}

			if (sprite != null)
			{
				sprite.BlurSpeed = new Vector2(0, -vSpeed);
				sprite.SetBlurData(0, vSpeed / MAX_FALL * 0.3f, 2);
				sprite.SetBlurData(1, vSpeed / MAX_FALL * 0.1f, 4);
			}
		}

		public override void Render()
		{
			if (image != null)
				image.DrawOutline();
			if (sprite != null)
				sprite.DrawOutline();
			base.Render();
		}

		public override void OnPlayerCollide(Player player)
		{
			if (Collidable && player != CannotHit)
			{
				// A falling orb only hurts a player whose Y is more than 2 below its own; killed
				// is then passed to Explosion.Spawn from Shatter.
				if (falling && player.Y > Y + 2 && player.CanHurt)
				{
					player.Hurt(DeathCause.FallingObject, Position, ownerIndex, null);
					killed = true;
					Shatter();
				}
				else if (!falling)
				{
					// Subtracting Speed.Y gives the player's bottom before this tick's move. If
					// that was within BOUNCE_PAD of the top and the player is not rising, they
					// bounce off the top; otherwise they bounce at their own feet.
					if (player.Bottom - player.Speed.Y <= Y + BOUNCE_PAD && player.Speed.Y >= 0)
						player.Bounce(Top);
					else
						player.Bounce(player.Bottom);

					// Shields the bouncing player from the fall this starts.
					CannotHit = player;
					Fall(player.PlayerIndex);
					TFGame.PlayerInputs[player.PlayerIndex].Rumble(0.5f, 10);
					if (explodes)
						Sounds.env_ballTouchGreenJump.Play(X);
					else
						Sounds.env_ballTouchJump.Play(X);
				}
			}
		}

		public override void OnPlayerGhostCollide(PlayerGhost ghost)
		{
			if (!falling)
			{
				CannotHit = ghost;
				Fall(ghost.PlayerIndex);
				TFGame.PlayerInputs[ghost.PlayerIndex].Rumble(0.5f, 10);
				if (explodes)
					Sounds.env_ballTouchGreenJump.Play(X);
				else
					Sounds.env_ballTouchJump.Play(X);
			}
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			if (!falling)
				Fall(explosion.PlayerIndex);
		}

		public override void OnSqueakyBounce(Arrow arrow, Vector2 normal)
		{
			if (!falling)
				Fall(arrow.PlayerIndex);
		}

		public void Shatter(Platform platform = null)
		{
			if (explodes)
			{
				Explosion.Spawn(Level, Position, ownerIndex, killed, false, false);
				Sounds.pu_bombArrowExplode.Play(X);
			}
			else
			{
				Sounds.env_ballCrash.Play(X);
				Level.Particles.Emit(Particles.OrbShatter, 12, Position, Vector2.One * 6);
			}
			Collidable = Visible = false;
			Level.Add(Cache.Create<LightFade>().Init(this, this));
			RemoveSelf();
		}

		public void Fall(int dropper)
		{
			ownerIndex = dropper;
			falling = true;
			StopFlashing();

			if (sprite != null)
			{
				sprite.Rate = 1;
				sprite.Play(0);
			}
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			if (!falling)
			{
				Fall(arrow.PlayerIndex);
				if (explodes)
					Sounds.env_ballTouchGreenArrow.Play(X);
				else
					Sounds.env_ballTouchArrow.Play(X);
			}
			else
			{
				// Hitting an orb already in the air hands ownership to the shooter before it
				// breaks.
				ownerIndex = arrow.PlayerIndex;
				Shatter();
			}
			arrow.EnterFallMode(true, false, true);
			return true;
		}
	}
}
