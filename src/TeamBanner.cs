/*
 * A menu banner that draws one texture from the menu atlas centred on its position. It eases in
 * over 20 frames from a given start point to where it was placed. It eases out over 12 frames by
 * rising 120 pixels.
 */
using Microsoft.Xna.Framework;
using Monocle;
using static TowerFall.MainMenu;

namespace TowerFall
{
    public class TeamBanner : MenuItem
    {
        private Subtexture subtexture;

        private Vector2 tweenFrom;

        private Vector2 tweenTo;

        private float counter;

        public TeamBanner(Vector2 position, Vector2 tweenFrom, string bannerFile) : base(position)
        {
            this.tweenFrom = tweenFrom;
            this.tweenTo = this.Position;
            this.subtexture = TFGame.MenuAtlas[bannerFile];
        }

        public override void Update()
        {
            base.Update();
            // The counter advances a fixed step each scaled frame and wraps at 6.2831855, which
            // takes 128 frames per lap.
            this.counter = (this.counter + 0.049087387f * Engine.TimeMult) % 6.2831855f;
        }

        public override void Render()
        {
            Draw.TextureCentered(this.subtexture, this.Position, Color.White);
        }

        public override void TweenIn()
        {
            this.Position = this.tweenFrom;
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            tween.OnUpdate = delegate
            {
                this.Position = Vector2.Lerp(this.tweenFrom, this.tweenTo, tween.Eased);
            };
            this.Add(tween);
        }

        public override void TweenOut()
        {
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
            tween.OnUpdate = delegate
            {
                // The exit target is computed from tweenTo rather than stored, so the banner
                // always rises straight up from its resting place.
                this.Position = Vector2.Lerp(this.tweenTo, new Vector2(this.tweenTo.X, this.tweenTo.Y - 120f), tween.Eased);
            };
            this.Add(tween);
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
    }
}
