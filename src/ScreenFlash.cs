/*
 * Covers the play area with a colour that fades and then removes itself. Each update, alpha drops
 * by subtract scaled by engine time, and nothing is drawn when the saved options turn flashes off.
 */
using Monocle;
using Microsoft.Xna.Framework;


namespace TowerFall
{
	public class ScreenFlash : Entity
	{
		public ScreenFlash(Color color, float timeMult = 1f) : base(3)
		{
			this.color = color;
			Depth = -999999999;
			alpha = 1f;
			// At timeMult 1, alpha falls by 0.03 per unit step and reaches zero after 34 updates;
			// a timeMult of 2 halves the rate and doubles the duration.
			subtract = 0.03f/timeMult;
		}

		public ScreenFlash(Color color, float timeMult, int layerIndex) : this(color, timeMult)
		{
			LayerIndex = layerIndex;
		}
		
		public override void Update()
		{
			alpha -= subtract * Engine.TimeMult;
			if (alpha <= 0f)
				RemoveSelf();
		}
		
		public override void Render()
		{
			if (!SaveData.Instance.Options.RemoveScreenFlashEffects)
				Draw.Rect(0f, 0f, 320f, 240f, color * alpha);
		}
		
		private Color color;
		private float alpha;
		private float subtract;
	}
}
