/*
 * Component that fills a rectangle, given relative to its entity, with one colour.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class DrawRectangle : Component
	{
		public Rectangle Rect;
		public Color Color;

		public DrawRectangle(float x, float y, float width, float height, Color color)
			: base(false, true)
		{
			Rect = new Rectangle((int)x, (int)y, (int)width, (int)height);
			Color = color;
		}

		public override void Render()
		{
			Draw.Rect(Entity.X + Rect.X, Entity.Y + Rect.Y, Rect.Width, Rect.Height, Color);
		}
	}
}
