/*
 * A sprite followed by fading copies of itself. Copy i is drawn BlurSpeed * offset away from the
 * sprite with its alpha scaled by the value given to SetBlurData.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class MotionBlurSprite<T> : Sprite<T>
	{
		public Vector2 BlurSpeed;
		private float[] alphas;
		private float[] offsets;

		public MotionBlurSprite(Subtexture texture, int frameWidth, int frameHeight, int blurs, int frameSep = 0)
			: base(texture, frameWidth, frameHeight, frameSep)
		{
			alphas = new float[blurs];
			offsets = new float[blurs];
		}

		public void SetBlurData(int index, float alpha, float offset)
		{
			alphas[index] = alpha;
			offsets[index] = offset;
		}

		public override void Render()
		{
			Vector2 position = Position;
			Color color = Color;
			for (int i = alphas.Length - 1; i >= 0; i--)
			{
				Position = position + BlurSpeed * offsets[i];
				Color = color * alphas[i];
				base.Render();
			}
			Position = position;
			Color = color;
			base.Render();
		}
	}
}
