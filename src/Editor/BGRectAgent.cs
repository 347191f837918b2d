/*
 * Undoable rectangle fill on the background bit grid. The constructor snapshots the rectangle's
 * current bits and notes whether filling would change any of them. Do writes the draw value over
 * the whole rectangle, and Undo restores the snapshot cell by cell. Both refresh the background
 * view.
 */
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class BGRectAgent : Agent
    {
        private Rectangle rect;
        /// <summary>
        /// Local to the rectangle: oldData[x, y] holds BitData[rect.X + x, rect.Y + y]. For
        /// example, in a 2×2 rectangle at (3,4), oldData[1,0] holds cell (4,4).
        /// </summary>
        private bool[,] oldData;
        private bool drawMode;
        public bool AnyChanges { get; private set; }

        public BGRectAgent(Rectangle rect, bool drawMode)
            : base()
        {
            this.rect = rect;
            this.drawMode = drawMode;
            // The rectangle must lie inside BitData, or the reads here and the writes in Do throw.
            this.oldData = new bool[rect.Width, rect.Height];
            for (int x = 0; x < rect.Width; x++)
            {
                for (int y = 0; y < rect.Height; y++)
                {
                    this.oldData[x, y] = this.Level.BGLayer.BitData[rect.X + x, rect.Y + y];
                    // Stays false when every cell already equals the draw value, so a caller can
                    // skip recording a step that changes nothing.
                    if (!AnyChanges && this.oldData[x, y] != drawMode)
                        AnyChanges = true;
                }
            }
        }

        public override void Do()
        {
            for (int x = 0; x < this.rect.Width; x++)
            {
                for (int y = 0; y < this.rect.Height; y++)
                {
                    this.Level.BGLayer.BitData[this.rect.X + x, this.rect.Y + y] = this.drawMode;
                }
            }
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }

        /// <summary>
        /// Restores the state captured when the agent was built, not the state just before Do, so
        /// the agent should be applied right after it is built.
        /// </summary>
        public override void Undo()
        {
            for (int x = 0; x < this.rect.Width; x++)
            {
                for (int y = 0; y < this.rect.Height; y++)
                {
                    this.Level.BGLayer.BitData[this.rect.X + x, this.rect.Y + y] = this.oldData[x, y];
                }
            }
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }
    }
}
