/*
 * A large icon at scale 4 showing which theme the tower's music belongs to, with the theme name
 * drawn below it; a null Theme is labelled CUSTOM. Refresh picks the first theme whose music
 * matches, and the value Custom shows the random tower icon.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayMusicDisplay : OverlayThemeButton
	{
		public OverlayMusicDisplay(Vector2 position)
			: base(position, TowerTheme.GetDefault())
		{
			this.Scale = 4;
		}

		public override void Added()
		{
			base.Added();
			Refresh();
		}

		public override void Render()
		{
			base.Render();
			string name;
			if (this.Theme == null)
				name = "CUSTOM";
			else
				name = this.Theme.Name;
			Draw.OutlineTextCentered(TFGame.Font, name, this.Position + new Vector2(0, 90), Color.White, Color.Black, 5);
		}

		public void Refresh()
		{
			if (this.Editor.Tower.Music == "Custom")
			{
				this.SetTheme(MapButton.TowerType.Random, TFGame.MenuAtlas["towerIcons/random"]);
				return;
			}
			// If no theme matches, the icon keeps showing the previous theme.
			foreach (KeyValuePair<string, TowerTheme> theme in GameData.Themes)
			{
				if (theme.Value.Music == this.Editor.Tower.Music)
				{
					this.SetTheme(theme.Value);
					break;
				}
			}
		}
	}
}
