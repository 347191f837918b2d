/*
 * A read-only tag label, stored upper-cased, drawn as a faint box whose width follows the text,
 * with the text centred at twice scale.
 */
using Monocle;
using System;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SubmitTag : EditorUI
    {
        public const int Y_SEP = 34;

        private const float pad = 6f;
        private const float margin = 2f;

        private string tag;

        public SubmitTag(string tag)
            : base(Vector2.Zero, 0, 30, 0, -15)
        {
            this.tag = tag.ToUpperInvariant();
            // The text is drawn at scale 2, so the box is the measured width plus padding, then
            // doubled. Shifting the collider left by half that width centres the box on Position.
            Collider.Width = (TFGame.Font.MeasureString(this.tag).X + pad) * 2;
            Collider.Position.X = -Collider.Width / 2;
        }

        public override void Render()
        {
            Draw.Rect(Left, Top, Width, Height, Color.White * 0.1f);
            Draw.TextCentered(TFGame.Font, this.tag, Position, Color.White * 0.4f, 2);
        }

        public float Size
        {
            // The extra 4 leaves a gap when tags are laid out one after another.
            get { return Collider.Width + 4; }
        }
    }
}
