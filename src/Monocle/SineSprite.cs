/*
 * A sprite that bobs up and down: it is drawn Amplitude pixels above or below its position
 * following a sine wave that advances with Frequency radians per frame.
 */
using System;

namespace Monocle
{
	public class SineSprite<T> : Sprite<T>
	{
		public float Amplitude = 2f;
		public float Frequency = 0.05f;
		private float counter;

		public SineSprite(Subtexture texture, int frameWidth, int frameHeight, int frameSep = 0)
			: base(texture, frameWidth, frameHeight, frameSep)
		{
		}

		public override void Update()
		{
			base.Update();
			counter += Frequency * Engine.TimeMult;
		}

		public override void Render()
		{
			float offset = (float)Math.Sin(counter) * Amplitude;
			Y += offset;
			base.Render();
			Y -= offset;
		}
	}
}
