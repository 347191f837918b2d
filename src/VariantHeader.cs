/*
 * A label with no action, drawn in the active color and left-justified 20 px left of its position;
 * it fades with Alpha.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class VariantHeader : VariantItem
    {
        private string title;

        public VariantHeader(string title)
        {
            this.title = title;
        }

        public override void Render()
        {
            Draw.TextJustify(TFGame.Font, title, Position + new Vector2(-20, 5), ActiveSelection * Alpha, new Vector2(0, 0.5f));
        }

        /// <summary>
        /// Empty, so confirming a header does nothing.
        /// </summary>
        protected override void OnConfirm()
        {
        }
    }
}
