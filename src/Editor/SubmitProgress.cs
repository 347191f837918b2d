/*
 * A modal overlay shown while a Submitter publishes the tower. A tween of length 10 slides it from
 * y = 1080 up to 420 and fades in a dark backdrop, and while the upload is unfinished it spins an
 * arrow pair and shows the submitter's message. The first time Submitter.Finished reads true,
 * Update marks it finished, reveals and enables the DONE button, plays a success or failure sound,
 * and eases the spin out to 4π. Clicking DONE replaces the scene with the workshop main menu.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SubmitProgress : EditorUI
    {
        private Image button;
        private Submitter submitter;
        private float eased;
        private float rotate;
        private float rotateSpeed;
        private bool finished;
        private Wiggler wiggler;

        public SubmitProgress(Submitter submitter)
            : base(new Vector2(480f, 1080f), 300, 40, -150, -20)
        {
            // A very low Depth sorts the overlay in front of the other editor UI.
            this.Depth = -100000;
            this.submitter = submitter;
            // It stays non-collidable until finished, so the hidden DONE button cannot be hovered
            // or clicked during the upload.
            this.Collidable = false;
            this.button = new Image(TFGame.EditorAtlas["bigButton"]);
            this.button.CenterOrigin();
            this.button.Scale = Vector2.One * 2f;
            this.button.Visible = false;
            this.Add(this.button);
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
            tween.OnUpdate = delegate(Tween t)
            {
                this.Position = Vector2.Lerp(new Vector2(480f, 1080f), new Vector2(480f, 420f), t.Eased);
                // The eased value is kept for Render, which scales the backdrop's opacity by it.
                this.eased = t.Eased;
            };
            this.Add(tween);

            this.Add(this.wiggler = Wiggler.Create(30, 4f, null, delegate(float v)
            {
                // The wiggle stretches Y four times as much as X, for example to 2.05 by 2.2 at v
                // = 1.
                this.button.Scale = new Vector2(2f + 0.05f * v, 2f + 0.2f * v);
            }));
        }

        public override void Update()
        {
            base.Update();
            if (!this.finished)
            {
                // The spin speed ramps toward 0.2 in steps of 0.004 scaled by TimeMult, so from 0
                // it reaches full speed after 50 unit steps.
                this.rotateSpeed = Calc.Approach(this.rotateSpeed, 0.2f, 0.004f * Engine.TimeMult);
                this.rotate += Engine.TimeMult * this.rotateSpeed;
                // Wrapping keeps rotate in [0, 2π), so the finishing tween toward 4π always turns
                // between one and two more full circles.
                this.rotate %= (float)(Math.PI * 2.0);
            }
            // Testing !finished makes this block run only once, when the submitter first reports
            // Finished.
            if (!this.finished && this.submitter.Finished)
            {
                this.finished = true;
                this.Collidable = true;
                this.button.Visible = true;
                if (this.submitter.Success)
                    Sounds.sfx_trainingSuccess.Play();
                else
                    Sounds.sfx_trainingFailureTone.Play();
                float start = this.rotate;
                Tween rotateTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
                rotateTween.OnUpdate = delegate(Tween t)
                {
                    this.rotate = MathHelper.Lerp(start, (float)(Math.PI * 4.0), t.Eased);
                };
                this.Add(rotateTween);
            }
        }

        public override void Render()
        {
            // The backdrop covers the full 960×720 screen at up to 65% black, fading in with the
            // slide.
            Draw.Rect(0f, 0f, 960f, 720f, Color.Black * 0.65f * this.eased);
            MenuPanel.DrawScaled(this.X - 300, this.Y - 310f, 600f, 380f, 3f);
            if (!this.finished)
            {
                Draw.TextCentered(TFGame.Font, "PUBLISHING...", this.Position + new Vector2(0f, -250f), Color.White, 3f);
                if (!string.IsNullOrEmpty(this.submitter.Message))
                    Draw.TextCentered(TFGame.Font, this.submitter.Message, this.Position + new Vector2(0f, -228f), Color.White, 2f);
                Draw.TextureCentered(TFGame.Atlas["versus/introArrow"], this.Position + new Vector2(0f, -130f), Color.White, 2f, this.rotate);
                // Drawing the same arrow again with an X scale of -2 mirrors it, so the two spin
                // as a symmetric pair.
                Draw.TextureCentered(TFGame.Atlas["versus/introArrow"], this.Position + new Vector2(0f, -130f), Color.White, new Vector2(-2f, 2f), this.rotate);
            }
            else
            {
                if (this.submitter.Success)
                {
                    // IsUpdateSubmission picks the heading, and the tip about resubmitting appears
                    // only after a first publish.
                    Draw.TextCentered(TFGame.Font, (!this.submitter.IsUpdateSubmission) ? "TOWER PUBLISHED!" : "TOWER UPDATED!", this.Position + new Vector2(0f, -250f), Color.White, 3f);
                    Vector2 origin = new Vector2(35f, 35f);
                    Draw.Texture(TFGame.MenuAtlas["GoldenArrow"], this.Position + new Vector2(0f, -130f), origin, Vector2.One * 2f, this.rotate);
                    Draw.Texture(TFGame.MenuAtlas["GoldenArrow"], this.Position + new Vector2(0f, -130f), origin, new Vector2(-2f, 2f), this.rotate);
                    if (!this.submitter.IsUpdateSubmission)
                    {
                        Draw.OutlineTextCentered(TFGame.Font, "TIP:", this.Position + new Vector2(0f, -150f), Color.White, 2);
                        Draw.OutlineTextCentered(TFGame.Font, "IF YOU CHANGE YOUR TOWER,", this.Position + new Vector2(0f, -130f), Color.White, 2);
                        Draw.OutlineTextCentered(TFGame.Font, "YOU CAN SUBMIT AGAIN TO UPDATE IT.", this.Position + new Vector2(0f, -110f), Color.White, 2);
                    }
                }
                else
                {
                    Draw.TextCentered(TFGame.Font, "PUBLISH ERROR!", this.Position + new Vector2(0f, -250f), Color.White, 3f);
                    Draw.TextCentered(TFGame.Font, this.submitter.Message, this.Position + new Vector2(0f, -130f), Color.Red, 3f);
                }
            }
            // base.Render draws the button image over the panel, and the DONE label is drawn after
            // that so it sits on top.
            base.Render();
            if (this.finished)
                Draw.TextCentered(TFGame.Font, "DONE", this.Position, Color.Black, 3f);
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            this.wiggler.Start();
            this.button.Color = Color.Lerp(Color.Yellow, Color.White, 0.5f);
        }

        public override void OnMouseLeave()
        {
            base.OnMouseLeave();
            this.button.Color = Color.White;
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            Sounds.ui_click.Play();
            Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Workshop);
        }
    }
}
