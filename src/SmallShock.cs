/*
 * A pooled spark effect that fades out as its animation plays, removes itself when the animation
 * ends, and returns to the cache. Init resets position, opacity and colour and picks a random
 * rotation and playback rate.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace TowerFall
{
    public class SmallShock : Entity
    {
        private readonly Sprite<int> sprite;
        private float alpha;
        
        public SmallShock()
            : base()
        {
            sprite = TFGame.SpriteData.GetSpriteInt("SmallShock");
            sprite.OnAnimationComplete = AnimationComplete;
            Add(sprite);
        }
        
        public void Init(Vector2 position)
        {
            this.Position = position;
            alpha = 1f;
            sprite.Play(0, true);
            sprite.Color = Color.White;
            sprite.Rotation = Calc.Choose(Calc.Random, 0, 90, 180, 270) * Calc.DEG_TO_RAD;
            sprite.Rate = Calc.Range(Calc.Random, 0.8f, 0.4f);
        }

        public override void Removed()
        {
            base.Removed();
            Cache.Store(this);
        }

        public override void Update()
        {
            base.Update();
            // Opacity drops by 0.03 per scaled tick and is clamped at zero, so at a TimeMult of 1
            // it is fully faded after 34 updates if the animation is still running.
            alpha = Math.Max(0f, alpha - 0.03f * Engine.TimeMult);
            sprite.Color = Color.White * alpha;
        }

        private void AnimationComplete(Sprite<int> sprite)
        {
            RemoveSelf();
        }
    }
}
