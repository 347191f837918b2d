/*
 * Undoable mirror of one half of the 32-column level onto the other. Solids and background cells
 * are copied across the centre line, and tiles are left as they are. Actors on the destination
 * half are removed, and symmetry clones of source-half actors are added while the total weight
 * stays under 110. The constructor saves the destination half and works out the actor changes and
 * the resulting weight. Do applies them, and Undo restores the saved half, the old weight and the
 * old actors.
 */
using System.Collections.Generic;

namespace TowerFall.Editor
{
	public class SymmetryAgent : Agent
	{
		public enum SymmetryType
		{
			LeftToRight,
			RightToLeft,

			// Toolbar names: a plain click mirrors the left half onto the right, with Shift the
			// right half is flipped onto the left.
			Mirrored = LeftToRight,
			Flipped = RightToLeft
		}

		SymmetryType type;
		bool[,] oldSolidsData;
		bool[,] oldBGData;
		List<Actor> removedActors;
		List<Actor> addedActors;
		int newWeight;
		int oldWeight;

		public SymmetryAgent(SymmetryType type)
		{
			this.type = type;
			// Only the 16 columns that Do overwrites are saved; for LeftToRight, index x holds
			// column 16 + x.
			oldSolidsData = new bool[16, 24];
			oldBGData = new bool[16, 24];
			newWeight = oldWeight = Level.ActorsLayer.TotalWeight;
			removedActors = new List<Actor>();
			addedActors = new List<Actor>();

			int hw = 16;

			if (type == SymmetryType.LeftToRight)
			{
				for (int x = 0; x < hw; x++)
				{
					for (int y = 0; y < 24; y++)
					{
						oldSolidsData[x, y] = Level.SolidsLayer.BitData[hw + x, y];
						oldBGData[x, y] = Level.BGLayer.BitData[hw + x, y];
					}
				}
				foreach (Actor actor in Level.ActorsLayer.Actors)
				{
					// 160 is the centre line in actor units, so an actor exactly on it is neither
					// removed nor cloned.
					if (actor.Position.X > 160f)
					{
						removedActors.Add(actor);
						newWeight -= actor.Data.Weight;
					}
				}
				foreach (Actor actor in Level.ActorsLayer.Actors)
				{
					if (actor.Position.X < 160f && actor.CanSymmetryClone)
					{
						// Checked before each clone, so the last clone can pass 110: at weight
						// 105, a clone of weight 10 is added, giving 115, and the loop then stops.
						if (newWeight >= 110f)
							break;
						addedActors.Add(actor.SymmetryClone(type));
						newWeight += actor.Data.Weight;
					}
				}
			}
			else
			{
				for (int x = 0; x < hw; x++)
				{
					for (int y = 0; y < 24; y++)
					{
						oldSolidsData[x, y] = Level.SolidsLayer.BitData[x, y];
						oldBGData[x, y] = Level.BGLayer.BitData[x, y];
					}
				}
				foreach (Actor actor in Level.ActorsLayer.Actors)
				{
					if (actor.Position.X < 160f)
					{
						removedActors.Add(actor);
						newWeight -= actor.Data.Weight;
					}
				}
				foreach (Actor actor in Level.ActorsLayer.Actors)
				{
					if (actor.Position.X > 160f && actor.CanSymmetryClone)
					{
						if (newWeight >= 110f)
							break;
						addedActors.Add(actor.SymmetryClone(type));
						newWeight += actor.Data.Weight;
					}
				}
			}
		}

		public override void Do()
		{
			int hw = 16;
			if (type == SymmetryType.LeftToRight)
			{
				for (int x = 0; x < hw; x++)
				{
					for (int y = 0; y < 24; y++)
					{
						// Column 16 + x copies column 15 - x, so column 16 takes 15 and column 31
						// takes 0; only source-half columns are read.
						Level.SolidsLayer.BitData[hw + x, y] = Level.SolidsLayer.BitData[hw - 1 - x, y];
						Level.BGLayer.BitData[hw + x, y] = Level.BGLayer.BitData[hw - 1 - x, y];
					}
				}
			}
			else
			{
				for (int x = 0; x < hw; x++)
				{
					for (int y = 0; y < 24; y++)
					{
						Level.SolidsLayer.BitData[hw - 1 - x, y] = Level.SolidsLayer.BitData[hw + x, y];
						Level.BGLayer.BitData[hw - 1 - x, y] = Level.BGLayer.BitData[hw + x, y];
					}
				}
			}
			foreach (var actor in removedActors)
			{
				Level.ActorsLayer.Actors.Remove(actor);
				Editor.RemoveActorParticles(actor);
			}
			foreach (var actor in addedActors)
			{
				Level.ActorsLayer.Actors.Add(actor);
				Editor.AddActorParticles(actor);
			}
			// Set to the total worked out in the constructor rather than recounted.
			Level.ActorsLayer.TotalWeight = newWeight;

			Editor.SolidsLayerUI.HandleGraphicsReset();
			Editor.BGLayerUI.HandleGraphicsReset();
			Editor.LevelTitleDisplay.RefreshModesBanners();
		}

		public override void Undo()
		{
			int hw = 16;
			if (type == SymmetryType.LeftToRight)
			{
				for (int x = 0; x < hw; x++)
				{
					for (int y = 0; y < 24; y++)
					{
						Level.SolidsLayer.BitData[hw + x, y] = oldSolidsData[x, y];
						Level.BGLayer.BitData[hw + x, y] = oldBGData[x, y];
					}
				}
			}
			else
			{
				for (int x = 0; x < hw; x++)
				{
					for (int y = 0; y < 24; y++)
					{
						Level.SolidsLayer.BitData[x, y] = oldSolidsData[x, y];
						Level.BGLayer.BitData[x, y] = oldBGData[x, y];
					}
				}
			}
			Level.ActorsLayer.TotalWeight = oldWeight;
			foreach (var actor in removedActors)
			{
				// Removed actors are appended back, so the actor list order can differ from its
				// order before Do.
				Level.ActorsLayer.Actors.Add(actor);
				Editor.AddActorParticles(actor);
			}
			foreach (var actor in addedActors)
			{
				Level.ActorsLayer.Actors.Remove(actor);
				Editor.RemoveActorParticles(actor);
			}

			Editor.SolidsLayerUI.HandleGraphicsReset();
			Editor.BGLayerUI.HandleGraphicsReset();
			Editor.LevelTitleDisplay.RefreshModesBanners();
		}
	}
}
