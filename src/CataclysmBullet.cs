/*
 * Defines a boss bullet that the eye spawns, which flies in a straight line and dies on contact
 * with a player, a shock, or the screen edge. Each static Spawn overload gets an instance from
 * Cache.Create, runs the matching Init and adds it to the eye's level. Every Init sets the
 * velocity and then calls InitAll. Die only starts the death animation, and the sprite callback
 * removes the entity when that animation ends. Removed hands the object to Cache.Store.
 */
using Microsoft.Xna.Framework;
using Monocle;
namespace TowerFall
{
	public class CataclysmBullet : LevelEntity
	{
		/// <summary>
		/// Gates the launch sound: only the first bullet that finds this false plays it. Nothing
		/// here sets it back to false.
		/// </summary>
		public static bool SoundPlayed = false;
		public static bool AltSound = false;
		public static void Spawn(CataclysmEye eye, float direction)
		{
			eye.Level.Add(Cache.Create<CataclysmBullet>().Init(eye, direction));
		}
		public static void Spawn(CataclysmEye eye, float direction, float speedMult)
		{
			eye.Level.Add(Cache.Create<CataclysmBullet>().Init(eye, direction, speedMult));
		}
		public static void Spawn(CataclysmEye eye, Vector2 aimAt)
		{
			eye.Level.Add(Cache.Create<CataclysmBullet>().Init(eye, aimAt));
		}
		public static void Spawn(CataclysmEye eye, Vector2 aimAt, float rotate)
		{
			eye.Level.Add(Cache.Create<CataclysmBullet>().Init(eye, aimAt, rotate));
		}
		public static void Spawn(CataclysmEye eye, Entity aimAt)
		{
			eye.Level.Add(Cache.Create<CataclysmBullet>().Init(eye, aimAt.Position));
		}
		public static void Spawn(CataclysmEye eye, Entity aimAt, float rotate)
		{
			eye.Level.Add(Cache.Create<CataclysmBullet>().Init(eye, aimAt.Position, rotate));
		}
		private const float SPEED = 0.8f;
		private const int GRACE = 15;
		private Sprite<int> sprite;
		private Sprite<int> outline;
		private Vector2 speed;
		private Wiggler wiggler;
		private float graceTime;
		private CataclysmEye eye;
		private bool dead;
		public CataclysmBullet()
		{
			Depth = -251;
			Collider = new Hitbox(4f, 4f, -2f, -2f);
			Tag(GameTags.PlayerCollider, GameTags.LightSource, GameTags.ShockCollider, GameTags.CataBullet);
			LightRadius = 30f;
			this.outline = TFGame.BossSpriteData.GetSpriteInt("CataclysmBulletOutline");
			this.outline.Visible = false;
			this.Add(this.outline);
			this.sprite = TFGame.BossSpriteData.GetSpriteInt("CataclysmBullet");
			// Animation 2 is the spawn animation and hands off to the looping animation 0.
			// Animation 1 is the death animation started by Die, and finishing it removes the
			// bullet.
			this.sprite.OnAnimationComplete = delegate(Sprite<int> s)
			{
				if (this.sprite.CurrentAnimID == 2)
				{
					this.sprite.Play(0, false);
					return;
				}
				if (this.sprite.CurrentAnimID == 1)
				{
					this.RemoveSelf();
				}
			};
			this.Add(this.sprite);
			this.wiggler = Wiggler.Create(40, 3f, null, delegate(float v)
			{
				// The wiggler swings the scale around 1. For example, v = 0.5 gives a scale of
				// 1.1.
				this.sprite.Scale = Vector2.One * (1f + v * 0.2f);
			}, false, false);
			this.Add(this.wiggler);
		}
		private CataclysmBullet Init(CataclysmEye eye, float direction)
		{
			this.Position = eye.Position;
			// The angle becomes a velocity of length 0.8 pixels per frame-time unit.
			this.speed = Calc.AngleToVector(direction, 0.8f);
			this.InitAll(eye);
			return this;
		}
		private CataclysmBullet Init(CataclysmEye eye, float direction, float speedMult)
		{
			this.Position = eye.Position;
			this.speed = Calc.AngleToVector(direction, 0.8f);
			this.InitAll(eye);
			// The multiplier is applied after InitAll, so the spawn offset stays 24 pixels
			// whatever the multiplier is.
			this.speed *= speedMult;
			return this;
		}
		private CataclysmBullet Init(CataclysmEye eye, Vector2 aimAt)
		{
			this.Position = eye.Position;
			// Aiming at a point gives a unit direction from the eye scaled to 0.8.
			this.speed = Calc.SafeNormalize(aimAt - this.Position, 0.8f);
			this.InitAll(eye);
			return this;
		}
		private CataclysmBullet Init(CataclysmEye eye, Vector2 aimAt, float rotate)
		{
			this.Position = eye.Position;
			this.speed = Calc.SafeNormalize(Calc.Rotate(aimAt - this.Position, rotate), 0.8f);
			this.InitAll(eye);
			return this;
		}
		/// <summary>
		/// Resets all per-shot state (grace, dead, Collidable, animation). An instance from
		/// Cache.Create may carry values from an earlier shot.
		/// </summary>
		private void InitAll(CataclysmEye eye)
		{
			this.eye = eye;
			// Offsets the bullet 30 speed-steps from the eye's centre. At speed 0.8 that is 24
			// pixels along the aim.
			this.Position += this.speed * 30f;
			this.wiggler.Start();
			this.graceTime = 15f;
			this.sprite.Play(2, false);
			this.Collidable = true;
			this.dead = false;
			if (!CataclysmBullet.SoundPlayed)
			{
				CataclysmBullet.SoundPlayed = true;
				if (CataclysmBullet.AltSound) Sounds.en_finalbossBullet2.Play(160f, 1f);
				else Sounds.en_finalbossBullet.Play(160f, 1f);
			}
		}
		public override void Removed()
		{
			base.Removed();
			Cache.Store<CataclysmBullet>(this);
		}
		public override void Update()
		{
			base.Update();
			// The bullet has no collision with solids. It keeps moving until it hits a player, a
			// shock, or the bounds below.
			this.Position += this.speed * Engine.TimeMult;
			if (this.graceTime > 0f)
			{
				this.graceTime -= Engine.TimeMult;
			}
			// The bullet dies once it is more than 10 pixels past a 320x240 area.
			if (this.X < -10f || this.X > 330f || this.Y < -10f || this.Y > 250f)
			{
				this.Die();
			}
		}
		public override void OnPlayerCollide(Player player)
		{
			if (this.dead)
			{
				return;
			}
			// During the first 15 time units, or when the player cannot be hurt, touching a player
			// only pops the bullet.
			if (!player.CanHurt || this.graceTime > 0f)
			{
				this.Die();
				return;
			}
			player.Hurt(DeathCause.Enemy, this.Position, -1, null);
			this.Die();
		}
		public override void OnShock(ShockCircle shock)
		{
			this.Die();
		}
		/// <summary>
		/// The dead flag makes repeat calls do nothing, so the destroyer, shocks and collisions can
		/// all call it safely. Clearing Collidable stops any further hits while the death animation
		/// plays.
		/// </summary>
		public void Die()
		{
			if (this.dead)
			{
				return;
			}
			this.dead = true;
			this.sprite.Play(1, false);
			this.Collidable = false;
		}
		public void DrawOutline()
		{
			// The outline is drawn only for sprite frames that also exist in the outline sprite.
			// Its scale and frame are copied so it matches the wiggle.
			if (this.sprite.CurrentFrame < this.outline.FramesTotal)
			{
				this.outline.Scale = this.sprite.Scale;
				this.outline.CurrentFrame = this.sprite.CurrentFrame;
				this.outline.Render();
			}
		}
	}
}
