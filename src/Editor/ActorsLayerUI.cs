using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class ActorsLayerUI : LayerUI
	{
		public ActorsLayerUI()
		{
			this.Depth = 100;
		}

		public override void SetLevel(Level level)
		{
			base.SetLevel(level);
		}

		public override void Render()
		{
			// Draw Actors.
			foreach (Actor actor in this.Level.ActorsLayer.Actors)
				actor.Render();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			if (Editor.ActorBrush != null && this.Level.ActorsLayer.CanAddActors)
			{
				Vector2 grid = LocalToGrid(localPosition, 10f);
				if (!this.Level.ActorsLayer.AlreadyExists(Editor.ActorBrush, grid))
					this.Level.AgentStack.Do(new ActorAddAgent(grid, Editor.ActorBrush));
				if (!EditorScene.Ctrl)
					Editor.ActorBrush = null;
			}
		}
	}
}
