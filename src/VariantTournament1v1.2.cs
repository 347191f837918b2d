/*
 * Button that applies the 1v1 tournament rule set to the versus match's variants when confirmed.
 * Selecting it clears both extra button-guide slots.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class VariantTournament1v1 : VariantButton
	{
		public VariantTournament1v1()
			: base(TFGame.MenuAtlas["variants/tournamentRules1v1"], "1V1 TOURNAMENT RULES", "")
		{
		}

		protected override void OnConfirm()
		{
			base.OnConfirm();
			Sounds.ui_click.Play(160);
			MainMenu.VersusMatchSettings.Variants.TournamentRules1v1();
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
