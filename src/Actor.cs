/*
 * Base for level objects that move under their own power: players, enemies, arrows, corpses, hats
 * and debris. Movement is sub-pixel: fractions pile up in a remainder and the body steps one pixel
 * at a time, stopping at solids, and at jump-throughs only while moving down onto one it does not
 * already overlap. A collide callback then tells the mover what it hit. Moving solids and
 * jump-throughs carry riders and push pushable actors through MoveExactH/V, calling the OnSquish
 * hooks when an actor is crushed against something. Screen wrap of the position is LevelEntity's.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Actor : LevelEntity
	{
		public bool Pushable = true;
		public bool NaivePush;
		public bool IgnoreJumpThrus;
		// Set by a moving solid while it carries this actor (see FinishPushOnSquishRiding): a squish
		// then still moves the actor the whole distance instead of stopping at the obstacle.
		public bool FinishPushOnSquish;

		private Vector2 remainder;

		public Actor(Vector2 position)
			: base(position)
		{
			Tag(GameTags.Actor);
		}

		/// <summary>
		/// True when a solid this actor rides should drag it along even through a squish.
		/// </summary>
		public virtual bool FinishPushOnSquishRiding
		{
			get { return false; }
		}

		/// <summary>
		/// Makes the solids that only this actor collides with collidable; DisableSolids undoes it.
		/// </summary>
		public virtual void EnableSolids()
		{
		}

		public virtual void DisableSolids()
		{
		}

		#region Squish hooks

		public virtual void OnSquishUp(Platform platform)
		{
		}

		public virtual void OnSquishDown(Platform platform)
		{
		}

		public virtual void OnSquishLeft(Platform platform)
		{
		}

		public virtual void OnSquishRight(Platform platform)
		{
		}

		/// <summary>
		/// A rising jump-through pushed this rider into a solid. The rider stays put, so the platform
		/// rises through it and it drops off the platform.
		/// </summary>
		public void JumpThruRiseCollide(Platform platform)
		{
			remainder.Y = 0f;
		}

		/// <summary>
		/// A climbable carrying this actor was blocked: the actor stays put and so lets go of it.
		/// </summary>
		public void FallOffChain(Platform platform)
		{
			remainder.X = remainder.Y = 0f;
		}

		#endregion

		#region Ground checks

		public virtual bool IsRiding(Solid solid)
		{
			return CollideCheck(solid, Position + Vector2.UnitY);
		}

		public virtual bool IsRiding(JumpThru jumpThru)
		{
			return !IgnoreJumpThrus && CollideCheck(jumpThru, Position + Vector2.UnitY) && !CollideCheck(jumpThru);
		}

		public bool IsClimbing(Climbable climbable)
		{
			return CollideCheck(climbable);
		}

		public bool CheckBelow()
		{
			return GetBelow(0) != null;
		}

		/// <summary>
		/// Whether there would be ground below if the actor stood this far to the side.
		/// </summary>
		public bool CheckBelow(int xOffset)
		{
			return GetBelow(xOffset) != null;
		}

		/// <summary>
		/// The solid, or else the jump-through, this actor stands on; null in the air.
		/// </summary>
		public Platform GetBelow()
		{
			return GetBelow(0);
		}

		private Platform GetBelow(int xOffset)
		{
			Vector2 at = Position + new Vector2(xOffset, 1f);
			Platform solid = CollideFirst(GameTags.Solid, at) as Platform;
			if (solid != null)
				return solid;
			if (IgnoreJumpThrus)
				return null;
			return CollideFirstOutside(GameTags.JumpThru, at) as Platform;
		}

		/// <summary>
		/// True when the player comes down on this actor from above.
		/// </summary>
		public bool CheckBounced(Player player)
		{
			return player.Speed.Y >= 0f && player.Bottom <= Top + 4f;
		}

		/// <summary>
		/// True when something tagged collides at the given position but not at the current one.
		/// </summary>
		public bool CollideCheckOutside(GameTags tag, Vector2 at)
		{
			return CollideFirstOutside(tag, at) != null;
		}

		public Entity CollideFirstOutside(GameTags tag, Vector2 at)
		{
			foreach (Entity entity in Scene[tag])
				if (entity != this && CollideCheck(entity, at) && !CollideCheck(entity))
					return entity;
			return null;
		}

		#endregion

		#region Movement

		public void Move(Vector2 amount, Action<Platform> onCollideH = null, Action<Platform> onCollideV = null)
		{
			MoveH(amount.X, onCollideH);
			MoveV(amount.Y, onCollideV);
		}

		/// <summary>
		/// Moves by a fractional amount; whole pixels are stepped with collisions, the rest is kept.
		/// The ignored solid, if any, does not block this move.
		/// </summary>
		public void MoveH(float moveH, Action<Platform> onCollide = null, Solid ignore = null)
		{
			remainder.X += moveH;
			int move = (int)Math.Round(remainder.X);
			if (move != 0)
			{
				remainder.X -= move;
				StepH(move, onCollide, ignore);
			}
		}

		public void MoveV(float moveV, Action<Platform> onCollide = null, Solid ignore = null)
		{
			remainder.Y += moveV;
			int move = (int)Math.Round(remainder.Y);
			if (move != 0)
			{
				remainder.Y -= move;
				StepV(move, onCollide, ignore);
			}
		}

		public void MoveTowardsY(float targetY, float maxAmount, Action<Platform> onCollide = null)
		{
			float y = Y + remainder.Y;
			MoveV(Calc.Approach(y, targetY, maxAmount) - y, onCollide);
		}

		/// <summary>
		/// Moves toward the target along the shortest way around the wrapping field.
		/// </summary>
		public void MoveTowardsWrap(Vector2 target, float maxAmount)
		{
			Vector2 move = WrapMath.Shortest(Position + remainder, target);
			if (move.LengthSquared() > maxAmount * maxAmount)
				move = Vector2.Normalize(move) * maxAmount;
			Move(move);
		}

		public void MoveIgnoreSolids(Vector2 amount)
		{
			remainder += amount;
			int moveX = (int)Math.Round(remainder.X);
			int moveY = (int)Math.Round(remainder.Y);
			remainder.X -= moveX;
			remainder.Y -= moveY;
			X += moveX;
			Y += moveY;
		}

		/// <summary>
		/// Moves a whole number of pixels; solids and jump-throughs push and carry actors this way.
		/// </summary>
		public virtual void MoveExactH(int move, Action<Solid> onCollide = null)
		{
			StepH(move, SolidOnly(onCollide), null);
		}

		public virtual void MoveExactV(int move, Action<Solid> onCollide = null)
		{
			StepV(move, SolidOnly(onCollide), null);
		}

		private static Action<Platform> SolidOnly(Action<Solid> onCollide)
		{
			if (onCollide == null)
				return null;
			return (Platform platform) =>
			{
				if (platform is Solid)
					onCollide((Solid)platform);
			};
		}

		private void StepH(int move, Action<Platform> onCollide, Solid ignore)
		{
			int sign = Math.Sign(move);
			while (move != 0)
			{
				Solid hit = FirstSolid(new Vector2(X + sign, Y), ignore);
				if (hit != null)
				{
					remainder.X = 0f;
					if (onCollide != null)
						onCollide(hit);
					if (FinishPushOnSquish)
						X += move;
					return;
				}
				X += sign;
				move -= sign;
			}
		}

		private void StepV(int move, Action<Platform> onCollide, Solid ignore)
		{
			int sign = Math.Sign(move);
			while (move != 0)
			{
				Vector2 at = new Vector2(X, Y + sign);
				Platform hit = FirstSolid(at, ignore);
				if (hit == null && sign > 0 && !IgnoreJumpThrus)
					hit = CollideFirstOutside(GameTags.JumpThru, at) as Platform;
				if (hit != null)
				{
					remainder.Y = 0f;
					if (onCollide != null)
						onCollide(hit);
					if (FinishPushOnSquish)
						Y += move;
					return;
				}
				Y += sign;
				move -= sign;
			}
		}

		private Solid FirstSolid(Vector2 at, Solid ignore)
		{
			if (ignore == null)
				return CollideFirst(GameTags.Solid, at) as Solid;
			foreach (Entity entity in Scene[GameTags.Solid])
				if (entity != ignore && CollideCheck(entity, at))
					return entity as Solid;
			return null;
		}

		#endregion
	}
}
