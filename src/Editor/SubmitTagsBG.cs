/*
 * A background panel for the tags area, with a "Tags:" heading. It starts greyed out, and Enable
 * brightens the heading and the panel fill.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class SubmitTagsBG : EditorUI
    {
        private bool enabled;
        private Text title;

        public SubmitTagsBG(Vector2 position, int width, int height)
            : base(position, width, height, -width / 2, 0)
        {
            Depth = 1000;

            // The heading sits 20 pixels in from the panel's left edge and 10 above its top,
            // because the collider is offset by half the width on X only.
            title = new Text(TFGame.OpenSansFont, "Tags:", new Vector2(-width / 2 + 20, -10), Text.HorizontalAlign.Left, Text.VerticalAlign.Center);
            title.Color = Color.Gray * 0.5f;
            Add(title);
        }

        public void Enable()
        {
            enabled = true;
            title.Color = Color.White;
        }

        public override void Render()
        {
            base.Render();
            // The fill alpha is 0.1 until Enable is called and 0.2 after.
            Draw.Rect(Left, Top, Width, Height, Color.Gray * (enabled ? 0.2f : 0.1f));
        }
    }
}
