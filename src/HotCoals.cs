/*
 * A strip of burning coals built from 10-pixel tiles. The constructor picks a cap or middle column
 * of the hotCoals atlas for each slot, and each tile animates by stepping down its column. The
 * strip is tagged as a lava collider and light source, and DrawLight emits one light per tile.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class HotCoals : LevelEntity
	{

		public HotCoals(Vector2 position, int width)
			: base(position)
		{
			// The hitbox spans the full width but is only 5 pixels tall.
			Collider = new Hitbox(width, 5f, 0, 0);
			Depth = -155;
			Tag(GameTags.HotCoals, GameTags.LavaCollider, GameTags.LightSource);
			var tiles = new List<Sprite<int>>();
			if (width == 10)
				tiles.Add(GetSingleTile());
			else
			{
				// A slot touching a screen edge (X at 0, or right edge at 320) gets a middle tile
				// instead of a cap, so the coals read as running offscreen. Width 40 gives four
				// slots: a left cap, two middles from the loop, and a right cap.
				if (X <= 0)
					tiles.Add(GetMiddleTile());
				else
					tiles.Add(GetLeftTile());

				for (int i = 1; i < (int)(Width / 10) - 1; i++)
					tiles.Add(GetMiddleTile());

				if (X >= (320 - Width))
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
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"))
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
			// The grid size is read from the plain hotCoals texture, but the frames come from the
			// suffixed one, so both must share the same 10-pixel grid.
			int cols = TFGame.Atlas["hotCoals"].Width / 10;
			int rows = TFGame.Atlas["hotCoals"].Height / 10;
			Sprite<int> sprite = new Sprite<int>(TFGame.Atlas["hotCoals" + Lava.Suffix], 10, 10, 0);
			sprite.Y = -2;
			int[] animation = new int[rows];
			for (int i = 0; i < rows; i++) {
				// Frames run down one column, one per row: with 8 columns and column 3, the frames
				// are 3, 11, 19 and so on.
				animation[i] = (i * cols) + xIndex;
			}
			sprite.Add(0, 0.3f, true, animation);
			sprite.Play(0, false);
			return sprite;
		}

		public override void DrawLight(LightingLayer layer)
		{
			var saved = Position;
			// Moves the entity to each tile's centre (i + 5) so the base light is drawn once per
			// tile, then puts the real position back.
			for (int i = 0; i < Width; i += 10)
			{
				Position = saved + (Vector2.UnitX * (i + 5));
				base.DrawLight(layer);
			}
			Position = saved;
		}
	}
}
