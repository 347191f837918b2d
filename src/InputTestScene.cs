/*
 * Draws a diagnostic screen split into four quadrants, each showing the live state of one of the
 * first four entries in MInput.Joysticks. Render draws the base scene and then opens its own
 * sprite batch for the divider lines and the four panels. Each panel shows the pad name (lime if
 * attached, red if not) and its button, axis and POV counts. Below that it draws a row of button
 * states, a row of axis gauges and a row of POV boxes. A slot with no joystick at that index shows
 * "NO GAMEPAD".
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class InputTestScene : Scene
	{
		public override void Render()
		{
			base.Render();

			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

			Draw.Line(new Vector2(0, MainMenu.VIEW_HEIGHT / 2), new Vector2(MainMenu.VIEW_WIDTH, MainMenu.VIEW_HEIGHT / 2), Color.White);
			Draw.Line(new Vector2(MainMenu.VIEW_WIDTH / 2, 0), new Vector2(MainMenu.VIEW_WIDTH / 2, MainMenu.VIEW_HEIGHT), Color.White);

			DrawGamepadData(new Vector2(MainMenu.VIEW_WIDTH / 4, MainMenu.VIEW_HEIGHT / 4), 0);
			DrawGamepadData(new Vector2(MainMenu.VIEW_WIDTH / 4 * 3, MainMenu.VIEW_HEIGHT / 4), 1);
			DrawGamepadData(new Vector2(MainMenu.VIEW_WIDTH / 4, MainMenu.VIEW_HEIGHT / 4 * 3), 2);
			DrawGamepadData(new Vector2(MainMenu.VIEW_WIDTH / 4 * 3, MainMenu.VIEW_HEIGHT / 4 * 3), 3);

			Draw.SpriteBatch.End();
		}

		private void DrawGamepadData(Vector2 at, int id)
		{
			if (MInput.Joysticks.Count > id)
			{
				var joystick = MInput.Joysticks[id];
				Draw.TextCentered(TFGame.Font, joystick.Name.ToUpper(), at + new Vector2(0, -40), joystick.Attached ? Color.Lime : Color.Red);
				Draw.TextCentered(TFGame.Font, joystick.Buttons + " BUTTONS - " + joystick.Axes + " AXES - " + joystick.POVs + " POVS", at + new Vector2(0, -32), Color.Beige);

				// Sets the span of the row so it is centred on the quadrant. With 4 buttons the
				// span is 30, so the buttons land at x = -15, -5, 5 and 15.
				int buttonWidth = 10 * (joystick.Buttons - 1);
				for (int i = 0; i < joystick.Buttons; i++)
				{
					// A pressed button shows its index in lime; a released one shows a gray dash.
					if (joystick.Check(i))
						Draw.TextCentered(TFGame.Font, i.ToString(), at + new Vector2(-buttonWidth / 2 + 10 * i, -20), Color.Lime);
					else
						Draw.TextCentered(TFGame.Font, "-", at + new Vector2(-buttonWidth / 2 + 10 * i, -20), Color.Gray);
				}

				int axisWidth = 20 * (joystick.Axes - 1);
				for (int i = 0; i < joystick.Axes; i++)
				{
					Vector2 axisPos = at + new Vector2(-axisWidth / 2 + 20 * i, 0);

					Draw.HollowRect(axisPos.X - 4, axisPos.Y - 6, 8, 12, Color.Gray);

					// The bar moves up for positive values: a value of 1 puts it at the box's top
					// edge (y = -6) and -1 at its bottom edge (y = +6).
					float y = -6 * joystick.AxisCheck(i);
					Draw.Line(axisPos + new Vector2(-6, y), axisPos + new Vector2(6, y), Color.White);
				}

				int povWidth = 30 * (joystick.POVs - 1);
				for (int i = 0; i < joystick.POVs; i++)
				{
					Vector2 povPos = at + new Vector2(-povWidth / 2 + 30 * i, 30);

					var povSpace = joystick.POVCheck(i);
					Draw.HollowRect(povPos.X - 12, povPos.Y - 12, 24, 24, Color.Gray);
					// Each unit of POV direction moves the marker by 24/3 = 8 pixels. A direction
					// of (1, 0) places the 8x8 marker 8 pixels right of the centre of the 24x24
					// box.
					Draw.Rect(povPos.X + povSpace.X * 24 / 3 - 4, povPos.Y + povSpace.Y * 24 / 3 - 4, 8, 8, Color.White);
				}
			}
			else
			{
				Draw.TextCentered(TFGame.Font, "NO GAMEPAD", at, Color.Red);
			}
		}
	}
}
