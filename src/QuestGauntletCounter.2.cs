/*
 * Shows a skull icon beside an "x N" count as a HUD element. It slides in from above the screen,
 * pulses larger and redder whenever the count changes, shakes on a decrement and slides back off
 * after reaching zero. SetAmount drives all of it: it updates the text, restarts the pulse through
 * tickLerp and arms the shake and exit timers. Update then decays the pulse, and Render applies
 * the shake.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class QuestGauntletCounter : HUD
    {
        public int Max;
        public int Amount;
        private Sprite<int> sprite;
        private OutlineText text;
        private Counter shakeCounter;
        /// <summary>
        /// Pulse progress, from 1 (just changed: half again as large and tinted toward red) down to
        /// 0 (normal size, white); the drawing is only recomputed while it is above 0.
        /// </summary>
        private float tickLerp;

        public QuestGauntletCounter(int amount) : base()
        {
            this.sprite = DeathSkull.GetSprite();
            this.Add(this.sprite);
            this.text = new OutlineText(TFGame.Font, "");
            this.Add(this.text);
            this.Max = amount;
            // Max keeps the starting count, and this first call asks for no shake.
            this.SetAmount(amount, false);
            // Starts above the top edge of the screen; TweenIn brings it down into view.
            this.Position = new Vector2(160f, -20f);
            this.shakeCounter = new Counter();
        }

        public void TweenIn()
        {
            // Restarting the pulse makes the counter swell as it arrives.
            this.tickLerp = 1f;
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            tween.OnUpdate = (t) =>
            {
                // Slides from y -20 to 12 over 30 ticks, rounded to whole pixels.
                this.Y = (float)Math.Round((double)MathHelper.Lerp(-20f, 12f, t.Eased));
            };
            this.Add(tween);
        }

        public override void Update()
        {
            base.Update();
            if (this.tickLerp > 0f)
            {
                // At a time multiplier of 1 the pulse fades out in 50 ticks.
                this.tickLerp = Math.Max(this.tickLerp - 0.02f * Engine.TimeMult, 0f);
                this.UpdateDrawing();
            }
            if (this.shakeCounter)
            {
                this.shakeCounter.Update();
            }
        }

        public override void Render()
        {
            if (this.shakeCounter && !this.Level.Paused)
            {
                Vector2 vector = this.Position;
                // The random offset applies only to this draw, and the true position is restored
                // afterwards, so shaking never moves the counter.
                this.Position +=
                    Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2f);
                base.Render();
                this.Position = vector;
                return;
            }
            base.Render();
        }

        public void Decrement()
        {
            this.SetAmount(this.Amount - 1, true);
        }

        public void SetAmount(int amount, bool shake)
        {
            if (this.Amount == amount)
            {
                return;
            }
            this.Amount = amount;
            this.tickLerp = 1f;
            this.text.DrawText = "x " + amount;
            this.UpdateDrawing();
            if (amount <= 0)
            {
                // Once the count reaches zero, the counter waits 60 ticks and then eases back up
                // from y 12 to -20 over 30 ticks.
                Alarm.Set(
                    this,
                    60,
                    () =>
                    {
                        Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
                        tween.OnUpdate = (t) =>
                        {
                            this.Y = (float)Math.Round((double)MathHelper.Lerp(12f, -20f, t.Eased));
                        };
                        this.Add(tween);
                    },
                    Alarm.AlarmMode.Oneshot);
            }
            if (shake)
            {
                this.shakeCounter.Set(30);
            }
        }

        private void UpdateDrawing()
        {
            float num = Ease.BackOut(this.tickLerp);
            float num2 = 1f + num * 0.5f;
            Color color = Color.Lerp(Color.White, Color.Red, num * 0.6f);
            this.sprite.Color = this.text.Color = color;
            this.sprite.Scale = (this.text.Scale = Vector2.One * num2);
            // Row width is icon plus a 3-pixel gap plus text, all scaled. For example, icon width
            // 10 and text width 20 at scale 1 give 33, which puts the icon at X -11.5 and the text
            // at 6.5, so the pair stays centred.
            float num3 = (this.sprite.Width + 3f + this.text.Width) * num2;
            this.sprite.X = -num3 / 2f + this.sprite.Width * num2 / 2f;
            this.text.X = num3 / 2f - this.text.Width * num2 / 2f;
        }
    }
}
