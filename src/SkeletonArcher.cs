/*
 * Skeleton enemy that wanders, chases players and shoots arrows at them. A scheduler reruns
 * UpdateMovement at random intervals; it picks a target by sightline, sets a horizontal target
 * speed and may start a PrepShine whose completion fires an arrow. Update eases toward that speed,
 * applies gravity and jumps while chasing, and runs a knockback state after a hit that does not
 * kill. Two stomps or arrow hits kill it, and it then spawns a skull and a hat.
 */
using System;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class SkeletonArcher : Enemy
	{
		// Static
		private static readonly float[] JUMP = new float[]
		{
			-3.4f,
			-3.4f,
			-2.6f
		};

		// Constants
		private const float IDLE_MOVE_SPEED = 0.4f;
		private const float CHASE_MOVE_SPEED = 0.6f;
		private const float ACCEL = 0.1f; // units/frame @ 60 FPS
		private const float MAX_FALL = 216 / 60f;
		private const float GRAVITY = 0.15f;

		private const int LOOK_TIME = 20;
		private const int LOOK_TIME_ADD = 10;

		/// <summary>
		/// These are squared distances: a player is acquired within 120 units but kept until 140,
		/// so a target near the edge is not dropped and picked up again on every check.
		/// </summary>
		private const int CHASE_DIST_SQ = 120 * 120;
		private const int CHASE_TIME = 60;
		private const int CHASE_TIME_ADD = 40;
		private const int LOSE_DIST_SQ = 140 * 140;

		private const int JUMP_REST = 2;
		private const int JUMP_REST_ADD = 28;
		private const float KNOCKBACK_DRAG = 0.2f;
		private const float KNOCKBACK_BOUNCED_SPEED = 2;
		private const int KNOCKBACK_MIN_TIME = 15;

		private const int ARROWS = 2;
		private const int SHOOT_DELAY = 15;

		// Enums
		private enum SkeletonStates
		{
			Normal,
			Knockback
		}

		// Members
		private SkeletonArcher.SkeletonStates state;
		private Sprite<int> sprite;
		private PrepShine prepShine;
		private Scheduler scheduler;
		private Player target;
		private float idleTargetX;
		private float targetXSpeed;
		private int jumpCounter;
		private int knockbackCounter;
		private int health;
		private int arrows;

		public SkeletonArcher(Vector2 position)
			: base(position)
		{
			health = 2;
			arrows = ARROWS;

			Collider = new WrapHitbox(10, 16, -5, -8);
			idleTargetX = X;

			Add(sprite = new Sprite<int>(Game.Atlas["skeletonArcher"], 15, 20, 0));
			sprite.Add(0, 8 / 60f, 0, 1);
			sprite.Play(0);
			// The bottom-centre origin sits at the hitbox bottom, lining the feet up with the
			// collider so that scale changes squash from the ground.
			sprite.Origin = new Vector2(sprite.Width / 2, sprite.Height);
			sprite.Y = Collider.Bottom;

			Add(prepShine = new PrepShine(Vector2.Zero));

			Add(scheduler = new Scheduler());
			scheduler.ScheduleAction(UpdateMovement, Calc.Range(Calc.Random, LOOK_TIME, LOOK_TIME_ADD));
		}

		public SkeletonArcher(XmlElement xml)
			: this(Calc.Position(xml) + new Vector2(0, 2))
		{
		}

		public override void Update()
		{
			base.Update();
			// Squash and stretch recover by 0.02 a frame; for example, a 0.8 landing squash
			// returns to 1 in 10 frames.
			sprite.Scale.X = Calc.Approach(sprite.Scale.X, 1, 0.02f);
			sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1, 0.02f);

			switch (state)
			{
				//Normal Movement
				case SkeletonStates.Normal:

					Speed.X = Calc.Approach(Speed.X, targetXSpeed, ACCEL);

					// Grounded means a solid lies one pixel below. Jumps happen only on the ground
					// with a target, once jumpCounter has counted down to zero.
					bool grounded = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);
					if (grounded)
					{
						if (target != null)
						{
							if (jumpCounter == 0)
								Jump();
							else
								jumpCounter--;
						}
					}
					else
					{
						// Gravity adds 0.15 per frame, up to 3.6 (216/60) per frame.
						Speed.Y = Calc.Approach(Speed.Y, MAX_FALL, GRAVITY);
					}
					break;

				//Knocked Back
				case SkeletonStates.Knockback:

					Speed.X = Calc.Approach(Speed.X, 0, KNOCKBACK_DRAG);
					if (knockbackCounter > 0)
						knockbackCounter--;

					// Knockback ends only when drag has stopped horizontal motion and at least 15
					// frames have passed. UpdateMovement then runs at once, which also schedules
					// its next call, because OnHit removed that call.
					if (Speed.X == 0 && knockbackCounter == 0)
					{
						state = SkeletonStates.Normal;
						UpdateMovement();
					}
					break;
			}

			Move(Speed, CollideH, CollideV);
		}

		private void CollideH(Solid solid)
		{
			Speed.X = 0;
		}

		private void CollideV(Solid solid)
		{
			if (Speed.Y > 0)
				sprite.Scale = new Vector2(1.2f, 0.8f);
			Speed.Y = 0;
		}

		public override void OnPlayerCollide(Player player)
		{
			if (CheckBounced(player))
			{
				player.Bounce(Top, false);

				health--;
				if (health <= 0)
				{
					Die();
				}
				else
				{
					OnHit();
					sprite.Scale = new Vector2(1.4f, 0.6f);
					Speed.Y = MAX_FALL;
					// The skeleton is knocked at speed 2 toward the stomping player's side, or to
					// the left when their X values are equal, and pushed downward at full fall
					// speed.
					Speed.X = Math.Sign(player.X - X);
					if (Speed.X == 0)
						Speed.X = -1;
					Speed.X *= KNOCKBACK_BOUNCED_SPEED;
				}
			}
			else
			{
				base.OnPlayerCollide(player);
			}
		}

		public override void OnArrowHit(Arrow arrow)
		{
			health--;
			if (health <= 0)
			{
				Die();
			}
			else
			{
				OnHit();
				sprite.Scale = new Vector2(1.4f, 0.6f);
				Speed = arrow.Speed;
				arrow.BuryFollow(this, 5, true, true);
			}
		}

		private void OnHit()
		{
			state = SkeletonStates.Knockback;
			Flash(40);
			scheduler.UnscheduleAction(UpdateMovement);
			knockbackCounter = KNOCKBACK_MIN_TIME;
		}

		protected override void Die()
		{
			Vector2 skullSpeed = Speed;
			skullSpeed.X += Calc.Range(Calc.Random, -1f, 2f);
			skullSpeed.Y += Calc.Range(Calc.Random, -1f, -1f);
			Scene.Add(new SkeletonHead(Position + new Vector2(0, -5), skullSpeed));
			Scene.Add(new DefaultHat(Position + new Vector2(0, -16), -1));
			base.Die();
		}

		private void UpdateMovement()
		{
			Player lastTarget = target;

			// Player out of sight
			if (target != null)
			{
				target = CheckPlayerTargetSightline(target, LOSE_DIST_SQ);
			}

			// Find player
			if (target == null)
			{
				target = FindClosestPlayerSightline(CHASE_DIST_SQ, lastTarget);
			}

			// Idle
			if (target == null)
			{
				// A target was just lost, so the current spot becomes the new point to wander
				// around.
				if (lastTarget != null)
					idleTargetX = X;

				// At the anchor, pick a random direction; otherwise head back toward the anchor,
				// using the wrap-aware sign.
				if (X == idleTargetX)
					targetXSpeed = IDLE_MOVE_SPEED * Calc.Choose(Calc.Random, -1, 1);
				else
					targetXSpeed = IDLE_MOVE_SPEED * WrapMath.SignX(X, idleTargetX);

				scheduler.ScheduleAction(UpdateMovement, Calc.Range(Calc.Random, LOOK_TIME, LOOK_TIME_ADD));
			}

			// Chase
			else
			{
				targetXSpeed = CHASE_MOVE_SPEED * Math.Sign(WrapMath.DifferenceX(X, target.X));
				scheduler.ScheduleAction(UpdateMovement, Calc.Range(Calc.Random, CHASE_TIME, CHASE_TIME_ADD));

				// The chance to shoot is 0.2 per arrow left: 0.4 with both arrows, 0.2 with one
				// and none when empty. The shine lasts 15 frames before Shoot runs.
				if (arrows > 0 && Calc.Chance(Calc.Random, KNOCKBACK_DRAG * arrows))
					prepShine.Show(SHOOT_DELAY, Shoot);
			}
		}

		private void Shoot()
		{
			arrows--;
			// Aims at the target along the wrap-aware angle, at 4 units per frame.
			Scene.Add(new Arrow(this, Position, WrapMath.WrapAngle(Position, target.Position), 240/60f));
		}

		private void Jump()
		{
			sprite.Scale = new Vector2(0.7f, 1.3f);
			Speed.Y = Calc.Choose(Calc.Random, JUMP);
			jumpCounter = Calc.Range(Calc.Random, JUMP_REST, JUMP_REST_ADD);
		}

		private void FinishKnockback()
		{
			state = SkeletonStates.Normal;
		}
		
	}
}
