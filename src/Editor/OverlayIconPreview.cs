/*
 * Shows a 4x scaled preview of the tower's level block: the chosen tile's texture, with the 16 by
 * 16 icon bitmap drawn over it in the solid color and an edge color beneath.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class OverlayIconPreview : EditorUI
    {
        private Image image;

        public OverlayIconPreview(Vector2 position)
            : base(position, 120, 120, -60, -60)
        {
            image = new Image(TFGame.MenuAtlas["levelBlock"]);
            image.CenterOrigin();
            image.Scale = Vector2.One * 4;
            Add(image);
        }

        public override void Render()
        {
            image.SwapSubtexture(MapButton.GetBlockTexture(Editor.Tower.IconData.Tile));
            base.Render();

            // 16 cells at 4 pixels make the grid 64 wide, and 17 rows make it 68 tall, so (-32,
            // -34) centers the grid.
            Vector2 ofs = Position + new Vector2(-32, -34);
            Color solidColor = Editor.Tower.IconData.SolidColor;
            Color edgeColor = Editor.Tower.IconData.EdgeColor;

            for (int x = 0; x < 16; x++)
            {
                for (int y = 0; y < 17; y++)
                {
                    // The extra 17th row lets a cell just below a set one take the edge color,
                    // such as (3, 6) when (3, 5) is set.
                    if (y < 16 && Editor.Tower.IconData.Data[x, y])
                        Draw.Rect(ofs.X + x * 4, ofs.Y + y * 4, 4, 4, solidColor);
                    else if (y > 0 && Editor.Tower.IconData.Data[x, y - 1])
                        Draw.Rect(ofs.X + x * 4, ofs.Y + y * 4, 4, 4, edgeColor);
                }
            }
        }
    }
}
