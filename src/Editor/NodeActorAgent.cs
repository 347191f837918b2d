using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class NodeActorAgent : Agent
	{
		private Actor actor;
		private Vector2 oldNode;
		private Vector2 newNode;

		public NodeActorAgent(Actor actor, Vector2 moveTo)
		{
			this.actor = actor;
			this.newNode = actor.EnforceBounds(moveTo);
			this.oldNode = actor.Node;
		}

		public void UpdateChange(Vector2 moveTo)
		{
			this.actor.Node = this.newNode = this.actor.EnforceBounds(moveTo);
		}

		public override void Do()
		{
			this.actor.Node = this.newNode;
		}

		public override void Undo()
		{
			this.actor.Node = this.oldNode;
		}
	}
}
