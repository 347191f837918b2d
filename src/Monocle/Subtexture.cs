/*
 * A rectangular region of a Texture. Rect is the region in texture pixels; a subtexture cut from
 * another subtexture is offset by its parent's corner. Clip rectangles handed to drawing calls are
 * relative to the region and are turned into texture pixels by GetAbsoluteClipRect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class Subtexture
	{
		public Texture Texture { get; private set; }
		public Rectangle Rect;

		public Subtexture(Texture texture)
			: this(texture, 0, 0, texture.Width, texture.Height)
		{
		}

		public Subtexture(Texture texture, int x, int y, int width, int height)
		{
			Texture = texture;
			Rect = new Rectangle(x, y, width, height);
		}

		public Subtexture(Subtexture parent, int x, int y, int width, int height)
			: this(parent.Texture, parent.Rect.X + x, parent.Rect.Y + y, width, height)
		{
		}

		public Texture2D Texture2D
		{
			get { return Texture.Texture2D; }
		}

		public int Width
		{
			get { return Rect.Width; }
		}

		public int Height
		{
			get { return Rect.Height; }
		}

		public Vector2 HalfSize
		{
			get { return new Vector2(Width / 2, Height / 2); }
		}

		public Rectangle GetAbsoluteClipRect(Rectangle relative)
		{
			return new Rectangle(Rect.X + relative.X, Rect.Y + relative.Y, relative.Width, relative.Height);
		}
	}
}
