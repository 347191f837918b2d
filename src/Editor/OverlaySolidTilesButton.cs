/*
 * Theme button in the editor overlay that picks the solid tileset for the tower being edited.
 * Clicking an unselected button writes its tileset into the tower, marks the tower dirty, and
 * refreshes the editor, the shared preview display and the solids layer UI. On each update, a
 * selected button deselects itself once the tower's tileset no longer matches its own.
 */
using Monocle;
using Microsoft.Xna.Framework;
using TowerFall;

namespace TowerFall.Editor
{
	public class OverlaySolidTilesButton : OverlayThemeButton
	{
		public string Tileset { get; private set; }

		private OverlaySolidTilesDisplay display;
		
		/// <summary>
		/// Looks up a versus tower's theme name, then goes through the theme-name constructor to
		/// the private one.
		/// </summary>
		public OverlaySolidTilesButton(OverlaySolidTilesDisplay display, Vector2 position, int versusID)
			: this(display, position, GameData.VersusTowers[versusID].Theme)
		{
		}

		public OverlaySolidTilesButton(OverlaySolidTilesDisplay display, Vector2 position, string theme)
			: this(display, position, GameData.Themes[theme])
		{
		}

		private OverlaySolidTilesButton(OverlaySolidTilesDisplay display, Vector2 position, TowerTheme theme)
			: base(position, theme)
		{
			this.display = display;
			Tileset = theme.Tileset;
		}

		public override void Added()
		{
			base.Added();
			Selected = ShouldBeSelected;
		}

		public bool ShouldBeSelected
		{
			get
			{
				// Compares by tileset name, so two themes that share a tileset are both shown as
				// selected.
				return (this.Editor.Tower.Tileset == Tileset);
			}
		}

		public override void Update()
		{
			base.Update();
			if (Selected)
			{
				if (!ShouldBeSelected)
				{
					ScaleWiggle(false);
					Selected = false;
				}
			}
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			if (!Selected)
				RotateWiggle();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			if (!Selected)
			{
				this.Editor.Tower.Tileset = Tileset;
				this.Editor.Tower.SetDirty();
				this.Editor.RefreshTileset();
				display.Refresh();
				Overlay.Editor.SolidsLayerUI.RefreshTileset();
				Selected = true;
				ScaleWiggle(true);
			}
		}
	}
}
