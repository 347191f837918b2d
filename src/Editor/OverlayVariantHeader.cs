/*
 * A text-only label that draws its title in white with a black outline. It is left-aligned and
 * vertically centred on its position, and its bounds have zero size.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class OverlayVariantHeader : EditorUI
    {
        string title;
        public OverlayVariantHeader(Vector2 position, string title) : base(position, 0, 0, 0, 0)
        {
            this.title = title;
        }

        public override void Render()
        {
            // A justify of (0, 0.5) anchors the text's left edge and vertical middle at Position.
            Draw.OutlineTextJustify(TFGame.Font, title, Position, Color.White, Color.Black, new Vector2(0, 0.5f), 2);
        }
    }
}
