/*
 * Undoable flood fill on the 32×24 solids grid. The constructor finds every tile to change before
 * anything is modified, spreading in four directions from the start tile. Do sets those tiles to
 * the fill value and Undo sets them back, and both refresh the solids and background views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SolidFloodAgent : Agent
    {
        private List<Point> changes;
        private bool setTo;

        public SolidFloodAgent(Point start, bool drawMode)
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
                // value and not yet recorded. Unlike the background fill, no other layer blocks
                // the spread. If the start tile already holds the target value, nothing is
                // recorded.
                if (tile.X >= 0 && tile.Y >= 0 && tile.X < 32 && tile.Y < 24
                    && this.Level.SolidsLayer[tile] != this.setTo && !changes.Contains(tile))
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
                this.Level.SolidsLayer[change] = this.setTo;
            this.Editor.SolidsLayerUI.HandleGraphicsReset();
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }

        /// <summary>
        /// Every recorded tile held the opposite of setTo when it was found, so inverting restores
        /// it exactly, provided nothing else changed those tiles in between.
        /// </summary>
        public override void Undo()
        {
            foreach (Point change in this.changes)
                this.Level.SolidsLayer[change] = !this.setTo;
            this.Editor.SolidsLayerUI.HandleGraphicsReset();
            this.Editor.BGLayerUI.HandleGraphicsReset();
        }
    }
}
