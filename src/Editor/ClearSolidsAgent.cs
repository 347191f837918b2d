/*
 * Undoable wipe of the solids bit grid, redrawn through the solids UI: Do installs a blank 32 by
 * 24 grid, and Undo installs a clone of the constructor's snapshot.
 */
namespace TowerFall.Editor
{
	public class ClearSolidsAgent : Agent
	{
		bool[,] oldData;

		public ClearSolidsAgent()
		{
			oldData = (bool[,])Level.SolidsLayer.BitData.Clone();
		}

		public override void Do()
		{
			Level.SolidsLayer.BitData = new bool[32, 24];
			Editor.SolidsLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			Level.SolidsLayer.BitData = (bool[,])oldData.Clone();
			Editor.SolidsLayerUI.HandleGraphicsReset();
		}

		/// <summary>
		/// Returns true as soon as one solid cell is found.
		/// </summary>
		public static bool CanClear(SolidsLayer solids)
		{
			foreach (bool bit in solids.BitData)
			{
				if (bit)
					return true;
			}
			return false;
		}
	}
}
