/*
 * Shows a notice that vertical sync changes take effect only after a restart. A coroutine slides
 * the panel in from the left, waits for Confirm or Start, and slides it out to the right. It then
 * removes the panel, selects the options button again and sets the menu's back state to Main. The
 * button stays deselected while the notice is shown.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections;

namespace TowerFall
{
	public class VsyncAlert : Entity
	{
		public VsyncAlert(OptionsButton sourceButton)
			: base(new Vector2(-160, 120), 0)
		{
			Depth = -10000;
			this.sourceButton = sourceButton;
			// Deselecting stops the options button from responding while the notice is up.
			sourceButton.Selected = false;

			Add(new Coroutine(Sequence()));
		}

		private OptionsButton sourceButton;

		public override void Render()
		{
			MenuPanel.DrawPanel(X - 100, Y - 40, 200, 80);
			Draw.TextCentered(TFGame.Font, "VERTICAL SYNC CHANGES WILL NOT BE", Position + new Vector2(0f, -6f), Color.White);
			Draw.TextCentered(TFGame.Font, "APPLIED UNTIL THE GAME IS RESTARTED", Position + new Vector2(0f, 6f), Color.White);
		}

		private IEnumerator Sequence()
		{
			var tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(new Vector2(-160, 120), new Vector2(160, 120), t.Eased);
			};
			Add(tween);
			yield return tween.Wait();

			// The short pause keeps the press that opened the notice from also dismissing it.
			yield return 10;
			// Polls once per tick until Confirm or Start is pressed.
			while (!MenuInput.ConfirmOrStart)
				yield return 0;

			var tween2 = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween2.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(new Vector2(160, 120), new Vector2(480, 120), t.Eased);
			};
			Add(tween2);
			yield return tween2.Wait();
			// Selection returns to the options button only after the panel has fully left the
			// screen.
			RemoveSelf();
			sourceButton.Selected = true;
			((MainMenu)Scene).BackState = MainMenu.MenuState.Main;
		}
	}
}
