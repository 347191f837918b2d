/*
 * Autotiler: turns a grid of filled cells into tile ids (-1 for none) using AutotileData rules and,
 * when given a Tilemap that is tiling, stamps each tile into it. A second grid can mark further
 * cells that count as filled neighbours without being tiled themselves. Cells beyond the edge
 * count as filled, or wrap around to the other side.
 */
namespace Monocle
{
	public static class Tiler
	{
		public enum EdgeBehavior { Filled, Wrap };

		public static int[,] Tile(bool[,] bits, AutotileData autotileData, Tilemap tilemap = null, int tileWidth = 10, int tileHeight = 10, EdgeBehavior wrap = EdgeBehavior.Filled)
		{
			return Tile(bits, null, autotileData, tilemap, tileWidth, tileHeight, wrap);
		}

		public static int[,] Tile(bool[,] bits, bool[,] also, AutotileData autotileData, Tilemap tilemap = null, int tileWidth = 10, int tileHeight = 10, EdgeBehavior wrap = EdgeBehavior.Filled)
		{
			int width = bits.GetLength(0);
			int height = bits.GetLength(1);
			int[,] tiles = new int[width, height];
			bool[] neighbours = new bool[9];
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					tiles[x, y] = -1;
					if (!bits[x, y])
						continue;
					for (int i = 0; i < 9; i++)
						neighbours[i] = Filled(bits, also, x + i % 3 - 1, y + i / 3 - 1, wrap);
					tiles[x, y] = autotileData.GetTile(neighbours);
					if (tilemap != null)
						tilemap.DrawTile(tiles[x, y], x * tileWidth, y * tileHeight);
				}
			}
			return tiles;
		}

		private static bool Filled(bool[,] bits, bool[,] also, int x, int y, EdgeBehavior wrap)
		{
			int width = bits.GetLength(0);
			int height = bits.GetLength(1);
			if (x < 0 || y < 0 || x >= width || y >= height)
			{
				if (wrap != EdgeBehavior.Wrap)
					return true;
				x = (x + width) % width;
				y = (y + height) % height;
			}
			return bits[x, y] || (also != null && also[x, y]);
		}
	}
}
