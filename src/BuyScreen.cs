/*
 * Shows a purchase prompt that flies in from the right with a slideshow of what the full game
 * adds, then flies out to the left before calling either the buy or the cancel callback. The
 * constructor picks the slide order from the buy mode, and Added starts the fly-in, optionally
 * after a delay. Update reads confirm and back only after the fly-in has finished and while no
 * purchaser is active. The canAct, cancelled and nag counter fields are shared by Update, the
 * tweens and Render. The callbacks run only from the fly-out's completion, after the entity has
 * removed itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace TowerFall
{
    public class BuyScreen : Entity
    {
        private const int NAG_SECONDS = 12;

        public enum BuyModes
        {
            MainMenu,
            Towers,
            Variants,
            VersusOptions,
            MatchEnd,
            Training,
            Archives,
        }

        /// <summary>
        /// While this is non-null, Update hands each frame to it and ignores menu input;
        /// FinishPurchase, CancelPurchase and FailedPurchase all clear it.
        /// </summary>
        private Purchaser purchaser;
        /// <summary>
        /// Created hidden; Update and Render drive it only while Visible is true.
        /// </summary>
        private Loader loader;

        public enum DrawModes
        {
            Normal,
            Error
        }

        /// <summary>
        /// Chooses which panel Render draws; only FailedPurchase switches it to Error.
        /// </summary>
        private DrawModes mode;

        private Action onBuy;
        private Action onCancel;
        /// <summary>
        /// True only between the end of the fly-in and the start of the fly-out, so input during
        /// either animation is ignored.
        /// </summary>
        private bool canAct;
        /// <summary>
        /// Passed to Alarm.Set in Added; zero or less starts the fly-in at once.
        /// </summary>
        private int delay;

        /// <summary>
        /// While nonzero, back is ignored and the cancel label shows a gray countdown.
        /// </summary>
        private Counter nagCounter;
        /// <summary>
        /// Read only in the fly-out's completion, where it chooses onCancel over onBuy.
        /// </summary>
        private bool cancelled;

        /// <summary>
        /// Starts at x 480 so the panel begins to the right of where the fly-in ends at x 160.
        /// </summary>
        public BuyScreen(bool nag, int delay, BuyModes buyMode, Action onBuy, Action onCancel, int layerIndex = 0)
            : base(new Vector2(480, 120), layerIndex)
        {
            this.onBuy = onBuy;
            this.onCancel = onCancel;
            this.delay = delay;

            this.Depth = -10000;
            this.mode = DrawModes.Normal;

            this.loader = new Loader(false);
            this.loader.Visible = false;

            this.nagCounter = new Counter();
            // 719 frames shows as (12) in Render, since Math.Ceiling(719 / 60f) is 12; it ticks
            // down in each Update while no purchaser is active.
            if (nag)
                this.nagCounter.Set(719);

            //Create Slideshow
            SlideData versusSlide = new SlideData(
                "UNLOCK SIX VERSUS TOWERS",
                "WITH SIXTY NEW LEVELS!",
                "buy/versus0", "buy/versus1", "buy/versus2");

            SlideData arrowsSlide = new SlideData(
                "POWER UP WITH BOMB,",
                "LASER, AND BRAMBLE ARROWS!",
                "buy/arrows0", "buy/arrows1", "buy/arrows2");

            SlideData variantsSlide = new SlideData(
                "CUSTOMIZE YOUR MATCHES",
                "WITH 41 VARIANTS!",
                "buy/variants0", "buy/variants1", "buy/variants2");

            SlideData teamsSlide = new SlideData(
                "SQUARE OFF IN TEAM DEATHMATCH",
                "AND LONGER EPIC MATCHES!",
                "buy/teams0", "buy/teams1", "buy/teams2");

            SlideData awardSlide = new SlideData(
                "EARN AWARDS AND",
                "GAIN ACCESS TO THE ARCHIVES!",
                "buy/awards0", "buy/awards1", "buy/awards2");

            SlideData trainingSlide = new SlideData(
                "HONE YOUR SKILLS WITH",
                "14 MORE SINGLE PLAYER TRIALS!",
                "buy/training0", "buy/training1", "buy/training2");

            Slideshow slideshow;
            // Each mode puts the slide matching where the prompt was opened first; MainMenu,
            // MatchEnd and Towers share the versus-first order. Any other value throws, so a new
            // BuyModes member needs its own case here.
            switch (buyMode)
            {
                case BuyModes.MainMenu:
                    slideshow = new Slideshow(versusSlide, arrowsSlide, variantsSlide, teamsSlide, trainingSlide, awardSlide);
                    break;
                case BuyModes.MatchEnd:
                    slideshow = new Slideshow(versusSlide, arrowsSlide, variantsSlide, teamsSlide, trainingSlide, awardSlide);
                    break;
                case BuyModes.Towers:
                    slideshow = new Slideshow(versusSlide, arrowsSlide, variantsSlide, teamsSlide, trainingSlide, awardSlide);
                    break;
                case BuyModes.Variants:
                    slideshow = new Slideshow(variantsSlide, versusSlide, arrowsSlide, teamsSlide, trainingSlide, awardSlide);
                    break;
                case BuyModes.VersusOptions:
                    slideshow = new Slideshow(teamsSlide, versusSlide, arrowsSlide, variantsSlide, trainingSlide, awardSlide);
                    break;
                case BuyModes.Training:
                    slideshow = new Slideshow(trainingSlide, versusSlide, arrowsSlide, variantsSlide, teamsSlide, awardSlide);
                    break;
                case BuyModes.Archives:
                    slideshow = new Slideshow(awardSlide, versusSlide, arrowsSlide, variantsSlide, trainingSlide, teamsSlide);
                    break;
                default:
                    throw new Exception("Buy Mode not recognized!");
            }
            // Lifts the slideshow 13 above the panel centre, which Render draws around Position.
            slideshow.Position = new Vector2(0, -13);
            Add(slideshow);
        }

        public override void Added()
        {
            base.Added();
            if (this.delay > 0)
            {
                Alarm.Set(this, this.delay, this.TweenIn);
            }
            else
            {
                this.TweenIn();
            }
        }

        private void TweenIn()
        {
            Add(new Coroutine(this.TweenInSequence()));
        }

        private IEnumerator TweenInSequence()
        {
            Sounds.sfx_multiStartLevelControlFlyin.Play(160f, 1f);
            // Pauses the coroutine for 10 after the sound, before the panel starts to move.
            yield return 10;

            // Starts from wherever the entity currently is, which on first use is the spawn point
            // at x 480.
            Vector2 start = this.Position;
            Vector2 end = new Vector2(160, 120);
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            t.OnUpdate = delegate(Tween t2)
            {
                this.Position = Vector2.Lerp(start, end, t.Eased);
            };
            t.OnComplete = delegate(Tween t2)
            {
                // Input is accepted only once the 20-long ease has finished.
                this.canAct = true;
            };
            Add(t);
        }

        private void TweenOut()
        {
            Sounds.sfx_multiStartLevelControlFlyout.Play(160f, 1f);

            Vector2 start = this.Position;
            Vector2 end = new Vector2(-160f, 120f);
            // Cleared before the tween starts so that Update cannot begin a second fly-out.
            this.canAct = false;
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
            t.OnUpdate = delegate(Tween t2)
            {
                this.Position = Vector2.Lerp(start, end, t.Eased);
            };
            t.OnComplete = delegate(Tween t2)
            {
                // This completion handler is the only place either callback runs, so onBuy or
                // onCancel fires once per fly-out, after the entity has removed itself.
                this.RemoveSelf();

                if (this.cancelled)
                    this.onCancel();
                else
                    this.onBuy();
            };
            Add(t);

        }

        public override void Update()
        {
            base.Update();

            // The loader is updated only while it is shown.
            if (this.loader.Visible)
                this.loader.Update();

            // An active purchaser owns the frame: the nag countdown pauses and neither confirm nor
            // back is read.
            if (purchaser != null)
            {
                purchaser.Update();
            }
            else
            {
                if (this.nagCounter)
                    this.nagCounter.Update();

                if (this.canAct)
                {
                    if (MenuInput.ConfirmOrStart)
                    {
                        Sounds.ui_startGame.Play(160f, 1f);
                        this.FinishPurchase();
                    }
                    else if (MenuInput.Back && !nagCounter)
                    {
                        // Reached only when back is pressed and the nag counter is zero. cancelled
                        // is set after TweenOut starts, which still works because it is read only
                        // when that tween completes.
                        Sounds.ui_clickBack.Play(160f, 1f);
                        this.TweenOut();
                        this.cancelled = true;
                        this.canAct = false;
                    }
                }
            }
        }

        private void FinishPurchase()
        {
            // TweenOut clears canAct, and cancelled stays false here, so the fly-out ends by
            // calling onBuy.
            this.TweenOut();
            this.cancelled = false;

            this.loader.Visible = false;
            this.canAct = false;
            this.purchaser = null;

            Sounds.sfx_trainingSuccess.Play(160f, 1f);
        }

        private void CancelPurchase()
        {
            this.purchaser = null;
            this.loader.Visible = false;
        }

        private void FailedPurchase()
        {
            this.purchaser = null;
            this.loader.Visible = false;
            // Switches Render to the error panel; no fly-out is started here, so the entity stays
            // on screen.
            this.mode = DrawModes.Error;
        }

        public override void Render()
        {
            // Both panels are drawn around Position, so they move with the fly-in and fly-out
            // tweens.
            if (this.mode == DrawModes.Error)
            {
                MenuPanel.DrawPanel(this.X - 80, this.Y - 45, 160, 90);
                Draw.TextCentered(TFGame.Font, "THERE WAS A NETWORK ERROR!", this.Position + new Vector2(0, -20), Color.White);
                Draw.TextCentered(TFGame.Font, "NO PURCHASE WAS MADE.", this.Position + new Vector2(0, -10), Color.White);
                Draw.TextCentered(TFGame.Font, "PLEASE TRY AGAIN!", this.Position + new Vector2(0, 0), Color.White);

                Vector2 confirmPos = this.Position + new Vector2(-55, 27);
                Draw.TextureCentered(TFGame.Atlas["controls/ouya/confirm"], confirmPos, Color.White);
                Draw.TextJustify(TFGame.Font, "TRY AGAIN", confirmPos + new Vector2(10, 0), Color.White, new Vector2(0, 0.5f));

                Vector2 backPos = this.Position + new Vector2(13, 27);
                Draw.TextureCentered(TFGame.Atlas["controls/ouya/back"], backPos, Color.White);
                string cancelText = "CANCEL";
                Color cancelColor = Color.White;
                if (nagCounter > 0)
                {
                    // Shows the whole seconds left, rounded up; for example, 61 frames shows (2).
                    cancelText += " (" + Math.Ceiling(nagCounter / 60f) + ")";
                    cancelColor = Color.Gray;
                }
                Draw.TextJustify(TFGame.Font, cancelText, backPos + new Vector2(10, 0), cancelColor, new Vector2(0, 0.5f));
            }
            else
            {
                MenuPanel.DrawPanel(this.X - 100, this.Y - 85, 200, 170);
                Draw.TextCentered(TFGame.Font, "UNLOCK FULL GAME", this.Position + new Vector2(0, -65), Color.White, Vector2.One * 2, 0);

                // Draws the components, including the slideshow, over the panel and title and
                // under the button hints.
                base.Render();

                Vector2 confirmPos = this.Position + new Vector2(-45, 67);
                Draw.TextureCentered(TFGame.Atlas["controls/ouya/confirm"], confirmPos, Color.White);
                Draw.TextJustify(TFGame.Font, "BUY", confirmPos + new Vector2(10, 0), Color.White, new Vector2(0, 0.5f));

                Vector2 backPos = this.Position + new Vector2(8, 67);
                Draw.TextureCentered(TFGame.Atlas["controls/ouya/back"], backPos, Color.White);
                string cancelText = "CANCEL";
                Color cancelColor = Color.White;
                if (nagCounter > 0)
                {
                    cancelText += " (" + Math.Ceiling(nagCounter / 60f) + ")";
                    cancelColor = Color.Gray;
                }
                Draw.TextJustify(TFGame.Font, cancelText, backPos + new Vector2(10, 0), cancelColor, new Vector2(0, 0.5f));
            }

            // Drawn last so the loader sits on top of either panel.
            if (this.loader.Visible)
                this.loader.Render();
        }
    }
}
