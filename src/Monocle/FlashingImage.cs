/*
 * An image that can flash: while flashing, its colour switches between two colours every
 * interval frames. StopFlashing returns it to plain white.
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class FlashingImage : Image
	{
		public bool Flashing { get; private set; }
		private int interval;
		private float counter;
		private bool second;
		private Color colorA;
		private Color colorB;

		public FlashingImage(Subtexture texture)
			: base(texture)
		{
			Active = true;
		}

		public void StartFlashing(int interval, Color colorA, Color colorB)
		{
			Flashing = true;
			this.interval = interval;
			this.colorA = colorA;
			this.colorB = colorB;
			counter = interval;
			second = false;
			Color = colorA;
		}

		public void StopFlashing()
		{
			Flashing = false;
			Color = Color.White;
		}

		public override void Update()
		{
			if (!Flashing)
				return;
			counter -= Engine.TimeMult;
			if (counter <= 0)
			{
				counter += interval;
				second = !second;
				Color = second ? colorB : colorA;
			}
		}
	}
}
