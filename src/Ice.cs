/*
 * A thin strip of ice that lava melts 10 pixels at a time from the side it touches, fading out the
 * tiles it replaces. OnLavaCollide shrinks the hitbox and either rebuilds or clears the tile row,
 * keeping the previous row in oldTiles. Update runs only while that old row fades. Afterwards it
 * deactivates and removes the entity once no tiles are left.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class Ice : LevelEntity
	{
		private Rectangle[] tiles;

		private Rectangle[] oldTiles;

		private int oldTilesXOffset;

		private float oldTilesAlpha;

		public Ice(Vector2 position, int width)
			: base(position)
		{
			Collider = new Hitbox(width, 5f);
			base.Depth = -155;
			Tag(GameTags.Ice, GameTags.LavaCollider);
			// The strip starts inactive because Update only has work while old tiles fade.
			base.Active = false;
			BuildTiles();
		}

		public Ice(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width"))
		{
		}

		public override void OnLavaCollide(Lava lava)
		{
			if (lava.Side == Lava.LavaSide.Left)
			{
				Collider.Width -= 10f;
				// Trimming the left side shifts X right, so the old row is drawn 10 pixels back,
				// where it was.
				X += 10f;
				oldTilesXOffset = -10;
				if (base.Width <= 0f)
				{
					ClearTiles();
				}
				else
				{
					BuildTiles();
				}
			}
			else if (lava.Side == Lava.LavaSide.Right)
			{
				Collider.Width -= 10f;
				oldTilesXOffset = 0;
				if (base.Width <= 0f)
				{
					ClearTiles();
				}
				else
				{
					BuildTiles();
				}
			}
			else
			{
				// Any other side melts the whole strip at once.
				oldTilesXOffset = 0;
				ClearTiles();
			}
		}

		public override void Update()
		{
			// At 0.1 per unit, the fade lasts 10 units.
			oldTilesAlpha -= 0.1f * Engine.TimeMult;
			if (oldTilesAlpha <= 0f)
			{
				oldTiles = null;
				base.Active = false;
				if (tiles == null)
				{
					RemoveSelf();
				}
			}
		}

		public override void Render()
		{
			if (tiles != null)
			{
				for (int i = 0; i < tiles.Length; i++)
				{
					Draw.Texture(TFGame.Atlas, tiles[i], Position + Vector2.UnitX * 10f * (float)i, Color.White);
				}
			}
			if (oldTiles != null)
			{
				for (int j = 0; j < oldTiles.Length; j++)
				{
					Draw.Texture(TFGame.Atlas, oldTiles[j], Position + Vector2.UnitX * (float)(10 * j + oldTilesXOffset), Color.White * oldTilesAlpha);
				}
			}
		}

		private void ClearTiles()
		{
			oldTiles = tiles;
			oldTilesAlpha = 1f;
			base.Active = true;
			base.Collidable = false;
			tiles = null;
		}

		private void BuildTiles()
		{
			if (tiles != null)
			{
				oldTiles = tiles;
				oldTilesAlpha = 1f;
				base.Active = true;
			}
			if (base.Width == 10f)
			{
				tiles = new Rectangle[1]
				{
					GetSingleTile()
				};
				return;
			}
			tiles = new Rectangle[(int)base.Width / 10];
			// Ends that touch the 0 or 320 screen edges use middle tiles instead of caps.
			if (X <= 0f)
			{
				tiles[0] = GetMiddleTile();
			}
			else
			{
				tiles[0] = GetLeftTile();
			}
			if (X >= 320f - base.Width)
			{
				tiles[tiles.Length - 1] = GetMiddleTile();
			}
			else
			{
				tiles[tiles.Length - 1] = GetRightTile();
			}
			for (int i = 1; i < tiles.Length - 1; i++)
			{
				tiles[i] = GetMiddleTile();
			}
		}

		/// <summary>
		/// The ice sheet is laid out with the left cap at index 0, middle variants after it, the
		/// right cap second to last and the single tile last.
		/// </summary>
		private Rectangle GetMiddleTile()
		{
			return GetRect(Calc.Range(Calc.Random, 1, TFGame.Atlas["ice"].Width / 10 - 4));
		}

		private Rectangle GetLeftTile()
		{
			return GetRect(0);
		}

		private Rectangle GetRightTile()
		{
			return GetRect(TFGame.Atlas["ice"].Width / 10 - 2);
		}

		private Rectangle GetSingleTile()
		{
			return GetRect(TFGame.Atlas["ice"].Width / 10 - 1);
		}

		/// <summary>
		/// Converts a 10-pixel cell index into an absolute rectangle inside the atlas, which Render
		/// draws from.
		/// </summary>
		private Rectangle GetRect(int id)
		{
			return TFGame.Atlas["ice"].GetAbsoluteClipRect(new Rectangle(10 * id, 0, 10, 10));
		}
	}
}
