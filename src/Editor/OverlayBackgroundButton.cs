/*
 * A theme button that chooses the background scene of the tower being edited. It holds one theme's
 * BackgroundID and is marked selected when the tower already uses it. It deselects itself with a
 * shrinking wiggle once the tower's background changes. Clicking an unselected button stores the
 * ID, marks the tower dirty and refreshes the editor's background, the preview display and the
 * overlay editor's background.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class OverlayBackgroundButton : OverlayThemeButton
    {
        public string Background { get; private set; }

        private OverlayBackgroundDisplay display;

        /// <summary>
        /// Both public constructors resolve to a TowerTheme, by theme name or by versus tower
        /// index.
        /// </summary>
        public OverlayBackgroundButton(OverlayBackgroundDisplay display, Vector2 position, string themeName)
            : this(display, position, GameData.Themes[themeName])
        {
        }

        public OverlayBackgroundButton(OverlayBackgroundDisplay display, Vector2 position, int versusID)
            : this(display, position, GameData.VersusTowers[versusID].Theme)
        {
        }

        private OverlayBackgroundButton(OverlayBackgroundDisplay display, Vector2 position, TowerTheme theme)
            : base(position, theme)
        {
            this.display = display;
            Background = Theme.BackgroundID;
        }

        public override void Added()
        {
            base.Added();
            Selected = Editor.Tower.Background == Background;
        }

        public override void Update()
        {
            // The tower is compared every frame, so clicking another background button deselects
            // this one.
            if (Selected && Editor.Tower.Background != Background)
            {
                Selected = false;
                ScaleWiggle(false);
            }
            base.Update();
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
                Editor.Tower.Background = Background;
                Editor.Tower.SetDirty();

                // Refresh
                Editor.RefreshBackground();
                display.Refresh();
                Overlay.Editor.Background.Refresh();

                // Wiggle it real good
                Selected = true;
                ScaleWiggle(true);
            }
        }
    }
}
