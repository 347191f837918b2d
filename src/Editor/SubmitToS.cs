/*
 * A two-line Terms of Service notice with a 300×50 hit area. It is drawn at 20% white until Enable
 * is called, then lime while hovered and white otherwise, and a click only plays a sound once it
 * is enabled.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SubmitToS : EditorUI
    {
        private bool enabled;

        public SubmitToS(Vector2 position)
            : base(position, 300, 50, -150, -25)
        {
        }

        public void Enable()
        {
            this.enabled = true;
        }

        public override void Render()
        {
            base.Render();
            Color tint = (!this.enabled) ? (Color.White * 0.2f) : ((!base.Hovered) ? Color.White : Color.Lime);
            Draw.TextCentered(TFGame.OpenSansFont, "By submitting this tower, you agree", base.Position + new Vector2(0f, -12f), tint);
            Draw.TextCentered(TFGame.OpenSansFont, "to the Workshop Terms of Service", base.Position + new Vector2(0f, 12f), tint);
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            if (this.enabled)
            {
                Sounds.ui_click.Play();
            }
        }
    }
}
