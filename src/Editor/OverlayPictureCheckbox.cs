/*
 * A toggle shown as a framed picture with a title and a check box below it. Clicking flips Value,
 * passes the new value to onChange, shows or hides the check mark and marks the level changed.
 * Unlike the plain checkbox, it has no enable callback, so it is always drawn active.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayPictureCheckbox : EditorUI
    {
        /// <summary>
        /// The picture's centre sits 115 above the box.
        /// </summary>
        private const int PREV_Y = -115;
        private string title;
        private Image check, preview;
        private Action<bool> onChange;
        private Wiggler scaleWiggler;
        private bool _Value;
        public bool Value
        {
            get { return _Value; }
            private set
            {
                _Value = value;
            }
        }

        public OverlayPictureCheckbox(Vector2 position, string title, Subtexture preview, bool startValue, Action<bool> onChange) : base(position, 30, 30, -15, -15)
        {
            this.title = title;
            Value = startValue;
            this.onChange = onChange;
            this.preview = new Image(preview);
            this.preview.CenterOrigin();
            this.preview.Position = new Vector2(0f, PREV_Y);
            // Added before the check image, which is added next.
            Add(this.preview);
            check = new Image(TFGame.EditorAtlas["overlay/tower/check"]);
            check.CenterOrigin();
            check.Visible = Value;
            Add(check);
            scaleWiggler = Wiggler.Create(20, 4f, null, null, false, false);
            Add(scaleWiggler);
        }

        public override void Render()
        {
            float size;
            Color color;
            // Box colour is green when checked and white otherwise, then dimmed more when not
            // hovered (0.4) than when hovered (0.5).
            if (Value)
                color = Color.Lime;
            else
                color = Color.White;
            if (Hovered)
            {
                // Hover enlarges both the check (base 1.25) and the box (30 instead of 26); the
                // wiggle adds up to a quarter scale on top.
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
            // The box is drawn before base.Render, so the picture and check image appear over it.
            Draw.Rect(X - size / 2, Y - size / 2, size, size, color);

            base.Render();
            // A 166 x 126 frame centred on the picture at PREV_Y.
            Draw.HollowRect(X - 83f, Y + PREV_Y - 63f, 166f, 126f, Color.White);
            Draw.OutlineTextCentered(TFGame.Font, title, Position + new Vector2(0f, -30f), Color.White, 3f);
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
