using System.Collections.Generic;

namespace TowerFall.Editor
{
	public class ActorsRemoveAgent : Agent
	{
		private List<Actor> actors;

		public ActorsRemoveAgent()
		{
			this.actors = new List<Actor>();
		}

		public int ChangeCount
		{
			get
			{
				return this.actors.Count;
			}
		}

		public void AddChange(Actor actor)
		{
			if (this.actors.Contains(actor))
				return;
			this.actors.Add(actor);
			this.Level.ActorsLayer.Actors.Remove(actor);
			this.Level.ActorsLayer.TotalWeight -= actor.Data.Weight;
			this.Editor.RemoveActorParticles(actor);
			this.Editor.LevelTitleDisplay.RefreshModesBanners();
		}

		public override void Do()
		{
			foreach (Actor actor in this.actors)
			{
				this.Level.ActorsLayer.Actors.Remove(actor);
				this.Level.ActorsLayer.TotalWeight -= actor.Data.Weight;
				this.Editor.RemoveActorParticles(actor);
			}
			this.Editor.LevelTitleDisplay.RefreshModesBanners();
		}

		public override void Undo()
		{
			for (int index = this.actors.Count - 1; index >= 0; --index)
			{
				this.Level.ActorsLayer.Actors.Add(this.actors[index]);
				this.Level.ActorsLayer.TotalWeight += this.actors[index].Data.Weight;
				this.Editor.AddActorParticles(this.actors[index]);
			}
			this.Editor.LevelTitleDisplay.RefreshModesBanners();
		}
	}
}
