/*
 * Gathers tile edits into one undoable step. AddChange applies each edit at once and records its
 * point with the old and new value; Do reapplies the new values, and Undo writes back the old
 * ones.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TowerFall.Editor
{
	public class TilesDrawAgent : Agent
	{
		public List<Tuple<Point, int, int>> Changes { get; private set; }

		public TilesDrawAgent()
		{
			Changes = new List<Tuple<Point, int, int>>();
		}

		public void AddChange(Tuple<Point, int> change)
		{
			// A repeated point keeps its first old value and drops the earlier entry: painting 5
			// to 7 and then to 9 leaves one entry (5, 9), so Undo restores 5.
			int oldData = Level.TilesLayer[change.Item1];
			foreach (Tuple<Point, int, int> otherChange in Changes)
			{
				if (otherChange.Item1 == change.Item1)
				{
					oldData = otherChange.Item2;
					Changes.Remove(otherChange);
					break;
				}
			}
			Changes.Add(new Tuple<Point, int, int>(change.Item1, oldData, change.Item2));

			Level.TilesLayer.TileData[change.Item1.X, change.Item1.Y] = change.Item2;
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Do()
		{
			foreach (var change in Changes)
				Level.TilesLayer.TileData[change.Item1.X, change.Item1.Y] = change.Item3;
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			foreach (var change in Changes)
				Level.TilesLayer.TileData[change.Item1.X, change.Item1.Y] = change.Item2;
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		public bool ContainsChangeAt(Point at)
		{
			foreach (var change in Changes)
			{
				if (change.Item1 == at)
					return true;
			}
			return false;
		}
	}
}
