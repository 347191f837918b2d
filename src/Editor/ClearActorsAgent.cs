/*
 * Undoable removal of every actor: the constructor snapshots the actor list and total weight, Do
 * empties the list and zeroes the weight, and Undo restores both, refreshing the mode banners each
 * time.
 */
using System.Collections.Generic;

namespace TowerFall.Editor
{
	public class ClearActorsAgent : Agent
	{
		List<Actor> actors;
		int oldWeight;

		public ClearActorsAgent()
		{
			actors = new List<Actor>(Level.ActorsLayer.Actors);
			oldWeight = Level.ActorsLayer.TotalWeight;
		}

		public override void Do()
		{
			Level.ActorsLayer.Actors.Clear();
			Level.ActorsLayer.TotalWeight = 0;
			Editor.LevelTitleDisplay.RefreshModesBanners();
		}

		public override void Undo()
		{
			Level.ActorsLayer.Actors = new List<Actor>(actors);
			Level.ActorsLayer.TotalWeight = oldWeight;
			Editor.LevelTitleDisplay.RefreshModesBanners();
		}

		public static bool CanClear(ActorsLayer actors)
		{
			return actors.Actors.Count > 0;
		}
	}
}
