/*
 * A solid granite block drawn as a grid of 10-pixel tiles from the graniteTiles texture. Added
 * chooses a source cell for every grid slot once, and Render then draws them. Render therefore
 * depends on Added having run first.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class GraniteBlock : Solid
	{
		private Rectangle[,] rects;

		public GraniteBlock(Vector2 position, int width, int height)
			: base(position, width, height, false)
		{
			Tag(GameTags.Granite);
		}

		public GraniteBlock(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "width", 10), Calc.AttrInt(xml, "height", 10))
		{
		}

		public override void Added()
		{
			base.Added();
			// Division truncates, so a 35-pixel width gives 3 columns.
			int columns = (int)(base.Width / 10f);
			int rows = (int)(base.Height / 10f);
			rects = new Rectangle[columns, rows];
			// The source sheet is a 4x4 grid of cells: a 3x3 border set in the top-left, column 30
			// for one-wide strips, row 30 for one-tall strips, and (30,30) for a lone cell.
			if (columns == 1 && rows == 1)
			{
				rects[0, 0] = new Rectangle(30, 30, 10, 10);
				return;
			}
			if (columns == 1)
			{
				rects[0, 0] = new Rectangle(30, 0, 10, 10);
				rects[0, rows - 1] = new Rectangle(30, 20, 10, 10);
				for (int i = 1; i < rows - 1; i++)
				{
					rects[0, i] = new Rectangle(30, 10, 10, 10);
				}
				return;
			}
			if (rows == 1)
			{
				rects[0, 0] = new Rectangle(0, 30, 10, 10);
				rects[columns - 1, 0] = new Rectangle(20, 30, 10, 10);
				for (int j = 1; j < columns - 1; j++)
				{
					rects[j, 0] = new Rectangle(10, 30, 10, 10);
				}
				return;
			}
			// Blocks of at least 2x2 get their corners first, then top and bottom edges, then side
			// edges and the interior. A 2x2 block uses only the corners.
			rects[0, 0] = new Rectangle(0, 0, 10, 10);
			rects[columns - 1, 0] = new Rectangle(20, 0, 10, 10);
			rects[0, rows - 1] = new Rectangle(0, 20, 10, 10);
			rects[columns - 1, rows - 1] = new Rectangle(20, 20, 10, 10);
			for (int k = 1; k < columns - 1; k++)
			{
				rects[k, 0] = new Rectangle(10, 0, 10, 10);
				rects[k, rows - 1] = new Rectangle(10, 20, 10, 10);
			}
			for (int l = 1; l < rows - 1; l++)
			{
				rects[0, l] = new Rectangle(0, 10, 10, 10);
				rects[columns - 1, l] = new Rectangle(20, 10, 10, 10);
				for (int m = 1; m < columns - 1; m++)
				{
					rects[m, l] = new Rectangle(10, 10, 10, 10);
				}
			}
		}

		public override void Render()
		{
			Subtexture tiles = TFGame.Atlas["graniteTiles"];
			for (int i = 0; i < rects.GetLength(0); i++)
			{
				for (int j = 0; j < rects.GetLength(1); j++)
				{
					Draw.Texture(tiles, rects[i, j], Position + new Vector2(i * 10, j * 10), Color.White);
				}
			}
		}
	}
}
