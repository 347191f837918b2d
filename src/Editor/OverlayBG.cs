/*
 * Draws the overlay backdrop: a black rectangle over the whole screen that fades in to 90%
 * opacity, a vertical divider at x 240, and the current mode name centred on the right side.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayBG : Entity
	{
		private const float ALPHA = 0.9f;

		private OverlayScene overlay;

		private float alpha;
		private const int SEP = 240;

		public OverlayBG(OverlayScene overlay)
			: base(0)
		{
			this.Depth = 10000;
			this.overlay = overlay;
		}

		public override void Update()
		{
			// Alpha rises by 0.2 per frame, scaled by TimeMult, until it reaches 1, so the fade
			// takes five frames at normal speed.
			alpha = Calc.Approach(alpha, 1, 0.2f * Engine.TimeMult);
		}

		public override void Render()
		{
			Draw.Rect(0, 0, 960, 720, Color.Black * alpha * ALPHA);
			Draw.Line(new Vector2(240, 10), new Vector2(240, 710), Color.White * alpha * 0.8F);
			Draw.TextCentered(TFGame.Font, overlay.ModeName, new Vector2(600, 40), Color.White, Vector2.One * 4, 0);
		}
	}
}
