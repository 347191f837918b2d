/*
 * A pooled ghost-and-lantern shot flies straight along the angle given to Init at 0.6 per frame,
 * swinging its lantern on a sine wave. Player contact, arrows, explosions and shocks call Die,
 * which stops it, turns off collision and seeking and plays the ghost's vanish animation. After
 * the ghost hides, the lantern falls until it leaves the screen bounds and is removed. Removal
 * stores it in Cache, so Init resets all per-use state. passThroughCounter opens a 15-frame window
 * after spawn in which it neither bounces players nor catches arrows.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class CyclopsShot : LevelEntity
	{
		private const float SPEED = 0.6f;

		private Sprite<int> ghostSprite;
		private Sprite<int> lanternSprite;
		private Vector2 speed;
		private Wiggler wiggler;
		private SineWave sine;
		private float sineMult;
		private float passThroughCounter;
		private bool alive;
		private int flip;

		public CyclopsShot() : base(Vector2.Zero)
		{
			base.Collider = new Hitbox(14f, 6f, -7f, -4f);
			base.TargetCollider = new Hitbox(16f, 16f, -8f, -8f);
			Depth = -252;
			Tag(new GameTags[]
			{
				GameTags.LightSource,
				GameTags.PlayerCollider,
				GameTags.ExplosionCollider,
				GameTags.ShockCollider
			});
			LightRadius = 30f;
			base.EnableTarget(true, 0, Allegiance.Neutral);
			ghostSprite = TFGame.BossSpriteData.GetSpriteInt("DarkfangGhost");
			ghostSprite.OnAnimationComplete = delegate(Sprite<int> s)
			{
				if (s.CurrentAnimID == 1)
				{
					ghostSprite.Visible = false;
				}
			};
			Add(ghostSprite);
			lanternSprite = TFGame.BossSpriteData.GetSpriteInt("GhostLamp");
			Add(lanternSprite);
			// Scales the ghost by up to 20% and the lantern by up to 50% of the wiggle; the
			// ghost's X scale is multiplied by flip to mirror it.
			wiggler = Wiggler.Create(30, 4f, null, delegate(float v)
			{
				ghostSprite.Scale = Vector2.One * (1f + 0.2f * v);
				ghostSprite.Scale.X = ghostSprite.Scale.X * (float)this.flip;
				lanternSprite.Scale = Vector2.One * (1f + 0.5f * v);
			}, false, false);
			Add(wiggler);
			Add(sine = new SineWave(30));
		}

		public override void Added()
		{
			base.Added();
			ghostSprite.Play(0, false);
		}

		public CyclopsShot Init(Vector2 position, float angle)
		{
			Vector2 vector = Calc.AngleToVector(angle, 1f);
			ghostSprite.Visible = true;
			ghostSprite.Play(0, false);
			lanternSprite.Play(0, false);
			alive = true;
			base.Seek = true;
			base.Collidable = true;
			Position = position;
			speed = vector * SPEED;
			wiggler.Start();
			passThroughCounter = 15f;
			sineMult = 1f;
			// flip is opposite the sign of horizontal speed, e.g. a shot moving right gets -1;
			// purely vertical shots default to -1.
			if (speed.X != 0f)
			{
				flip = -Math.Sign(speed.X);
			}
			else
			{
				flip = -1;
			}
			// The lantern sits 5 px toward the flip side and 5 px down.
			lanternSprite.Position = new Vector2((float)(5 * flip), 5f);
			Sounds.en_rambossGhostAppear.Play(X, 1f);
			return this;
		}

		/// <summary>
		/// Centres the light on the lantern by shifting Position for the base call and restoring
		/// it.
		/// </summary>
		public override void DrawLight(LightingLayer layer)
		{
			Vector2 position = Position;
			Position += lanternSprite.Position;
			base.DrawLight(layer);
			Position = position;
		}

		public override void Removed()
		{
			base.Removed();
			Remove<Tween>();
			Cache.Store<CyclopsShot>(this);
		}

		public override void Update()
		{
			base.Update();
			lanternSprite.Rotation = 0.62831855f * sine.Value * sineMult;
			if (!alive)
			{
				// After death the lantern swing dies down over 100 frames, and once the ghost is
				// hidden the shot accelerates downward by 0.1 per frame up to 4.
				sineMult = Calc.Approach(sineMult, 0f, 0.01f * Engine.TimeMult);
				if (!ghostSprite.Visible)
				{
					speed.Y = Calc.Approach(speed.Y, 4f, 0.1f * Engine.TimeMult);
				}
			}
			if (passThroughCounter > 0f)
			{
				passThroughCounter -= Engine.TimeMult;
			}
			Position += speed * Engine.TimeMult;
			// Leaving the -40..360 by -40..280 area removes the shot, which is how a fallen
			// lantern is cleaned up.
			if (X < -40f || X > 360f || Y < -40f || Y > 280f)
			{
				RemoveSelf();
			}
			if (base.Level.OnInterval(30))
			{
				// Every 30 frames a torch particle spawns at the lantern tip, 7 px below it and
				// rotated with it.
				base.Level.ParticlesFG.Emit(Particles.BGTorch, 1, Position + lanternSprite.Position + Calc.Rotate(new Vector2(0f, 7f), lanternSprite.Rotation), new Vector2(1f, 1f));
			}
		}

		public override void Render()
		{
			// No outline during the vanish animation, ID 1.
			if (ghostSprite.CurrentAnimID != 1)
			{
				((GraphicsComponent)ghostSprite).DrawOutline(1);
			}
			base.Render();
		}

		public override void OnPlayerCollide(Player player)
		{
			if (!alive)
			{
				return;
			}
			TFGame.PlayerInputs[player.PlayerIndex].Rumble(0.4f, 15);
			if (PlayerBounceCheck(player))
			{
				// Inside the spawn window the player passes through without bouncing, but the shot
				// still dies.
				if (passThroughCounter <= 0f)
				{
					player.Bounce(Top, false);
				}
				Die();
				return;
			}
			player.Hurt(DeathCause.Enemy, Position, -1, null);
			Die();
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			if (!alive)
			{
				return false;
			}
			Die();
			// Inside the spawn window the arrow is left alone; afterwards it drops into fall mode
			// and true is returned.
			if (passThroughCounter > 0f)
			{
				return false;
			}
			arrow.EnterFallMode(true, false, false);
			return true;
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			Die();
		}

		public override void OnShock(ShockCircle shock)
		{
			Die();
		}

		public void Die()
		{
			if (alive)
			{
				Sounds.en_rambossGhostDeath.Play(X, 1f);
				speed = Vector2.Zero;
				alive = false;
				base.Seek = false;
				base.Collidable = false;
				ghostSprite.Play(1, true);
			}
		}

		/// <summary>
		/// The same landing test as the spore's: previous-frame top against the player's
		/// previous-frame bottom, within 6 px.
		/// </summary>
		private bool PlayerBounceCheck(Player player)
		{
			return WrapMath.DiffY(Position.Y - speed.Y + Collider.Top, player.Bottom - player.Speed.Y) <= 6f;
		}
	}
}
