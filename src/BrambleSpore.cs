/*
 * A pooled spore sways side to side on a sine wave while sinking slowly. It first passes through
 * solids freely until it is clear of them, then moves with collision. A floor or ceiling hit, or a
 * wall hit at Y 80 or more, flashes it and runs a coroutine that grows brambles, whose callback
 * removes it. A player landing on top bounces and anyone else is hurt; arrows, explosions and
 * shocks also break it, and its "death" animation removes it when done. Removal returns it to the
 * cache, so Init must reset its state before each reuse.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class BrambleSpore : Actor
	{
		private Sprite<string> sprite;
		private bool exitedSolids;
		private Action<Platform> onCollideH;
		private Action<Platform> onCollideV;
		private SineWave sine;
		private Vector2 speed;
		private bool broken;

		public BrambleSpore() : base(Vector2.Zero)
		{
			Tag(new GameTags[]
			{
				GameTags.LightSource,
				GameTags.PlayerCollider,
				GameTags.ExplosionCollider,
				GameTags.ShockCollider
			});
			base.EnableTarget(false, 0, Allegiance.Neutral);
			LightRadius = 20f;
			base.Collider = new Hitbox(10f, 6f, -5f, -3f);
			base.TargetCollider = new Hitbox(14f, 14f, -7f, -7f);
			base.IgnoreJumpThrus = true;
			onCollideH = new Action<Platform>(OnCollideH);
			onCollideV = new Action<Platform>(OnCollideV);
			sprite = TFGame.BossSpriteData.GetSpriteString("Spore");
			sprite.Play("idle", false);
			Add(sprite);
			// Only the "death" animation ends the spore here; the bramble path removes it through
			// the callback handed to CreateBrambles instead.
			sprite.OnAnimationComplete = delegate(Sprite<string> s)
			{
				if (s.CurrentAnimID == "death")
				{
					RemoveSelf();
				}
			};
			Add(sine = new SineWave(120));
		}

		/// <summary>
		/// Instances come back from Cache, so every per-use field is reset; exitedSolids starts
		/// false so a spore spawned inside terrain can drift out of it.
		/// </summary>
		public void Init(Vector2 position)
		{
			StopFlashing();
			Position = position;
			exitedSolids = false;
			sine.Randomize();
			broken = false;
			sprite.Play("idle", false);
			LightAlpha = 0f;
		}

		public override void Removed()
		{
			// Storing in Cache lets a later Cache.Create hand this instance out again, and a
			// LightFade is started for this spore before base removal runs.
			Cache.Store<BrambleSpore>(this);
			base.Level.Add(Cache.Create<LightFade>().Init(this, null));
			base.Removed();
		}

		public override void Update()
		{
			base.Update();
			// Once flashing after a bramble hit, the spore neither moves nor emits particles.
			if (!Flashing)
			{
				if (base.Level.OnInterval(6))
				{
					base.Level.ParticlesBG.Emit(Particles.EnBrambleSpore, Position);
				}
				// Horizontal sway is at most 0.6 per frame, and the fall is a constant 0.3, e.g. a
				// sine value of 1 gives (0.6, 0.3).
				speed = new Vector2(0.6f * sine.Value, 0.3f);
				sprite.Rotation = -0.3926991f * sine.ValueOffset(-0.7853982f);
				if (exitedSolids)
				{
					LightAlpha = Calc.Approach(LightAlpha, 1f, 0.05f * Engine.TimeMult);
					Move(speed * Engine.TimeMult, onCollideH, onCollideV);
					return;
				}
				// Until no Solid overlaps, movement ignores solids; after the first clear frame
				// exitedSolids stays true and Move with collision takes over.
				MoveIgnoreSolids(speed * Engine.TimeMult);
				if (!CollideCheck(GameTags.Solid))
				{
					exitedSolids = true;
				}
			}
		}

		public override void Render()
		{
			if (!broken)
			{
				((GraphicsComponent)sprite).DrawOutline(1);
			}
			base.Render();
		}

		private void OnCollideH(Platform platform)
		{
			// Wall hits with Y below 80 do nothing here.
			if (Y >= 80f && !broken)
			{
				Flash();
				broken = true;
				// Brambles start 3 px ahead in the travel direction; with speed.X at 0 the sign is
				// 0 and there is no offset.
				Add(new Coroutine(Brambles.CreateBrambles(base.Level, Position + Vector2.UnitX * 3f * (float)Math.Sign(speed.X), -1, new Action(RemoveSelf), 2)));
			}
		}

		private void OnCollideV(Platform platform)
		{
			if (!broken)
			{
				Flash();
				broken = true;
				Add(new Coroutine(Brambles.CreateBrambles(base.Level, Position + Vector2.UnitY * 3f, -1, new Action(RemoveSelf), 2)));
			}
		}

		public override void OnPlayerCollide(Player player)
		{
			if (broken)
			{
				return;
			}
			TFGame.PlayerInputs[player.PlayerIndex].Rumble(0.4f, 15);
			// Landing on top bounces the player and breaks the spore with the jump sound; any
			// other contact hurts the player.
			if (PlayerBounceCheck(player))
			{
				player.Bounce(Top, false);
				Break(true);
				return;
			}
			player.Hurt(DeathCause.Enemy, Position, -1, null);
			Break(false);
		}

		private bool PlayerBounceCheck(Player player)
		{
			// Compares the spore's previous-frame top with the player's previous-frame bottom; a
			// difference of 6 px or less counts as landing from above.
			return WrapMath.DiffY(Position.Y - speed.Y + Collider.Top, player.Bottom - player.Speed.Y) <= 6f;
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			Break(false);
			return false;
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			Break(false);
		}

		public override void OnShock(ShockCircle shock)
		{
			Break(false);
		}

		/// <summary>
		/// The broken flag makes repeat calls no-ops; jumped only picks which hit sound plays.
		/// </summary>
		public void Break(bool jumped)
		{
			if (!broken)
			{
				if (jumped)
				{
					Sounds.en_flowerbossSporeHitJump.Play(X, 1f);
				}
				else
				{
					Sounds.en_flowerbossSporeHit.Play(X, 1f);
				}
				broken = true;
				sprite.Play("death", false);
			}
		}
	}
}
