/*
 * Draws a subtexture, or a clipped part of it, at the component's position with its origin,
 * scale, rotation, tint and mirroring. ClipRect is relative to the subtexture and gives the
 * image its Width and Height. RenderBlack draws it once in plain black.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class Image : GraphicsComponent
	{
		public Subtexture Texture;
		public Rectangle ClipRect;

		public Image(Subtexture texture, Rectangle? clipRect = null)
			: base(false)
		{
			Texture = texture;
			ClipRect = clipRect ?? new Rectangle(0, 0, texture.Width, texture.Height);
		}

		public Image(Texture texture, Rectangle? clipRect = null)
			: this(new Subtexture(texture), clipRect)
		{
		}

		public int Width
		{
			get { return ClipRect.Width; }
		}

		public int Height
		{
			get { return ClipRect.Height; }
		}

		public virtual void SwapSubtexture(Subtexture texture, Rectangle? clipRect = null)
		{
			Texture = texture;
			ClipRect = clipRect ?? new Rectangle(0, 0, texture.Width, texture.Height);
		}

		public void CenterOrigin()
		{
			Origin = new Vector2(Width / 2, Height / 2);
		}

		public void JustifyOrigin(float x, float y)
		{
			Origin = new Vector2(Width * x, Height * y);
		}

		public void RenderBlack()
		{
			Color was = Color;
			Color = Color.Black;
			Render();
			Color = was;
		}

		public override void Render()
		{
			Draw.SpriteBatch.Draw(Texture.Texture2D, RenderPosition, Texture.GetAbsoluteClipRect(ClipRect), Color, Rotation, Origin, Scale, Effects, 0);
		}
	}
}
