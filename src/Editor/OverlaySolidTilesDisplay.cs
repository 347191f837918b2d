/*
 * Draws a preview of the editor's current solid and background tilesets. A 16 by 8 tile sample is
 * autotiled from two fixed bit masks. It is drawn with the editing background and foreground into
 * an offscreen 160 by 80 render target, then shown scaled up next to the raw tileset texture.
 * Refresh rebuilds the tile grids and has to run after the editing tileset changes; PreRender
 * fills the canvas each frame before Render draws it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using TowerFall;

namespace TowerFall.Editor
{
	public class OverlaySolidTilesDisplay : EditorUI
	{
		const int PREV_WIDTH = 160;
		const int PREV_HEIGHT = 80;
		/// <summary>
		/// The camera offset is added back when tiles are placed, so tile (x, y) lands at canvas
		/// pixel (x * 10, y * 10), and the 16 by 8 grid fills the 160 by 80 canvas exactly.
		/// </summary>
		const int CAMERA_X = 80;
		const int CAMERA_Y = 80;

		TilesetData tileset;
		TilesetData bgTileset;
		Subtexture previewTexture;
		RenderTarget2D canvas;
		Background background;
		Background foreground;

		int[,] tiles;
		int[,] bgTiles;
		Vector2 tilesOffset;
		Vector2 previewOffset;

		bool[,] tileMask;
		bool[,] bgTileMask;

		public OverlaySolidTilesDisplay(Vector2 position)
			: base(position, 0, 0, 0, 0)
		{
			// Each mask is 16 columns by 8 rows, matching the grid that PreRender loops over.
			tileMask = Calc.GetBitData(
				"1111000000000000\r\n" +
				"1111000011110010\r\n" +
				"1111000011100010\r\n" +
				"1100000011100010\r\n" +
				"1100000000000010\r\n" +
				"1100000000000000\r\n" +
				"1110001111000011\r\n" +
				"1111000000000011"
			, 16, 8);
			bgTileMask = Calc.GetBitData(
				"1111111111000000\r\n" +
				"1111111111000000\r\n" +
				"1111110000000000\r\n" +
				"1111110000000111\r\n" +
				"1111100000000111\r\n" +
				"1111111100000111\r\n" +
				"1111111100000111\r\n" +
				"1111111100000011"
			, 16, 8);
		}

		public override void Added()
		{
			base.Added();
			canvas = new RenderTarget2D(Engine.Instance.GraphicsDevice, PREV_WIDTH, PREV_HEIGHT);
			
			background = this.Editor.GetEditingBackground();
			foreground = this.Editor.GetEditingForeground();

			tilesOffset = new Vector2(-250, 0);
			previewOffset = new Vector2(70, 0);

			bgTileset = this.Editor.GetEditingBGTileset();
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
			// After the graphics device is lost, the render target is recreated and the editing
			// background and tilesets are fetched again.
			canvas = new RenderTarget2D(Engine.Instance.GraphicsDevice, PREV_WIDTH, PREV_HEIGHT);
			
			background = this.Editor.GetEditingBackground();
			tileset = this.Editor.GetEditingTileset();
			bgTileset = this.Editor.GetEditingBGTileset();
		}

		public void Refresh()
		{
			// Each autotiling pass runs with random seed 0 pushed and then popped, so the same
			// tileset gives the same tile variants on every refresh and the outer random sequence
			// is left as it was.
			Calc.PushRandom(0);
			tileset = this.Editor.GetEditingTileset();
			tiles = Tiler.Tile(tileMask, tileset.AutotileData);
			Calc.PopRandom();

			Calc.PushRandom(0);
			// The background pass also receives the solid mask as well as its own.
			bgTiles = Tiler.Tile(bgTileMask, tileMask, bgTileset.AutotileData);
			Calc.PopRandom();

			// Tileset textures taller than 140 pixels are cropped to their top-left 40 by 110 area
			// for the side preview.
			previewTexture =
				(tileset.Texture.Height > 140)
				? new Subtexture(tileset.Texture, 0, 0, 40, 110)
				: tileset.Texture;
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
			
			background.SimpleRender();
			for (int x = 0; x < 16; x++)
			{
				for (int y = 0; y < 8; y++)
				{
					Vector2 at = new Vector2(CAMERA_X + x * 10, CAMERA_Y + y * 10);
					// -1 marks an empty cell. Background tiles are drawn before solid tiles in
					// each cell, so solids sit on top.
					if (bgTiles[x, y] != -1)
						Draw.Texture(bgTileset.Texture, GetTileRect(bgTileset.Texture, bgTiles[x, y]), at, Color.White);
					if (tiles[x, y] != -1)
						Draw.Texture(tileset.Texture, GetTileRect(tileset.Texture, tiles[x, y]), at, Color.White);
				}
			}
			if (foreground != null)
				foreground.SimpleRender();

			Draw.SpriteBatch.End();
		}

		public override void Render()
		{
			Vector2 p = this.Position + tilesOffset;
			// The frame is the texture's doubled size plus 3 pixels on each side, centred on p.
			Draw.HollowRect(p.X - previewTexture.Width - 3, p.Y - previewTexture.Height - 3, previewTexture.Width * 2 + 6, previewTexture.Height * 2 + 6, Color.White * 0.8f);
			Draw.TextureCentered(previewTexture, p, Color.White, 2, 0);

			p = this.Position + previewOffset;
			// The canvas is drawn at scale 3 around its centre, so it covers 480 by 240; the frame
			// adds 3 pixels on each side, giving 486 by 246.
			Draw.HollowRect(p.X - 243, p.Y - 123, 486, 246, Color.White);
			if (!canvas.IsDisposed)
				if (!canvas.IsContentLost)
					Draw.SpriteBatch.Draw(canvas, p, null, Color.White, 0, new Vector2(PREV_WIDTH / 2, PREV_HEIGHT / 2), 3, SpriteEffects.None, 0);
		}

		private Rectangle GetTileRect(Subtexture sub, int id)
		{
			// Tiles are 10 pixels square, numbered row by row. With a texture 160 pixels wide,
			// xCount is 16, so id 20 maps to the rectangle at (40, 10).
			int xCount = sub.Width / 10;
			return new Rectangle((id % xCount) * 10, (id / xCount) * 10, 10, 10);
		}
	}
}
