/*
 * Undoable fill of a rectangle of solids with drawMode. The constructor saves the prior bits and
 * sets AnyChanges when any of them differs, so a caller can skip a fill that changes nothing.
 */
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class SolidRectAgent : Agent
	{
		Rectangle rect;
		bool[,] oldData;
		bool drawMode;

		public bool AnyChanges { get; private set; }

		public SolidRectAgent(Rectangle rect, bool drawMode)
		{
			this.rect = rect;
			this.drawMode = drawMode;
			oldData = new bool[rect.Width, rect.Height];
			for (int x = 0; x < rect.Width; x++)
			{
				for (int y = 0; y < rect.Height; y++)
				{
					// Stored relative to the rectangle: with rect at (4, 2), grid cell (4, 2) goes
					// to [0, 0]. The rectangle must lie inside the grid.
					oldData[x, y] = Level.SolidsLayer.BitData[rect.X + x, rect.Y + y];
					if (!AnyChanges && oldData[x, y] != drawMode)
						AnyChanges = true;
				}
			}
		}

		public override void Do()
		{
			for (int x = 0; x < rect.Width; x++)
			{
				for (int y = 0; y < rect.Height; y++)
					Level.SolidsLayer.BitData[rect.X + x, rect.Y + y] = drawMode;
			}
			Editor.SolidsLayerUI.HandleGraphicsReset();
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			for (int x = 0; x < rect.Width; x++)
			{
				for (int y = 0; y < rect.Height; y++)
					Level.SolidsLayer.BitData[rect.X + x, rect.Y + y] = oldData[x, y];
			}
			Editor.SolidsLayerUI.HandleGraphicsReset();
			Editor.BGLayerUI.HandleGraphicsReset();
		}
	}
}
