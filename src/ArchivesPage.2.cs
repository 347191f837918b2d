/*
 * Archive page that slides vertically between a resting Y of 70 and an offscreen Y of 250. It
 * hides itself whenever its X leaves the visible band, and reports tween progress to subclasses
 * through TweeningIn and TweeningOut.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall {
    public class ArchivesPage : MenuItem {

        public string Title { get; private set; }

        public bool CanLeave { get; protected set; }

        public ArchivesController Controller;

        private const float atY = 70f;
        private const float fromY = atY + 180f;

        public ArchivesPage(string title)
            : base (new Vector2(0, fromY)) {
            this.Title = title;

            CanLeave = true;
        }

        public override void Update() {
            // Refreshed every frame, so pages scrolled far sideways stop drawing and are passed
            // over by MenuItem navigation, which skips invisible items.
            Visible = IsOnscreen;

            base.Update();
        }

        public override void TweenIn() {
            Y = fromY;

            Tween tweenInto = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, start: true);
            tweenInto.OnUpdate = (t) => {
                Y = MathHelper.Lerp(fromY, atY, t.Eased);
                // Subclasses get the linear percent, not the eased value used for Y.
                TweeningIn(t.Percent);
            };

            Add(tweenInto);
        }

        public virtual void OnTweenIn() {
        }

        public override void TweenOut() {
            Tween tweenInto = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, start: true);
            tweenInto.OnUpdate = (t) => {
                Y = MathHelper.Lerp(atY, fromY, t.Eased);
                TweeningOut(t.Percent);
            };

            Add(tweenInto);
        }

        protected override void OnSelect() {
        }

        protected override void OnDeselect() {
        }

        protected override void OnConfirm() {
        }

        public virtual void TweeningIn(float percent) {
        }

        public virtual void TweeningOut(float percent) {
        }

        public bool IsOnscreen {
            // For example, X = 160 is on screen, while X = -161 or X = 479 is not.
            get { return X > -161 && X < 479; }
        }

        public bool IsFocused {
            // True only within 10 of 160: X = 155 counts, X = 170 does not.
            get { return Math.Abs(X - 160) < 10; }
        }
    }
}
