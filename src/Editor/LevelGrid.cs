/*
 * Overlays the grid image on the level view. SetColor tints it, and setting Transparent hides it.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class LevelGrid : Entity
	{
		private Image image;

		public LevelGrid()
			: base(EditorScene.LevelUIPosition)
		{
			Add(image = new Image(TFGame.EditorAtlas["grid"]));
		}

		public void SetColor(Color color)
		{
			image.Color = color;
			image.Visible = color != Color.Transparent;
		}
	}
}
