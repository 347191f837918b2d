/*
 * An image always drawn with a one-pixel outline in OutlineColor around it.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class OutlineImage : Image
	{
		public Color OutlineColor = Color.Black;

		public OutlineImage(Subtexture texture)
			: base(texture)
		{
		}

		public override void Render()
		{
			Vector2 position = Position;
			Color color = Color;
			Color = OutlineColor * (color.A / 255f);
			for (int i = 0; i < 4; i++)
			{
				Position = position + new Vector2(i % 2 == 0 ? i - 1 : 0, i % 2 == 1 ? i - 2 : 0);
				base.Render();
			}
			Position = position;
			Color = color;
			base.Render();
		}
	}
}
