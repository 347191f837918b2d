/*
 * A pooled cold-breath puff that drifts alongside a player and removes itself when its animation
 * ends. Init places it, stores its offset from the player, and restarts the sprite with a random
 * rate and opacity. Update slows the sideways drift, adds upward drift and re-anchors the puff to
 * the player's current position. Removed stores the instance in Cache, so Init must run before
 * each reuse.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall {
    public class PlayerBreath : Entity {
        private Sprite<int> sprite;
        private Vector2 speed;
        private Player player;
        private Vector2 offset;

        public PlayerBreath()
            : base() {
            Depth = -490;

            sprite = TFGame.SpriteData.GetSpriteInt("ColdPuff");
            sprite.OnAnimationComplete = Finish;
            Add(sprite);
        }

        public void Init(Vector2 position, Player player, int direction) {
            Position = position;
            // The puff drifts 0.2 per frame in the facing direction, which is used as +1 or -1. A
            // direction of -1 also flips the sprite.
            speed = (Vector2.UnitX) * (direction * .2f);
            this.player = player;
            offset = Position - player.Position;

            sprite.Play(0, true);
            sprite.Rate = Calc.Range(Calc.Random, .8f, .3f);
            sprite.FlipX = direction == -1;
            sprite.Color = Color.White * Calc.Range(Calc.Random, 0.4f, 0.2f);
        }

        public override void Removed() {
            base.Removed();
            Cache.Store(this);
        }

        public override void Update() {
            base.Update();

            // Sideways drift decays by 0.02 per frame, so 0.2 reaches 0 in 10 frames. Upward speed
            // grows by 0.01 per frame.
            speed.X = Calc.Approach(speed.X, 0, 0.02f * Engine.TimeMult);
            speed.Y -= (0.01f) * Engine.TimeMult;

            offset += speed * Engine.TimeMult;
            // The position is rebuilt from the player each frame, so the puff moves with them.
            Position = player.Position + offset;
        }

        private void Finish(Sprite<int> spr) {
            RemoveSelf();
        }
    }
}
