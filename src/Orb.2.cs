/*
 * A floating orb that bobs in place until a player or ghost touches it, an arrow hits it, an
 * explosion pushes it or a squeaky arrow bounces off it. It then falls under gravity and shatters
 * on a solid, another orb, an enemy other than CannotHit, a treasure chest, or a player below it.
 * Fall records the player index that caused the drop, and that index is credited for hurts, chest
 * openings and chained drops. CannotHit spares the entity that triggered the drop until it is more
 * than 20 units away (distance squared over 400).
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;

using Monocle;

namespace TowerFall
{
	public class Orb : Actor
	{
		private const int BOUNCE_PAD = 6;
		private const float MAX_FALL = 4f;
		private const float GRAVITY = 0.2f;
		private const int FLASH_TIME = 40;
		private const int CANNOT_HIT_DIST_SQ = 400;

		private static readonly Color Light = Calc.HexToColor("078707");
		
		private MotionBlurImage image;
		private float startY;
		private float vSpeed;
		private bool falling;
		private SineWave sine;
		private int ownerIndex;

		public LevelEntity CannotHit;

		public Orb(Vector2 position) : base(position)
		{
			Collider = new Hitbox(12f, 8f, -6f, -4f);
			TargetCollider = new Hitbox(12f, 12f, -6f, -6f);
			ScreenWrap = true;
			this.Tag(new GameTags[] { GameTags.Orb, GameTags.PlayerCollider, GameTags.ExplosionCollider, GameTags.LightSource, GameTags.PlayerGhostCollider });
			EnableTarget(true, 0, Allegiance.Neutral);
			LightColor = Light;
			this.startY = this.Y;
			this.image = new MotionBlurImage(TFGame.Atlas["orb"], 2);
			this.image.CenterOrigin();
			Add(this.image);
			this.sine = new SineWave(80);
			this.sine.Randomize();
			Add(this.sine);
		}

		public Orb(XmlElement xml) : this(Calc.Position(xml))
		{
		}

		public override void Added()
		{
			base.Added();
			Seek = Level.Session.MatchSettings.SoloMode;
		}

		public override void Update()
		{
			base.Update();
			if (falling)
			{
				// Speed grows by GRAVITY per frame, scaled by TimeMult and capped at MAX_FALL.
				// Shatter is passed as the collision callback, so hitting a solid ends the fall.
				this.vSpeed = Math.Min(this.vSpeed + GRAVITY * Engine.TimeMult, MAX_FALL);
				MoveV(this.vSpeed * Engine.TimeMult, Shatter);
                {
                    Orb orb = CollideFirst(GameTags.Orb) as Orb;
                    if (orb != null)
                    {
                        // Another orb is dropped with this orb's owner, which chains the credit.
                        // The return after each Shatter skips the rest of Update for the removed
                        // orb.
                        Shatter();
                        orb.Fall(this.ownerIndex);
                        return;
                    }
                }
                {
                    Enemy enemy = CollideFirst(GameTags.Enemy) as Enemy;
                    if ((bool)enemy && enemy != CannotHit)
                    {
                        Shatter();
                        enemy.Hurt(Vector2.UnitY * 3f, this.ownerIndex, null, null);
                        return;
                    }
                }
                {
                    TreasureChest chest = CollideFirst(GameTags.TreasureChest) as TreasureChest;
                    if (chest != null)
                    {
                        Shatter();
                        chest.OpenChest(this.ownerIndex);
                        return;
                    }
                }
			}
			else
			{
				// While resting, Y oscillates around the spawn height startY by the sine value
				// times 2.
				Y = startY + sine.Value * 2f;
			}
			if (this.Level.OnInterval(6))
			{
				this.Level.Particles.Emit(Particles.OrbGlow, 1, Position, Vector2.One * 6f);
			}
			if ((bool)CannotHit && Vector2.DistanceSquared(Position, CannotHit.Position) > CANNOT_HIT_DIST_SQ)
			{
				CannotHit = null;
			}
			image.BlurSpeed = new Vector2(0f, -vSpeed);
			// Blur strength scales with vSpeed / MAX_FALL: at the cap of 4 the two layers get 0.3
			// and 0.1, and at rest both are 0.
			image.SetBlurData(0, vSpeed / MAX_FALL * 0.3f, 2f);
			image.SetBlurData(1, vSpeed / MAX_FALL * 0.1f, 4f);
		}
		
		public override void OnPlayerCollide(Player player)
		{
			if (Collidable && player != CannotHit)
			{
				// A falling orb hurts only a player more than 2 units below its centre. If the
				// player cannot be hurt, the orb keeps falling.
				if (this.falling && player.Y > this.Y + 2f)
				{
					if (player.CanHurt)
					{
						player.Hurt(DeathCause.FallingObject, this.Position, this.ownerIndex, null);
						Shatter();
					}
				}
				else if (!this.falling)
				{
					// Bottom minus Speed.Y approximates where the player's feet were last frame.
					// The player bounces if that point was within BOUNCE_PAD of the orb's Y and
					// they were moving down or level. Touching from any side still drops the orb.
					if (player.Bottom - player.Speed.Y <= this.Y + BOUNCE_PAD && player.Speed.Y >= 0f)
					{
						player.Bounce(Top, false);
					}
					CannotHit = player;
					Fall(player.PlayerIndex);
					Sounds.env_ballTouchJump.Play(this.X);
				}
			}
		}

		public override void OnPlayerGhostCollide(PlayerGhost ghost)
		{
			if (!this.falling)
			{
				CannotHit = ghost;
				Fall(ghost.PlayerIndex);
				Sounds.env_ballTouchJump.Play(this.X);
			}
		}
		
		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			if (!this.falling)
			{
				Fall(explosion.PlayerIndex);
			}
		}
		
		public override void OnSqueakyBounce(Arrow arrow, Vector2 normal)
		{
			if (!this.falling)
			{
				Fall(arrow.PlayerIndex);
			}
		}
		
		public void Shatter(Solid solid = null)
		{
			this.Level.Particles.Emit(Particles.OrbShatter, 12, Position, Vector2.One * 6f);
			Sounds.env_ballCrash.Play(this.X);
			Collidable = Visible = false;
			this.Level.Add(Cache.Create<LightFade>().Init(this, this));
			RemoveSelf();
		}

		public void Fall(int dropper)
		{
			this.ownerIndex = dropper;
			this.falling = true;
			StopFlashing();
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			if (!this.falling)
			{
				Fall(arrow.PlayerIndex);
				Sounds.env_ballTouchArrow.Play(this.X);
			}
			arrow.EnterFallMode(true, false, true);
			return true;
		}
	}
}
