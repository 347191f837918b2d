/*
 * An invisible, pooled hitbox attached to an enemy that hurts any player it touches for a set
 * number of ticks and can deflect arrows. Spawn takes an instance from the cache, initialises it
 * and adds it to the level; each Update re-centres it on the enemy, and it removes itself when the
 * enemy dies or the timer runs out, after which Removed stores it back in the cache.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class EnemyAttack : LevelEntity
	{
		Enemy enemy;
		Vector2 offset;
		WrapHitbox hitbox;
		Counter timer;
		Action onHit;
		/// <summary>
		/// Only the Spawn overload that takes a deflection direction sets this to true.
		/// </summary>
		bool deflectsArrows;
		Vector2? deflectionDirection;

		public static EnemyAttack Spawn(Level level, Enemy enemy, Vector2 offset, int width, int height, int time, Action onHit = null)
		{
			var attack = Cache.Create<EnemyAttack>();
			attack.Init(enemy, offset, width, height, time, false, null, onHit);
			level.Add(attack);
			return attack;
		}

		public static EnemyAttack Spawn(Level level, Enemy enemy, Vector2 offset, int width, int height, int time, Action onHit, Vector2? deflectionDirection)
		{
			var attack = Cache.Create<EnemyAttack>();
			attack.Init(enemy, offset, width, height, time, true, deflectionDirection, onHit);
			level.Add(attack);
			return attack;
		}

		public EnemyAttack()
		{
			Collider = hitbox = new WrapHitbox(1, 1, 0, 0);
			Visible = false;
			Tag(GameTags.PlayerCollider);
			EnableTarget(false);
			timer = new Counter();
		}

		public void Init(Enemy enemy, Vector2 offset, int width, int height, int time, bool deflectsArrows, Vector2? deflectionDirection, Action onHit)
		{
			this.enemy = enemy;
			this.offset = offset;
			this.onHit = onHit;
			this.deflectsArrows = deflectsArrows;
			this.deflectionDirection = deflectionDirection;
			Position = enemy.Position + AdjustedOffset;
			hitbox.Width = width;
			hitbox.Height = height;
			timer.Set(time);
		}

		Vector2 AdjustedOffset
		{
			// The X offset is mirrored by the enemy's facing, then the box is shifted by half its
			// size so the offset names its centre; e.g. offset (10, 0) on a 20 by 8 box facing -1
			// gives (-10 - 10, -4) = (-20, -4).
			get { return new Vector2(offset.X * (int)enemy.Facing, offset.Y) + new Vector2(-hitbox.Width / 2f, -hitbox.Height / 2f); }
		}

		public override void Removed()
		{
			base.Removed();
			Cache.Store(this);
		}

		public override void Update()
		{
			// The box follows the enemy before the checks, so it stays in place on its last tick
			// too.
			Position = enemy.Position + AdjustedOffset;
			if (!enemy.Alive)
				RemoveSelf();
			else
			{
				timer.Update();
				// Once the counter reads false the attack ends.
				if (!timer)
					RemoveSelf();
			}
		}

		public override void OnPlayerCollide(Player player)
		{
			player.Hurt(DeathCause.Enemy, enemy.Position, -1);
			if (onHit != null)
				onHit();
		}

		public override bool OnArrowHit(Arrow arrow)
		{
			// Only dangerous arrows are turned aside; they drop into fall mode and, if a direction
			// was given, leave at twice its length, and returning true reports the hit as handled.
			if (deflectsArrows && arrow.Dangerous)
			{
				arrow.EnterFallMode(true, false, true);
				if (deflectionDirection != null)
					arrow.Speed = deflectionDirection.Value * 2;
				return true;
			}
			return false;
		}
	}
}
