/*
 * Shows a skull sprite beside an "x N" count on the HUD, with a brief pulse on each change.
 * SetAmount updates the text and resets tickLerp to 1, and Update runs it back down to 0.
 * UpdateDrawing re-derives scale, colour and layout from tickLerp at each step. TweenIn slides the
 * counter down from Y -20 to 12, and once the amount reaches zero an alarm slides it back out.
 * Shaking is a 30-tick countdown that Render turns into a temporary random offset.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    /// <summary>
    /// HUD element showing a remaining count next to a skull icon.
    /// </summary>
    public class QuestGauntletCounter : HUD
    {
        public int Max;
        public int Amount;

        private Sprite<int> sprite;
        private OutlineText text;
        private Counter shakeCounter;
        /// <summary>
        /// Pulse progress: 1 right after a change, easing back to 0.
        /// </summary>
        private float tickLerp;

        public QuestGauntletCounter(int amount)
            : base()
        {
            sprite = DeathSkull.GetSprite();
            Add(sprite);
            text = new OutlineText(TFGame.Font, "");
            Add(text);
            Max = amount;
            SetAmount(amount, false);
            Position = new Vector2(160, -20);
            shakeCounter = new Counter();
        }

        public void TweenIn()
        {
            tickLerp = 1;
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
            tween.OnUpdate = (t) =>
            {
                Y = (float)System.Math.Round(MathHelper.Lerp(-20, 12, t.Eased));
            };
            Add(tween);
        }

        public override void Update()
        {
            base.Update();
            if (tickLerp > 0)
            {
                // At TimeMult 1 this takes 50 updates to fall from 1 to 0; drawing stops being
                // recomputed once it reaches 0.
                tickLerp = Math.Max(tickLerp - 0.02f * Engine.TimeMult, 0);
                UpdateDrawing();
            }

            if (shakeCounter)
                shakeCounter.Update();
        }

        public override void Render()
        {
            if (shakeCounter && !Level.Paused)
            {
                Vector2 pos = Position;
                // The offset applies only to this draw call and is undone below, so the jitter
                // never accumulates in Position.
                Position += Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2);
                base.Render();
                Position = pos;
            }
            else
                base.Render();
        }

        public void Decrement()
        {
            SetAmount(Amount - 1, true);
        }

        public void SetAmount(int amount, bool shake)
        {
            // An unchanged amount neither pulses, shakes nor schedules the exit tween.
            if (this.Amount == amount)
                return;
            Amount = amount;
            tickLerp = 1;
            text.DrawText = "x " + amount.ToString();
            UpdateDrawing();
            // After 60 ticks the counter tweens from Y 12 back up to -20, leaving the screen.
            if (amount <= 0)
                Alarm.Set(this, 60, () =>
                {
                    Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
                    tween.OnUpdate = (t) =>
                    {
                        Y = (float)System.Math.Round(MathHelper.Lerp(12f, -20, t.Eased));
                    };
                    Add(tween);
                });

            if (shake)
            {
                shakeCounter.Set(30);
            }
        }

        private void UpdateDrawing()
        {
            // Worked example: tickLerp 1 gives BackOut 1, so scale 1.5 and colour 60% of the way
            // to red; tickLerp 0 gives scale 1 and white.
            float backEased = Ease.BackOut(tickLerp);
            float scale = 1.0f + backEased * 0.5f;
            sprite.Color = text.Color = Color.Lerp(Color.White, Color.Red, backEased * 0.6f);
            sprite.Scale = text.Scale = Vector2.One * scale;

            // Total width is sprite plus a 3-pixel gap plus text, scaled, so the pair stays
            // centred on the entity origin with the sprite left and the text right.
            float width = (sprite.Width + 3 + text.Width) * scale;
            sprite.X = -width / 2 + sprite.Width * scale / 2;
            text.X = width / 2 - text.Width * scale / 2;
        }
    }
}
