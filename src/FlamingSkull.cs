/*
 * A bouncing fireball enemy that moves diagonally at speed 1, reflecting off walls, floors and
 * ceilings, and sets alight players who touch or stomp it and arrows that can catch fire. A touch
 * hurts the player and sends it into a recoil state that brakes to a stop and then relaunches
 * diagonally. When dead it spins and trails particles while slowing, and after 30 ticks it breaks
 * into particles and removes itself. Collisions squash the sprite to half on one axis, and Update
 * eases it back.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class FlamingSkull : Enemy
	{
		const int ST_NORMAL = 0;
		const int ST_RECOIL = 1;
		const int ST_DEAD = 2;

		const float SPEED = 1f;

		Sprite<string> sprite;
		Wiggler rotateWiggler;
		SineWave rotateSine;

		public FlamingSkull(Vector2 position, Facing facing)
			: base(position, facing, 3, 1, 200)
		{
			sprite = TFGame.SpriteData.GetSpriteString("flamingSkull");
			sprite.Play("idle");
			Add(sprite);
			Tag(GameTags.LightSource);

			IgnoreJumpThrus = true;
			Collider = new WrapHitbox(14, 8, -7, -4);
			TargetCollider = new WrapHitbox(16, 16, -8, -8);

			// Set speed
			Speed = Calc.SafeNormalize(new Vector2((int)facing, Calc.Choose(Calc.Random, 1, -1)), SPEED);

			// Normalising makes the total speed 1, about 0.707 on each axis, with X from facing
			// and Y chosen at random.
			rotateWiggler = Wiggler.Create(60, 4f, null, (v) =>
			{
				sprite.Rotation = v * 40 * 0.017453292f;
			});
			Add(rotateWiggler);

			Add(rotateSine = new SineWave(60));

			DefineState(ST_NORMAL, "Normal");
			DefineState(ST_RECOIL, "Recoil");
			DefineState(ST_DEAD, "Dead");
		}

		protected override void OnCollideH(Platform platform)
		{
			Sounds.en_flamingSkullCollide.Play(X);

			// Squish
			sprite.Scale.X = 0.5f;

			// Bounce H
			Speed.X *= -1;
			// Facing follows the new horizontal direction; a zero speed keeps the old facing,
			// since the cast would give 0.
			if (Speed.X != 0)
				Facing = (Facing) Math.Sign(Speed.X);
		}

		protected override void OnCollideV(Platform platform)
		{
			Sounds.en_flamingSkullCollide.Play(X);

			// Squish
			sprite.Scale.Y = 0.5f;

			// Bounce V
			Speed.Y *= -1;
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			base.OnArrowHit(arrow);
			// Only arrows that can catch fire are lit, but every arrow is deflected into fall
			// mode.
			if (arrow.CanCatchFire)
				arrow.Fire.Start();
			arrow.EnterFallMode(true, false, true);
			return true;
		}

		protected override void OnPlayerBounce(Player player)
		{
			player.Fire.Start();
			base.OnPlayerBounce(player);
		}

		protected override void OnPlayerTouch(Player player)
		{
			Sounds.en_flamingSkullCollide.Play(X);

			base.OnPlayerTouch(player);

			// Turns toward the player unless both share the same X.
			if (X != player.X)
				SetFacing(player.Position);
			player.Fire.Start();
			player.Hurt(DeathCause.Enemy, Position, -1);
			State = ST_RECOIL;
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			Level.Add(Cache.Create<LightFade>().Init(this));
			UntagAll();
			State = ST_DEAD;
		}

		public override void Update()
		{
			base.Update();

			// Unsquish
			sprite.Scale.X = Calc.Approach(sprite.Scale.X, 1, 0.05f * Engine.TimeMult);
			// Each axis returns 0.05 per tick, so a squash to 0.5 is undone in 10 ticks.
			sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1, 0.05f * Engine.TimeMult);
		}

		public override void DoWrapRender()
		{
			// Flip
			sprite.Scale.X *= (int)Facing;

			// Render outline
			if (State != ST_DEAD)
				sprite.DrawOutline();

			// Facing is ±1, so multiplying by it again afterwards restores the scale.
			base.DoWrapRender();

			// Revert
			sprite.Scale.X *= (int)Facing;
		}

		int NormalUpdate()
		{
			// Rocks by up to 10 degrees times the sine value, mirrored by facing.
			sprite.Rotation = (int)Facing * 10 * 0.017453292f * rotateSine.Value;
			return ST_NORMAL;
		}

		int RecoilUpdate()
		{
			Speed = Calc.Approach(Speed, Vector2.Zero, 0.1f * Engine.TimeMult);
			if (Speed == Vector2.Zero)
			{
				// Once fully stopped, it relaunches diagonally toward its facing, just as at
				// spawn.
				Speed = Calc.SafeNormalize(new Vector2((int)Facing, Calc.Choose(Calc.Random, 1, -1)), SPEED);
				return ST_NORMAL;
			}
			return ST_RECOIL;
		}

		void DeadEnter()
		{
			Sounds.en_flamingSkullDeath.Play(X);
			Alarm.Set(this, 30, DeadComplete);
			rotateWiggler.Start();
			sprite.Play("dead");
		}

		int DeadUpdate()
		{
			// Torch particles are emitted every tick until it stops moving.
			if (Level.OnInterval(1) && Speed != Vector2.Zero)
				Level.Particles.Emit(Particles.BGTorch, 1, Position, Vector2.One * 4);
			Speed = Calc.Approach(Speed, Vector2.Zero, 0.2f * Engine.TimeMult);
			return ST_DEAD;
		}

		void DeadComplete()
		{
			Level.Particles.Emit(Particles.BGSkeletonBreak, 24, Position, Vector2.One * 5);
			RemoveSelf();
		}
	}
}
