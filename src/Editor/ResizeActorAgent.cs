using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class ResizeActorAgent : Agent
	{
		private Actor actor;
		private int oldWidth;
		private int oldHeight;
		private int newWidth;
		private int newHeight;
		private Vector2 oldPosition;
		private Vector2 oldNode;

		public ResizeActorAgent(Actor actor, int width = -1, int height = -1)
		{
			this.actor = actor;
			this.newWidth = width;
			this.newHeight = height;
			this.oldWidth = actor.Width;
			this.oldHeight = actor.Height;
			this.oldPosition = actor.Position;
			if (!actor.Data.HasNode)
				return;
			this.oldNode = actor.Node;
		}

		public void UpdateChange(int width = -1, int height = -1)
		{
			Vector2 zero = Vector2.Zero;
			if (width != -1)
			{
				this.newWidth = width;
				zero.X = (float)((this.newWidth - this.actor.Width) / 2);
				this.actor.Width = width;
			}
			if (height != -1)
			{
				this.newHeight = height;
				zero.Y = (float)((this.newHeight - this.actor.Height) / 2);
				this.actor.Height = height;
			}
			this.actor.Position = this.actor.EnforceBounds(this.actor.Position + zero);
			if (!this.actor.Data.HasNode)
				return;
			this.actor.Node = this.actor.EnforceBounds(this.actor.Node + zero);
		}

		public override void Do()
		{
			Vector2 zero = Vector2.Zero;
			if (this.newWidth != -1)
			{
				this.actor.Width = this.newWidth;
				zero.X = (float)((this.newWidth - this.oldWidth) / 2);
			}
			if (this.newHeight != -1)
			{
				this.actor.Height = this.newHeight;
				zero.Y = (float)((this.newHeight - this.oldHeight) / 2);
			}
			this.actor.Position = this.actor.EnforceBounds(this.actor.Position + zero);
			if (!this.actor.Data.HasNode)
				return;
			this.actor.Node = this.actor.EnforceBounds(this.actor.Node + zero);
		}

		public override void Undo()
		{
			this.actor.Width = this.oldWidth;
			this.actor.Height = this.oldHeight;
			this.actor.Position = this.oldPosition;
			if (!this.actor.Data.HasNode)
				return;
			this.actor.Node = this.oldNode;
		}
	}
}
