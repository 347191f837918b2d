/*
 * Provides a pooled, temporary light that copies another entity's light color and radius and holds
 * full alpha for a 40-tick delay. It then fades out and removes itself, handing the instance back
 * to Cache for reuse, so Init must run after each fetch.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall 
{
	/* A light object that temporarily draws at its position and destroys itself automatically.*/

	public class LightFade : LevelEntity
	{
		private LevelEntity follow;
		/// <summary>
		/// Counted down in Engine.TimeMult units; Init resets it because pooled instances arrive
		/// with whatever value they had when they were last removed.
		/// </summary>
		private float startDelay = 40f;

		public LightFade() : base(Vector2.Zero)
		{
			Tag(GameTags.LightSource);
			ScreenWrap = true;
			Visible = false;
		}

		public override void Removed()
		{
			base.Removed();
			// Returns the instance to the pool after removal; a later fetch relies on Init to
			// overwrite follow, position, light values and delay.
			Cache.Store<LightFade>(this);
		}

		public LightFade Init(LevelEntity setFrom, LevelEntity follow = null)
		{
			this.follow = follow;
			if (follow != null)
			{
				this.Position = follow.Position;
			}
			else
			{
				Position = setFrom.Position;
			}
			LightColor = setFrom.LightColor;
			LightRadius = setFrom.LightRadius;
			LightAlpha = 1f;
			startDelay = 40f;
			return this;
		}

		/// <summary>
		/// Calls the two-argument Init first and then overrides only the radius, so the copied
		/// color and the reset alpha and delay still apply.
		/// </summary>
		public LightFade Init(LevelEntity setFrom, LevelEntity follow, int lightRadius)
		{
			Init(setFrom, follow);
			LightRadius = lightRadius;
			return this;
		}

		public override void Update()
		{
			if (startDelay > 0f)
			{
				startDelay -= Engine.TimeMult;
				return;
			}
			// Starting from 1 at TimeMult 1, alpha reaches 0 after 50 ticks, so with the 40-tick
			// delay the light lasts about 90 ticks.
			LightAlpha -= 0.02f * Engine.TimeMult;
			if (LightAlpha <= 0f)
			{
				RemoveSelf();
			}
		}

		public override void DrawLight(LightingLayer layer)
		{
			if (follow != null)
			{
				// Position is refreshed at draw time rather than in Update, so the light keeps
				// tracking the followed entity during the delay too.
				Position = follow.Position;
			}
			base.DrawLight(layer);
		}
	}

}
