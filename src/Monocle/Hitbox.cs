/*
 * An axis-aligned box collider of Width by Height whose top-left corner sits at Position. Boxes
 * overlap only when they share area: boxes that merely touch along an edge do not collide.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class Hitbox : Collider
	{
		private float width;
		private float height;

		public Hitbox(float width, float height, float x = 0f, float y = 0f)
		{
			this.width = width;
			this.height = height;
			Position = new Vector2(x, y);
		}

		public override float Width
		{
			get { return width; }
			set { width = value; }
		}

		public override float Height
		{
			get { return height; }
			set { height = value; }
		}

		public override float Left
		{
			get { return Position.X; }
			set { Position.X = value; }
		}

		public override float Top
		{
			get { return Position.Y; }
			set { Position.Y = value; }
		}

		public void CenterOrigin()
		{
			Position = new Vector2(-width / 2f, -height / 2f);
		}

		/// <summary>
		/// Whether this box, moved by the offset, shares area with the given absolute box.
		/// </summary>
		internal bool Overlaps(float left, float top, float right, float bottom, float offsetX, float offsetY)
		{
			float myLeft = AbsoluteLeft + offsetX;
			float myTop = AbsoluteTop + offsetY;
			return myLeft < right && myLeft + width > left && myTop < bottom && myTop + height > top;
		}

		public override bool Collide(Vector2 point)
		{
			float left = AbsoluteLeft;
			float top = AbsoluteTop;
			return point.X >= left && point.Y >= top && point.X < left + width && point.Y < top + height;
		}

		public override bool Collide(Rectangle rect)
		{
			return Overlaps(rect.Left, rect.Top, rect.Right, rect.Bottom, 0f, 0f);
		}

		public override bool Collide(Vector2 from, Vector2 to)
		{
			float left = AbsoluteLeft;
			float top = AbsoluteTop;
			return LineCollide(from, to, left, top, left + width, top + height);
		}

		public override bool Collide(Hitbox hitbox)
		{
			// A wrapping box handles the wrap for both sides.
			if (hitbox is WrapHitbox)
				return hitbox.Collide(this);
			return Overlaps(hitbox.AbsoluteLeft, hitbox.AbsoluteTop, hitbox.AbsoluteRight, hitbox.AbsoluteBottom, 0f, 0f);
		}

		public override bool Collide(Grid grid)
		{
			return grid.Collide(AbsoluteLeft, AbsoluteTop, width, height);
		}

		public override bool Collide(ColliderList list)
		{
			return list.Collide(this);
		}

		public override void Render(Color color)
		{
			Draw.HollowRect(AbsoluteLeft, AbsoluteTop, width, height, color);
		}
	}
}
