/*
 * Three editor controls that draw only their collider outlines. Each passes negative half its
 * width and height as the last two base arguments, so 40x40 gets -20,-20 and 160x40 gets -80,-20.
 * The wide one also draws the current tower title in black at double scale, centered on its
 * position.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class LevelLeftButton : EditorUI
	{
		public LevelLeftButton(Vector2 position) : base(position, 40, 40, -20, -20)
		{
		}

		public override void Render()
		{
			base.Collider.Render();
		}
	}

	public class LevelRightButton : EditorUI
	{
		public LevelRightButton(Vector2 position) : base(position, 40, 40, -20, -20)
		{
		}

		public override void Render()
		{
			base.Collider.Render();
		}
	}

	public class TowerOverlayButton : EditorUI
	{
		public TowerOverlayButton(Vector2 position) : base(position, 160, 40, -80, -20)
		{
		}

		public override void Render()
		{
			Monocle.Draw.TextCentered(TFGame.Font, EditorScene.Tower.Title, this.Position, Color.Black, Vector2.One * 2f, 0f);
			base.Collider.Render();
		}
	}
}
