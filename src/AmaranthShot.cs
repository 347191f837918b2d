/*
 * A pooled projectile that flies out along an angle, easing from its launch speed down to a slower
 * cruising speed, and ends with a dying animation after which it removes itself. Init must be
 * called on every reuse, since it resets alive, collision, position, speed and the slowing tween;
 * Removed strips the tween and returns the object to the cache. Contact with a player, arrow,
 * explosion or shock goes through Die, which acts only while alive.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class AmaranthShot : LevelEntity
	{
		private const float START_SPEED = 1f;
		private const float SPEED = 0.4f;

		private Sprite<int> sprite;
		private Vector2 speed;
		private Wiggler wiggler;
		/// <summary>
		/// Ticks during which player contact restarts the window instead of hurting; it is set to
		/// 30 in Init and counts down by Engine.TimeMult in Update.
		/// </summary>
		private float passThroughCounter;
		bool alive;

		public AmaranthShot()
			: base(Vector2.Zero)
		{
			Collider = new Hitbox(12, 6, -6, -2);
			TargetCollider = new Hitbox(12, 12, -6, -6);
			Depth = -252;
			Tag(GameTags.LightSource, GameTags.PlayerCollider, GameTags.ExplosionCollider, GameTags.ShockCollider);

			LightRadius = 30;

			EnableTarget(false);
			sprite = TFGame.BossSpriteData.GetSpriteInt("AmaranthShot");
			// Animation 1 is the dying animation started by Die, so its end removes the shot.
			sprite.OnAnimationComplete = (s) =>
			{
				if (s.CurrentAnimID == 1)
					RemoveSelf();
			};
			Add(sprite);
			wiggler = Wiggler.Create(30, 4, null, (float v) =>
			{
				// Scale swells with the wiggle value, e.g. a value of 1 gives scale 1.5.
				sprite.Scale = Vector2.One * (1 + (0.5f * v));
			});
			Add(wiggler);
		}

		public void Init(Vector2 position, float angle)
		{
			Sounds.en_tentacleBossProjectileSpawn.Play(X);

			// Begin at normalized speed
			var direction = Calc.AngleToVector(angle, 1);

			// Start
			alive = true;
			Collidable = true;

			// Spawn bit ahead of the boss
			Position = position + direction * 24;
			// Launch speed is 1 along the angle; the tween below lowers it to 0.4 over 60 ticks.
			speed = direction * START_SPEED;

			// Wiggle in
			wiggler.Start();

			// Orient sprite
			sprite.Rotation = angle;
			sprite.Play(0);

			// Slow
			var start = speed;
			var end = Calc.AngleToVector(angle, SPEED);
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 60);
			tween.OnUpdate = (t) =>
			{
				// The captured start and end keep the lerp fixed even though speed itself changes
				// every tick.
				speed = Vector2.Lerp(start, end, t.Eased);
			};
			Add(tween);

			passThroughCounter = 30;
		}

		public override void Removed()
		{
			base.Removed();
			// Init adds a fresh tween on each reuse, so the old one is stripped here to keep them
			// from piling up.
			Remove<Tween>();
			Cache.Store(this);
		}

		public override void Update()
		{
			base.Update();

			if (passThroughCounter > 0)
				passThroughCounter -= Engine.TimeMult;

			// The bounds check below removes the shot once it is 40 pixels beyond the 0–320 by
			// 0–240 area.
			Position += speed * Engine.TimeMult;

			// Destroy if off screen
			if (X < -40 || X > 360 || Y < -40 || Y > 280)
				RemoveSelf();
		}

		public override void Render()
		{
			// If dying, will render outline onto standard light
			if (sprite.CurrentAnimID != 1)
				sprite.DrawOutline();

			base.Render();
		}

		public override void OnPlayerCollide(Player player)
		{
			if (!alive)
				return;

			if (PlayerBounceCheck(player))
			{
				TFGame.PlayerInputs[player.PlayerIndex].Rumble(0.4f, 15);

				player.Bounce(Top);
				Die();
			}
			else
			{
				// While the window is open, a touch restarts it at 30 rather than hurting, so a
				// player who stays overlapped keeps the shot harmless.
				if (passThroughCounter > 0)
					passThroughCounter = 30;
				else
				{
					TFGame.PlayerInputs[player.PlayerIndex].Rumble(0.4f, 15);

					player.Hurt(DeathCause.Enemy, Position, -1);
					Die();
				}
			}
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			if (!alive)
				return false;

			// Any arrow kills a live shot, but the arrow only falls and counts as hit once the
			// pass-through window has ended.
			Die();
			if (passThroughCounter > 0)
				return false;

			arrow.EnterFallMode();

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
				Sounds.en_tentacleBossProjectileKill.Play(X);
				alive = false;
				Collidable = false;
				sprite.Play(1);
			}
		}

		private bool PlayerBounceCheck(Player player)
		{
			// Compares the shot's previous-tick top (position minus this tick's speed, plus the
			// collider top) with the player's previous-tick bottom; a wrapped vertical difference
			// of at most 6 counts as landing on top.
			return WrapMath.DiffY(Position.Y - speed.Y + Collider.Top, player.Bottom - player.Speed.Y) <= 6;
		}
	}
}
