/*
 * Overlays 2-pixel-tall white bands at 3% opacity every 4 rows, at y 0, 4, 8 and on up to 236,
 * across all 320 pixels.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class ScanlineLayer : Layer
	{
		private const int LINE_HEIGHT = 2;

		public override void Render()
		{
			Draw.SpriteBatch.Begin();
			for (int i = 0; i < 240; i += LINE_HEIGHT * 2)
			{
				Draw.Rect(
					new Rectangle(
						0,
						i,
						320,
						LINE_HEIGHT
					),
					Color.White * 0.03f
				);
			}
			Draw.SpriteBatch.End();
		}
	}
}
