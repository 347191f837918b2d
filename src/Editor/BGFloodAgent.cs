/*
 * Undoable flood fill on the 32×24 background grid. The constructor finds every tile to change
 * before anything is modified, spreading in four directions from the start tile. Do sets those
 * tiles to the fill value and Undo sets them back, and both refresh the background view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class BGFloodAgent : Agent
    {
        private List<Point> changes;
        private bool setTo;

        public BGFloodAgent(Point start, bool drawMode)
            : base()
        {
            this.setTo = drawMode;
            this.changes = new List<Point>();
            Stack<Point> flood = new Stack<Point>();

            flood.Push(start);
            while (flood.Count > 0)
            {
                Point tile = flood.Pop();
                // A tile joins the fill only if it is inside the grid, not already the target
                // value, not solid and not yet recorded. Solid tiles therefore act as walls. If
                // the start tile already holds the target value, nothing is recorded.
                if (tile.X >= 0 && tile.Y >= 0 && tile.X < 32 && tile.Y < 24
                    && this.Level.BGLayer[tile] != this.setTo
                    && !this.Level.SolidsLayer[tile] && !changes.Contains(tile))
                {
                    // The Contains check is a linear scan, so the cost grows with the square of
                    // the filled area.
                    changes.Add(tile);
                    flood.Push(new Point(tile.X - 1, tile.Y));
                    flood.Push(new Point(tile.X, tile.Y - 1));
                    flood.Push(new Point(tile.X + 1, tile.Y));
                    flood.Push(new Point(tile.X, tile.Y + 1));
                }
            }
        }

        public override void Do()
        {
            foreach (Point change in this.changes)
                this.Level.BGLayer[change] = this.setTo;
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }

        /// <summary>
        /// Every recorded tile held the opposite of setTo when it was found, so inverting restores
        /// it exactly, provided nothing else changed those tiles in between.
        /// </summary>
        public override void Undo()
        {
            foreach (Point change in this.changes)
                this.Level.BGLayer[change] = !this.setTo;
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }
    }
}
