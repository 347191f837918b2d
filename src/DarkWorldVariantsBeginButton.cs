/*
 * Draws the BEGIN! label, with bow markers swaying on both sides while it is selected. On Confirm
 * it deselects itself and runs the callback given at construction; the variants menu passes its
 * own Confirm to start the run.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class DarkWorldVariantsBeginButton : DarkWorldVariantsMenuItem
    {
        private SineWave sine;
        
        private Action onConfirm;
        
        public DarkWorldVariantsBeginButton(DarkWorldVariantsSelect menu, Vector2 tweenFrom, Vector2 tweenTo, Action onConfirm) : base(menu, tweenFrom, tweenTo)
        {
            this.onConfirm = onConfirm;
            Add(sine = new SineWave(60));
        }
        
        public override void Render()
        {
            base.Render();
            Color c = Selected ? BorderButton.SelectedColor : BorderButton.NotSelectedColor;
            Draw.OutlineTextCentered(TFGame.Font, "BEGIN!", Position, c, 2f);
            if (Selected)
            {
                Draw.TextureCentered(TFGame.MenuAtlas["bowSelection"], Position + new Vector2(-52f - 3f * sine.Value, 0f), Color.White);
                // Mirrored by the -1 x scale; both bows sit 52 px from the centre and sway 3 px
                // with the sine.
                Draw.TextureCentered(TFGame.MenuAtlas["bowSelection"], Position + new Vector2(52f + 3f * sine.Value, 0f), Color.White, new Vector2(-1f, 1f), 0f);
            }
        }
        
        public override void Confirm()
        {
            // Deselects first so the label drops its highlight and bows before the menu tweens
            // out.
            OnDeselect();
            onConfirm();
        }
    }
}
