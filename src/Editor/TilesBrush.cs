/*
 * A rectangular block of tileset indices used as a paint brush: Tiles[x, y] holds the index for
 * column x and row y, and -1 marks a cell with no tile. A brush is Contiguous when its indices
 * form a rectangle cut straight from the tileset, and only such brushes can be shifted by the Move
 * methods, one tile at a time. GetTileChanges and CanDrawAt lay the brush onto a 32 by 24 tile
 * grid, and RenderPreview draws it semi-transparent at 10 pixels per tile. Tiles and temp are
 * references, so copies of this struct share them and see each other's changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public struct TilesBrush
	{
		public int[,] Tiles;
		public bool Contiguous;

		/// <summary>
		/// Buffer returned by both GetTileChanges overloads; it is cleared on each call, so a
		/// caller must finish with one result before asking for the next.
		/// </summary>
		private List<Tuple<Point, int>> temp;

		public TilesBrush(int tile)
		{
			this.Tiles = new int[,]
			{
				{
					tile
				}
			};
			this.Contiguous = true;
			this.temp = new List<Tuple<Point, int>>();
		}

		public TilesBrush(Point tileAt, int tilesAcross)
		{
			// With 16 tiles across, cell (3, 2) becomes index 3 + 2 * 16 = 35.
			int tile = tileAt.X + tileAt.Y * tilesAcross;
			this.Tiles = new int[,]
			{
				{
					tile
				}
			};
			this.Contiguous = true;
			this.temp = new List<Tuple<Point, int>>();
		}

		public TilesBrush(Point tileStart, Point tileEnd, int tilesAcross)
		{
			if (tileStart == tileEnd)
			{
				int tile = tileStart.X + tileStart.Y * tilesAcross;
				this.Tiles = new int[,]
				{
					{
						tile
					}
				};
			}
			else
			{
				// Normalizes the two corners so dragging in any direction gives the same block;
				// from (5, 1) to (3, 2) fills 3 by 2 cells starting at index 3 + 1 * tilesAcross.
				Point topLeft = default(Point);
				topLeft.X = Math.Min(tileStart.X, tileEnd.X);
				topLeft.Y = Math.Min(tileStart.Y, tileEnd.Y);
				Point bottomRight = default(Point);
				bottomRight.X = Math.Max(tileStart.X, tileEnd.X);
				bottomRight.Y = Math.Max(tileStart.Y, tileEnd.Y);
				this.Tiles = new int[bottomRight.X - topLeft.X + 1, bottomRight.Y - topLeft.Y + 1];
				for (int i = 0; i < this.Tiles.GetLength(0); i++)
				{
					for (int j = 0; j < this.Tiles.GetLength(1); j++)
					{
						this.Tiles[i, j] = topLeft.X + i + (topLeft.Y + j) * tilesAcross;
					}
				}
			}
			this.Contiguous = true;
			this.temp = new List<Tuple<Point, int>>();
		}

		public TilesBrush(int[,] tiles)
		{
			this.Tiles = tiles;
			this.temp = new List<Tuple<Point, int>>();
			this.Contiguous = true;
			for (int i = 0; i < tiles.GetLength(0); i++)
			{
				for (int j = 0; j < tiles.GetLength(1); j++)
				{
					// Compares each entry with the top-left index plus its column plus 20 times
					// its row; the first mismatch marks the brush non-contiguous and ends the
					// check.
					if (tiles[i, j] != tiles[0, 0] + i + j * 20)
					{
						this.Contiguous = false;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Returns quietly for a missing, non-contiguous or all-empty brush.
		/// </summary>
		public void MoveLeft(int tilesAcross)
		{
			if (this.Tiles == null || !this.Contiguous || this.Empty)
			{
				return;
			}
			Sounds.ed_shiftLeft.Play(160f, 1f);
			// A one-column brush wraps within each row: with 16 across, index 32 (column 0)
			// becomes 47, while 35 becomes 34. A wider brush moves only when its left column is
			// not at column 0, though the sound plays either way.
			if (this.Width == 1)
			{
				for (int i = 0; i < this.Height; i++)
				{
					if (this.Tiles[0, i] % tilesAcross == 0)
					{
						this.Tiles[0, i] += tilesAcross - 1;
					}
					else
					{
						this.Tiles[0, i]--;
					}
				}
				return;
			}
			if (this.Tiles[0, 0] % tilesAcross > 0)
			{
				for (int j = 0; j < this.Width; j++)
				{
					for (int k = 0; k < this.Height; k++)
					{
						this.Tiles[j, k]--;
					}
				}
			}
		}

		public void MoveRight(int tilesAcross)
		{
			if (this.Tiles == null || !this.Contiguous || this.Empty)
			{
				return;
			}
			Sounds.ed_shiftRight.Play(160f, 1f);
			// Mirror of MoveLeft: a one-column brush wraps from the last column back to column 0,
			// and a wider brush stays put when its right column is already the last one.
			if (this.Width == 1)
			{
				for (int i = 0; i < this.Height; i++)
				{
					if (this.Tiles[0, i] % tilesAcross == tilesAcross - 1)
					{
						this.Tiles[0, i] -= tilesAcross - 1;
					}
					else
					{
						this.Tiles[0, i]++;
					}
				}
				return;
			}
			if (this.Tiles[this.Width - 1, 0] % tilesAcross < tilesAcross - 1)
			{
				for (int j = 0; j < this.Width; j++)
				{
					for (int k = 0; k < this.Height; k++)
					{
						this.Tiles[j, k]++;
					}
				}
			}
		}

		public void MoveDown(int tilesAcross, int totalTiles)
		{
			if (this.Tiles == null || !this.Contiguous || this.Empty)
			{
				return;
			}
			Sounds.ed_shiftDown.Play(160f, 1f);
			// A one-row brush wraps to the top: with 16 across and 256 tiles, index 250 becomes
			// 266 % 256 = 10. A taller brush moves only when its bottom-left index is above the
			// last row.
			if (this.Height == 1)
			{
				for (int i = 0; i < this.Width; i++)
				{
					this.Tiles[i, 0] += tilesAcross;
					this.Tiles[i, 0] %= totalTiles;
				}
				return;
			}
			if (this.Tiles[0, this.Height - 1] < totalTiles - tilesAcross)
			{
				for (int j = 0; j < this.Width; j++)
				{
					for (int k = 0; k < this.Height; k++)
					{
						this.Tiles[j, k] += tilesAcross;
					}
				}
			}
		}

		public void MoveUp(int tilesAcross, int totalTiles)
		{
			if (this.Tiles == null || !this.Contiguous || this.Empty)
			{
				return;
			}
			Sounds.ed_shiftUp.Play(160f, 1f);
			if (this.Height == 1)
			{
				for (int i = 0; i < this.Width; i++)
				{
					// Adding totalTiles - tilesAcross before the modulo steps up one row without
					// going negative: index 5 becomes (5 + 240) % 256 = 245 on the bottom row.
					this.Tiles[i, 0] += totalTiles - tilesAcross;
					this.Tiles[i, 0] %= totalTiles;
				}
				return;
			}
			// A taller brush stays put when its top row is already row 0.
			if (this.Tiles[0, 0] >= tilesAcross)
			{
				for (int j = 0; j < this.Width; j++)
				{
					for (int k = 0; k < this.Height; k++)
					{
						this.Tiles[j, k] -= tilesAcross;
					}
				}
			}
		}

		public Point GetTopLeft(int tilesAcross)
		{
			// Reads the position from the top-left entry, which for a contiguous brush is its
			// smallest index.
			return new Point(this.Tiles[0, 0] % tilesAcross, this.Tiles[0, 0] / tilesAcross);
		}

		public List<Tuple<Point, int>> GetTileChanges(Point from)
		{
			this.temp.Clear();
			for (int i = 0; i < this.Width; i++)
			{
				for (int j = 0; j < this.Height; j++)
				{
					Point item = from;
					item.X += i;
					item.Y += j;
					// Cells past the right or bottom edge wrap to the other side of the 32 by 24
					// grid.
					item.X %= 32;
					item.Y %= 24;
					this.temp.Add(new Tuple<Point, int>(item, this.Tiles[i, j]));
				}
			}
			return this.temp;
		}

		public List<Tuple<Point, int>> GetTileChanges(TilesLayer layer, Rectangle rect)
		{
			this.temp.Clear();
			// Repeats the brush across the rectangle by indexing with i % Width and j % Height; a
			// 2-wide brush over 5 columns uses columns 0, 1, 0, 1, 0. Only cells whose current
			// tile differs are returned.
			for (int i = 0; i < rect.Width; i++)
			{
				for (int j = 0; j < rect.Height; j++)
				{
					Point point = new Point(rect.X, rect.Y);
					point.X += i;
					point.Y += j;
					// Drops cells outside the grid; the break leaves only the loop over the
					// current column.
					if (point.X >= 32 || point.Y >= 24)
					{
						break;
					}
					if (layer.TileData[point.X, point.Y] != this.Tiles[i % this.Width, j % this.Height])
					{
						this.temp.Add(new Tuple<Point, int>(point, this.Tiles[i % this.Width, j % this.Height]));
					}
				}
			}
			return this.temp;
		}

		/// <summary>
		/// True as soon as one covered cell, wrapped onto the grid, differs from the brush, meaning
		/// painting here would change something.
		/// </summary>
		public bool CanDrawAt(Point at, TilesLayer data)
		{
			for (int i = 0; i < this.Width; i++)
			{
				for (int j = 0; j < this.Height; j++)
				{
					Point wrappedAt = new Point(at.X + i, at.Y + j);
					wrappedAt.X %= 32;
					wrappedAt.Y %= 24;
					if (data[wrappedAt] != this.Tiles[i, j])
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool HasTiles
		{
			get
			{
				return this.Tiles != null;
			}
		}

		public bool Empty
		{
			get
			{
				int[,] tiles = this.Tiles;
				int upperBound = tiles.GetUpperBound(0);
				int upperBound2 = tiles.GetUpperBound(1);
				for (int i = tiles.GetLowerBound(0); i <= upperBound; i++)
				{
					for (int j = tiles.GetLowerBound(1); j <= upperBound2; j++)
					{
						if (tiles[i, j] != -1)
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		public int Width
		{
			get
			{
				if (this.Tiles == null)
				{
					return 0;
				}
				return this.Tiles.GetLength(0);
			}
		}

		public int Height
		{
			get
			{
				if (this.Tiles == null)
				{
					return 0;
				}
				return this.Tiles.GetLength(1);
			}
		}

		public void RenderPreview(Subtexture tileset, Point at)
		{
			int tilesAcross = tileset.Width / 10;
			for (int i = 0; i < this.Width; i++)
			{
				for (int j = 0; j < this.Height; j++)
				{
					if (this.Tiles[i, j] != -1)
					{
						// Picks the 10 by 10 source cell from the index, then draws it at the
						// wrapped grid position at two-thirds opacity.
						Rectangle clippingRegion = new Rectangle(this.Tiles[i, j] % tilesAcross * 10, this.Tiles[i, j] / tilesAcross * 10, 10, 10);
						Draw.Texture(tileset, clippingRegion, new Vector2((float)((at.X + i) % 32 * 10), (float)((at.Y + j) % 24 * 10)), Color.White * 0.666f);
					}
				}
			}
			// A non-contiguous brush also gets its outline repeated 320 and 240 pixels to the left
			// and up, one grid width and height, so a brush wrapping past the right or bottom edge
			// shows its frame on the wrapped side too.
			if (!this.Contiguous)
			{
				Draw.HollowRect((float)(at.X * 10), (float)(at.Y * 10), (float)(this.Width * 10), (float)(this.Height * 10), Color.Yellow * 0.5f);
				Draw.HollowRect((float)(at.X * 10 - 320), (float)(at.Y * 10), (float)(this.Width * 10), (float)(this.Height * 10), Color.Yellow * 0.5f);
				Draw.HollowRect((float)(at.X * 10), (float)(at.Y * 10 - 240), (float)(this.Width * 10), (float)(this.Height * 10), Color.Yellow * 0.5f);
				Draw.HollowRect((float)(at.X * 10 - 320), (float)(at.Y * 10 - 240), (float)(this.Width * 10), (float)(this.Height * 10), Color.Yellow * 0.5f);
			}
		}

		public void RenderPreview(Subtexture tileset, Rectangle rect)
		{
			int tilesAcross = tileset.Width / 10;
			for (int i = 0; i < rect.Width; i++)
			{
				for (int j = 0; j < rect.Height; j++)
				{
					// Tiles the brush over the rectangle without wrapping, skipping -1 cells.
					if (this.Tiles[i % this.Tiles.GetLength(0), j % this.Tiles.GetLength(1)] != -1)
					{
						Rectangle clippingRegion = new Rectangle(this.Tiles[i % this.Width, j % this.Height] % tilesAcross * 10, this.Tiles[i % this.Width, j % this.Height] / tilesAcross * 10, 10, 10);
						Draw.Texture(tileset, clippingRegion, new Vector2((float)((rect.X + i) * 10), (float)((rect.Y + j) * 10)), Color.White * 0.666f);
					}
				}
			}
		}
	}
}
