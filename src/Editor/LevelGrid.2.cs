/*
 * Draws the editor's reference grid once onto a 640x480 canvas and then blits that canvas tinted
 * yellow each frame.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class LevelGrid : Entity
    {
        private Canvas canvas;

        public LevelGrid()
            : base(EditorScene.LevelUIPosition, 0)
        {
            HandleGraphicsReset();
        }

        public override void HandleGraphicsReset()
        {
            // The canvas is kept across resets and only redrawn.
            if (canvas == null)
                canvas = new Canvas(640, 480);

            Draw.BeginCanvas(canvas);
            for (int i = 1; i < 32; i++)
            {
                float alpha;
                if (i == 16) alpha = 0.3f;
                else if (i == 8 || i == 24) alpha = 0.2f;
                else alpha = 0.1f;
                Draw.Line(new Vector2(i * 20, 5), new Vector2(i * 20, 475), Color.White * alpha);
            }
            // 23 horizontal lines, brightest at 12 and brighter at 6 and 18.
            for (int i = 1; i < 24; i++)
            {
                float alpha;
                if (i == 12) alpha = 0.3f;
                else if (i == 6 || i == 18) alpha = 0.2f;
                else alpha = 0.1f;
                Draw.Line(new Vector2(5, i * 20), new Vector2(635, i * 20), Color.White * alpha);
            }
            Draw.SpriteBatch.End();
        }

        public override void Render()
        {
            Draw.Texture(canvas, Position, Color.Yellow);
        }
    }
}
