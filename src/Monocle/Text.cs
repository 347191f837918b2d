/*
 * A line of text drawn with a SpriteFont. The alignments decide which point of the measured text
 * sits on Position (left/centre/right, top/centre/bottom); changing DrawText re-measures it and
 * moves the origin accordingly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class Text : GraphicsComponent
	{
		public enum HorizontalAlign { Left, Center, Right };
		public enum VerticalAlign { Top, Center, Bottom };

		public SpriteFont Font { get; private set; }
		private string text;
		private HorizontalAlign horizontalAlign;
		private VerticalAlign verticalAlign;
		private Vector2 size;

		public Text(SpriteFont font, string text, Vector2 position, Color color, HorizontalAlign horizontalAlign = HorizontalAlign.Center, VerticalAlign verticalAlign = VerticalAlign.Center)
			: base(false)
		{
			Font = font;
			Position = position;
			Color = color;
			this.horizontalAlign = horizontalAlign;
			this.verticalAlign = verticalAlign;
			DrawText = text;
		}

		public Text(SpriteFont font, string text, Vector2 position, HorizontalAlign horizontalAlign = HorizontalAlign.Center, VerticalAlign verticalAlign = VerticalAlign.Center)
			: this(font, text, position, Color.White, horizontalAlign, verticalAlign)
		{
		}

		public string DrawText
		{
			get { return text; }
			set
			{
				text = value;
				size = Font.MeasureString(text);
				float x = horizontalAlign == HorizontalAlign.Left ? 0 : horizontalAlign == HorizontalAlign.Center ? (int)(size.X / 2) : size.X;
				float y = verticalAlign == VerticalAlign.Top ? 0 : verticalAlign == VerticalAlign.Center ? (int)(size.Y / 2) : size.Y;
				Origin = new Vector2(x, y);
			}
		}

		public float Width
		{
			get { return size.X; }
		}

		public float Height
		{
			get { return size.Y; }
		}

		public override void Render()
		{
			Draw.SpriteBatch.DrawString(Font, text, RenderPosition, Color, Rotation, Origin, Scale, Effects, 0);
		}
	}
}
