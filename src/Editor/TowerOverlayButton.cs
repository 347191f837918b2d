/*
 * Provides a wide editor button that shows the tower's title and, when clicked or when its hotkey
 * is pressed, replaces the scene with the tower overlay scene. SceneBegin clears the wiggle,
 * resets the scale and re-reads the title, so returning to the editor shows the current name.
 * Refresh trims long titles with "..." to fit.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
	public class TowerOverlayButton : EditorUI
	{
		private Image image;
		private Wiggler wiggler;
		private string title;

		public TowerOverlayButton(Vector2 position)
			: base (position, 280, 50, -140, -25)
		{
			this.image = new Image(TFGame.EditorAtlas["towerButton"]);
			this.image.CenterOrigin();
			this.image.Color = Color.LightGray;
			this.image.Scale = Vector2.One * 2;
			this.Add(this.image);

			this.wiggler = Wiggler.Create(30, 4, null, delegate(float v)
			{
				if (Hovered)
					this.image.Scale = Vector2.One * (2.05f + 0.03f * v);
				else
					this.image.Scale = Vector2.One * (2 + 0.03f * v);
			}, false, false);
			this.Add(this.wiggler);
		}

		public override void SceneBegin()
		{
			base.SceneBegin();
			this.wiggler.StopAndClear();
			this.image.Scale = Vector2.One * 2;
			this.Refresh();
		}

		public override void OnHotkey(Keys key, bool repeating)
		{
			// Any press of the hotkey, repeats included, acts as a click.
			this.OnMouseClick(Vector2.Zero);
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			// The editor scene is handed to the overlay; the as cast yields null if the current
			// scene is not an EditorScene.
			Engine.Instance.Scene = new OverlayScene(this.Scene as EditorScene);
		}

		public override void OnMouseEnter()
		{
			Sounds.ed_buttonMouse.Play(160, 1);
			this.image.Color = Color.Gold;
			this.wiggler.Start();
		}

		public override void OnMouseLeave()
		{
			this.image.Color = Color.LightGray;
			this.wiggler.Start();
		}

		public override void Render()
		{
			// The outline is drawn first, then the image through the base render, then the title
			// on top.
			this.image.DrawOutline();
			base.Render();
			Draw.OutlineTextCentered(TFGame.Font, this.title, this.Position, Color.White, Color.Black, 3f);
		}

		public void Refresh()
		{
			this.title = this.Editor.Tower.Title;
			// The title is drawn at scale 3, so measured widths are tripled and compared with the
			// width less a 14 px margin. Characters are dropped one at a time until the rest plus
			// "..." fits.
			if (TFGame.Font.MeasureString(this.title).X * 3f > this.Width - 14)
			{
				float end = TFGame.Font.MeasureString("...").X * 3f;
				do
				{
					this.title = this.title.Substring(0, this.title.Length - 1);
				}
				while (TFGame.Font.MeasureString(this.title).X * 3f + end > this.Width - 14);

				this.title = this.title + "...";
			}
		}

	}
}
