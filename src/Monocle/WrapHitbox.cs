/*
 * A Hitbox on the wrapping 320 by 240 playfield: what leaves one edge comes back at the opposite
 * one, so every check is also made against the box shifted one field width and/or one field
 * height in each direction. A box hanging over the right edge therefore also hits things at the
 * left edge, and one over the bottom also hits things at the top.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class WrapHitbox : Hitbox
	{
		private const float FIELD_WIDTH = 320f;
		private const float FIELD_HEIGHT = 240f;

		private static readonly Vector2[] shifts =
		{
			Vector2.Zero,
			new Vector2(-FIELD_WIDTH, 0f), new Vector2(FIELD_WIDTH, 0f),
			new Vector2(0f, -FIELD_HEIGHT), new Vector2(0f, FIELD_HEIGHT),
			new Vector2(-FIELD_WIDTH, -FIELD_HEIGHT), new Vector2(FIELD_WIDTH, -FIELD_HEIGHT),
			new Vector2(-FIELD_WIDTH, FIELD_HEIGHT), new Vector2(FIELD_WIDTH, FIELD_HEIGHT)
		};

		public WrapHitbox(float width, float height, float x = 0f, float y = 0f)
			: base(width, height, x, y)
		{
		}

		public override bool Collide(Vector2 point)
		{
			foreach (Vector2 shift in shifts)
				if (base.Collide(point + shift))
					return true;
			return false;
		}

		public override bool Collide(Rectangle rect)
		{
			foreach (Vector2 shift in shifts)
				if (Overlaps(rect.Left, rect.Top, rect.Right, rect.Bottom, shift.X, shift.Y))
					return true;
			return false;
		}

		public override bool Collide(Vector2 from, Vector2 to)
		{
			foreach (Vector2 shift in shifts)
				if (base.Collide(from + shift, to + shift))
					return true;
			return false;
		}

		public override bool Collide(Hitbox hitbox)
		{
			foreach (Vector2 shift in shifts)
				if (Overlaps(hitbox.AbsoluteLeft, hitbox.AbsoluteTop, hitbox.AbsoluteRight, hitbox.AbsoluteBottom, shift.X, shift.Y))
					return true;
			return false;
		}

		public override bool Collide(Grid grid)
		{
			foreach (Vector2 shift in shifts)
				if (grid.Collide(AbsoluteLeft + shift.X, AbsoluteTop + shift.Y, Width, Height))
					return true;
			return false;
		}

		/// <summary>
		/// Outlines the box and its shifted copies, so the part past an edge shows at the other one.
		/// </summary>
		public override void Render(Color color)
		{
			foreach (Vector2 shift in shifts)
				Draw.HollowRect(AbsoluteLeft + shift.X, AbsoluteTop + shift.Y, Width, Height, color);
		}
	}
}
