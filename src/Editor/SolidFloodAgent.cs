/*
 * Undoable flood fill of the solids grid. The constructor walks four-way neighbours from start
 * with an explicit stack and collects cells not yet equal to drawMode. Do sets those cells to
 * drawMode, and Undo sets them to its opposite.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TowerFall.Editor
{
	public class SolidFloodAgent : Agent
	{
		List<Point> changes;
		bool setTo;

		public SolidFloodAgent(Point start, bool drawMode)
		{
			setTo = drawMode;
			changes = new List<Point>();

			var checking = new Stack<Point>();
			checking.Push(start);

			while (checking.Count > 0)
			{
				var at = checking.Pop();
				// Skips cells outside the grid, cells that already match and cells already
				// collected; if start already matches, the change list stays empty.
				if (at.X >= 0 && at.Y >= 0 && at.X < 32 && at.Y < 24
					&& Level.SolidsLayer[at] != setTo
					&& !changes.Contains(at))
				{
					changes.Add(at);
					checking.Push(new Point(at.X - 1, at.Y));
					checking.Push(new Point(at.X, at.Y - 1));
					checking.Push(new Point(at.X + 1, at.Y));
					checking.Push(new Point(at.X, at.Y + 1));
				}
			}
		}

		public override void Do()
		{
			foreach (var point in changes)
				Level.SolidsLayer[point] = setTo;
			Editor.SolidsLayerUI.HandleGraphicsReset();
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			// Every recorded cell held the opposite value, so !setTo restores it exactly.
			foreach (var point in changes)
				Level.SolidsLayer[point] = !setTo;
			Editor.SolidsLayerUI.HandleGraphicsReset();
			Editor.BGLayerUI.HandleGraphicsReset();
		}
	}
}
