/*
 * Shows a full-size live preview of the tower's background and its optional foreground. Refresh
 * pulls both layers from the editor, and the background buttons call it after a change. Each
 * PreRender advances the layers and renders them into a 320 by 240 render target, which Render
 * then draws centered on Position inside a white frame.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
    public class OverlayBackgroundDisplay : EditorUI
    {
        // The target
        RenderTarget2D canvas;
        private Background background;
        private Background foreground;

        public OverlayBackgroundDisplay(Vector2 position)
            : base(position, 0, 0, 0, 0)
        {
        }

        public override void Added()
        {
            base.Added();
            // Refresh runs before the target exists because it only fetches the layers.
            Refresh();
            canvas = new RenderTarget2D(Engine.Instance.GraphicsDevice, 320, 240);
        }

        public override void Removed()
        {
            base.Removed();
            canvas.Dispose();
        }

        public override void SceneEnd()
        {
            base.SceneEnd();
            canvas.Dispose();
        }

        public override void HandleGraphicsDispose()
        {
            canvas = new RenderTarget2D(Engine.Instance.GraphicsDevice, 320, 240);
            background = Editor.GetEditingBackground();
        }

        public void Refresh()
        {
            background = Editor.GetEditingBackground();
            foreground = Editor.GetEditingForeground();
        }

        public override void PreRender()
        {
            // Without a background, nothing is updated or drawn, and the target keeps its last
            // contents.
            if (background != null)
            {
                background.Update();
                if (foreground != null)
                    foreground.Update();
                Engine.Instance.GraphicsDevice.SetRenderTarget(canvas);
                Engine.Instance.GraphicsDevice.Clear(Color.Black);

                background.Render();
                if (foreground != null)
                    foreground.Render();
            }
        }

        public override void Render()
        {
            // The target is centered on Position, so its frame starts half the target's size plus
            // a 3-pixel margin back: 160+3 to the left and 120+3 up.
            Draw.HollowRect(X - 320 / 2 - 3, Y - 240 / 2 - 3,
                320 + 6, 240 + 6, Color.White);

            if (!canvas.IsDisposed && !canvas.IsContentLost)
                Draw.SpriteBatch.Draw(
                    canvas,
                    Position, null, Color.White, 0f,
                    new Vector2(320 / 2, 240 / 2), 1f,
                    SpriteEffects.None, 0f
                );
        }
    }
}
