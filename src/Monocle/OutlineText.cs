/*
 * Text drawn over copies of itself in OutlineColor, shifted OutlineOffset pixels in the eight
 * directions around it, which gives it a solid outline.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class OutlineText : Text
	{
		public Color OutlineColor = Color.Black;
		public int OutlineOffset = 1;

		public OutlineText(SpriteFont font, string text, Vector2 position, HorizontalAlign horizontalAlign = HorizontalAlign.Center, VerticalAlign verticalAlign = VerticalAlign.Center)
			: base(font, text, position, horizontalAlign, verticalAlign)
		{
		}

		public OutlineText(SpriteFont font, string text)
			: this(font, text, Vector2.Zero)
		{
		}

		public override void Render()
		{
			Vector2 position = RenderPosition;
			Color outline = OutlineColor * (Color.A / 255f);
			for (int x = -1; x <= 1; x++)
				for (int y = -1; y <= 1; y++)
					if (x != 0 || y != 0)
						Draw.SpriteBatch.DrawString(Font, DrawText, position + new Vector2(x, y) * OutlineOffset, outline, Rotation, Origin, Scale, Effects, 0);
			base.Render();
		}
	}
}
