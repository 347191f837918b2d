/*
 * Button that sets the versus match's variants to a random selection when confirmed. Selecting it
 * clears both extra button-guide slots.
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
			Sounds.ui_click.Play(160);
			MainMenu.VersusMatchSettings.Variants.Randomize();
		}

		protected override void OnSelect()
		{
			base.OnSelect();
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
