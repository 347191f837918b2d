/*
 * Darkens the whole 960 by 720 screen with 75% black and draws the title in outline at (480, 240),
 * scaled by 5.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
	public class EditorConfirmTitle : Entity
	{
		string title;

		public EditorConfirmTitle(string title)
		{
			this.title = title;
			Depth = 100;
		}

		public override void Render()
		{
			Draw.Rect(0, 0, 960, 720, Color.Black * 0.75f);
			Draw.OutlineTextCentered(TFGame.Font, title, new Vector2(480, 240), Color.White, 5f);
		}
	}
}
