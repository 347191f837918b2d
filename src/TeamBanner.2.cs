/*
 * Draws a menu banner texture at twice its size, centered on its position, with a waving animation
 * driven by a counter that advances each update. TweenIn and TweenOut slide it between the
 * tweenFrom point given at construction and its layout position, each over 20 steps.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class TeamBanner : MenuItem
    {
        public TeamBanner(Vector2 position, Vector2 tweenFrom, string bannerFile)
            : base(position)
        {
            this.tweenFrom = tweenFrom;
            // The construction position is kept as the target for TweenIn, before TweenIn moves
            // the banner to tweenFrom.
            this.tweenTo = Position;
            this.subtexture = TFGame.MenuAtlas[bannerFile];
        }

        public override void Update()
        {
            base.Update();
            // Advances by π/64 per update, so the counter moves through a full 2π every 128
            // updates.
            this.counter += (float)(Math.PI / 64.0);
        }

        public override void Render()
        {
            // The counter is passed to TextureBannerV with fixed values 3, 8 and π/4, which shape
            // the wave.
            Draw.TextureBannerV(this.subtexture, this.Position, this.subtexture.HalfSize, Vector2.One * 2f, 0f, Color.White, SpriteEffects.None, this.counter, 3f, 8, (float)(Math.PI / 4.0));
        }

        public override void TweenIn()
        {
            this.Position = this.tweenFrom;
            // Ease-out on entry and ease-in on exit, both 20 steps long.
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            tween.OnUpdate = delegate(Tween t)
            {
                this.Position = Vector2.Lerp(this.tweenFrom, this.tweenTo, t.Eased);
            };
            Add(tween);
        }

        public override void TweenOut()
        {
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
            tween.OnUpdate = delegate(Tween t)
            {
                this.Position = Vector2.Lerp(this.tweenTo, this.tweenFrom, t.Eased);
            };
            Add(tween);
        }

        protected override void OnSelect()
        {
        }

        protected override void OnDeselect()
        {
        }

        protected override void OnConfirm()
        {
        }

        private Subtexture subtexture;
        private Vector2 tweenFrom;
        private Vector2 tweenTo;
        private float counter;
    }
}
