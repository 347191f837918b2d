/*
 * A flying enemy that patrols sideways with a sine bob, switches to Alert when it sees a player
 * and fires homing missiles in pairs, and after death spins, ricochets off walls and explodes.
 * Each frame Update eases Speed toward targetSpeed, and the state methods drive the mage by
 * setting targetSpeed. Each *Update method returns the state id to use next. AlertCoroutine can
 * send it back to Patrol. The nested TechnoMissile steers toward the player it was fired at and
 * explodes on contact, on an arrow, or on hitting a solid once its slide phase ends.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class TechnoMage : Enemy
	{
		private const int ST_PATROL = 0;
		private const int ST_ALERT = 1;
		private const int ST_DEAD = 2;

		private Sprite<string> sprite;
		private Vector2 targetSpeed;
		private SineWave moveSine;
		private Player target;

		public TechnoMage(Vector2 position, Facing facing) : base(position, facing, 3, 1, 800)
		{
			Tag(GameTags.LightSource);
			LightRadius = 60;
			ExplosionsPush = true;
			Collider = new WrapHitbox(12, 14, -6, -7);
			// The target box shares the body's top edge but is 4 pixels taller, so it reaches
			// further below the body.
			TargetCollider = new WrapHitbox(12, 18, -6, -7);

			Add(moveSine = new SineWave(120));

			sprite = TFGame.SpriteData.GetSpriteString("Technomage");
			sprite.Play("idle");
			// Attack is played once per shot, so when it finishes the sprite goes back to the
			// alert loop.
			sprite.OnAnimationComplete = (s) =>
			{
				if (s.CurrentAnimID == "attack")
				{
					sprite.Play("alert");
				}
			};
			Add(sprite);

			DefineState(ST_PATROL, "Patrol");
			DefineState(ST_ALERT, "Alert");
			DefineState(ST_DEAD, "Dead");
		}

		public override void Update()
		{
			base.Update();

			if (State != ST_DEAD)
			{
				// Speed changes by at most 0.2 per frame at TimeMult 1, so going from rest to the
				// 0.8 patrol speed takes 4 frames.
				Speed = Calc.Approach(Speed, targetSpeed, 0.2f * Engine.TimeMult);
				if (Level.OnInterval(2))
				{
					Level.Particles.Emit(Particles.EnTechnoMageFly, Position + new Vector2(0, 4));
				}
			}
			else
			{
				// Dead particles are aimed opposite the current velocity (its angle plus pi),
				// trailing behind the spinning body.
				Level.Particles.Emit(Particles.EnTechnoMageDead, Position, Calc.Angle(Speed) + (float)Math.PI);
			}
		}

		public override void DoWrapRender()
		{
			var scale = sprite.Scale;
			// Flips the sprite for left facing only during this draw; the old scale is restored
			// afterwards, or the flip would build up frame after frame.
			sprite.Scale.X *= (int)Facing;
			sprite.DrawOutline();
			base.DoWrapRender();
			sprite.Scale = scale;
		}

		public override void Hurt(Vector2 force, int killerIndex, Arrow arrow = null, Explosion explosion = null)
		{
			base.Hurt(force, killerIndex, arrow, explosion);
			if (arrow)
				arrow.EnterFallMode(true, false, true);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
		{
			base.Die(killerIndex, arrow, explosion);
			// The Enemy tag is removed while the body stays in the level for its dead phase.
			Untag(GameTags.Enemy);
			State = ST_DEAD;
		}

		public override void OnPlayerCollide(Player player)
		{
			// Touching the dying body sets off its explosion at once instead of the normal enemy
			// contact.
			if (State == ST_DEAD)
			{
				Explode();
			}
			else
			{
				base.OnPlayerCollide(player);
			}
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			if (State == ST_DEAD)
			{
				// Arrows go into fall mode and the hit is reported as handled, so the base enemy
				// hit logic never runs on a corpse.
				arrow.EnterFallMode(true, false, true);
				return true;
			}
			return base.OnArrowHit(arrow);
		}

		protected override void OnCollideH(Solid solid)
		{
			if (State == ST_DEAD)
			{
				Sounds.en_technoMageBounce.Play(X);
				// Reversing the blocked velocity component makes the dead body bounce instead of
				// stopping against the wall.
				Speed.X *= -1;
			}
			else
			{
				base.OnCollideH(solid);
			}
		}

		protected override void OnCollideV(Solid solid)
		{
			if (State == ST_DEAD)
			{
				Sounds.en_technoMageBounce.Play(X);
				Speed.Y *= -1;
			}
			else
			{
				base.OnCollideV(solid);
			}
		}

		private void PatrolEnter()
		{
			targetSpeed.X = (int)Facing * 0.8f;
			sprite.Play("idle");
		}

		private int PatrolUpdate()
		{
			// Vertical drift is the sine value times 0.1, which gives a gentle hover bob.
			targetSpeed.Y = moveSine.Value * 0.1f;
			// Looks for a solid 20 pixels ahead in the facing direction so the mage turns before
			// it reaches the wall.
			if (CollideCheck(GameTags.Solid, Position + new Vector2(20 * (int)Facing, 0)))
			{
				FlipFacing();
				targetSpeed.X = (int)Facing;
			}

			// Any player found in sight within this range ends patrol and becomes the target that
			// AlertCoroutine shoots at.
			target = GetClosestPlayerWithSight(10000);
			if (target)
			{
				return ST_ALERT;
			}
			return ST_PATROL;
		}

		private void AlertLeave()
		{
			sprite.Play("alert");
			// The target is cleared on leaving Alert, so Patrol has to find a player again.
			target = null;
		}

		private int AlertUpdate()
		{
			// Only when the target is within 40 pixels horizontally (measured across the wrap)
			// does it creep at 0.3 by the WrapMath.SignX sign; otherwise it holds its x position.
			if (WrapMath.AbsDiffX(X, target.X) < 40)
			{
				targetSpeed.X = WrapMath.SignX(target.X, X) * 0.3f;
			}
			else
			{
				targetSpeed.X = 0;
			}

			targetSpeed.Y = moveSine.Value * 0.1f;
			return ST_ALERT;
		}

		private IEnumerator AlertCoroutine()
		{
			SetFacing(target.Position);
			yield return 20;
			// Fires in volleys: two shots 60 apart, then a 90 pause, looping until a check below
			// drops it back to Patrol.
			while (true)
			{
				for (int i = 0; i < 2; i++)
				{

					// Rechecked before every shot, because the target may have died or moved out
					// of sight during the wait.
					if (target.Dead || !CanSeePlayer(target))
					{
						State = ST_PATROL;
						yield break;
					}
					var dir = Calc.SafeNormalize(WrapMath.Shortest(Position, target.Position));
					// A solid within 20 pixels along the aim line cancels the attack, so a missile
					// is never spawned into a wall.
					if (CollideCheck(GameTags.Solid, Position + dir * 20))
					{
						State = ST_PATROL;
						yield break;
					}
					Sounds.en_technoMageFire.Play(X);
					Level.Add(new TechnoMissile(Position, dir, target));
					sprite.Play("attack");
					SetFacing(target.Position);
					yield return 60;
				}
				yield return 90;
			}
		}

		private void DeadEnter()
		{
			sprite.Play("death");
			Collider = new WrapHitbox(12, 12, -6, -6);
			// Shortens the sine period from 120 to 30 and restarts it, so DeadUpdate's velocity
			// wobble is faster.
			moveSine.SetFrames(30);
			moveSine.Restart();
			Sounds.en_technoMageFreakout.Play(X);
			Level.Add(new HeavyPhysicsObject(Position + new Vector2(5 * (int)Facing, -4), TFGame.Atlas["enemies/technomage/Staff"], Sounds.sfx_endropStaffHead));
		}

		private int DeadUpdate()
		{
			// Turns velocity by up to 5 degrees a frame, scaled by the sine and signed by Facing,
			// while its length eases toward 5 by 0.05 a frame, giving a wobbling fast spiral.
			Speed = Calc.Rotate(Speed, (5 * (int)Facing) * moveSine.Value * Calc.DEG2RAD);
			Speed = Calc.Approach(Speed, Calc.SafeNormalize(Speed, 5), 0.05f * Engine.TimeMult);
			sprite.Rotation += (int)Facing * -20 * Calc.DEG2RAD * Engine.TimeMult;
			return ST_DEAD;
		}

		private IEnumerator DeadCoroutine()
		{
			// Explodes on its own after 60 unless a player touches it first.
			yield return 60;
			Explode();
		}

		private void Explode()
		{
			Sounds.en_technoMageExplode.Play(X);
			// The explosion is credited to KillerIndex, whereas a missile's explosion uses -1.
			Explosion.Spawn(Level, Position, KillerIndex, false);
			RemoveSelf();
		}

		public class TechnoMissile : LevelEntity
		{
			private Image image;
			private Player target;
			private Vector2 normal;
			private float speed;
			private Counter explodeCounter;
			private Counter collidableCounter;

			public TechnoMissile(Vector2 position, Vector2 dir, Player target) : base(position)
			{
				this.target = target;
				Depth = -89;
				normal = dir;
				// Starts slow and accelerates by 0.05 a frame up to 2.5, which takes 40 frames at
				// TimeMult 1.
				speed = 0.5f;
				image = new Image(TFGame.Atlas["enemies/technomage/missile"]);
				image.CenterOrigin();
				image.Rotation = Calc.Angle(normal);
				Add(image);

				Collider = new WrapHitbox(8, 8, -4, -4);
				ScreenWrap = true;
				// Pulses the missile's scale between about 0.5 and 1.5 as the wiggler value
				// swings.
				Add(Wiggler.Create(60, 4, null, (v) =>
				{
					image.Scale = Vector2.One * (1 + v * 0.5f);
				}, true, true));
				// While explodeCounter runs (30), walls only deflect the missile. While
				// collidableCounter runs (20), arrows and players pass through it.
				explodeCounter = new Counter(30);
				collidableCounter = new Counter(20);

				Tag(GameTags.LightSource, GameTags.PlayerCollider);
				EnableTarget(true, 0, Allegiance.Neutral);
			}

			public override void Update()
			{
				base.Update();
				if (Level.OnInterval(2))
				{
					Level.Particles.Emit(Particles.EnTechnoMissile, Position);
				}
				if (collidableCounter)
					collidableCounter.Update();

				if (!target.Dead)
				{
					float seek = Calc.Angle(Position, target.Position);
					float angleDiff = Calc.AngleDiff(Calc.Angle(normal), seek);
					// Turning is clamped to 0.5 degrees a frame, so a fast target can outturn it.
					// Once the target is dead it stops steering and flies straight.
					float angleAdd = MathHelper.Clamp(angleDiff, -0.5f * Calc.DEG2RAD, 0.5f * Calc.DEG2RAD) * Engine.TimeMult;
					normal = Calc.Rotate(normal, angleAdd);
					image.Rotation = Calc.Angle(normal);
				}
				speed = Calc.Approach(speed, 2.5f, 0.05f * Engine.TimeMult);
				if (explodeCounter)
				{
					explodeCounter.Update();
					// Each axis is moved and checked separately: a blocked axis is undone and
					// zeroed, and the rest is renormalized, so the missile slides along the wall.
					X += normal.X * speed;
					if (CollideCheck(GameTags.Solid))
					{
						X -= normal.X * speed;
						normal.X = 0f;
						normal = Calc.SafeNormalize(normal);
					}
					Y += normal.Y * speed;
					if (CollideCheck(GameTags.Solid))
					{
						Y -= normal.Y * speed;
						normal.Y = 0f;
						normal = Calc.SafeNormalize(normal);
					}
				}
				else
				{
					// Once the slide phase is over, any solid contact steps back out and detonates
					// the missile.
					Position += normal * speed;
					if (CollideCheck(GameTags.Solid))
					{
						Position -= normal * speed;
						Explode();
					}
				}
			}

			public override void Render()
			{
				image.DrawOutline();
				base.Render();
			}

			public override bool OnArrowHit(Arrow arrow)
			{
				// Returning false while the missile is still uncollidable lets the arrow fly on.
				if (collidableCounter) return false;
				arrow.EnterFallMode(true, false, true);
				Explode();
				return true;
			}
			public override void OnPlayerCollide(Player player)
			{
				if (!collidableCounter)
					Explode();
			}

			private void Explode()
			{
				Sounds.pu_bombArrowExplode.Play(X);
				Explosion.Spawn(Level, Position, -1, false);
				RemoveSelf();
			}
		}
	}
}
