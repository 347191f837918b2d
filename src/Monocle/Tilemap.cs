/*
 * A grid of tiles rendered once into its own Canvas and then drawn like an image. SetTileset
 * picks the sheet (tiles numbered row by row); tiles are stamped between BeginTiling, which
 * clears the canvas and starts drawing into it (optionally shifted), and EndTiling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class Tilemap : GraphicsComponent
	{
		public Canvas Canvas { get; private set; }
		private Subtexture tileset;
		private int tileWidth;
		private int tileHeight;
		private int tileSep;
		private int columns;

		public Tilemap(int width, int height)
			: base(false)
		{
			Canvas = new Canvas(width, height);
		}

		public int Width
		{
			get { return Canvas.Width; }
		}

		public int Height
		{
			get { return Canvas.Height; }
		}

		public Vector2 HalfSize
		{
			get { return Canvas.HalfSize; }
		}

		public void SetTileset(Subtexture tileset, int tileWidth, int tileHeight, int tileSep = 0)
		{
			this.tileset = tileset;
			this.tileWidth = tileWidth;
			this.tileHeight = tileHeight;
			this.tileSep = tileSep;
			columns = (tileset.Width + tileSep) / (tileWidth + tileSep);
		}

		public void BeginTiling(BlendState blendState = null, int offsetX = 0, int offsetY = 0)
		{
			Draw.SetTarget(Canvas);
			Draw.Clear(Color.Transparent);
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, blendState ?? BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
				RasterizerState.CullNone, null, Matrix.CreateTranslation(offsetX, offsetY, 0));
		}

		public void DrawTile(int id, int x, int y)
		{
			if (id < 0)
				return;
			Rectangle source = new Rectangle((id % columns) * (tileWidth + tileSep), (id / columns) * (tileHeight + tileSep), tileWidth, tileHeight);
			Draw.SpriteBatch.Draw(tileset.Texture2D, new Vector2(x, y), tileset.GetAbsoluteClipRect(source), Color.White);
		}

		public void EndTiling()
		{
			Draw.SpriteBatch.End();
			Draw.ResetTarget();
		}

		public override void Render()
		{
			Draw.SpriteBatch.Draw(Canvas.Texture2D, RenderPosition, null, Color, Rotation, Origin, Scale, Effects, 0);
		}
	}
}
