/*
 * A button that calls the variants' DisableAll on the versus match settings when confirmed, with a
 * back-click sound. On select it clears both guide slots, and it renders with the normal selection
 * color and its title bubble.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class VariantDisableAll : VariantButton
    {
        public VariantDisableAll()
            : base(TFGame.MenuAtlas["variants/disableAll"], "DISABLE ALL", "")
        {
        }

        protected override void OnConfirm()
        {
            base.OnConfirm();
            Sounds.ui_clickBack.Play(160f, 1f);
            TowerFall.MainMenu.VersusMatchSettings.Variants.DisableAll();
        }

        protected override void OnSelect()
        {
            base.OnSelect();
            // No alt actions apply here, so the guide slots that the base class may leave set are
            // both emptied.
            MainMenu.ButtonGuideC.Clear();
            MainMenu.ButtonGuideD.Clear();
        }

        public override void Render()
        {
            base.Render();
            DrawSelection(NormalSelection);
            DrawBubble();
        }
    }
}
