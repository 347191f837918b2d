using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class MoveActorAgent : Agent
	{
		private Actor actor;
		private Vector2 oldPosition;
		private Vector2 newPosition;
		private Vector2 oldNode;
		private Vector2 newNode;

		public MoveActorAgent(Actor actor, Vector2 moveTo)
		{
			this.actor = actor;
			this.oldPosition = actor.Position;
			this.newPosition = actor.EnforceBounds(moveTo);
			if (actor.Data.HasNode)
			{
				this.oldNode = actor.Node;
				this.newNode = actor.EnforceBounds(this.oldNode + (this.newPosition - this.oldPosition));
			}
		}

		public void UpdateChange(Vector2 moveTo)
		{
			Vector2 bounded;
			this.actor.Position = bounded = this.actor.EnforceBounds(moveTo);
			this.newPosition = bounded;
			if (!this.actor.Data.HasNode)
				return;
			this.newNode = bounded = this.actor.EnforceBounds(this.oldNode + (this.newPosition - this.oldPosition));
			this.actor.Node = bounded;
		}

		public override void Do()
		{
			this.Level.ActorsLayer.Actors.Remove(this.actor);
			this.Level.ActorsLayer.Actors.Add(this.actor);
			this.actor.Position = this.newPosition;
			if (!this.actor.Data.HasNode)
				return;
			this.actor.Node = this.newNode;
		}

		public override void Undo()
		{
			this.actor.Position = this.oldPosition;
			if (!this.actor.Data.HasNode)
				return;
			this.actor.Node = this.oldNode;
		}
	}
}
