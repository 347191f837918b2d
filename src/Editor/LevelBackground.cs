/*
 * Keeps the editor's animated backdrop behind the level view at Depth 1000. It updates and renders
 * the background from Editor.GetEditingBackground, fetching it again when added and after a
 * graphics dispose.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class LevelBackground : EditorUI
	{
		private Background background;

		public LevelBackground()
			: base(EditorScene.LevelUIPosition, 0, 0, 0, 0)
		{
			Depth = 1000;
			LayerIndex = -1;
			Collidable = false;
		}

		public override void Added()
		{
			base.Added();
			Refresh();
		}

		public override void HandleGraphicsDispose()
		{
			base.HandleGraphicsDispose();
			Refresh();
		}

		public void Refresh()
		{
			background = Editor.GetEditingBackground();
		}

		public override void Update()
		{
			background.Update();
		}

		public override void Render()
		{
			background.SimpleRender();
		}
	}
}
