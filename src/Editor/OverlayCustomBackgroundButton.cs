/*
 * A wide theme button for choosing a custom background image for the tower. Clicking it while
 * unselected sets the background to "Custom", marks the tower dirty, and refreshes the editor
 * background, the display and the overlay. Each update keeps its selection in step with
 * Tower.Background, so choosing another background elsewhere deselects it with a silent wiggle.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayCustomBackgroundButton : OverlayThemeButton
	{
		private OverlayBackgroundDisplay display;

		private string desc;
		
		public OverlayCustomBackgroundButton(OverlayBackgroundDisplay display, Vector2 position)
			: base(position, MapButton.TowerType.Random, TFGame.MenuAtlas["towerIcons/random"])
		{
			this.display = display;
			(Collider as Hitbox).Width += 370;
			this.desc = "320 X 240 IMAGE - MAX SIZE " + 200 + " KB";
		}

		public override void Added()
		{
			base.Added();
			this.Selected = this.Editor.Tower.Background == "Custom";
		}

		public override void Update()
		{
			if (this.Selected && this.Editor.Tower.Background != "Custom")
			{
				this.Selected = false;
				this.ScaleWiggle(false);
			}
			base.Update();
		}

		public override void Render()
		{
			base.Render();
			Color color;
			if (this.Selected)
				color = Color.White;
			else if (this.Hovered)
				color = Color.DarkGray * 0.8f;
			else
				color = Color.DarkGray * 0.5f;

			Draw.TextCentered(TFGame.Font, "CUSTOM BACKGROUND", this.Position + new Vector2(220, -20), color, Vector2.One * 4, 0);
			Draw.Line(this.Position + new Vector2(50, 0), this.Position + new Vector2(390, 0), color);
			Draw.TextCentered(TFGame.Font, this.desc, this.Position + new Vector2(220, 20), color * 0.6f, Vector2.One * 2, 0);
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			// The hover wiggle only plays while the button is not selected.
			if (!this.Selected)
				this.RotateWiggle();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			if (!this.Selected)
			{
				this.Editor.Tower.Background = "Custom";
				this.Editor.Tower.SetDirty();
				this.Editor.RefreshBackground();
				this.display.Refresh();
				Overlay.Editor.Background.Refresh();
				this.Selected = true;
				this.ScaleWiggle();
			}
		}
	}
}
