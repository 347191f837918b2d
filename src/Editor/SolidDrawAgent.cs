/*
 * Undoable freehand stroke on the solids layer. Each painted tile is recorded and flipped at once,
 * and both the solids and background views are refreshed. Because Flip toggles a tile, Do and Undo
 * replay the same list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SolidDrawAgent : Agent
    {
        private List<Point> changes;

        public SolidDrawAgent()
            : base()
        {
            this.changes = new List<Point>();
        }

        /// <summary>
        /// Applies the change immediately and records it. A point added twice flips back, so the
        /// two entries cancel out.
        /// </summary>
        public void AddChange(Point at)
        {
            this.changes.Add(at);
            this.Level.SolidsLayer.Flip(at);
            // Both views are refreshed after every solid change, keeping the background view in
            // step with the solids.
            this.Editor.SolidsLayerUI.HandleGraphicsReset();
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }

        public override void Do()
        {
            foreach (Point change in this.changes)
                this.Level.SolidsLayer.Flip(change);
            this.Editor.SolidsLayerUI.HandleGraphicsReset();
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }

        /// <summary>
        /// Works as an inverse only because each Flip toggles, so flipping the same points again
        /// restores their previous state.
        /// </summary>
        public override void Undo()
        {
            foreach (Point change in this.changes)
                this.Level.SolidsLayer.Flip(change);
            this.Editor.SolidsLayerUI.HandleGraphicsReset();
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }

        /// <summary>
        /// Lets a caller tell whether the stroke touched any tile.
        /// </summary>
        public int ChangeCount
        {
            get { return this.changes.Count; }
        }
    }
}
