/*
 * An enemy worm that falls until it lands, then crawls along solid surfaces, wrapping around inner
 * and outer corners, and stops from time to time to spit brambles. stickDir points into the
 * surface it clings to, and moveDir points along that surface. Both turn together by a quarter
 * turn at each corner, and the sprite's rotation eases toward an angle taken from stickDir. The
 * three states are defined by name, and the Enter, Update and Coroutine methods below follow those
 * names.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Worm : Enemy
	{
		private const int ST_FALL = 0;
		private const int ST_WALK = 1;
		private const int ST_DEAD = 2;

		private Sprite<string> sprite;
		private Vector2 stickDir, moveDir;
		private float moveMult, targetAngle;

		public Worm(Vector2 position)
			: base(position, Calc.Choose<Facing>(Calc.Random, Facing.Left, Facing.Right), 3, 1, 200, new ArrowTypes[0])
		{
			Depth = -121;
			Collider = new WrapHitbox(12f, 10f, -6f, -5f);
			TargetCollider = new WrapHitbox(18f, 16f, -9f, -8f);
			Tag(GameTags.LightSource);

			sprite = TFGame.SpriteData.GetSpriteString("Worm");
			sprite.Play("fall");
			// After the vomit animation ends, the worm goes back to walking. This handler is
			// replaced when the worm dies.
			sprite.OnAnimationComplete = (s) =>
			{
				if (sprite.CurrentAnimID == "vomit")
					sprite.Play("walk");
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
			// The sprite is mirrored against Facing.
			sprite.Scale.X = -(int)Facing;
			// Rotation moves at most PiOver2/9 per unit of TimeMult, so a quarter turn takes nine
			// steps at TimeMult 1.
			sprite.Rotation = Calc.AngleApproach(sprite.Rotation, targetAngle, MathHelper.PiOver2 / 9f * Engine.TimeMult);

			base.Update();
		}

		public override bool IsRiding(Solid solid)
		{
			// Riding depends on stickDir, so a moving solid carries the worm whether it clings to
			// a floor, a wall or a ceiling.
			return State == ST_WALK && CollideCheck(solid, Position + stickDir);
		}

		public override void Die(int killerIndex, Arrow arrow = null, Explosion explosion = null, ShockCircle shock = null)
		{
			base.Die(killerIndex, arrow, explosion, shock);
			State = ST_DEAD;
		}

		private void UpdateTargetAngle()
		{
			if (State == ST_WALK)
				targetAngle = Calc.Angle(stickDir) - MathHelper.PiOver2;
			else
				targetAngle = 0f;
		}

		protected override void OnCollideH(Platform platform)
		{
			switch (State)
			{
				case ST_FALL:
					Speed.X = 0f;
					break;
				case ST_WALK:
					Speed.X = 0f;
					// Walking into a wall is an inner corner. With (int)Facing as 1, stickDir
					// (0,1) turns to (1,0), into the wall, and moveDir (1,0) turns to (0,-1), so
					// the worm climbs.
					stickDir = Calc.Rotate(stickDir, -MathHelper.PiOver2 * (int)Facing);
					moveDir = Calc.Rotate(moveDir, -MathHelper.PiOver2 * (int)Facing);
					UpdateTargetAngle();
					break;
				case ST_DEAD:
					Speed.X = 0f;
					break;
			}
		}

		protected override void OnCollideV(Platform platform)
		{
			switch (State)
			{
				case ST_FALL:
					Speed.Y = 0f;
					// Landing always restarts the worm on a floor, whatever directions it held
					// before.
					State = ST_WALK;
					stickDir = Vector2.UnitY;
					moveDir = Vector2.UnitX * (int)Facing;
					break;
				case ST_WALK:
					Speed.Y = 0f;
					// A vertical hit while walking, such as climbing into a ceiling, takes the
					// same inner-corner quarter turn as a wall hit.
					stickDir = Calc.Rotate(stickDir, -MathHelper.PiOver2 * (int)Facing);
					moveDir = Calc.Rotate(moveDir, -MathHelper.PiOver2 * (int)Facing);
					UpdateTargetAngle();
					break;
				case ST_DEAD:
					Speed.Y = 0f;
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
			// Gravity is capped at MAX_FALL, and any leftover sideways speed decays toward zero.
			Speed.Y = Math.Min(Speed.Y + GRAVITY * Engine.TimeMult, MAX_FALL);
			Speed.X = Calc.Approach(Speed.X, 0f, 0.1f * Engine.TimeMult);
			return ST_FALL;
		}

		private void WalkEnter()
		{
			sprite.Play("walk");
			moveMult = 1f;
			UpdateTargetAngle();
		}

		private int WalkUpdate()
		{
			// Losing contact with the surface means either an outer corner or a drop. With
			// (int)Facing as 1 on a floor, oppositeDir is (-1,0). Solid found 2 pixels down and 4
			// pixels back means a ledge edge: the worm steps down past it and then back until it
			// touches the ledge's side. stickDir then points at that side, and moveDir turns to
			// point down. Anything else sends the worm to the fall state.
			if (!CollideCheck(GameTags.Solid, Position + stickDir))
			{
				Vector2 oppositeDir = Calc.Rotate(stickDir, MathHelper.PiOver2 * (int)Facing);
				if (CollideCheck(GameTags.Solid, Position + stickDir * 2f + oppositeDir * 4f))
				{
					Position += stickDir;
					while (!CollideCheck(GameTags.Solid, Position + oppositeDir * 4f))
						Position += stickDir;
					while (!CollideCheck(GameTags.Solid, Position + oppositeDir))
						Position += oppositeDir;
					stickDir = oppositeDir;
					moveDir = Calc.Rotate(moveDir, MathHelper.PiOver2 * (int)Facing);
					targetAngle += MathHelper.PiOver2 * (int)Facing;
				}
				else
					return ST_FALL;
			}

			// moveMult is 0 while spitting, so this brings the worm to a halt. Otherwise it
			// approaches 0.4 along moveDir, by at most 0.1 per unit of TimeMult.
			Speed.X = Calc.Approach(Speed.X, moveDir.X * 0.4f * moveMult, 0.1f * Engine.TimeMult);
			Speed.Y = Calc.Approach(Speed.Y, moveDir.Y * 0.4f * moveMult, 0.1f * Engine.TimeMult);

			return ST_WALK;
		}

		private System.Collections.IEnumerator WalkCoroutine()
		{
			// After an initial wait of 90, each cycle first waits while the worm overlaps
			// brambles. It then stops, plays the vomit animation, plays the sound after 15 and
			// spawns brambles 10 later. Movement resumes after another 50, and the next cycle
			// starts after 240.
			yield return 90;

			while (true)
			{
				while (CollideCheck(GameTags.Brambles))
					yield return 30;

				moveMult = 0f;

				sprite.Play("vomit");
				yield return 15;

				Sounds.en_wormBrambly.Play(X);

				yield return 10;

				// The brambles start 6 pixels along stickDir, on the side of the surface the worm
				// clings to.
				Add(new Coroutine(Brambles.CreateBrambles(Level, Position + stickDir * 6f, -1, null)));

				yield return 50;

				moveMult = 1f;

				yield return 240;
			}
		}

		private void DeadEnter()
		{
			Sounds.en_wormDeath.Play(X);

			// The death drift keeps the current direction with its length set to 0.4.
			Speed = Calc.SafeNormalize(Speed, 0.4f);
			// Removing the tags also drops LightSource, so the light is turned off and a LightFade
			// tied to this worm is added to the level.
			UntagAll();
			UpdateTargetAngle();

			LightVisible = false;
			var lightFade = Cache.Create<LightFade>();
			lightFade.Init(this, this);
			Level.Add(lightFade);

			sprite.Play("death");
			// This replaces the vomit handler set in the constructor, so the worm is removed when
			// the death animation ends.
			sprite.OnAnimationComplete = (s) =>
			{
				RemoveSelf();
			};
		}
	}
}
