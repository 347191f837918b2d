/*
 * Undoable erase of a rectangle of tiles to -1, the empty value. The constructor saves the prior
 * values relative to the rectangle and sets AnyChanges if any of them was not already empty.
 */
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class TilesDeleteRectAgent : Agent
	{
		Rectangle rect;
		int[,] oldData;

		public bool AnyChanges { get; private set; }

		public TilesDeleteRectAgent(Rectangle rect)
		{
			this.rect = rect;
			oldData = new int[rect.Width, rect.Height];
			for (int x = 0; x < rect.Width; x++)
			{
				for (int y = 0; y < rect.Height; y++)
				{
					// Indexes are relative to the rectangle, which must lie inside the tile grid.
					oldData[x, y] = Level.TilesLayer.TileData[rect.X + x, rect.Y + y];
					if (oldData[x, y] != -1)
						AnyChanges = true;
				}
			}
		}

		public override void Do()
		{
			for (int x = 0; x < rect.Width; x++)
			{
				for (int y = 0; y < rect.Height; y++)
					Level.TilesLayer.TileData[rect.X + x, rect.Y + y] = -1;
			}
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			for (int x = 0; x < rect.Width; x++)
			{
				for (int y = 0; y < rect.Height; y++)
					Level.TilesLayer.TileData[rect.X + x, rect.Y + y] = oldData[x, y];
			}
			Editor.BGLayerUI.HandleGraphicsReset();
		}
	}
}
