/*
 * A strand of hair or scarf trailing from an archer's head: a short chain of links that hangs down,
 * lags behind when its entity moves and swings when given speed (AddSpeed). Links are kept relative
 * to the entity so wrap-around copies draw it too. The root sits at the entity position plus the
 * offset and Position; scale sets the link spacing and size. It can draw in colour (with Alpha),
 * all black, or as a one-pixel black outline. A Player updates and draws it itself; other entities
 * may add it as a component.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class PlayerHair : Component
	{
		private const int LINKS = 5;
		private const float LINK_DIST = 2f;
		private const float GRAVITY = 0.25f;
		private const float DRAG = 0.85f;

		public Vector2 Position;
		public float Alpha = 1f;
		public Color Color;

		private Entity entity;
		private Vector2 offset;
		private float scale;
		private Vector2[] links;
		private Vector2 speed;
		private Vector2 lastEntityPosition;

		public PlayerHair(Entity entity, Vector2 offset, float scale)
			: base(true, true)
		{
			this.entity = entity;
			this.offset = offset;
			this.scale = scale;
			Color = entity is Player ? (entity as Player).ArcherData.ColorB : Color.White;

			links = new Vector2[LINKS];
			for (int i = 0; i < LINKS; i++)
				links[i] = Root + Vector2.UnitY * LINK_DIST * scale * i;
			lastEntityPosition = entity.Position;
		}

		private Vector2 Root
		{
			get { return offset + Position; }
		}

		public void AddSpeed(Vector2 add)
		{
			speed += add;
		}

		public override void Update()
		{
			// The entity's own movement shows as the links trailing behind it.
			Vector2 moved = WrapMath.Shortest(lastEntityPosition, entity.Position);
			lastEntityPosition = entity.Position;
			speed *= (float)Math.Pow(DRAG, Engine.TimeMult);

			float dist = LINK_DIST * scale;
			links[0] = Root;
			for (int i = 1; i < LINKS; i++)
			{
				links[i] += (speed + Vector2.UnitY * GRAVITY * i) * Engine.TimeMult - moved;
				Vector2 diff = links[i] - links[i - 1];
				if (diff.LengthSquared() > dist * dist)
					links[i] = links[i - 1] + Vector2.Normalize(diff) * dist;
			}
		}

		public override void Render()
		{
			DrawLinks(Vector2.Zero, Color * Alpha);
		}

		public void RenderBlack()
		{
			DrawLinks(Vector2.Zero, Color.Black);
		}

		public void RenderOutline()
		{
			DrawLinks(-Vector2.UnitX, Color.Black);
			DrawLinks(Vector2.UnitX, Color.Black);
			DrawLinks(-Vector2.UnitY, Color.Black);
			DrawLinks(Vector2.UnitY, Color.Black);
		}

		private void DrawLinks(Vector2 shift, Color color)
		{
			for (int i = 0; i < LINKS; i++)
			{
				// Links shrink toward the tip.
				float size = Math.Max(1f, (float)Math.Round((3f - i * 0.5f) * scale));
				Vector2 at = entity.Position + links[i] + shift;
				Draw.Rect((float)Math.Floor(at.X - size / 2f), (float)Math.Floor(at.Y - size / 2f), size, size, color);
			}
		}
	}
}
