/*
 * Base for arena objects that keeps a reference to its Level, wraps its position across a 320 by
 * 240 area, and draws itself and its light again on the far side so that objects crossing an edge
 * show on both sides. Each Update wraps the position first and then advances the blink timer. The
 * Flash overloads share one set of counters that UpdateFlash counts down, calling the OnFlash
 * hooks. Arrows find objects that EnableTarget has tagged and test them with ArrowCheck.
 * CheckForChain and DettachFromChain keep a two-way link with a Chain.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class LevelEntity : Entity
	{
		private const int FLASH_INTERVAL = 3;

		public LevelEntity(Vector2 position)
			:
			base(position, 0)
		{
			// The light defaults to radius 40 at full alpha, and DrawLight multiplies the colour
			// by that alpha.
			this.LightRadius = 40f;
			this.LightAlpha = 1f;
			this.LightColor = Color.Black;
		}

		public LevelEntity()
			:
			this(Vector2.Zero)
		{
		}

		public override void Added()
		{
			base.Added();
			// Level stays null outside a Level scene, so CheckForChain needs the object to have
			// been added to a Level.
			if (this.Scene is Level)
			{
				this.Level = (this.Scene as Level);
			}
		}

		public override void Removed()
		{
			base.Removed();
			this.Level = null;
		}

		public override void Update()
		{
			base.Update();
			if (this.ScreenWrap)
			{
				this.EnforceScreenWrap();
			}
			this.UpdateFlash();
		}

		public override void Render()
		{
			// The normal draw comes first, then one copy shifted by a full width and one by a full
			// height toward the opposite side, restoring the position after each; at X 300 the
			// copy draws at -20.
			this.DoWrapRender();
			if (this.ScreenWrap)
			{
				if (this.X > 160f)
				{
					this.X -= 320f;
					this.DoWrapRender();
					this.X += 320f;
				}
				else
				{
					this.X += 320f;
					this.DoWrapRender();
					this.X -= 320f;
				}
				if (this.Y > 120f)
				{
					this.Y -= 240f;
					this.DoWrapRender();
					this.Y += 240f;
					return;
				}
				this.Y += 240f;
				this.DoWrapRender();
				this.Y -= 240f;
			}
		}

		public virtual void DoWrapRender()
		{
			base.Render();
		}

		public Level Level { get; private set; }

		public Chain Chain { get; private set; }

		public virtual void ChainUpdate(Vector2 pos, float angle)
		{
		}

		/// <summary>
		/// Tests chains 10 pixels above Position; the first chain that collides is linked both ways
		/// and the search stops.
		/// </summary>
		protected void CheckForChain()
		{
			foreach (Entity entity in this.Level[GameTags.Chain])
			{
				Chain chain = (Chain)entity;
				if (CollideCheck(chain, this.Position - Vector2.UnitY * 10f))
				{
					this.Chain = chain;
					chain.Holding = this;
					break;
				}
			}
		}

		/// <summary>
		/// Assumes a chain is attached; clears both sides of the link.
		/// </summary>
		public void DettachFromChain()
		{
			this.Chain.Holding = null;
			this.Chain = null;
		}

		public virtual void OnPlayerCollide(Player player)
		{
		}

		public virtual void OnExplode(Explosion explosion, Vector2 normal)
		{
		}

		public virtual void OnExplodePush(Explosion explosion, Vector2 normal)
		{
		}

		public virtual void OnSqueakyBounce(Arrow arrow, Vector2 normal)
		{
		}

		public virtual void OnLavaCollide(Lava lava)
		{
		}

		public virtual void OnPlayerGhostCollide(PlayerGhost ghost)
		{
		}

		/// <summary>
		/// The Target tag is what marks the object as a target; Seek, SeekPriority and Allegiance
		/// are stored alongside it.
		/// </summary>
		public void EnableTarget(bool seek = false, int priority = 0, Allegiance seekAllegiance = Allegiance.Neutral)
		{
			this.Seek = seek;
			this.SeekPriority = priority;
			this.Allegiance = seekAllegiance;
			this.Tag(GameTags.Target);
		}

		public void DisableTarget()
		{
			this.Untag(GameTags.Target);
		}

		public bool ArrowCheck(Arrow arrow)
		{
			// Swaps TargetCollider in for the test only and restores the normal collider before
			// returning.
			if (this.TargetCollider != null)
			{
				Collider collider = this.Collider;
				this.Collider = this.TargetCollider;
				bool result = CollideCheck(arrow);
				this.Collider = collider;
				return result;
			}
			return CollideCheck(arrow);
		}

		public virtual bool OnArrowHit(Arrow arrow)
		{
			return false;
		}

		public virtual void OnArrowSeeking(Arrow arrow)
		{
		}

		public Allegiance Allegiance;

		public Vector2[] ExplosionCheckOffsets;

		public bool Seek;

		public int SeekPriority;

		public Vector2 SeekOffset;

		public Collider TargetCollider;

		public float LightRadius;

		public float LightAlpha;

		public Color LightColor;

		public bool ScreenWrap;

		public Action OnWrap;

		public bool LightVisible = true;

		public virtual void DrawLight(LightingLayer layer)
		{
			layer.DrawLight(this.Position, this.LightRadius, layer.Sine, this.LightColor * this.LightAlpha);
			if (!this.ScreenWrap)
			{
				return;
			}
			// Mirrors the light the same way as Render, using WrapMath offsets.
			if (this.X < 160f)
			{
				layer.DrawLight(this.Position + WrapMath.AddWidth, this.LightRadius, layer.Sine, this.LightColor * this.LightAlpha);
			}
			else
			{
				layer.DrawLight(this.Position - WrapMath.AddWidth, this.LightRadius, layer.Sine, this.LightColor * this.LightAlpha);
			}
			if (this.Y < 120f)
			{
				layer.DrawLight(this.Position + WrapMath.AddHeight, this.LightRadius, layer.Sine, this.LightColor * this.LightAlpha);
				return;
			}
			layer.DrawLight(this.Position - WrapMath.AddHeight, this.LightRadius, layer.Sine, this.LightColor * this.LightAlpha);
		}

		private void EnforceScreenWrap()
		{
			// X 322 becomes 2 and X -3 becomes 317; one shift per axis, and OnWrap can fire once
			// per axis in the same frame.
			if (this.X >= 320f)
			{
				this.X -= 320f;
				if (this.OnWrap != null)
				{
					this.OnWrap();
				}
			}
			else if (this.X < 0f)
			{
				this.X += 320f;
				if (this.OnWrap != null)
				{
					this.OnWrap();
				}
			}
			if (this.Y >= 240f)
			{
				this.Y -= 240f;
				if (this.OnWrap != null)
				{
					this.OnWrap();
					return;
				}
			}
			else if (this.Y < 0f)
			{
				this.Y += 240f;
				if (this.OnWrap != null)
				{
					this.OnWrap();
				}
			}
		}

		public bool Flashing { get; private set; }

		/// <summary>
		/// Starting is idempotent: a running flash keeps its phase, but the delay and frame
		/// counters reset, and a zero frame count flashes until StopFlashing.
		/// </summary>
		public void Flash()
		{
			if (!this.Flashing)
			{
				this.Flashing = true;
				this.flashInterval = 3f;
				this.OnFlashBegin();
			}
			this.delayCounter = (this.flashCounter = 0f);
		}

		public void Flash(int frames, Action onFinish = null)
		{
			this.Flash();
			this.flashCounter = (float)frames;
			this.onFinish = onFinish;
		}

		public void Flash(int delay, int frames, Action onFinish = null)
		{
			this.Flash(frames, onFinish);
			// Set after the inner call, because Flash() zeroes delayCounter.
			this.delayCounter = (float)delay;
		}

		/// <summary>
		/// Does not call the onFinish callback, only the hook.
		/// </summary>
		public void StopFlashing()
		{
			this.Flashing = false;
			this.OnFlashFinish();
		}

		private void UpdateFlash()
		{
			if (!this.Flashing)
			{
				return;
			}
			// Delay runs out before any blinking; then visibility toggles every 3 time units, so
			// Flash(30) at TimeMult 1 toggles about ten times before finishing.
			if (this.delayCounter > 0f)
			{
				this.delayCounter -= Engine.TimeMult;
				return;
			}
			this.flashInterval -= Engine.TimeMult;
			if (this.flashInterval <= 0f)
			{
				this.flashInterval = 3f;
				this.OnFlash();
			}
			if (this.flashCounter > 0f)
			{
				this.flashCounter -= Engine.TimeMult;
				if (this.flashCounter <= 0f)
				{
					// Flashing is cleared before the callbacks so they may start a new flash.
					this.Flashing = false;
					this.OnFlashFinish();
					if (this.onFinish != null)
					{
						this.onFinish();
					}
				}
			}
		}

		protected virtual void OnFlashBegin()
		{
			this.Visible = false;
		}

		protected virtual void OnFlash()
		{
			this.Visible = !this.Visible;
		}

		protected virtual void OnFlashFinish()
		{
			this.Visible = true;
		}

		private float flashInterval;

		private float flashCounter;

		private float delayCounter;

		private Action onFinish;
	}
}
