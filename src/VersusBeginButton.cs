/*
 * Shows the "BEGIN!" button, which appears only while the chosen mode is playable. Start triggers
 * it even when it is not selected. Team modes go straight to team selection, and other modes fade
 * into versus level select.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VersusBeginButton : BorderButton
	{
		public VersusBeginButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, 120, 30)
		{
		}

		public override void Update()
		{
			base.Update();

			Visible = MainMenu.VersusMatchSettings.CanPlayThisMode;

			// Start works from anywhere on the screen, but only when the menu can act, is not
			// mid-transition and the mode is playable.
			if (MainMenu.CanAct && MenuInput.Start && 
			    !MainMenu.Transitioning && 
			    MainMenu.VersusMatchSettings.CanPlayThisMode)
				OnConfirm();
		}

		public override void Render()
		{
			base.Render();
			Draw.OutlineTextCentered(TFGame.Font, "BEGIN!", Position, DrawColor, 2f);
		}

		protected override void OnConfirm()
		{
			Sounds.ui_startGameType.Play(160f);

			if (MainMenu.VersusMatchSettings.TeamMode)
				MainMenu.State = MainMenu.MenuState.TeamSelect;
			else
			{
				MainMenu.FadeAction = MainMenu.GotoVersusLevelSelect;
				MainMenu.State = MainMenu.MenuState.Fade;
			}
		}
	}
}
