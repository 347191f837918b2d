/*
 * Renders a small live preview of the tower's background tileset behind its foreground tiles, plus
 * an enlarged view of the whole background tileset texture. Two fixed 16 by 8 masks are autotiled
 * into tile index grids: the foreground grid in Added, and the background grid in Refresh, which
 * the tileset buttons call after a change. PreRender draws the background, both grids and the
 * foreground into a 160 by 50 render target. Render frames the tileset texture at double size and
 * the target at triple size. The target is created in Added and HandleGraphicsDispose and disposed
 * in Removed and SceneEnd.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
    public class OverlayBGTilesDisplay : EditorUI
    {
        private const int PREV_WIDTH = 160;
        private const int PREV_HEIGHT = 50;
        /// <summary>
        /// PreRender applies this camera offset as a negative translation, and tiles are placed at
        /// the offset plus their grid position, so grid cell (0,0) lands at the canvas's top-left
        /// corner.
        /// </summary>
        private const int CAMERA_X = 80;
        private const int CAMERA_Y = 95;
        private TilesetData tileset;
        private TilesetData bgTileset;
        private Subtexture previewTexture;

        // The target
        RenderTarget2D canvas;
        private Background background;
        private Background foreground;
        private int[,] tiles;
        private int[,] bgTiles;
        private Vector2 tilesOffset;
        private Vector2 previewOffset;
        private bool[,] tileMask;
        private bool[,] bgTileMask;

        public OverlayBGTilesDisplay(Vector2 position)
            : base(position, 0, 0, 0, 0)
        {
            // Parsed into a 16 by 8 bool grid; only its first 16 by 5 cells fit the 160 by 50
            // canvas when drawn.
            tileMask = Calc.GetBitData(
                "1111000000000000\r\n" +
                "1111000011110010\r\n" +
                "1111000011100010\r\n" +
                "1100000011100010\r\n" +
                "1100000000000010\r\n" +
                "1100000000000000\r\n" +
                "1110001111000011\r\n" +
                "1111000000000011", 16, 8);

            bgTileMask = Calc.GetBitData(
                "1111111111000000\r\n" +
                "1111111111000000\r\n" +
                "1111110000000000\r\n" +
                "1111110000000111\r\n" +
                "1111100000000111\r\n" +
                "1111111100000111\r\n" +
                "1111111100000111\r\n" +
                "1111111100000011", 16, 8);
        }

        public override void Added()
        {
            base.Added();
            canvas = new RenderTarget2D(Engine.Instance.GraphicsDevice, PREV_WIDTH, PREV_HEIGHT);
            background = Editor.GetEditingBackground();
            foreground = Editor.GetEditingForeground();
            // These offsets place the tileset texture above the display's Position and the scene
            // preview below it.
            tilesOffset = new Vector2(0, -72.5f);
            previewOffset = new Vector2(0, 57.5f);
            // A fixed seed makes the autotiler's random choices the same every time; PopRandom
            // then restores the previous random state.
            Calc.PushRandom(0);
            tileset = Editor.GetEditingTileset();
            tiles = Tiler.Tile(tileMask, tileset.AutotileData);
            Calc.PopRandom();
            Refresh();
        }

        public override void Removed()
        {
            base.Removed();
            canvas.Dispose();
        }

        public override void SceneEnd()
        {
            base.SceneEnd();
            canvas.Dispose();
        }

        public override void HandleGraphicsDispose()
        {
            base.HandleGraphicsDispose();
            canvas = new RenderTarget2D(Engine.Instance.GraphicsDevice, PREV_WIDTH, PREV_HEIGHT);
            background = Editor.GetEditingBackground();
            tileset = Editor.GetEditingTileset();
            bgTileset = Editor.GetEditingBGTileset();
        }

        /// <summary>
        /// Refreshes the background tileset and its tile data.
        /// </summary>
        public void Refresh()
        {
            // Compute tile data
            Calc.PushRandom(0);
            bgTileset = Editor.GetEditingBGTileset();
            // Tiles the background mask, passing the foreground mask to the tiler as well.
            bgTiles = Tiler.Tile(bgTileMask, tileMask, bgTileset.AutotileData);
            Calc.PopRandom();
            previewTexture = bgTileset.Texture;
        }

        public override void Update()
        {
            base.Update();
            background.Update();
            if (foreground != null)
                foreground.Update();
        }

        public override void PreRender()
        {
            Engine.Instance.GraphicsDevice.SetRenderTarget(canvas);
            Engine.Instance.GraphicsDevice.Clear(Color.Black);
            Draw.SpriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone,
                null,
                Matrix.CreateTranslation(-CAMERA_X, -CAMERA_Y, 0)
            );
            // Draw

            background.SimpleRender();
            // Tiles are 10 pixels, so 160/10 gives 16 columns and 50/10 gives 5 rows. A cell
            // holding -1 is empty. The background tile is drawn first so the foreground tile
            // covers it.
            for (int x = 0; x < PREV_WIDTH / 10; x += 1)
            {
                for (int y = 0; y < PREV_HEIGHT / 10; y += 1)
                {
                    Vector2 position = new Vector2(CAMERA_X + (x * 10), CAMERA_Y + (y * 10));
                    if (bgTiles[x, y] != -1)
                        Draw.Texture(bgTileset.Texture, GetTileRect(bgTileset.Texture, bgTiles[x, y]), position, Color.White);
                    if (tiles[x, y] != -1)
                        Draw.Texture(tileset.Texture, GetTileRect(tileset.Texture, tiles[x, y]), position, Color.White);
                }
            }
            if (foreground != null)
                foreground.SimpleRender();
            Draw.SpriteBatch.End();
        }

        public override void Render()
        {
            Vector2 tilesPosition = Position + tilesOffset;
            // The texture is drawn centered at scale 2, so its frame starts one width and one
            // height back from the center and spans twice the size, with a 3-pixel margin.
            Draw.HollowRect(
                tilesPosition.X - previewTexture.Width - 3,
                tilesPosition.Y - previewTexture.Height - 3,
                previewTexture.Width * 2 + 6,
                previewTexture.Height * 2 + 6,
                Color.White * 0.8f);
            Draw.TextureCentered(previewTexture, tilesPosition, Color.White, 2f);

            Vector2 previewPosition = Position + previewOffset;
            // The canvas is drawn centered at scale 3, which makes it 480 by 150, so the frame
            // starts 240+3 left and 75+3 up.
            Draw.HollowRect(previewPosition.X - (PREV_WIDTH*3) / 2 - 3, previewPosition.Y - (PREV_HEIGHT*3) / 2 - 3, PREV_WIDTH*3 + 6, PREV_HEIGHT*3 + 6, Color.White);

            // A disposed or lost target is skipped; HandleGraphicsDispose builds a new one.
            if (!canvas.IsDisposed && !canvas.IsContentLost)
                Draw.SpriteBatch.Draw(
                    canvas,
                    previewPosition, null, Color.White, 0f,
                    new Vector2(PREV_WIDTH / 2, PREV_HEIGHT / 2),
                    3f,
                    SpriteEffects.None, 0f
                );
        }

        private Rectangle GetTileRect(Subtexture sub, int id)
        {
            // Tile ids run row by row across the texture. For a 160-wide texture there are 16
            // columns, so id 37 gives the 10 by 10 rectangle at (50, 20).
            int tileColumns = sub.Width / 10;
            return new Rectangle((id % tileColumns) * 10, (id / tileColumns) * 10, 10, 10);
        }
    }
}
