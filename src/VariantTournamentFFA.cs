/*
 * Button that applies the free-for-all tournament rule set to the versus match's variants when
 * confirmed. Selecting it clears both extra button-guide slots.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class VariantTournamentFFA : VariantButton
	{
		public VariantTournamentFFA()
			: base(TFGame.MenuAtlas["variants/tournamentRulesFFA"], "FFA TOURNAMENT RULES", "")
		{
		}

		protected override void OnConfirm()
		{
			base.OnConfirm();
			Sounds.ui_click.Play(160);
			MainMenu.VersusMatchSettings.Variants.TournamentRulesFFA();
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
