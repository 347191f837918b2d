/*
 * Builds a strip of hot coals from 10-pixel animated tiles, with a 5-pixel-high hitbox tagged as
 * lava collider and light source. The constructor picks an end or middle tile for each 10-pixel
 * column, and DrawLight emits one light per column.
 */
using System;
using System.Collections.Generic;
using Monocle;
using System.Xml;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class HotCoals : LevelEntity
	{
		public HotCoals(Vector2 position, int width)
			: base(position)
		{
			this.Collider = new Hitbox(width, 5);
			this.Depth = -155;
			this.Tag(GameTags.HotCoals, GameTags.LavaCollider, GameTags.LightSource);

			List<Sprite<int>> tiles = new List<Sprite<int>>();
			if (width == 10)
				tiles.Add(GetSingleTile());
			else
			{
				// At the left screen edge a middle tile replaces the left end tile. The right edge
				// (X >= 320 - Width) is handled the same way below.
				if (this.X <= 0)
					tiles.Add(GetMiddleTile());
				else
					tiles.Add(GetLeftTile());

				// Width / 10 - 2 middle tiles fill the space between the two ends, so width 40
				// gives end, middle, middle, end.
				for (int i = 1; i < (int)(this.Width / 10) - 1; i++)
					tiles.Add(GetMiddleTile());

				if (this.X >= 320 - this.Width)
					tiles.Add(GetMiddleTile());
				else
					tiles.Add(GetRightTile());
			}
			for (int i = 0; i < tiles.Count; i++)
			{
				tiles[i].X = i * 10;
				Add(tiles[i]);
			}
		}

		public HotCoals(XmlElement xml)
			: this(xml.Position(), xml.AttrInt("width"))
		{
		}

		private Sprite<int> GetMiddleTile()
		{
			return GetSpriteIndex(Calc.Range(Calc.Random, 1, TFGame.Atlas["hotCoals"].Width / 10 - 4));
		}

		private Sprite<int> GetLeftTile()
		{
			return GetSpriteIndex(0);
		}

		private Sprite<int> GetRightTile()
		{
			return GetSpriteIndex(TFGame.Atlas["hotCoals"].Width / 10 - 2);
		}

		private Sprite<int> GetSingleTile()
		{
			return GetSpriteIndex(TFGame.Atlas["hotCoals"].Width / 10 - 1);
		}

		private Sprite<int> GetSpriteIndex(int xIndex)
		{
			int xTiles = TFGame.Atlas["hotCoals"].Width / 10;
			int yTiles = TFGame.Atlas["hotCoals"].Height / 10;

			var sprite = new Sprite<int>(TFGame.Atlas["hotCoals"], 10, 10);
			sprite.Y = -2;
			// Each atlas row is one animation frame and the column stays fixed. With 6 columns and
			// 3 rows, column 4 animates through frames 4, 10 and 16.
			int[] animation = new int[yTiles];
			for (int i = 0; i < yTiles; i++)
				animation[i] = i * xTiles + xIndex;
			sprite.Add(0, 0.3f, true, animation);
			sprite.Play(0, false);

			return sprite;
		}

		public override void DrawLight(LightingLayer layer)
		{
			Vector2 start = this.Position;
			// Moves the entity to each column's centre (i + 5) so the base light is drawn once per
			// tile. The original position is restored after the loop.
			for (int i = 0; i < this.Width; i += 10)
            {
				this.Position = start + Vector2.UnitX * (i + 5);
				base.DrawLight(layer);
            }
			this.Position = start;
		}
	}
}
