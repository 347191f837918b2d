/*
 * Undoable freehand stroke on the background layer. Each painted tile is recorded and flipped at
 * once, so the stroke shows while it is drawn. Because Flip toggles a tile, Do and Undo flip the
 * same list, and both refresh the background view.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class BGDrawAgent : Agent
    {
        private List<Point> changes;

        public BGDrawAgent()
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
            this.Level.BGLayer.Flip(at);
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }

        public override void Do()
        {
            foreach (Point change in this.changes)
                this.Level.BGLayer.Flip(change);
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }

        /// <summary>
        /// Works as an inverse only because each Flip toggles, so flipping the same points again
        /// restores their previous state.
        /// </summary>
        public override void Undo()
        {
            foreach (Point change in this.changes)
                this.Level.BGLayer.Flip(change);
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
