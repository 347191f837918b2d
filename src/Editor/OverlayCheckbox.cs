/*
 * A labelled toggle box that keeps its own state and reports each change through a callback.
 * Clicking flips Value, passes the new value to onChange, shows or hides the check mark and marks
 * the level changed. A second callback, activeCheck, is polled every frame to decide whether the
 * box can be clicked at all, and Render greys everything out when it cannot. NextSpot gives the x
 * where a following control can be placed.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayCheckbox : EditorUI
    {
        private string title;
        private Image check;
        private Action<bool> onChange;
        private Func<bool> activeCheck;
        private Wiggler scaleWiggler;
        private bool _Value;
        /// <summary>
        /// Only the constructor and clicks change it; the setter does nothing beyond storing the
        /// value.
        /// </summary>
        public bool Value
        {
            get { return _Value; }
            private set
            {
                _Value = value;
            }
        }

        public OverlayCheckbox(Vector2 position, string title, bool startValue, Action<bool> onChange, Func<bool> activeCheck) : base(position, 30, 30, -15, -15)
        {
            this.title = title;
            Value = startValue;
            this.onChange = onChange;
            this.activeCheck = activeCheck;
            check = new Image(TFGame.EditorAtlas["overlay/tower/check"]);
            check.CenterOrigin();
            check.Visible = Value;
            Add(check);
            scaleWiggler = Wiggler.Create(20, 4f, null, null, false, false);
            Add(scaleWiggler);
            // Evaluated once here as well, so a box whose activeCheck starts false is not
            // clickable even before its first Update.
            Collidable = activeCheck.Invoke();
        }

        public override void Update()
        {
            base.Update();
            // Re-polled every frame, so the box enables and disables itself as whatever
            // activeCheck reads changes.
            Collidable = activeCheck.Invoke();
        }

        /**
         * Returns how far to the right of self this thing takes up
         */
        public float NextSpot
        {
            get
            {
                // A 20 gap to the text, the title measured at its drawn scale of 2, then 35 of
                // spacing; for example, a title 40 wide gives X + 20 + 80 + 35 = X + 135.
                return X + 20 + TFGame.Font.MeasureString(title).X * 2f + 35f;
            }
        }

        public override void Render()
        {
            float size;
            Color color;
            // Box colour is a faint grey when disabled, green when checked and white otherwise;
            // both branches below dim it further.
            if (!Collidable)
                color = Color.DarkGray * 0.3f;
            else if (Value)
                color = Color.Lime;
            else
                color = Color.White;
            if (!Collidable)
                check.Color = Color.DarkGray * 0.2f;
            else
                check.Color = Color.White;
            if (Hovered)
            {
                // Hover enlarges both the check (base 1.25 instead of 1) and the box (30 instead
                // of 26); the wiggle adds up to a quarter scale on top.
                check.Scale = Vector2.One * (1.25f + 0.25f * scaleWiggler.Value);
                color *= 0.5f;
                size = 30f;
            }
            else
            {
                check.Scale = Vector2.One * (1f + 0.25f * scaleWiggler.Value);
                color *= 0.4f;
                size = 26f;
            }

            // The box is drawn before base.Render, so the check image appears on top of it.
            Draw.Rect(X - size / 2, Y - size / 2, size, size, color);

            base.Render();
            if (Collidable)
                color = Color.White;
            else
                color = Color.DarkGray * 0.2f;
            Draw.TextJustify(TFGame.Font, title, Position + new Vector2(20f, 0f), color, 2f, new Vector2(0f, 0.5f));
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            Sounds.ed_buttonMouse.Play(160f, 1f);
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            // Value flips before onChange, so the callback receives the new state.
            Value = !Value;
            onChange(Value);
            check.Visible = Value;
            scaleWiggler.Start();
            Editor.Tower.SetDirty();
            Sounds.ed_buttonClick.Play(160f, 1f);
        }
    }
}
