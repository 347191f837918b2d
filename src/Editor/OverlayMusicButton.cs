/*
 * A theme icon that sets the tower's music. It can be built from a theme name or from a versus
 * tower's theme, and it stores that theme's music. It counts as selected only while the tower's
 * music matches, and it deselects itself in Update when another button changes the music.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayMusicButton : OverlayThemeButton
	{
		public string Music { get; private set; }
		private OverlayMusicDisplay display;

		public OverlayMusicButton(OverlayMusicDisplay display, Vector2 position, string themeName)
			: this(display, position, GameData.Themes[themeName])
		{
		}
		public OverlayMusicButton(OverlayMusicDisplay display, Vector2 position, int versusID)
			: this(display, position, GameData.VersusTowers[versusID].Theme)
		{
		}

		private OverlayMusicButton(OverlayMusicDisplay display, Vector2 position, TowerTheme theme)
			: base(position, theme)
		{
			this.display = display;
			this.Music = this.Theme.Music;
		}

		public override void Added()
		{
			base.Added();
			this.Selected = this.Editor.Tower.Music == Music;
		}

		public override void Update()
		{
			if (this.Selected && this.Editor.Tower.Music != Music)
			{
				this.Selected = false;
				this.ScaleWiggle(false);
			}
			base.Update();
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			if (!this.Selected)
				RotateWiggle();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			if (!this.Selected)
			{
				// Any current song other than TheTale counts as a preview in progress, the same
				// test OverlayMusicPreview uses. If a preview was playing, the new track is
				// previewed right away.
				bool played = Monocle.Music.CurrentSong != "TheTale";
				Editor.Tower.Music = Music;
				Editor.RefreshMusic();
				display.Refresh();
				display.ScaleWiggle(false);
				if (played)
					Editor.PreviewMusic();
				this.Selected = true;
				this.ScaleWiggle(true);
				this.Editor.Tower.SetDirty();
			}
		}
	}
}
