/*
 * Undoable wipe of the tile grid, where -1 marks an empty cell: Do overwrites the existing array
 * in place, and Undo swaps in a clone of the constructor's snapshot.
 */
namespace TowerFall.Editor
{
	public class ClearTilesAgent : Agent
	{
		int[,] oldTiles;

		public ClearTilesAgent()
		{
			oldTiles = (int[,])Level.TilesLayer.TileData.Clone();
		}

		public override void Do()
		{
			for (int x = 0; x < Level.TilesLayer.TileData.GetLength(0); x++)
			{
				for (int y = 0; y < Level.TilesLayer.TileData.GetLength(1); y++)
					Level.TilesLayer.TileData[x, y] = -1;
			}
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			// Cloning leaves the snapshot untouched, so a later Do and Undo still have the
			// original tiles.
			Level.TilesLayer.TileData = (int[,])oldTiles.Clone();
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		/// <summary>
		/// Returns true as soon as any cell holds something other than -1.
		/// </summary>
		public static bool CanClear(TilesLayer tiles)
		{
			for (int x = 0; x < tiles.TileData.GetLength(0); x++)
			{
				for (int y = 0; y < tiles.TileData.GetLength(1); y++)
				{
					if (tiles.TileData[x, y] != -1)
						return true;
				}
			}
			return false;
		}
	}
}
