/*
 * Base for the layer editors: a 640x480 widget at the level view position, linked to one level and
 * made active by being collidable. Local positions are screen pixels at double scale, so both
 * helpers halve them. The Point version maps them to 20-pixel cells of the 32x24 grid, and
 * MouseOnGrid clamps the result into that grid. The Vector2 version rounds them to a grid in level
 * units.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public abstract class LayerUI : EditorUI
	{
		// Linked Level
		public Level Level { get; private set; }

		public LayerUI() : base(EditorScene.LevelUIPosition, 640, 480)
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

		// Mouse util
		public Point MouseOnGrid
		{
			get
			{
				Point p = LocalToGrid(MInput.Mouse.Position - Position);
				p.X = Math.Min(Math.Max(p.X, 0), 31);
				p.Y = Math.Min(Math.Max(p.Y, 0), 23);
				return p;
			}
		}

		public static Point LocalToGrid(Vector2 localPosition)
		{
			// Truncates, so (45,30) maps to cell (2,1), and points just left of or above the
			// origin also map to 0.
			return new Point((int)(localPosition.X / 20f), (int)(localPosition.Y / 20f));
		}

		public static Vector2 LocalToGrid(Vector2 localPosition, float gridSize)
		{
			Vector2 snapped = localPosition / 2f;
			// Math.Round rounds halves to even: local x 50 halves to 25, 2.5 rounds to 2 and gives
			// 20, while 70 gives 35, then 3.5, then 4, and so 40.
			snapped.X = (float)Math.Round(snapped.X / gridSize) * gridSize;
			snapped.Y = (float)Math.Round(snapped.Y / gridSize) * gridSize;
			return snapped;
		}
	}
}
