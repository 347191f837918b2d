/*
 * A whirlwind launched toward a target that weaves sideways on a sine and slows from 2.8 toward 0.
 * It turns toward a living Player target at up to 2 degrees a frame and reflects off solids one
 * axis at a time. When its speed falls below 0.6 it stops colliding and fades out before removing
 * itself. Players it touches are hurt, and arrows that hit it fall.
 */
using Monocle;
using System;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Tornado : LevelEntity
	{
		private Player target;
		private float angle;
		private Vector2 direction;
		private SineWave sine;
		private float speed;
		private Sprite<int> sprite;
		private float alpha;

		public Tornado(Vector2 position, LevelEntity target)
			: base(position)
		{
			if (target is Player)
				this.target = target as Player;
			Depth = -91;
			Collider = new WrapHitbox(8, 8, -4, -4);
			TargetCollider = new WrapHitbox(16, 16, -8, -8);
			Tag(GameTags.PlayerCollider);
			ScreenWrap = true;
			EnableTarget(false, 0, Allegiance.Neutral);

			sprite = TFGame.SpriteData.GetSpriteInt("Whirlwind");
			sprite.Play(0);
			Add(sprite);

			angle = WrapMath.WrapAngle(Position, target.Position);
			direction = Calc.SafeNormalize(WrapMath.Shortest(Position, target.Position), 1f);
			speed = 2.8f;
			// Alpha starts above 1 so DoWrapRender draws a black outline at (alpha - 1) * 5. At
			// 1.2 that is full strength, and it is gone once alpha reaches 1.
			alpha = 1.2f;

			Add(sine = new SineWave(20));
		}

		public override void Update()
		{
			base.Update();

			if (target)
			{
				if (target.Dead)
					target = null;
				else
				{
					var a = WrapMath.WrapAngle(Position, target.Position);
					angle = Calc.AngleApproach(angle, a, (float)(2f * Math.PI / 180f) * Engine.TimeMult);
					direction = Calc.AngleToVector(angle, 1f);
				}
			}

			// Losing 0.05 a frame, speed drops from 2.8 to the 0.6 cutoff in 44 frames at TimeMult
			// 1.
			speed = Calc.Approach(speed, 0, 0.05f * Engine.TimeMult);

			// The perpendicular term, 0.4 times the sine, makes it weave side to side around its
			// heading.
			var add = (direction + Calc.Perpendicular(direction) * 0.4f * sine.Value) * speed * Engine.TimeMult;
			// Keeps the heading from before the bounces, so a reflection can be spotted and angle
			// resynced, and homing continues from the bounced direction.
			var normal = direction;

			X += add.X;
			if (CollideCheck(GameTags.Solid))
			{
				X -= add.X;
				direction.X *= -1;
			}
			Y += add.Y;
			if (CollideCheck(GameTags.Solid))
			{
				Y -= add.Y;
				direction.Y *= -1;
			}

			if (direction != normal)
				angle = Calc.Angle(direction);

			if (Collidable)
			{
				if (speed < 0.6f)
				{

					Collidable = false;
				}
			}
			else
			{
				// Fades 0.1 a frame, so from 1.2 the whirlwind is removed after 12 frames.
				alpha -= 0.1f * Engine.TimeMult;
				sprite.Color = Color.White * alpha;
				if (alpha <= 0)
				{
					RemoveSelf();
				}
			}
		}

		public override void DoWrapRender()
		{
			if (alpha > 1f)
			{
				sprite.DrawOutline(Color.Black * (alpha - 1f) * 5);
			}
			base.DoWrapRender();
		}

		public override void OnPlayerCollide(Player player)
		{
			player.Hurt(DeathCause.Enemy, Position, -1);
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			arrow.EnterFallMode(true, false, false);
			return true;
		}
	}
}
