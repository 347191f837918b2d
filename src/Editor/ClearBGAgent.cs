/*
 * Undoable wipe of the background bit grid: Do installs a blank 32 by 24 grid, and Undo installs a
 * clone of the constructor's snapshot.
 */
namespace TowerFall.Editor
{
	public class ClearBGAgent : Agent
	{
		bool[,] oldData;

		public ClearBGAgent()
		{
			oldData = (bool[,])Level.BGLayer.BitData.Clone();
		}

		public override void Do()
		{
			Level.BGLayer.BitData = new bool[32, 24];
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			Level.BGLayer.BitData = (bool[,])oldData.Clone();
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		/// <summary>
		/// Returns true at the first set bit and false for an all-empty grid.
		/// </summary>
		public static bool CanClear(BGLayer bg)
		{
			foreach (bool bit in bg.BitData)
			{
				if (bit)
					return true;
			}
			return false;
		}
	}
}
