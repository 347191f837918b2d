/*
 * Undoable scroll of the whole level by Amount cells. Solids, background and tiles wrap around the
 * 32 by 24 grid, while actors move 10 units per cell and are clamped by EnforceBounds instead of
 * wrapping. The constructor snapshots the three grids. Do rebuilds them from the snapshots and
 * records each actor it moves, and Undo restores both. CanShift runs the same comparisons without
 * changing anything.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TowerFall.Editor
{
	public class ShiftAgent : Agent
	{
		public Point Amount;

		bool[,] oldSolidsData;
		bool[,] oldBGData;
		int[,] oldTileData;
		List<Tuple<Actor, Vector2, Vector2>> oldActors;

		public ShiftAgent(Point amount)
		{
			Amount = amount;
			oldSolidsData = (bool[,])Level.SolidsLayer.BitData.Clone();
			oldBGData = (bool[,])Level.BGLayer.BitData.Clone();
			oldTileData = (int[,])Level.TilesLayer.TileData.Clone();
			oldActors = new List<Tuple<Actor, Vector2, Vector2>>();
		}

		public static bool CanShift(Level level, Point amount)
		{
			int w = 32;
			int h = 24;
			for (int x = 0; x < w; x++)
			{
				for (int y = 0; y < h; y++)
				{
					// Source cell for destination x: with Amount.X 3, column 0 takes old column (0
					// - 3 + 32) % 32 = 29. Adding w keeps the remainder non-negative for amounts
					// up to 32.
					int oldX = (x - amount.X + w) % w;
					int oldY = (y - amount.Y + h) % h;
					if (level.SolidsLayer.BitData[x, y] != level.SolidsLayer.BitData[oldX, oldY] ||
						level.BGLayer.BitData[x, y] != level.BGLayer.BitData[oldX, oldY] ||
						level.TilesLayer.TileData[x, y] != level.TilesLayer.TileData[oldX, oldY])
						return true;
				}
			}
			foreach (var actor in level.ActorsLayer.Actors)
			{
				var newPos = actor.EnforceBounds(actor.Position + new Vector2(amount.X * 10, amount.Y * 10));
				var newNode = actor.EnforceBounds(actor.Node + new Vector2(amount.X * 10, amount.Y * 10));
				// A node only counts for actors whose data has one.
				if (newPos != actor.Position || (actor.Data.HasNode && newNode != actor.Node))
					return true;
			}

			return false;
		}

		public override void Do()
		{
			int w = 32;
			int h = 24;
			for (int x = 0; x < w; x++)
			{
				for (int y = 0; y < h; y++)
				{
					int oldX = (x - Amount.X + w) % w;
					int oldY = (y - Amount.Y + h) % h;
					// Reads come from the snapshots, not the live grids, so wrapped cells are not
					// overwritten before they are read.
					Level.SolidsLayer.BitData[x, y] = oldSolidsData[oldX, oldY];
					Level.BGLayer.BitData[x, y] = oldBGData[oldX, oldY];
					Level.TilesLayer.TileData[x, y] = oldTileData[oldX, oldY];
				}
			}
			// Cleared so that a redo after Undo records each moved actor once, with its position
			// from before this move.
			oldActors.Clear();
			foreach (var actor in Level.ActorsLayer.Actors)
			{
				var newPos = actor.EnforceBounds(actor.Position + new Vector2(Amount.X * 10, Amount.Y * 10));
				var newNode = actor.EnforceBounds(actor.Node + new Vector2(Amount.X * 10, Amount.Y * 10));
				if (newPos != actor.Position || (actor.Data.HasNode && newNode != actor.Node))
				{
					oldActors.Add(new Tuple<Actor, Vector2, Vector2>(actor, actor.Position, actor.Node));
					actor.Position = newPos;
					actor.Node = newNode;
				}
			}
			Editor.SolidsLayerUI.HandleGraphicsReset();
			Editor.BGLayerUI.HandleGraphicsReset();
		}

		public override void Undo()
		{
			Level.SolidsLayer.BitData = (bool[,])oldSolidsData.Clone();
			Level.BGLayer.BitData = (bool[,])oldBGData.Clone();
			Level.TilesLayer.TileData = (int[,])oldTileData.Clone();
			Editor.SolidsLayerUI.HandleGraphicsReset();
			Editor.BGLayerUI.HandleGraphicsReset();
			foreach (var actor in oldActors)
			{
				actor.Item1.Position = actor.Item2;
				actor.Item1.Node = actor.Item3;
			}
		}
	}
}
