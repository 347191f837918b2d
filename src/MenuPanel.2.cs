/*
 * Draws a black menu panel framed by corner and border pieces from the atlas, either as a
 * component centred on its entity or through the static DrawPanel at any top-left point. Sizes
 * snap down to whole 10-pixel border slices placed between 30-pixel corners.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class MenuPanel : Component
	{
		const int CORNER_SIZE = 30;
		const int SIDE_SIZE = 10;

		public float Width
		{
			get;
			private set;
		}

		public float Height
		{
			get;
			private set;
		}
		
		public Vector2 Position = Vector2.Zero;

		public MenuPanel(int width, int height)
					 : base(false, true)
		{
			// Shifting by half the size centres the panel on the entity's position.
			Position -= new Vector2(width, height) / 2;
			Width = width;
			Height = height;
		}

		public override void Render()
		{
			Vector2 half = Position + Entity.Position;
			DrawPanel(half.X, half.Y, Width, Height);
		}

		public static void DrawPanel(float x, float y, float width, float height)
		{
			Vector2 position = new Vector2(x, y);
			// Snaps to the border grid: width 125 gives (125 - 60) / 10 = 6 slices, size.X = 30 +
			// 60 = 90, so the right corner starts at x + 90 and the panel spans 120 pixels.
			int widthSize = (int)(width - 60) / SIDE_SIZE;
			int heightSize = (int)(height - 60) / SIDE_SIZE;
			Vector2 size = new Vector2(
							CORNER_SIZE + (SIDE_SIZE * widthSize),
							CORNER_SIZE + (SIDE_SIZE * heightSize));

			// Panel BG
			Draw.Rect(
				position.X + 2, position.Y + 2,
				size.X + 30 - 4, size.Y + 30 - 4,
				Color.Black
			);

			// Corners
			Draw.Texture(
				TFGame.MenuAtlas["panel/topLeft"],
				position,
				Color.White
			);
			Draw.Texture(
				TFGame.MenuAtlas["panel/topRight"],
				position + (Vector2.UnitX * size.X),
				Color.White
			);
			Draw.Texture(
				TFGame.MenuAtlas["panel/bottomLeft"],
				position + (Vector2.UnitY * size.Y),
				Color.White
			);
			Draw.Texture(
				TFGame.MenuAtlas["panel/bottomRight"],
				position + size,
				Color.White
			);

			// Borders
			Subtexture t;
			int i;
			
			t = TFGame.MenuAtlas["panel/top"];
			for (i = 0; i < widthSize; i++)
			{
				Draw.Texture(
					t,
					new Rectangle(
						i * SIDE_SIZE % t.Width, 0,
						SIDE_SIZE, t.Height
					),
					position + new Vector2(
						CORNER_SIZE + (SIDE_SIZE * i), 1
					),
					Color.White
				);
			}

			t = TFGame.MenuAtlas["panel/bottom"];
			for (i = 0; i < widthSize; i++)
			{
				Draw.Texture(
					t,
					new Rectangle(
						i * SIDE_SIZE % t.Width, 0,
						SIDE_SIZE, t.Height
					),
					position + new Vector2(
						CORNER_SIZE + (SIDE_SIZE * i),
						size.Y + 30 - t.Height - 1
					),
					Color.White
				);
			}

			t = TFGame.MenuAtlas["panel/left"];
			for (i = 0; i < heightSize; i++)
			{
				Draw.Texture(
					t,
					new Rectangle(
						0, i * SIDE_SIZE % t.Height,
						t.Width, SIDE_SIZE
					),
					position + new Vector2(
						1, CORNER_SIZE + (SIDE_SIZE * i)
					),
					Color.White
				);
			}

			t = TFGame.MenuAtlas["panel/right"];
			for (i = 0; i < heightSize; i++)
			{
				Draw.Texture(
					t,
					new Rectangle(
						0, i * SIDE_SIZE % t.Height,
						t.Width, SIDE_SIZE
					),
					position + new Vector2(
						size.X + 30 - t.Width - 1,
						CORNER_SIZE + (SIDE_SIZE * i)
					),
					Color.White
				);
			}
		}
	}
}
