/*
 * Base for the editor's layer views: a 640 by 480 area at the level position. Its Collidable flag
 * marks the active layer, and it has helpers that map positions to a grid.
 */
namespace TowerFall.Editor
{
	using System;
	using Microsoft.Xna.Framework;
	using Monocle;

	public abstract class LayerUI : EditorUI
	{
		public Level Level { get; private set; }

		public LayerUI() : base(EditorScene.LevelUIPosition, 640, 480, 0, 0)
		{
			this.LayerIndex = -1;
		}

		public virtual void SetLevel(Level level)
		{
			this.Level = level;
		}

		public void SetActive(bool active)
		{
			this.Collidable = active;
		}

		public static Point LocalToGrid(Vector2 localPosition)
		{
			// Truncates toward zero, so a small negative offset such as -5 gives cell 0.
			return new Point((int)(localPosition.X / 10f), (int)(localPosition.Y / 10f));
		}

		public static Vector2 LocalToGrid(Vector2 localPosition, float gridSize)
		{
			Vector2 v = localPosition;
			// Rounds to the nearest multiple of gridSize. For example, 14 with size 5 gives 15;
			// Math.Round's default sends a halfway 12.5 to 10.
			v.X = (float)Math.Round((double)(v.X / gridSize)) * gridSize;
			v.Y = (float)Math.Round((double)(v.Y / gridSize)) * gridSize;
			return v;
		}

		public Point MouseOnGrid
		{
			get
			{
				// Halves the offset before dividing by 10, then clamps to 32 by 24 cells. For
				// example, 125 pixels right becomes 62.5 and then cell 6.
				Point point = LocalToGrid((MInput.Mouse.Position - this.Position) / 2f);
				point.X = Math.Min(Math.Max(point.X, 0), 31);
				point.Y = Math.Min(Math.Max(point.Y, 0), 23);
				return point;
			}
		}
	}
}
