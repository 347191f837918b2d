/*
 * Menu popup warning that vsync changes need a restart. While it is shown, the options button that
 * opened it is deselected. Its coroutine slides it in from the left, waits for confirm or start,
 * and slides it out to the right. It then removes itself, reselects the button and sets the menu's
 * back state to Main.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class VsyncAlert : Entity
	{
		private OptionsButton sourceButton;

		public VsyncAlert(OptionsButton sourceButton) : base(new Vector2(-160f, 120f), 0)
		{
			base.Depth = -10000;
			this.sourceButton = sourceButton;
			sourceButton.Selected = false;
			base.Add(new Coroutine(this.Sequence()));
		}

		public override void Render()
		{
			MenuPanel.DrawPanel(base.X - 100f, base.Y - 40f, 200f, 80f);
			Monocle.Draw.TextCentered(TFGame.Font, "VERTICAL SYNC CHANGES WILL NOT BE", this.Position + new Vector2(0f, -6f), Color.White);
			Monocle.Draw.TextCentered(TFGame.Font, "APPLIED UNTIL THE GAME IS RESTARTED", this.Position + new Vector2(0f, 6f), Color.White);
		}

		private IEnumerator Sequence()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			// A 20-step cube-out ease moves the popup from x -160 to x 160 at a constant y of 120.
			tween.OnUpdate = (t) => this.Position = Vector2.Lerp(new Vector2(-160f, 120f), new Vector2(160f, 120f), t.Eased);
			this.Add(tween);
			yield return tween.Wait();
			// Short pause before input is polled.
			yield return 10;
			while (!MenuInput.ConfirmOrStart)
			{
				yield return 0;
			}
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = (t) => this.Position = Vector2.Lerp(new Vector2(160f, 120f), new Vector2(480f, 120f), t.Eased);
			this.Add(tween);
			yield return tween.Wait();
			this.RemoveSelf();
			this.sourceButton.Selected = true;
			(base.Scene as MainMenu).BackState = MainMenu.MenuState.Main;
			yield break;
		}
	}
}
