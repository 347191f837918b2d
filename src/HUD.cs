/*
 * Base for overlay entities on the HUD layer that can blink. Flash arms a frame countdown, and
 * UpdateFlash, run every Update, first uses up an optional delay. It then counts the frames down,
 * reports each remaining count to DuringFlash and toggles HUDVisible every FLASH_INTERVAL frames.
 * When the count ends it restores visibility and can remove the entity.
 */
using Monocle;

namespace TowerFall
{
	public abstract class HUD : Entity
	{
		public Level Level { get; private set; }

		private const int FLASH_INTERVAL = 4;

		public bool HUDVisible = true;

		private int flashInterval;
		private int flashCounter;
		private int delayCounter;
		private bool removeOnFinish;

		public HUD() : base(3) { }

		public override void Added()
		{
			base.Added();
			if (Scene is Level)
				Level = Scene as Level;
		}

		public override void Removed()
		{
			base.Removed();
			Level = null;
		}

		public override void Update()
		{
			base.Update();
			UpdateFlash();
		}

		public bool Flashing { get; private set; }

		public void Flash(int frames, bool removeOnFinish = false)
		{
			// Flashing again while already flashing keeps the current blink phase and only
			// restarts the count.
			if (!Flashing)
			{
				Flashing = true;
				flashInterval = FLASH_INTERVAL;
			}
			delayCounter = 0;
			flashCounter = frames;
			HUDVisible = false;
			this.removeOnFinish = removeOnFinish;
		}

		public void Flash(int delay, int frames, bool removeOnFinish = false)
		{
			Flash(frames, removeOnFinish);
			delayCounter = delay;
			// The delayed overload keeps the overlay shown until the delay has passed.
			HUDVisible = true;
		}

		public void StopFlashing()
		{
			Flashing = false;
			flashCounter = 0;
			HUDVisible = true;
		}

		private void UpdateFlash()
		{
			if (flashCounter > 0)
			{
				if (delayCounter > 0)
				{
					delayCounter--;
					return;
				}

				flashCounter--;
				DuringFlash(flashCounter);
				// Flash(10) stays hidden for ticks 1 to 4, is shown for ticks 5 to 8 and hidden
				// for tick 9. On tick 10 the count reaches 0 and it ends visible.
				if (flashCounter <= 0)
				{
					Flashing = false;
					HUDVisible = true;
					if (removeOnFinish)
						RemoveSelf();
				}
				else
				{
					flashInterval--;
					if (flashInterval <= 0)
					{
						flashInterval = FLASH_INTERVAL;
						HUDVisible = !HUDVisible;
					}
				}
			}
		}

		protected virtual void DuringFlash(int framesLeft)
		{
		}
	}
}
