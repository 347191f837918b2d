/*
 * Test scene that divides the 320x240 screen into four quadrants and gives each quadrant one
 * gamepad index.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall
{
	public class InputTestScene : Scene
	{
		public override void Render()
		{
			base.Render();
			// Point sampling keeps the low-resolution lines sharp when scaled; Begin must be
			// paired with the End below.
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			Draw.Line(new Vector2(0f, 120f), new Vector2(320f, 120f), Color.White);
			Draw.Line(new Vector2(160f, 0f), new Vector2(160f, 240f), Color.White);
			// Each call receives its quadrant's centre (80 or 240, 60 or 180) and gamepad index 0
			// to 3, in reading order.
			DrawGamepadData(new Vector2(80f, 60f), 0);
			DrawGamepadData(new Vector2(240f, 60f), 1);
			DrawGamepadData(new Vector2(80f, 180f), 2);
			DrawGamepadData(new Vector2(240f, 180f), 3);
			Draw.SpriteBatch.End();
		}

		private void DrawGamepadData(Vector2 at, int id)
		{
		}
	}
}
