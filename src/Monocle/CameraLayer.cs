/*
 * Draws the layer's entities through its own Camera, so everything rendered moves with that
 * camera's view.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
    public class CameraLayer : Layer
    {

        public Camera Camera;

        public CameraLayer()
        {
            Camera = new Camera();
        }

        public override void Render()
        {
            // Passing Camera.Matrix as the batch transform applies it to every draw made between
            // Begin and End.
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, this.BlendState, this.SamplerState, DepthStencilState.None, RasterizerState.CullNone, this.Effect, this.Camera.Matrix);
            this.EntityRenderWalk();
            this.BatchedRender();
            Draw.SpriteBatch.End();
        }

    }
}
