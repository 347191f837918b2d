/*
 * A button that calls Randomize on the versus match variants when confirmed, with a click sound.
 * It clears both guide slots on select and renders with the normal selection color and its title
 * bubble.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class VariantRandomize : VariantButton
    {
        public VariantRandomize()
            : base(TFGame.MenuAtlas["variants/randomize"], "RANDOMIZE", "")
        {
        }

        protected override void OnConfirm()
        {
            base.OnConfirm();
            Sounds.ui_click.Play(160f, 1f);
            TowerFall.MainMenu.VersusMatchSettings.Variants.Randomize();
        }

        protected override void OnSelect()
        {
            base.OnSelect();
            // No alt or explain actions exist for this button.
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
