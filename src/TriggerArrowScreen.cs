/*
 * Slides a one-slide tip panel about detonating trigger arrows onto the screen, waits for confirm
 * or back, then slides it off and removes itself. TweenInSequence brings it in and only then
 * enables input, and a 60-count counter delays input further. TweenOut disables input before
 * removal sets Finished. Once any instance has fully arrived, the static Shown flag makes
 * ShouldShow false for later checks.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class TriggerArrowScreen : Entity
    {
        public bool Finished { get; private set; }

        /// <summary>
        /// Static, so once set it holds across all instances.
        /// </summary>
        private static bool Shown;
        private bool canAct;
        private Counter waitCounter;

        public static bool ShouldShow
        {
            get
            {
                // Requires the tips option and an AltShoot button icon, which Render both measures
                // and draws.
                return !Shown && SaveData.Instance.Options.ShowTips && MenuButtons.AltShoot != null;
            }
        }

        public TriggerArrowScreen()
            : base(new Vector2(480f, 120f), 3)
        {
            this.Depth = -10000;
            var slideshow = new Slideshow(new SlideData[]
            {
                new SlideData("", "", 1, new string[] { "tips/triggers" })
            });
            slideshow.Position = new Vector2(0f, -18f);
            base.Add(slideshow);
            base.Add(new Coroutine(TweenInSequence()));

            // While this counter is still running, each update only ticks it, so presses are
            // ignored for its 60 count after the panel arrives.
            this.waitCounter = new Counter(60);
        }

        public override void Removed()
        {
            base.Removed();
            // Finished is set on removal so whoever created the screen can tell when it has gone.
            this.Finished = true;
        }

        public override void Update()
        {
            base.Update();

            if (this.canAct && this.waitCounter)
                this.waitCounter.Update();
            else if (this.canAct && (MenuInput.ConfirmOrStart || MenuInput.Back))
            {
                Sounds.ui_click.Play(160f);
                this.TweenOut();
            }
        }

        public override void Render()
        {
            MenuPanel.DrawPanel(this.X - 95f, this.Y - 75f, 190f, 150f);
            base.Render();

            var altShoot = MenuButtons.AltShoot;
            var pos = this.Position + new Vector2(0, 38f);
            var textWidth = TFGame.Font.MeasureString("PRESS").X;
            // Lays out "PRESS" and the icon as one centred group with a 5-unit gap: group width is
            // text + 5 + icon, the text centre sits half the text width in from the left edge and
            // the icon centre half its width in from the right edge.
            var iconWidth = textWidth + 5f + altShoot.Width;

            Draw.TextCentered(TFGame.Font, "PRESS", pos + Vector2.UnitX * (-iconWidth / 2f + textWidth / 2f), Color.White);
            Draw.TextureCentered(altShoot, pos + Vector2.UnitX * (iconWidth / 2f - altShoot.Width / 2), Color.White);
            Draw.TextCentered(TFGame.Font, "TO DETONATE TRIGGER ARROWS", pos + new Vector2(0f, 14f), Color.White);
        }

        private IEnumerator TweenInSequence()
        {
            Sounds.sfx_multiStartLevelControlFlyin.Play(160f);

            yield return 10;

            var start = this.Position;
            var end = new Vector2(160f, 120f);

            var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            tween.OnUpdate = t => this.Position = Vector2.Lerp(start, end, t.Eased);
            tween.OnComplete = t =>
            {
                this.canAct = true;
                Shown = true;
            };
            base.Add(tween);
        }

        private void TweenOut()
        {
            Sounds.sfx_multiStartLevelControlFlyout.Play(160f);

            var start = this.Position;
            var end = new Vector2(-160f, 120f);
            // Clearing canAct first stops further presses from starting another exit tween.
            this.canAct = false;

            var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
            tween.OnUpdate = t => this.Position = Vector2.Lerp(start, end, tween.Eased);
            tween.OnComplete = t => this.RemoveSelf();
            base.Add(tween);
        }
    }
}
