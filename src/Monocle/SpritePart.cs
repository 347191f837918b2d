/*
 * A sprite that shows only part of its current frame: DrawWidth and DrawHeight are the shown
 * fractions of the frame's width and height, DrawY the fraction cut off the top. The shown part
 * stays where it would be in the whole frame, so it works for filling bars and growing shapes.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class SpritePart<T> : Sprite<T>
	{
		public float DrawWidth = 1f;
		public float DrawHeight = 1f;
		public float DrawY;

		public SpritePart(Subtexture texture, int frameWidth, int frameHeight, int frameSep = 0)
			: base(texture, frameWidth, frameHeight, frameSep)
		{
		}

		public override void Render()
		{
			int top = (int)(Height * DrawY);
			Rectangle clip = Texture.GetAbsoluteClipRect(ClipRect);
			clip = new Rectangle(clip.X, clip.Y + top, (int)(Width * DrawWidth), (int)(Height * DrawHeight));
			if (clip.Width <= 0 || clip.Height <= 0)
				return;
			Draw.SpriteBatch.Draw(Texture.Texture2D, RenderPosition, clip, Color, Rotation, Origin - new Vector2(0, top), Scale, Effects, 0);
		}
	}
}
