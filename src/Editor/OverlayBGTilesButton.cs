/*
 * A theme button that picks the background tileset of the tower being edited. Each button holds
 * one theme's BGTileset. Its selected state mirrors whether the tower uses that tileset: it is set
 * in Added and cleared in Update when another button changes the tower. Clicking an unselected
 * button writes the tileset to the tower, marks the tower dirty and refreshes the editor, the
 * shared preview display, both layer UIs and the tile selector.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class OverlayBGTilesButton : OverlayThemeButton
    {
        public string Tileset { get; private set; }

        private OverlayBGTilesDisplay display;

        /// <summary>
        /// Both public constructors resolve to a TowerTheme, one by versus tower index and one by
        /// theme name, and pass it to the private constructor.
        /// </summary>
        public OverlayBGTilesButton(OverlayBGTilesDisplay display, Vector2 position, int versusID)
            : this(display, position, GameData.VersusTowers[versusID].Theme)
        {
        }

        public OverlayBGTilesButton(OverlayBGTilesDisplay display, Vector2 position, string theme)
            : this(display, position, GameData.Themes[theme])
        {
        }

        private OverlayBGTilesButton(OverlayBGTilesDisplay display, Vector2 position, TowerTheme theme)
            : base(position, theme)
        {
            this.display = display;
            Tileset = theme.BGTileset;
        }

        public override void Added()
        {
            base.Added();
            Selected = ShouldBeSelected;
        }

        public bool ShouldBeSelected { get { return Editor.Tower.BGTileset == Tileset; } }

        public override void Update()
        {
            base.Update();
            // Update only deselects; the button becomes selected again only in Added or through
            // its own click.
            if (Selected && !ShouldBeSelected)
            {
                ScaleWiggle(false);
                Selected = false;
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
                // Select
                Editor.Tower.BGTileset = Tileset;
                Editor.Tower.SetDirty();

                // Refresh
                Editor.RefreshBGTileset();
                display.Refresh();
                Editor.BGLayerUI.RefreshTileset();
                Editor.TilesLayerUI.RefreshTileset();
                Editor.TileSelector.RefreshTileset();

                // Wiggle it real good
                Selected = true;
                ScaleWiggle(true);
            }
        }
    }
}
