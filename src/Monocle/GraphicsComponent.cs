/*
 * Base of every drawable component: where it is drawn relative to its entity, the origin it
 * turns and scales around, its tint and its mirroring. DrawOutline renders the component four
 * times in a flat colour, shifted by the given number of pixels, so that drawing it normally
 * afterwards leaves an outline around it. A component converts to true when it is not null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public abstract class GraphicsComponent : Component
	{
		public Vector2 Position;
		public Vector2 Origin;
		public Vector2 Scale = Vector2.One;
		public float Rotation;
		public Color Color = Color.White;
		public bool FlipX;
		public bool FlipY;

		public GraphicsComponent(bool active)
			: base(active, true)
		{
		}

		public float X
		{
			get { return Position.X; }
			set { Position.X = value; }
		}

		public float Y
		{
			get { return Position.Y; }
			set { Position.Y = value; }
		}

		public Vector2 RenderPosition
		{
			get { return Entity == null ? Position : Entity.Position + Position; }
		}

		public SpriteEffects Effects
		{
			get
			{
				SpriteEffects effects = SpriteEffects.None;
				if (FlipX)
					effects |= SpriteEffects.FlipHorizontally;
				if (FlipY)
					effects |= SpriteEffects.FlipVertically;
				return effects;
			}
		}

		public void DrawOutline(int offset = 1)
		{
			DrawOutline(Color.Black, offset);
		}

		public void DrawOutline(Color color, int offset = 1)
		{
			Vector2 position = Position;
			Color was = Color;
			Color = color;
			for (int i = 0; i < 4; i++)
			{
				Position = position + outlineOffsets[i] * offset;
				Render();
			}
			Position = position;
			Color = was;
		}

		private static readonly Vector2[] outlineOffsets = { -Vector2.UnitX, Vector2.UnitX, -Vector2.UnitY, Vector2.UnitY };
	}
}
