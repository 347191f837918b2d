/*
 * Button that plays the back click and switches off every variant in the versus match settings
 * when confirmed. It draws only its frame and title bubble.
 */
using Monocle;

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
			Sounds.ui_clickBack.Play(160);
			MainMenu.VersusMatchSettings.Variants.DisableAll();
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
