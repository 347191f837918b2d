/*
 * Shows a modal panel on the main menu that asks twice before wiping save data. When the panel is
 * added, it blocks menu input, slides in from off-screen left while darkening the screen, and
 * starts taking input only once the slide finishes. Back slides it out. The first Confirm shakes
 * the panel and shows a second prompt, and the second Confirm clears the save, resets each mode's
 * match settings and slides out. On removal, input goes back to the menu and the options button
 * that opened it is selected again.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class ClearAllData : Entity
	{
		private const int WIDTH = 200;
		private const int HEIGHT = 140;

		public ClearAllData(OptionsButton button): base(0)
		{
			this.button = button;
			// A very negative depth makes the panel draw in front of the menu entities beneath it.
			Depth = -1000000;
			// The 320-wide screen puts the panel's centre at x 160 once it is in place, so it
			// starts one full screen-width to the left.
			Position = new Vector2(-160, 120);
			shakeCounter = new Counter();
		}

		public override void Added()
		{
			base.Added();
			menu = (MainMenu)Scene;
			// The menu must ignore the same Confirm and Back presses while this panel owns input;
			// Removed restores this.
			menu.CanAct = false;
			Sounds.ui_swipeIn.Play(160);
			var start = Position;
			var end = new Vector2(160, 120);
			var tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(start, end, t.Eased);
				fadeAlpha = t.Eased;
			};
			// Input is ignored until the slide-in completes, so a press during the animation
			// cannot confirm or cancel.
			tween.OnComplete = (t) => { canAct = true; };
			Add(tween);
		}

		public override void Removed()
		{
			base.Removed();
			menu.CanAct = true;
			// Hands the selection back to the options button that opened the panel.
			button.Selected = true;
		}

		public override void Update()
		{
			base.Update();
			// The counter acts as a bool that stays true while the countdown is running, so it is
			// ticked only until it runs out.
			if (shakeCounter) shakeCounter.Update();

			if (canAct)
			{
				if (MenuInput.Back)
				{
					Sounds.ui_clickBack.Play(160);
					TweenOut();
				}

				else if (MenuInput.Confirm)
				{
					// confirmLevel starts at 0, so the first Confirm goes to the else branch and
					// only a second Confirm wipes the data. It is never reset, because the panel
					// removes itself afterwards.
					if (confirmLevel > 0)
					{
						SaveData.Instance.Clear();
						MainMenu.VersusMatchSettings = MatchSettings.GetDefaultVersus();
						MainMenu.QuestMatchSettings = MatchSettings.GetDefaultQuest();
						MainMenu.DarkWorldMatchSettings = MatchSettings.GetDefaultDarkWorld();
						MainMenu.TrialsMatchSettings = MatchSettings.GetDefaultTrials();
						((MainMenu)Scene).Background.UndoAscensionTransition();
						MainMenu.PlayMenuMusic();
						// TweenOut clears canAct at once, so holding Confirm cannot run the wipe
						// again during the slide-out.
						TweenOut();
						Sounds.sfx_trainingSuccess.Play(160);
					}
					else
					{
						MenuInput.RumbleAll(1f, 30);
						shakeCounter.Set(30);
						confirmLevel = 1;
						Sounds.ui_click.Play(160);
					}
				}
			}
		}

		public override void Render()
		{
			var p = Calc.Floor(Position);
			// Adds a fresh random jitter every render while the shake counter is running.
			if (shakeCounter) p += Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2f);

			// The dim overlay peaks at 80% black when fadeAlpha reaches 1.
			if (fadeAlpha > 0) Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha * 0.8f);
			// The panel is centred on p: at (160,120) it spans x 60 to 260 and y 50 to 190.
			MenuPanel.DrawPanel(p.X - WIDTH / 2, p.Y - HEIGHT / 2, WIDTH, HEIGHT);
			Draw.TextCentered(TFGame.Font, "CLEAR DATA?", p  + new Vector2(0, -40), Color.Red, Vector2.One * 2f, 0f);
			Draw.TextCentered(TFGame.Font, "YOU WILL LOSE ALL CO-OP, TRIALS,", p + new Vector2(0, -20), Color.White);
			Draw.TextCentered(TFGame.Font, "AND VERSUS RECORDS", p + new Vector2(0, -12f), Color.White);
			// The second prompt appears only after the first Confirm.
			if (confirmLevel >= 1) Draw.TextCentered(TFGame.Font, "ARE YOU SURE?", p + new Vector2(0, 6), Color.White);

			Draw.TextureCentered(MenuButtons.Confirm, p + new Vector2(-30, 38), Color.White);
			Draw.TextCentered(TFGame.Font, "CONFIRM", p + new Vector2(-30, 50f), Color.White);
			Draw.TextureCentered(MenuButtons.Back, p + new Vector2(30, 38), Color.White);
			Draw.TextCentered(TFGame.Font, "CANCEL", p + new Vector2(30, 50f), Color.White);
		}

		/// <summary>
		/// Slides the panel off to the right (x 480) while fading the overlay back out, then
		/// removes it. Input is locked for the whole slide.
		/// </summary>
		private void TweenOut()
		{
			Sounds.ui_swipeOut.Play(160);
			canAct = false;
			
			var start = Position;
			var end = new Vector2(480, 120);
			var tween = Monocle.Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(start, end, t.Eased);
				fadeAlpha = 1 - t.Eased;
			};
			tween.OnComplete = (t) => { RemoveSelf(); };
			Add(tween);
		}

		private MainMenu menu;
		private OptionsButton button;
		private float fadeAlpha;
		private bool canAct;
		/// <summary>
		/// 0 before the first Confirm, 1 after it.
		/// </summary>
		private int confirmLevel;
		private Counter shakeCounter;
	}
}
