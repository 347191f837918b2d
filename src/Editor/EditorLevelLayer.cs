/*
 * Draws the layer's visible entities into a 320x240 off-screen canvas in PreRender, then Render
 * copies that canvas to EditorScene.LevelUIPosition at double scale, 640x480 on screen. PreRender
 * has to run before Render in a frame for the copy to show current contents. The canvas is rebuilt
 * after a graphics dispose and released by EndEditor.
 */
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class EditorLevelLayer : Monocle.Layer
    {
        private RenderTarget2D canvas;

        public EditorLevelLayer() : base()
        {
            canvas = new RenderTarget2D(Engine.Instance.GraphicsDevice, 320, 240);
        }

        public override void HandleGraphicsDispose()
        {
            base.HandleGraphicsDispose();

            // A graphics dispose invalidates the old render target, so a fresh one is made at the
            // same size.
            canvas = new RenderTarget2D(Engine.Instance.GraphicsDevice, 320, 240);
        }

        public void EndEditor()
        {
            // Once disposed, Render's IsDisposed check stops it from drawing the canvas.
            canvas.Dispose();
        }

        public override void PreRender()
        {
            Engine.Instance.GraphicsDevice.SetRenderTarget(canvas);
            // White fill shows wherever no entity draws.
            Draw.Clear(Color.White);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            foreach (Entity entity in Entities)
                if (entity.Visible)
                    entity.Render();
            Draw.SpriteBatch.End();
        }

        public override void Render()
        {
            if (canvas != null && !canvas.IsDisposed && !canvas.IsContentLost)
            {
                Draw.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                Draw.SpriteBatch.Draw(canvas, EditorScene.LevelUIPosition, null, Color.White, 0, Vector2.Zero, 2, SpriteEffects.None, 0);
                Draw.SpriteBatch.End();
            }
        }
    }
}
