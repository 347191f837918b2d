/*
 * A collider made of equal cells, each solid or empty: Data[x, y] holds cell x of row y, and the
 * grid's top-left corner sits at Position. Something collides with the grid when it shares area
 * with at least one solid cell; the area outside the grid is empty.
 */
using System;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class Grid : Collider
	{
		public bool[,] Data;
		public float CellWidth { get; private set; }
		public float CellHeight { get; private set; }

		public Grid(float cellWidth, float cellHeight, bool[,] data)
		{
			CellWidth = cellWidth;
			CellHeight = cellHeight;
			Data = data;
		}

		public int CellsX
		{
			get { return Data.GetLength(0); }
		}

		public int CellsY
		{
			get { return Data.GetLength(1); }
		}

		public bool this[int x, int y]
		{
			get { return x >= 0 && y >= 0 && x < CellsX && y < CellsY && Data[x, y]; }
			set { Data[x, y] = value; }
		}

		public override float Width
		{
			get { return CellWidth * CellsX; }
			set { throw new NotSupportedException("A grid's size comes from its cells."); }
		}

		public override float Height
		{
			get { return CellHeight * CellsY; }
			set { throw new NotSupportedException("A grid's size comes from its cells."); }
		}

		public override float Left
		{
			get { return Position.X; }
			set { Position.X = value; }
		}

		public override float Top
		{
			get { return Position.Y; }
			set { Position.Y = value; }
		}

		/// <summary>
		/// True when every cell of row y is solid.
		/// </summary>
		public bool CheckRow(int y)
		{
			for (int x = 0; x < CellsX; x++)
				if (!Data[x, y])
					return false;
			return true;
		}

		/// <summary>
		/// Whether the absolute box shares area with a solid cell. Cells are taken from the one
		/// holding the box's left/top edge up to the one holding its right/bottom edge, so a box
		/// ending exactly on a cell border does not reach into the next cell.
		/// </summary>
		internal bool Collide(float left, float top, float width, float height)
		{
			float gridLeft = AbsoluteLeft;
			float gridTop = AbsoluteTop;
			int x0 = Math.Max(0, (int)Math.Floor((left - gridLeft) / CellWidth));
			int y0 = Math.Max(0, (int)Math.Floor((top - gridTop) / CellHeight));
			int x1 = Math.Min(CellsX - 1, (int)Math.Ceiling((left + width - gridLeft) / CellWidth) - 1);
			int y1 = Math.Min(CellsY - 1, (int)Math.Ceiling((top + height - gridTop) / CellHeight) - 1);
			for (int x = x0; x <= x1; x++)
				for (int y = y0; y <= y1; y++)
					if (Data[x, y])
						return true;
			return false;
		}

		public override bool Collide(Vector2 point)
		{
			return this[(int)Math.Floor((point.X - AbsoluteLeft) / CellWidth), (int)Math.Floor((point.Y - AbsoluteTop) / CellHeight)];
		}

		public override bool Collide(Rectangle rect)
		{
			return Collide(rect.X, rect.Y, rect.Width, rect.Height);
		}

		public override bool Collide(Vector2 from, Vector2 to)
		{
			float gridLeft = AbsoluteLeft;
			float gridTop = AbsoluteTop;
			int x0 = Math.Max(0, (int)Math.Floor((Math.Min(from.X, to.X) - gridLeft) / CellWidth));
			int y0 = Math.Max(0, (int)Math.Floor((Math.Min(from.Y, to.Y) - gridTop) / CellHeight));
			int x1 = Math.Min(CellsX - 1, (int)Math.Floor((Math.Max(from.X, to.X) - gridLeft) / CellWidth));
			int y1 = Math.Min(CellsY - 1, (int)Math.Floor((Math.Max(from.Y, to.Y) - gridTop) / CellHeight));
			for (int x = x0; x <= x1; x++)
				for (int y = y0; y <= y1; y++)
				{
					float cellLeft = gridLeft + x * CellWidth;
					float cellTop = gridTop + y * CellHeight;
					if (Data[x, y] && LineCollide(from, to, cellLeft, cellTop, cellLeft + CellWidth, cellTop + CellHeight))
						return true;
				}
			return false;
		}

		public override bool Collide(Hitbox hitbox)
		{
			return hitbox.Collide(this);
		}

		public override bool Collide(Grid grid)
		{
			for (int x = 0; x < grid.CellsX; x++)
				for (int y = 0; y < grid.CellsY; y++)
					if (grid.Data[x, y] && Collide(grid.AbsoluteLeft + x * grid.CellWidth, grid.AbsoluteTop + y * grid.CellHeight, grid.CellWidth, grid.CellHeight))
						return true;
			return false;
		}

		public override bool Collide(ColliderList list)
		{
			return list.Collide(this);
		}

		public override void Render(Color color)
		{
			for (int x = 0; x < CellsX; x++)
				for (int y = 0; y < CellsY; y++)
					if (Data[x, y])
						Draw.HollowRect(AbsoluteLeft + x * CellWidth, AbsoluteTop + y * CellHeight, CellWidth, CellHeight, color);
		}
	}
}
