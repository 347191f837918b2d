/*
 * The game's back buffer: scenes render into RenderTarget (Width by Height game pixels), which is
 * then drawn Scale times larger into the window, centred, through Effect when one is set. Offset
 * and OffsetAdd move that picture by game pixels (screen shake, the space orb, scrolling and
 * offset worlds); it wraps around its edges, so what leaves on one side comes in on the other.
 * In a window the window is sized to fit the picture; in fullscreen the picture is scaled to the
 * largest size that fits the display, and the side bars left beside it show LeftImage and
 * RightImage, pushed outward by -PadOffset game pixels.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class Screen
	{
		public enum FullscreenMode
		{
			// The largest scale at which the whole picture fits the display.
			LargestScale
		}

		public static Subtexture LeftImage;
		public static Subtexture RightImage;

		public readonly int Width;
		public readonly int Height;
		public Color ClearColor = Color.Black;
		public Vector2 Offset;
		public Vector2 OffsetAdd;
		public float PadOffset;
		public Effect Effect;

		private Engine engine;
		private float scale;
		private float windowedScale;
		private bool fullscreen;
		private RenderTarget2D renderTarget;

		public Screen(Engine engine, int width, int height, float scale = 1f)
		{
			this.engine = engine;
			Width = width;
			Height = height;
			this.scale = windowedScale = scale;
		}

		public float Scale
		{
			get { return scale; }
			set
			{
				scale = value;
				if (!fullscreen && engine.Screen == this)
					ApplyWindow();
			}
		}

		/// <summary>
		/// Made on first use and again after the graphics device that held it is gone.
		/// </summary>
		public RenderTarget2D RenderTarget
		{
			get
			{
				if (renderTarget == null || renderTarget.IsDisposed)
					renderTarget = new RenderTarget2D(engine.GraphicsDevice, Width, Height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
				return renderTarget;
			}
		}

		public void EnableFullscreen(FullscreenMode mode)
		{
			if (!fullscreen)
				windowedScale = scale;
			fullscreen = true;
			ApplyFullscreen();
		}

		/// <summary>
		/// Back to a window at the scale used before fullscreen.
		/// </summary>
		public void DisableFullscreen()
		{
			DisableFullscreen(windowedScale);
		}

		public void DisableFullscreen(float scale)
		{
			fullscreen = false;
			this.scale = windowedScale = scale;
			ApplyWindow();
		}

		/// <summary>
		/// In fullscreen, fits the scale to the current back buffer again.
		/// </summary>
		public void HandleFullscreenViewport()
		{
			if (fullscreen)
			{
				PresentationParameters pp = engine.GraphicsDevice.PresentationParameters;
				scale = Math.Min(pp.BackBufferWidth / (float)Width, pp.BackBufferHeight / (float)Height);
			}
		}

		/// <summary>
		/// Sets the window or display up for this screen; the engine calls it when the screen
		/// becomes current.
		/// </summary>
		internal void Apply()
		{
			if (fullscreen)
				ApplyFullscreen();
			else
				ApplyWindow();
		}

		private void ApplyWindow()
		{
			GraphicsDeviceManager graphics = engine.Graphics;
			graphics.IsFullScreen = false;
			graphics.PreferredBackBufferWidth = (int)(Width * scale);
			graphics.PreferredBackBufferHeight = (int)(Height * scale);
			graphics.ApplyChanges();
		}

		private void ApplyFullscreen()
		{
			GraphicsDeviceManager graphics = engine.Graphics;
			DisplayMode display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
			graphics.HardwareModeSwitch = false;
			graphics.IsFullScreen = true;
			graphics.PreferredBackBufferWidth = display.Width;
			graphics.PreferredBackBufferHeight = display.Height;
			graphics.ApplyChanges();
			HandleFullscreenViewport();
		}

		/// <summary>
		/// Draws RenderTarget into the back buffer, then the side bar images.
		/// </summary>
		internal void Render()
		{
			GraphicsDevice device = engine.GraphicsDevice;
			device.SetRenderTarget(null);
			device.Clear(Color.Black);

			PresentationParameters pp = device.PresentationParameters;
			Vector2 corner = new Vector2((int)((pp.BackBufferWidth - Width * scale) / 2f), (int)((pp.BackBufferHeight - Height * scale) / 2f));

			Vector2 offset = Offset + OffsetAdd;
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, Effect);
			Draw.SpriteBatch.Draw(RenderTarget, corner, new Rectangle(-(int)Math.Round(offset.X), -(int)Math.Round(offset.Y), Width, Height), Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			Draw.SpriteBatch.End();

			if (corner.X > 0f && LeftImage != null && RightImage != null)
			{
				Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				Vector2 left = new Vector2(corner.X + (PadOffset - LeftImage.Width) * scale, corner.Y);
				Vector2 right = new Vector2(corner.X + (Width - PadOffset) * scale, corner.Y);
				Draw.SpriteBatch.Draw(LeftImage.Texture2D, left, LeftImage.Rect, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
				Draw.SpriteBatch.Draw(RightImage.Texture2D, right, RightImage.Rect, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
				Draw.SpriteBatch.End();
			}
		}

		public void Dispose()
		{
			if (renderTarget != null)
				renderTarget.Dispose();
		}
	}
}
