/*
 * Renders the current theme's animated background behind the level in the editor, rebuilding it
 * whenever the theme changes.
 */
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class LevelBackground : Monocle.Entity
    {
        private Background background;

        public LevelBackground(TowerTheme theme)
            : base(EditorScene.LevelUIPosition, 0)
        {
            Depth = 1000;
            LayerIndex = -1;
            SetTheme(theme);
        }

        public void SetTheme(TowerTheme theme)
        {
            // Each theme change builds a new Background without a level, from the theme's data.
            background = new Background(null, theme.BackgroundData);
        }

        public override void Update()
        {
            background.Update();
        }

        public override void Render()
        {
            background.SimpleRender();
        }
    }
}
