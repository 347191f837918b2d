/*
 * Draws a bordered menu panel out of nine atlas pieces: four corners, edge strips repeated between
 * them, and a black fill behind. As a component it renders a panel centred on its entity through
 * DrawPanel, which snaps the size to the 30-pixel corners plus whole 10-pixel edge steps.
 * DrawScaled is a separate static path that scales every piece and keeps the exact requested size.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class MenuPanel : Component
	{
		private const int CORNER_SIZE = 30;
		private const int SIDE_SIZE = 10;

		public Vector2 Position;

		public float Width { get; private set; }
		public float Height { get; private set; }

		public MenuPanel(int width, int height) : base(false, true)
		{
			// Position starts at zero, so this offsets the panel by half its size and centres it
			// on the entity's position.
			Position -= new Vector2(width, height) / 2;
			Width = width;
			Height = height;
		}

		public override void Render()
		{
			Vector2 drawTo = Position + Entity.Position;
			DrawPanel(drawTo.X, drawTo.Y, Width, Height);
		}

		public static void DrawPanel(float x, float y, float width, float height)
		{
			Vector2 drawTo = new Vector2(x, y);
			// The cast applies to the difference before the integer division, so the edge length
			// rounds down to whole 10-pixel steps: width 205 gives (205 - 60) / 10 = 14 steps, the
			// same as width 200. Below 60 the count is negative and the edge loops draw nothing.
			int widthIterations = (int)(width - CORNER_SIZE * 2) / SIDE_SIZE;
			int heightIterations = (int)(height - CORNER_SIZE * 2) / SIDE_SIZE;
			// Offset of the far corners from the origin: for 200 x 150 this is (30 + 140, 30 + 90)
			// = (170, 120). The drawn size is therefore innerPos plus one corner, not the
			// requested size.
			Vector2 innerPos = new Vector2(CORNER_SIZE + SIDE_SIZE * widthIterations, CORNER_SIZE + SIDE_SIZE * heightIterations);

			// The fill is inset 2 pixels on each side of the snapped size, so it sits under the
			// border textures without showing past them.
			Draw.Rect(drawTo.X + 2, drawTo.Y + 2, innerPos.X + CORNER_SIZE - 4, innerPos.Y + CORNER_SIZE - 4, Color.Black);

			Draw.Texture(TFGame.MenuAtlas["panel/topLeft"], drawTo, Color.White);
			Draw.Texture(TFGame.MenuAtlas["panel/topRight"], drawTo + Vector2.UnitX * innerPos.X, Color.White);

			Draw.Texture(TFGame.MenuAtlas["panel/bottomLeft"], drawTo + Vector2.UnitY * innerPos.Y, Color.White);
			Draw.Texture(TFGame.MenuAtlas["panel/bottomRight"], drawTo + innerPos, Color.White);

			var top = TFGame.MenuAtlas["panel/top"];
			for (int i = 0; i < widthIterations; i++)
				Draw.Texture(top, new Rectangle((i * SIDE_SIZE) % top.Width, 0, SIDE_SIZE, top.Height), drawTo + new Vector2(CORNER_SIZE + SIDE_SIZE * i, 1), Color.White);

			var left = TFGame.MenuAtlas["panel/bottom"];
			for (int i = 0; i < widthIterations; i++)
				Draw.Texture(left, new Rectangle((i * SIDE_SIZE) % left.Width, 0, SIDE_SIZE, left.Height), drawTo + new Vector2(CORNER_SIZE + SIDE_SIZE * i, innerPos.Y + CORNER_SIZE - left.Height - 1), Color.White);

			var back = TFGame.MenuAtlas["panel/left"];
			for (int i = 0; i < heightIterations; i++)
				Draw.Texture(back, new Rectangle(0, (i * SIDE_SIZE) % back.Height, back.Width, SIDE_SIZE), drawTo + new Vector2(1, (CORNER_SIZE + SIDE_SIZE * i)), Color.White);

			var right = TFGame.MenuAtlas["panel/right"];
			for (int i = 0; i < heightIterations; i++)
				Draw.Texture(right, new Rectangle(0, (i * SIDE_SIZE) % right.Height, right.Width, SIDE_SIZE), drawTo + new Vector2(innerPos.X + CORNER_SIZE - right.Width - 1, (CORNER_SIZE + SIDE_SIZE * i)), Color.White);
		}

		public static void DrawScaled(float x, float y, float width, float height, float scale)
		{
			// All sizes here are truncated to whole pixels; edge steps are 20 source pixels, or 20
			// * scale on screen.
			int borderSize = (int)(1 * scale);
			int cornerSize = (int)(CORNER_SIZE * scale);
			int sideSize = (int)(SIDE_SIZE * 2.0f * scale);
			Vector2 drawTo = new Vector2(x, y);

			// Unlike DrawPanel, the fill uses the exact requested width and height, and the
			// corners below are justified to the four true corners of that box.
			Draw.Rect(drawTo.X + 2, drawTo.Y + 2, width - 4, height - 4, Color.Black);

			Draw.TextureJustify(TFGame.MenuAtlas["panel/topLeft"], drawTo, Color.White, Vector2.One * scale, 0, Vector2.Zero);
			Draw.TextureJustify(TFGame.MenuAtlas["panel/topRight"], drawTo + new Vector2(width, 0), Color.White, Vector2.One * scale, 0, new Vector2(1, 0));

			Draw.TextureJustify(TFGame.MenuAtlas["panel/bottomLeft"], drawTo + new Vector2(0, height), Color.White, Vector2.One * scale, 0, new Vector2(0, 1));
			Draw.TextureJustify(TFGame.MenuAtlas["panel/bottomRight"], drawTo + new Vector2(width, height), Color.White, Vector2.One * scale, 0, new Vector2(1, 1));

			Subtexture top = TFGame.MenuAtlas["panel/top"];
			Subtexture bottom = TFGame.MenuAtlas["panel/bottom"];
			int endX = (int)(drawTo.X + width - cornerSize);
			for (int i = (int)(drawTo.X + cornerSize); i < endX; i += sideSize)
			{
				// Source width for this step, capped at 20 and cut short when less room remains
				// before the far corner. With scale 2 and width 200, steps start 60 and 100 pixels
				// in, both with w = min(40, 20) = 20, and the loop stops at 140. The source always
				// starts at x 0, with no wrapping.
				int w = Math.Min((int)((endX - i) / scale), SIDE_SIZE * 2);
				Draw.Texture(top, new Rectangle(0, 0, w, top.Height), new Vector2(i, drawTo.Y + borderSize), Color.White, scale);
				// Justified by its bottom, so the bottom strip ends borderSize above the box's
				// lower edge.
				Draw.TextureJustify(bottom, new Rectangle(0, 0, w, bottom.Height), new Vector2(i, drawTo.Y + height - borderSize), scale, new Vector2(0, 1));
			}

			Subtexture left = TFGame.MenuAtlas["panel/left"];
			Subtexture right = TFGame.MenuAtlas["panel/right"];
			int endY = (int)(drawTo.Y + height - cornerSize);
			for (int i = (int)(drawTo.Y + cornerSize); i < endY; i += sideSize)
			{
				int h = Math.Min((int)((endY - i) / scale), SIDE_SIZE * 2);
				Draw.Texture(left, new Rectangle(0, 0, left.Width, h), new Vector2(drawTo.X + borderSize, i), Color.White, scale);
				// Justified by its right side, so the right strip ends borderSize inside the box's
				// right edge.
				Draw.TextureJustify(right, new Rectangle(0, 0, right.Width, h), new Vector2(drawTo.X + width - borderSize, i), scale, new Vector2(1, 0));
			}
		}
	}
}
