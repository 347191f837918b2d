/*
 * A collider made of several colliders, each placed relative to the entity: it collides with
 * whatever any of its parts collides with. Its bounds are the box around all parts.
 */
using System;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class ColliderList : Collider
	{
		private readonly Collider[] colliders;

		public ColliderList(params Collider[] colliders)
		{
			this.colliders = colliders;
		}

		internal override void Added(Entity entity)
		{
			base.Added(entity);
			foreach (Collider collider in colliders)
				collider.Added(entity);
		}

		public override float Left
		{
			get
			{
				float left = colliders[0].Left;
				foreach (Collider collider in colliders)
					left = Math.Min(left, collider.Left);
				return left;
			}
			set { throw new NotSupportedException("Move the parts of a collider list instead."); }
		}

		public override float Top
		{
			get
			{
				float top = colliders[0].Top;
				foreach (Collider collider in colliders)
					top = Math.Min(top, collider.Top);
				return top;
			}
			set { throw new NotSupportedException("Move the parts of a collider list instead."); }
		}

		public override float Width
		{
			get
			{
				float right = colliders[0].Right;
				foreach (Collider collider in colliders)
					right = Math.Max(right, collider.Right);
				return right - Left;
			}
			set { throw new NotSupportedException("Resize the parts of a collider list instead."); }
		}

		public override float Height
		{
			get
			{
				float bottom = colliders[0].Bottom;
				foreach (Collider collider in colliders)
					bottom = Math.Max(bottom, collider.Bottom);
				return bottom - Top;
			}
			set { throw new NotSupportedException("Resize the parts of a collider list instead."); }
		}

		public override bool Collide(Vector2 point)
		{
			foreach (Collider collider in colliders)
				if (collider.Collide(point))
					return true;
			return false;
		}

		public override bool Collide(Rectangle rect)
		{
			foreach (Collider collider in colliders)
				if (collider.Collide(rect))
					return true;
			return false;
		}

		public override bool Collide(Vector2 from, Vector2 to)
		{
			foreach (Collider collider in colliders)
				if (collider.Collide(from, to))
					return true;
			return false;
		}

		public override bool Collide(Hitbox hitbox)
		{
			foreach (Collider collider in colliders)
				if (collider.Collide(hitbox))
					return true;
			return false;
		}

		public override bool Collide(Grid grid)
		{
			foreach (Collider collider in colliders)
				if (collider.Collide(grid))
					return true;
			return false;
		}

		public override bool Collide(ColliderList list)
		{
			foreach (Collider collider in colliders)
				if (collider.Collide(list))
					return true;
			return false;
		}

		public override void Render(Color color)
		{
			foreach (Collider collider in colliders)
				collider.Render(color);
		}
	}
}
