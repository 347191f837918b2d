/*
 * Selectable menu button that slides between an offscreen point and its home position, pulses its
 * scale while selected, and draws bow markers at its edges plus optional side arrows. Selecting it
 * restarts the sine, and confirming shrinks it to 0.9 so Update eases it back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall {
    public class BorderButton : MenuItem {

        private static readonly Color SelectedColor = Calc.HexToColor("D8F878");
        private static readonly Color NotSelectedColor = Calc.HexToColor("3CBCFC");

        private float scale = 1;
        private int width, height;

        /// <summary>
        /// Home position taken from the constructor; TweenIn and TweenOut lerp between it and
        /// tweenFrom.
        /// </summary>
        private Vector2 tweenTo;
        private Vector2 tweenFrom;
        private SineWave sine;

        public bool DrawRight, DrawLeft;

        public BorderButton(Vector2 position, Vector2 tweenFrom, int width, int height)
            : base(position) {
            tweenTo = position;
            this.tweenFrom = tweenFrom;

            this.width = width;
            this.height = height;

            Add(sine = new SineWave(60));
        }

        public void SetSize(int width, int height) {
            this.width = width;
            this.height = height;
        }

        public override void Update() {
            base.Update();

            // While selected, the target is 1 plus 5% of the sine value. Calc.Approach moves scale
            // at most 0.02 per update, so after a confirm at 0.9 it needs about five updates to
            // climb back to 1.
            float goto_scale = (Selected ? 1f + sine.Value * 0.05f : 1f);
            scale = Calc.Approach(scale, goto_scale, 0.02f);
        }

        public override void Render() {
            base.Render();

            if (Selected) {
                // Markers sit 8 pixels inside each scaled edge: width 100 at scale 1 puts them 42
                // left and right of centre. The second marker is mirrored by the (-1, 1) scale.
                float w = this.width * scale;
                Draw.TextureCentered(TFGame.MenuAtlas["bowSelection"], Position + new Vector2(-w / 2 + 8, 0), Color.White);
                Draw.TextureCentered(TFGame.MenuAtlas["bowSelection"], Position + new Vector2(w / 2 - 8, 0), Color.White, new Vector2(-1, 1), 0f);

                // Arrows use a fixed 5% widening instead of the pulsing scale, so only the sine
                // term makes them bob. Width 100 gives a base offset of 52.5 + 11 = 63.5.
                float ww = this.width * 1.05f;
                if (DrawRight)
                    Draw.TextureCentered(TFGame.MenuAtlas["bowSelectionArrow"], Position + (Vector2.UnitX * (ww / 2 + 11 + (sine.TwoValue * 2))), Color.White, new Vector2(-1, 1), 0f);
                if (DrawLeft)
                    Draw.TextureCentered(TFGame.MenuAtlas["bowSelectionArrow"], Position - (Vector2.UnitX * (ww / 2 + 11 + (sine.TwoValue * 2))), Color.White);
            }

        }

        public Color DrawColor {
            get { return (Selected ? SelectedColor : NotSelectedColor); }
        }

        protected override void OnConfirm() {
            scale = 0.9f;
            sine.Restart();
        }

        public override void TweenIn() {
            // Snaps to the start first, so a tween-in begins at tweenFrom wherever the button
            // currently is.
            Position = tweenFrom;

            Tween tweenInto = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, start: true);
            tweenInto.OnUpdate = (t) => {
                Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
            };

            Add(tweenInto);
        }

        public override void TweenOut() {
            Tween tweenInto = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, start: true);
            tweenInto.OnUpdate = (t) => {
                // Leaves from the home position rather than from the current Position.
                Position = Vector2.Lerp(tweenTo, tweenFrom, t.Eased);
            };

            Add(tweenInto);
        }

        protected override void OnSelect() {
            sine.Restart();
        }

        protected override void OnDeselect() {
            
        }
    }
}
