/*
 * Provides a pooled light source that copies colour and radius from another entity. It stays at
 * full strength for a delay, then fades out and removes itself. When removed, it goes back into
 * Monocle.Cache, so Init must reset every changing field before reuse. If it is given an entity to
 * follow, it moves to that entity each time it draws its light.
 */
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class LightFade : LevelEntity
    {
        private LevelEntity follow;
        private float startDelay = 40f;

        public LightFade()
            : base(Vector2.Zero)
        {
            this.Tag(Monocle.GameTags.LightSource);
            this.ScreenWrap = true;
            this.Visible = false;
        }

        public override void Removed()
        {
            base.Removed();
            Monocle.Cache.Store(this);
        }

        public LightFade Init(LevelEntity setFrom, LevelEntity follow = null)
        {
            this.follow = follow;
            if (follow == null)
            {
                this.Position = setFrom.Position;
            }
            else
            {
                this.Position = follow.Position;
            }
            this.LightColor = setFrom.LightColor;
            this.LightRadius = setFrom.LightRadius;
            this.LightAlpha = 1f;
            // Reset here because a cached instance keeps the values from its last fade.
            this.startDelay = 40f;
            return this;
        }

        public LightFade Init(LevelEntity setFrom, LevelEntity follow, int lightRadius)
        {
            this.Init(setFrom, follow);
            // Runs after the shared Init so the given radius replaces the copied one.
            this.LightRadius = lightRadius;
            return this;
        }

        public override void Update()
        {
            if (this.startDelay > 0f)
            {
                this.startDelay -= Monocle.Engine.TimeMult;
            }
            else
            {
                // Starting from alpha 1, fading at 0.02 per unit of TimeMult reaches zero after 50
                // units, and the light then removes itself.
                this.LightAlpha -= 0.02f * Monocle.Engine.TimeMult;
                if (this.LightAlpha <= 0f)
                {
                    this.RemoveSelf();
                }
            }
        }

        public override void DrawLight(LightingLayer layer)
        {
            // The position is synced while drawing, so the light stays on its target even though
            // Update never moves it.
            if (this.follow != null)
                this.Position = this.follow.Position;
            base.DrawLight(layer);
        }
    }
}
