/*
 * Darkens the whole screen with black whose opacity rises by 0.2 each time the level's 10-step
 * interval fires, and stops updating once it reaches 0.8.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class HUDFade : HUD
	{
		private const int FADE_INTERVAL = 10;

		private float fadeAlpha;

		public HUDFade()
		{
			Depth = 10000;
		}

		public override void Update()
		{
			if (Level.OnInterval(FADE_INTERVAL))
			{
				fadeAlpha += 0.2f;
				if (fadeAlpha >= 0.8f)
					Active = false;
			}
		}

		public override void Render()
		{
			Draw.Rect(0, 0, TFGame.ScreenWidth, TFGame.ScreenHeight, Color.Black * fadeAlpha);
		}
	}
}
