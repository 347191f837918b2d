/*
 * Thin 5-pixel-tall one-way platform that moves in sub-pixel amounts and carries the actors riding
 * it. Move accumulates fractions, steps whole pixels horizontally then vertically, and shifts
 * riders along while the platform itself is non-collidable; the static Pusher exposes the moving
 * platform during that call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class JumpThru : Platform
	{
		/// <summary>
		/// Scratch set shared by every Move call, refilled on each whole-pixel step.
		/// </summary>
		private static HashSet<Actor> riding = new HashSet<Actor>();

		public static JumpThru Pusher;

		private Vector2 counter;

		public JumpThru(Vector2 position, int width, bool wrap = false) : base(position)
		{
			Tag(GameTags.JumpThru);
			Depth = -150;
			if (wrap)
			{
				ScreenWrap = true;
				Collider = new WrapHitbox(width, 5f, 0f, 0f);
				return;
			}
			Collider = new Hitbox(width, 5f, 0f, 0f);
		}

		public bool IsPlayerOrCorpseRiding()
		{
			foreach (Player player in base.Scene[GameTags.Player])
			{
				if (player.IsRiding(this))
				{
					return true;
				}
			}
			foreach (PlayerCorpse corpse in base.Scene[GameTags.Corpse])
			{
				if (corpse.IsRiding(this))
				{
					return true;
				}
			}
			return false;
		}

		public void MoveTo(Vector2 target)
		{
			// Measuring from position plus the pending fraction keeps the leftover remainder from
			// being applied twice.
			this.Move(target - (this.Position + this.counter));
		}

		public void Move(Vector2 move)
		{
			JumpThru.Pusher = this;
			this.counter += move;
			// Example: counter.X 0.4 plus a move of 0.3 gives 0.7, which rounds to 1; X advances 1
			// and counter.X becomes -0.3.
			int moveX = (int)Math.Round((double)this.counter.X);
			int moveY = (int)Math.Round((double)this.counter.Y);
			if (moveX != 0 || moveY != 0)
			{
				// Riders are collected before moving, since afterwards they would no longer count
				// as riding.
				JumpThru.riding.Clear();
				foreach (Entity entity in base.Scene[GameTags.Actor])
				{
					Actor actor = (Actor)entity;
					if (actor.IsRiding(this))
					{
						JumpThru.riding.Add(actor);
					}
				}
				// Riders then aren't blocked by this platform, while enabling solids for each
				// rider still lets walls stop it.
				this.Collidable = false;
				if (moveX != 0)
				{
					this.counter.X = this.counter.X - (float)moveX;
					this.X += (float)moveX;
					foreach (Actor rider in JumpThru.riding)
					{
						rider.EnableSolids();
						rider.MoveExactH(moveX, null);
						rider.DisableSolids();
					}
				}
				if (moveY != 0)
				{
					this.counter.Y = this.counter.Y - (float)moveY;
					this.Y += (float)moveY;
					if (moveY < 0)
					{
						foreach (Actor rider in JumpThru.riding)
						{
							rider.EnableSolids();
							// Rising riders get JumpThruRiseCollide as the callback for anything
							// they hit while pushed upward.
							rider.MoveExactV(moveY, new Action<Platform>(rider.JumpThruRiseCollide));
							rider.DisableSolids();
						}
					}
					else
					{
						foreach (Actor rider in JumpThru.riding)
						{
							rider.EnableSolids();
							rider.MoveExactV(moveY, null);
							rider.DisableSolids();
						}
					}
				}
				this.Collidable = true;
			}
			JumpThru.Pusher = null;
		}

		public virtual void OnPlayerPop(float x)
		{
		}

		public virtual void OnArrowPop(float x)
		{
		}
	}
}
