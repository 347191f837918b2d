/*
 * Base for arena objects that wraps them around a 320 by 240 playfield, flashes their visibility
 * on a timer, draws their light and lets them act as arrow targets or hang from chains. Each
 * Update first pulls the position back inside the field, then advances the flash timer. Render and
 * DrawLight draw extra copies one field-width or field-height away, so an object crossing an edge
 * shows on both sides. Subclasses override the empty On… hooks to react to players, arrows,
 * explosions, shocks, lava and ghosts.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class LevelEntity : Entity
	{
		public Level Level { get; private set; }
		public bool LightVisible = true;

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

		private const int FLASH_INTERVAL = 3;
		private float flashInterval;
		private float flashCounter;
		private float delayCounter;
		private Action onFinish;

		public LevelEntity(Vector2 position)
			: base(position)
		{
			LightRadius = 40;
			LightAlpha = 1;
			LightColor = Color.Black;
		}

		public LevelEntity()
			: this(Vector2.Zero)
		{
		}

		public override void Added()
		{
			base.Added();

			// Level stays null when the scene is not a Level, so members that read Level need the
			// entity to be in a Level.
			if (this.Scene is Level)
				this.Level = this.Scene as Level;
		}
		
		public override void Removed()
		{
			base.Removed();
			this.Level = null;
		}

		public override void Update()
		{
			base.Update();

			if (ScreenWrap)
				EnforceScreenWrap();

			UpdateFlash();
		}

		public override void Render()
		{
			DoWrapRender();

			// Besides the real draw, one horizontal, one vertical and one diagonal copy are drawn,
			// each shifted toward the far side of the field's centre. For example, X = 300 draws a
			// copy at X = -20, which shows at the left edge.
			if (ScreenWrap)
			{
				// Position is shifted for each copy and put back afterwards, so DoWrapRender
				// overrides see the shifted position.
				int xDir, yDir;

				if (X > 160f)
				{
					X -= 320f;
					DoWrapRender();
					X += 320f;
					xDir = -1;
				}
				else
				{
					X += 320f;
					DoWrapRender();
					X -= 320f;
					xDir = 1;
				}

				if (Y > 120f)
				{
					Y -= 240;
					DoWrapRender();
					Y += 240;
					yDir = -1;
				}
				else
				{
					Y += 240;
					DoWrapRender();
					Y -= 240;
					yDir = 1;
				}

				Vector2 pos = this.Position;
				this.Position += new Vector2(320 * xDir, 240 * yDir);
				DoWrapRender();
				this.Position = pos;
			}
		}

		public virtual void DoWrapRender()
		{
			base.Render();
		}

		public Chain Chain { get; private set; }
		public virtual void ChainUpdate(Vector2 pos, float angle)
		{
			
		}
		/// <summary>
		/// Takes the first chain that would overlap this entity if it were moved 10 units up, and
		/// links both sides.
		/// </summary>
		protected void CheckForChain()
		{
			foreach (Chain chain in this.Level[GameTags.Chain])
			{
				if (CollideCheck(chain, this.Position - Vector2.UnitY * 10))
				{
					this.Chain = chain;
					chain.Holding = this;
					break;
				}
			}
		}
		/// <summary>
		/// Chain must be set, such as by CheckForChain, before this is called.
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

		public virtual void OnShock(ShockCircle shock)
		{
		}

		public virtual void OnLavaCollide(Lava lava)
		{

		}

		public virtual void OnPlayerGhostCollide(PlayerGhost ghost)
		{
		}

		public void EnableTarget(bool seek = false, int priority = 0, Allegiance allegiance = Allegiance.Neutral)
		{
			this.Seek = seek;
			this.SeekPriority = priority;
			this.Allegiance = allegiance;
			this.Tag(GameTags.Target);
		}

		public void DisableTarget()
		{
			this.Untag(GameTags.Target);
		}

		public bool ArrowCheck(Arrow arrow)
		{
			if (TargetCollider != null)
			{
				// The collider is swapped only for this one check and then restored, so ordinary
				// collisions keep using the main collider.
				Collider orig = this.Collider;
				this.Collider = this.TargetCollider;
				bool result = CollideCheck(arrow);
				this.Collider = orig;

				return result;
			}

			return CollideCheck(arrow);
		}

		public virtual bool OnArrowHit(Arrow arrow)
		{
			return false;
		}

		public bool Flashing { get; private set; }
		public void Flash()
		{
			if (!Flashing)
			{
				Flashing = true;
				flashInterval = FLASH_INTERVAL;
				OnFlashBegin();
			}
			// A repeat call restarts the counters but keeps the current blink phase. Zero frames
			// means the flash never ends by itself and runs until StopFlashing.
			delayCounter = flashCounter = 0f;
		}

		public void Flash(int frames, Action onFinish = null)
		{
			Flash();
			flashCounter = frames;
			this.onFinish = onFinish;
		}

		public void Flash(int delay, int frames, Action onFinish = null)
		{
			Flash(frames, onFinish);
			// This is set after the inner call, which clears delayCounter, so the order matters
			// here.
			delayCounter = delay;
		}

		/// <summary>
		/// Unlike a timed finish, this does not run the onFinish callback.
		/// </summary>
		public void StopFlashing()
		{
			Flashing = false;
			OnFlashFinish();
		}

		private void UpdateFlash()
		{
			if (Flashing)
			{
				// OnFlashBegin has already hidden the entity, so it stays hidden for the whole
				// delay. Example: Flash(10) at TimeMult 1 toggles visibility every 3 updates and
				// ends after 10.
				if (delayCounter > 0f)
					delayCounter -= Engine.TimeMult;
				else
				{
					flashInterval -= Engine.TimeMult;
					if (flashInterval <= 0f)
					{
						flashInterval = FLASH_INTERVAL;
						OnFlash();
					}

					if (flashCounter > 0f)
					{
						flashCounter -= Engine.TimeMult;
						if (flashCounter <= 0f)
						{
							Flashing = false;
							OnFlashFinish();
							if (onFinish != null)
								onFinish();
						}
					}
				}
			}
		}

		protected virtual void OnFlashBegin()
		{
			Visible = false;
		}

		protected virtual void OnFlash()
		{
			Visible = !Visible;
		}

		protected virtual void OnFlashFinish()
		{
			Visible = true;
		}

		public virtual void DrawLight(LightingLayer layer)
		{
			layer.DrawLight(this.Position, LightRadius, layer.Sine, LightColor * LightAlpha);
			// Only one horizontal copy and one vertical copy of the light are drawn, with no
			// diagonal copy.
			if (ScreenWrap)
			{
				if (X < 160)
					layer.DrawLight(this.Position + WrapMath.AddWidth, LightRadius, layer.Sine, LightColor * LightAlpha);
				else
					layer.DrawLight(this.Position - WrapMath.AddWidth, LightRadius, layer.Sine, LightColor * LightAlpha);

				if (Y < 120)
					layer.DrawLight(this.Position + WrapMath.AddHeight, LightRadius, layer.Sine, LightColor * LightAlpha);
				else
					layer.DrawLight(this.Position - WrapMath.AddHeight, LightRadius, layer.Sine, LightColor * LightAlpha);
			}
		}

		public virtual void OnArrowSeeking(Arrow arrow)
		{

		}

		/// <summary>
		/// Each axis is moved by at most one field size per update, and OnWrap can fire twice in
		/// one update when both axes wrap. Example: X = 325 becomes 5.
		/// </summary>
		private void EnforceScreenWrap()
		{
			if (X >= 320f)
			{
				X -= 320f;
				if (OnWrap != null)
					OnWrap();
			}
			else if (X < 0f)
			{
				X += 320f;
				if (OnWrap != null)
					OnWrap();
			}

			if (Y >= 240f)
			{
				Y -= 240f;
				if (OnWrap != null)
					OnWrap();
			}
			else if (Y < 0)
			{
				Y += 240f;
				if (OnWrap != null)
					OnWrap();
			}
		}
	}
}
