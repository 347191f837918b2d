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
			if (EditorScene.ActorBrush != null)
			{
				Vector2 grid = LocalToGrid(localPosition, 10f);
				this.Level.AgentStack.Do(new ActorAddAgent(grid, EditorScene.ActorBrush.Value));
				if (!EditorScene.Ctrl)
					EditorScene.ActorBrush = null;
			}
		}
	}
}
