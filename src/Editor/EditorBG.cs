/*
 * Assembles the editor's fixed backdrop as one entity holding five editor-atlas images: toolbar,
 * tower and level display, right bar, layer panel and palette panel. Each image is placed at a
 * fixed screen offset and drawn at double size.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class EditorBG : Entity
    {
        public EditorBG()
            : base(0)
        {
            this.Depth = 100000;
            Image image = new Image(TFGame.EditorAtlas["bg/toolbar"]);
            image.Position = new Vector2(0f, 0f);
            // With scale 2, each piece covers twice its atlas size, so offsets such as the palette
            // panel's (310, 540) are in doubled screen pixels.
            image.Scale = Vector2.One * 2f;
            this.Add(image);
            image = new Image(TFGame.EditorAtlas["bg/towerAndLevelDisplay"]);
            image.Position = new Vector2(0f, 60f);
            image.Scale = Vector2.One * 2f;
            this.Add(image);
            image = new Image(TFGame.EditorAtlas["bg/rightBar"]);
            image.Position = new Vector2(950f, 60f);
            image.Scale = Vector2.One * 2f;
            this.Add(image);
            image = new Image(TFGame.EditorAtlas["bg/layerPanel"]);
            image.Position = new Vector2(0f, 200f);
            image.Scale = Vector2.One * 2f;
            this.Add(image);
            image = new Image(TFGame.EditorAtlas["bg/palettePanel"]);
            image.Position = new Vector2(310f, 540f);
            image.Scale = Vector2.One * 2f;
            this.Add(image);
        }
    }
}
