/*
 * A crawler that falls until it lands and then walks around surfaces on any side. stickDir points
 * at the surface it clings to and moveDir along it. Running into a solid turns both a quarter turn
 * one way, and walking off an edge wraps them around that edge. The walk coroutine stops now and
 * then to spawn brambles. On death it loses its tags and its light fades, and it is removed when
 * the death animation ends.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Worm : Enemy
	{
		private const int ST_FALL = 0;
		private const int ST_WALK = 1;
		private const int ST_DEAD = 2;

		private Sprite<string> sprite;
		private Vector2 stickDir, moveDir;
		private float moveMult;
		private float targetAngle;

		public Worm(Vector2 position) : base(position, Calc.Choose<Facing>(Calc.Random, Facing.Left, Facing.Right), 3, 1, 200)
		{
			Depth = -121;
			Collider = new WrapHitbox(12, 10, -6, -5);
			TargetCollider = new WrapHitbox(18, 16, -9, -8);
			Tag(GameTags.LightSource);

			sprite = TFGame.SpriteData.GetSpriteString("Worm");
			sprite.Play("fall");
			sprite.OnAnimationComplete = (s) =>
			{
				if (sprite.CurrentAnimID == "vomit")
				{
					sprite.Play("walk");
				}
			};
			Add(sprite);

			DefineState(ST_FALL, "Fall");
			DefineState(ST_WALK, "Walk");
			DefineState(ST_DEAD, "Dead");

			stickDir = Vector2.UnitY;
			moveDir = Vector2.UnitX * (int)Facing;
		}

		public override void Update()
		{
			// The sprite is mirrored against Facing, and its rotation eases toward targetAngle at
			// up to 10 degrees a frame, so surface changes look like smooth turns.
			sprite.Scale.X = -(int)Facing;
			sprite.Rotation = Calc.AngleApproach(sprite.Rotation, targetAngle, 10 * Calc.DEG2RAD * Engine.TimeMult);
			base.Update();
		}

		public override bool IsRiding(Solid solid)
		{
			// Counts as riding only while walking with the solid one pixel away toward its
			// clinging side, which covers walls and ceilings as well as floors.
			return State == ST_WALK && CollideCheck(solid, Position + stickDir);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null)
		{
			base.Die(killerIndex, arrow, explosion);
			State = ST_DEAD;
		}

		private void UpdateTargetAngle()
		{
			if (State == ST_WALK)
				targetAngle = Calc.Angle(stickDir) - (float)Math.PI / 2;
			else
				targetAngle = 0;
		}

		protected override void OnCollideH(Solid solid)
		{
			switch (State)
			{
				case ST_FALL:
					Speed.X = 0;
					break;
				case ST_WALK:
					Speed.X = 0;
					// Running into a wall makes the blocking surface the new clinging side,
					// turning stick and move directions a quarter turn so the worm climbs it.
					stickDir = Calc.Rotate(stickDir, -(float)Math.PI / 2 * (int)Facing);
					moveDir = Calc.Rotate(moveDir, -(float)Math.PI / 2 * (int)Facing);
					UpdateTargetAngle();
					break;
				case ST_DEAD:
					Speed.X = 0;
					break;
			}
		}

		protected override void OnCollideV(Solid solid)
		{
			switch (State)
			{
				case ST_FALL:
					Speed.Y = 0;
					// Landing always resets to floor-clinging and walking in the facing direction,
					// whatever the orientation was before.
					State = ST_WALK;
					stickDir = Vector2.UnitY;
					moveDir = Vector2.UnitX * (int)Facing;
					break;
				case ST_WALK:
					Speed.Y = 0;
					stickDir = Calc.Rotate(stickDir, -(float)Math.PI / 2 * (int)Facing);
					moveDir = Calc.Rotate(moveDir, -(float)Math.PI / 2 * (int)Facing);
					UpdateTargetAngle();
					break;
				case ST_DEAD:
					Speed.Y = 0;
					break;
			}
		}

		private void FallEnter()
		{
			sprite.Play("fall");
			UpdateTargetAngle();
		}

		private int FallUpdate()
		{
			Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
			Speed.X = Calc.Approach(Speed.X, 0, 0.1f * Engine.TimeMult);

			return ST_FALL;
		}

		private void WalkEnter()
		{
			sprite.Play("walk");
			moveMult = 1;
			UpdateTargetAngle();
		}

		private int WalkUpdate()
		{
			// Lost contact: check whether the surface bends away around an outer corner (solid 2
			// along stickDir and 4 along the turned side b). If it does, wrap around it; if not,
			// fall.
			if (!CollideCheck(GameTags.Solid, Position + stickDir))
			{
				var b = Calc.Rotate(stickDir, (float)Math.PI / 2 * (int)Facing);
				if (CollideCheck(GameTags.Solid, Position + stickDir * 2f + b * 4f))
				{
					Position += stickDir;
					// Steps past the edge until the new face is within 4 along b, then moves
					// toward it until it is 1 pixel away, ready to cling.
					while (!CollideCheck(GameTags.Solid, Position + b * 4f))
						Position += stickDir;
					while (!CollideCheck(GameTags.Solid, Position + b))
						Position += b;
					stickDir = b;
					moveDir = Calc.Rotate(moveDir, (float)Math.PI / 2 * (int)Facing);
					targetAngle += (float)Math.PI / 2 * (int)Facing;
				}
				else
				{
					return ST_FALL;
				}
			}
			// Walking speed is 0.4 along moveDir, reached at 0.1 a frame; moveMult is 0 while
			// vomiting, so the worm eases to a stop.
			Speed.X = Calc.Approach(Speed.X, moveDir.X * 0.4f * moveMult, 0.1f * Engine.TimeMult);
			Speed.Y = Calc.Approach(Speed.Y, moveDir.Y * 0.4f * moveMult, 0.1f * Engine.TimeMult);
			return ST_WALK;
		}

		private IEnumerator WalkCoroutine()
		{
			yield return 90;
			while (true)
			{
				// No brambles are made while the worm already overlaps brambles; it checks again
				// after 30.
				if (CollideCheck(GameTags.Brambles))
				{
					yield return 30;
					continue;
				}
				moveMult = 0;
				sprite.Play("vomit");
				yield return 15;
				Sounds.en_wormBrambly.Play(X);
				yield return 10;
				// Brambles start 6 pixels toward the clinging surface, so they grow from the
				// surface under the worm.
				Add(new Coroutine(Brambles.CreateBrambles(Level, Position + stickDir * 6, -1, null)));
				yield return 50;

				moveMult = 1;
				yield return 240;
			}
		}

		private void DeadEnter()
		{
			Sounds.en_wormDeath.Play(X);
			// Keeps the current heading but slows to 0.4 as it dies.
			Speed = Calc.SafeNormalize(Speed, 0.4f);
			UntagAll();

			UpdateTargetAngle();
			// Hides its own light and hands it over to a LightFade.
			LightVisible = false;
			LightFade light = Cache.Create<LightFade>();
			light.Init(this, this);
			Level.Add(light);

			sprite.Play("death");
			// Replaces the vomit handler; the worm is removed when the death animation ends.
			sprite.OnAnimationComplete = (s) =>
			{
				RemoveSelf();
			};
		}
	}
}
