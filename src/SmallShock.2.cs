/*
 * A small reusable spark effect. Init places it, restarts its animation and randomizes its
 * rotation and rate, Update fades it out, and the end of the animation removes it. On removal it
 * returns to the cache.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class SmallShock : Entity
    {
        private Sprite<int> sprite;
        private float alpha;

        public SmallShock()
            : base(0)
        {
            sprite = TFGame.SpriteData.GetSpriteInt("SmallShock");
            sprite.OnAnimationComplete = new Action<Sprite<int>>(AnimationComplete);
            Add((Component)sprite);
        }

        public void Init(Vector2 position)
        {
            Position = position;
            alpha = 1f;
            sprite.Play(0, true);
            // Colour and alpha are reset because a reused instance keeps the faded values from its
            // last use.
            sprite.Color = Color.White;
            sprite.Rotation = Calc.Choose<int>(Calc.Random, 0, 90, 180, 270) * 0.017453292f;
            sprite.Rate = Calc.Range(Calc.Random, 0.8f, 0.4f);
        }

        public override void Removed()
        {
            base.Removed();
            // Stored for reuse, so Init must run again before the effect is shown again.
            Cache.Store<SmallShock>(this);
        }

        public override void Update()
        {
            base.Update();
            // Fades by 0.03 per frame and is clamped at zero, so it is fully transparent after
            // about 34 frames.
            alpha = Math.Max(0f, alpha - 0.03f * Engine.TimeMult);
            sprite.Color = Color.White * alpha;
        }

        private void AnimationComplete(Sprite<int> sprite)
        {
            RemoveSelf();
        }
    }
}
