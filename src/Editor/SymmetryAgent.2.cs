/*
 * Undoable editor action that mirrors one half of the level's solids and background bit grids onto
 * the other half. The first index runs 0 to 31 and the second 0 to 23. Do saves the 16x24 block it
 * is about to overwrite, and Undo writes that block back. Both end by asking the two layer UIs to
 * reset their graphics, so the display matches the changed bits.
 */
namespace TowerFall.Editor
{
	public class SymmetryAgent : Agent
	{
		public enum SymmetryType
		{
			LeftToRight,
			RightToLeft
		}

		private SymmetryAgent.SymmetryType type;

		/// <summary>
		/// Cells of the solids half that Do overwrote, indexed by loop position and not by level
		/// position; Undo reads them back from here.
		/// </summary>
		private bool[,] oldSolidsData;

		private bool[,] oldBGData;

		public SymmetryAgent(SymmetryAgent.SymmetryType type)
		{
			this.type = type;
			this.oldSolidsData = new bool[16, 24];
			this.oldBGData = new bool[16, 24];
		}

		public override void Do()
		{
			if (this.type == SymmetryAgent.SymmetryType.LeftToRight)
			{
				for (int i = 0; i < 16; i++)
				{
					for (int j = 0; j < 24; j++)
					{
						// Left half onto right: column 16+i takes column 15-i, so i=0 copies 15
						// into 16 and i=15 copies 0 into 31.
						this.oldSolidsData[i, j] = this.Level.SolidsLayer.BitData[i + 16, j];
						this.Level.SolidsLayer.BitData[i + 16, j] = this.Level.SolidsLayer.BitData[15 - i, j];
						this.oldBGData[i, j] = this.Level.BGLayer.BitData[i + 16, j];
						this.Level.BGLayer.BitData[i + 16, j] = this.Level.BGLayer.BitData[15 - i, j];
					}
				}
			}
			else
			{
				// Right half onto left: column 15-k takes column 16+k, so k=0 copies 16 into 15
				// and k=15 copies 31 into 0.
				for (int k = 0; k < 16; k++)
				{
					for (int l = 0; l < 24; l++)
					{
						this.oldSolidsData[k, l] = this.Level.SolidsLayer.BitData[15 - k, l];
						this.Level.SolidsLayer.BitData[15 - k, l] = this.Level.SolidsLayer.BitData[k + 16, l];
						this.oldBGData[k, l] = this.Level.BGLayer.BitData[15 - k, l];
						this.Level.BGLayer.BitData[15 - k, l] = this.Level.BGLayer.BitData[k + 16, l];
					}
				}
			}
			this.Editor.SolidsLayerUI.HandleGraphicsReset();
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}

		/// <summary>
		/// Restores the saved cells into the half that Do wrote, so it needs a prior Do of the same
		/// type to have filled the arrays.
		/// </summary>
		public override void Undo()
		{
			if (this.type == SymmetryAgent.SymmetryType.LeftToRight)
			{
				for (int i = 0; i < 16; i++)
				{
					for (int j = 0; j < 24; j++)
					{
						this.Level.SolidsLayer.BitData[i + 16, j] = this.oldSolidsData[i, j];
						this.Level.BGLayer.BitData[i + 16, j] = this.oldBGData[i, j];
					}
				}
			}
			else
			{
				for (int k = 0; k < 16; k++)
				{
					for (int l = 0; l < 24; l++)
					{
						this.Level.SolidsLayer.BitData[15 - k, l] = this.oldSolidsData[k, l];
						this.Level.BGLayer.BitData[15 - k, l] = this.oldBGData[k, l];
					}
				}
			}
			this.Editor.SolidsLayerUI.HandleGraphicsReset();
			this.Editor.BGLayerUI.HandleGraphicsReset();
		}
	}
}
