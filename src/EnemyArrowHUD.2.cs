/*
 * Draws an enemy's held arrows as a row of icons at its ArrowHUDOffset. When the enemy has none,
 * it shows a flashing empty icon for a time after the arrows run out. Update checks the enemy's
 * arrow list each frame to start and tick the timer that Render reads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall
{
	public class EnemyArrowHUD : Component
	{
        /// <summary>
        /// Length of the empty-icon display, set once each time the arrows run out.
        /// </summary>
        private const int EMPTY_SHOW_TIME = 90;

		Enemy enemy;
		Subtexture[] images;
		Subtexture emptyImage;

        Counter showCounter;
        /// <summary>
        /// Latch that starts showCounter only on the change to empty and re-arms when arrows
        /// return, so staying empty does not restart the display.
        /// </summary>
        bool canShowCounter = true;

		public EnemyArrowHUD(Enemy enemy)
			: base(true, true)
		{
			this.enemy = enemy;

			// Indexed by the ArrowTypes value, so this order must match that enum, and so must
			// Arrow.Colors.
			images = new Subtexture[]{
				TFGame.Atlas["player/arrowHUD/arrow"],
				TFGame.Atlas["player/arrowHUD/bombArrow"],
				TFGame.Atlas["player/arrowHUD/superBombArrow"],
				TFGame.Atlas["player/arrowHUD/laserArrow"],
				TFGame.Atlas["player/arrowHUD/brambleArrow"],
				TFGame.Atlas["player/arrowHUD/drillArrow"],
                TFGame.Atlas["player/arrowHUD/boltArrow"],
                TFGame.Atlas["player/arrowHUD/squeakyArrow"],
                TFGame.Atlas["player/arrowHUD/featherArrow"]
            };
			emptyImage = TFGame.Atlas["player/noArrowHUD"];

            showCounter = new Counter();
		}

        public override void Update()
        {
            if (canShowCounter)
            {
                if (enemy.Arrows.Empty)
                {
                    canShowCounter = false;
                    showCounter.Set(EMPTY_SHOW_TIME);
                }
            }
            else if (!enemy.Arrows.Empty)
            {
                canShowCounter = true;
            }

            if (showCounter)
                showCounter.Update();
        }
		
		public override void Render()
		{
            if (enemy.Arrows.Arrows.Count > 0)
            {
                Vector2 pos = enemy.Position + enemy.ArrowHUDOffset;
                // The row starts at minus two units per arrow, and icons are 4 apart: three arrows
                // give x = -6 and icons at -6, -2 and 2.
                float x = -4 * (enemy.Arrows.Arrows.Count * 0.5f);
                for (int i = 0; i < enemy.Arrows.Arrows.Count; i++)
                {
                    int type = (int)enemy.Arrows.Arrows[i];
                    Draw.Texture(images[type], (pos + new Vector2(x, 0) + new Vector2(4 * i, 0)).Floor(), Arrow.Colors[type]);
                }
            }
            else if (showCounter)
            {
                Vector2 pos = enemy.Position + enemy.ArrowHUDOffset + new Vector2(0f, 4f);
                // Drawn 4 units lower; the tint steps through Arrow.NoneColors once every 6 frames
                // of the level counter.
                Draw.TextureCentered(emptyImage, pos, Arrow.NoneColors[((int)enemy.Level.FrameCounter / 6) % Arrow.NoneColors.Length]);
            }
		}
	}
}
