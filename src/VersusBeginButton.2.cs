/*
 * The BEGIN! button, 120 by 30, visible only while the current match settings allow this mode.
 * Start triggers it from anywhere on the screen when the menu can act and isn't transitioning.
 * Confirming goes to team select in team mode; otherwise it fades to versus level select.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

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

			if (MainMenu.CanAct && MenuInput.Start && !MainMenu.Transitioning && MainMenu.VersusMatchSettings.CanPlayThisMode)
				OnConfirm();
		}

		public override void Render()
		{
			base.Render();
			Draw.OutlineTextCentered(TFGame.Font, "BEGIN!", Position, DrawColor, 2);
		}

		protected override void OnConfirm()
		{
			Sounds.ui_startGameType.Play(160);
			if (MainMenu.VersusMatchSettings.TeamMode)
				this.MainMenu.State = TowerFall.MainMenu.MenuState.TeamSelect;
			else
			{
				this.MainMenu.FadeAction = new Action(MainMenu.GotoVersusLevelSelect);
				this.MainMenu.State = TowerFall.MainMenu.MenuState.Fade;
			}
		}
	}
}
