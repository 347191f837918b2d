/*
 * The collision shape of an Entity. Position and the bounds (Left, Top, Center, ...) are relative
 * to the entity's position; the Absolute values add the entity's position. Collide answers whether
 * the shape overlaps a point, a rectangle, a line segment or another collider.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public abstract class Collider
	{
		public Entity Entity { get; private set; }
		public Vector2 Position;

		internal virtual void Added(Entity entity)
		{
			Entity = entity;
		}

		public abstract float Width { get; set; }
		public abstract float Height { get; set; }
		public abstract float Left { get; set; }
		public abstract float Top { get; set; }

		public float Right
		{
			get { return Left + Width; }
			set { Left = value - Width; }
		}

		public float Bottom
		{
			get { return Top + Height; }
			set { Top = value - Height; }
		}

		public Vector2 Center
		{
			get { return new Vector2(Left + Width / 2f, Top + Height / 2f); }
		}

		public Vector2 TopCenter
		{
			get { return new Vector2(Left + Width / 2f, Top); }
		}

		public Vector2 BottomCenter
		{
			get { return new Vector2(Left + Width / 2f, Bottom); }
		}

		public Vector2 CenterLeft
		{
			get { return new Vector2(Left, Top + Height / 2f); }
		}

		public Vector2 CenterRight
		{
			get { return new Vector2(Right, Top + Height / 2f); }
		}

		public Vector2 TopLeft
		{
			get { return new Vector2(Left, Top); }
		}

		public Vector2 TopRight
		{
			get { return new Vector2(Right, Top); }
		}

		public Vector2 BottomLeft
		{
			get { return new Vector2(Left, Bottom); }
		}

		public Vector2 BottomRight
		{
			get { return new Vector2(Right, Bottom); }
		}

		public float AbsoluteLeft
		{
			get { return Entity == null ? Left : Entity.X + Left; }
		}

		public float AbsoluteTop
		{
			get { return Entity == null ? Top : Entity.Y + Top; }
		}

		public float AbsoluteRight
		{
			get { return AbsoluteLeft + Width; }
		}

		public float AbsoluteBottom
		{
			get { return AbsoluteTop + Height; }
		}

		public bool Collide(Collider collider)
		{
			if (collider is Hitbox)
				return Collide((Hitbox)collider);
			if (collider is Grid)
				return Collide((Grid)collider);
			return Collide((ColliderList)collider);
		}

		public abstract bool Collide(Vector2 point);
		public abstract bool Collide(Rectangle rect);
		public abstract bool Collide(Vector2 from, Vector2 to);
		public abstract bool Collide(Hitbox hitbox);
		public abstract bool Collide(Grid grid);
		public abstract bool Collide(ColliderList list);
		public abstract void Render(Color color);

		/// <summary>
		/// Whether the segment from a to b touches the box, by clipping the segment against each of
		/// the box's sides in turn.
		/// </summary>
		protected static bool LineCollide(Vector2 a, Vector2 b, float left, float top, float right, float bottom)
		{
			float dx = b.X - a.X;
			float dy = b.Y - a.Y;
			float[] p = { -dx, dx, -dy, dy };
			float[] q = { a.X - left, right - a.X, a.Y - top, bottom - a.Y };
			float t0 = 0f, t1 = 1f;
			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0f)
				{
					if (q[i] < 0f)
						return false;
				}
				else
				{
					float t = q[i] / p[i];
					if (p[i] < 0f)
					{
						if (t > t1)
							return false;
						if (t > t0)
							t0 = t;
					}
					else
					{
						if (t < t0)
							return false;
						if (t < t1)
							t1 = t;
					}
				}
			}
			return true;
		}
	}
}
