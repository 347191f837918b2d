/*
 * Editor background entity that draws the toolbar texture at the scene origin with depth 100000.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class EditorBG : Entity
	{
		public EditorBG() : base(0)
		{
			base.Depth = 100000;
			Image image = new Image(TFGame.MenuAtlas["editor/bg/toolbar"], default(Rectangle?));
			image.Position = new Vector2(0f, 0f);
			base.Add(image);
		}
	}
}
