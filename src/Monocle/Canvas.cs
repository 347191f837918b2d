/*
 * An off-screen render target that can be drawn like any other subtexture. Its contents are kept
 * between frames; Rebuild makes a fresh target (after the device lost it), Clear empties it and
 * Unload frees it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class Canvas : Subtexture
	{
		public Canvas(int width, int height)
			: base(new Texture(CreateTarget(width, height)))
		{
		}

		public RenderTarget2D RenderTarget2D
		{
			get { return (RenderTarget2D)Texture.Texture2D; }
		}

		public void Rebuild()
		{
			Texture.Texture2D = CreateTarget(Width, Height);
		}

		public void Clear()
		{
			Draw.SetTarget(this);
			Draw.Clear(Color.Transparent);
			Draw.ResetTarget();
		}

		public void Unload()
		{
			Texture.Unload();
		}

		private static RenderTarget2D CreateTarget(int width, int height)
		{
			return new RenderTarget2D(Engine.Instance.GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
		}
	}
}
