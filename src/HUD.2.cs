/*
 * Base for level overlays that can blink. Update drives a flash state machine. Flash hides the
 * overlay at once and toggles HUDVisible every 4 frames until the frame count runs out. A delayed
 * Flash keeps it visible for the delay first. Subclasses draw extra effects through DuringFlash
 * and are expected to honour HUDVisible when drawing. On finish the overlay becomes visible again
 * or, if asked, removes itself.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public abstract class HUD : Entity
    {
        private const int FLASH_INTERVAL = 4;
        private int flashInterval, flashCounter, delayCounter;
        private bool removeOnFinish;

        public Level Level { get; private set; }

        public bool HUDVisible;

        public HUD()
            : base(3)
        {
            HUDVisible = true;
        }

        public override void Added()
        {
            base.Added();

            // Level stays null when the overlay is added to a scene that is not a Level.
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

        /// <summary>
        /// Override to draw stuff while you're in Flashing state
        /// </summary>
        /// <param name="framesLeft">Frames left of flashing</param>
        protected virtual void DuringFlash(int framesLeft)
        {
        }

        #region Flashing

        public bool Flashing { get; private set; }

        public void Flash(int frames, bool removeOnFinish = false)
        {
            // A repeat Flash while already flashing keeps the current toggle phase and only resets
            // the counts.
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

        /// <summary>
        /// Waits delay frames while visible, then flashes. For example, Flash(6, 10) shows for 6
        /// frames, then blinks for 10.
        /// </summary>
        public void Flash(int delay, int frames, bool removeOnFinish = false)
        {
            Flash(frames, removeOnFinish);
            delayCounter = delay;
            HUDVisible = true;
        }

        public void StopFlashing()
        {
            Flashing = false;
            flashCounter = 0;
            delayCounter = 0;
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
                // Example with Flash(10): the overlay is hidden, becomes visible on update 4 and
                // hidden again on update 8. On update 10 the count reaches 0 and it ends visible.
                flashCounter--;
                // Receives the frames left after the decrement, so the last call gets 0.
                DuringFlash(flashCounter);
                if (flashCounter <= 0)
                {
                    Flashing = false;
                    HUDVisible = true;
                    if (removeOnFinish)
                    {
                        RemoveSelf();
                        return;
                    }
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
        #endregion
    }
}
