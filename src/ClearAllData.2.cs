/*
 * Shows a modal panel that asks before wiping all save data, sliding it in over the main menu. On
 * Added it blocks menu input and slides the panel from off the left side to the view centre while
 * a dark overlay fades in; input is accepted only after that slide ends. Back slides it out. The
 * first Confirm arms a second step: the panel shakes and shows "ARE YOU SURE?". A second Confirm
 * clears save data, resets the versus, quest and trials match settings to defaults, then slides
 * out. Removal gives input back to the menu and reselects the button that opened the panel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class ClearAllData : Entity
	{
		private const int WIDTH = 200;
		private const int HEIGHT = 140;

		private MainMenu menu;
		private OptionsButton button;

		private float fadeAlpha;
		private bool canAct;
		/// <summary>
		/// 0 means Confirm has not been pressed yet. 1 means the next Confirm performs the wipe,
		/// and Render shows the extra warning line.
		/// </summary>
		private int confirmLevel;
		private Counter shakeCounter;

		public ClearAllData(OptionsButton button)
			: base()
		{
			this.button = button;
			Depth = -1000000;
			// Starts half a view width left of the view's left edge, which is where the slide-in
			// tween in Added begins.
			Position = new Vector2(-MainMenu.VIEW_WIDTH / 2, MainMenu.VIEW_HEIGHT / 2);
			shakeCounter = new Counter();
		}

		public override void Added()
		{
			base.Added();

			// The entity must be added to a MainMenu scene, because menu is used here and again in
			// Removed.
			menu = Scene as MainMenu;
			menu.CanAct = false;

			Sounds.ui_swipeIn.Play();

			Vector2 start = Position;
			Vector2 end = new Vector2(MainMenu.VIEW_WIDTH / 2, MainMenu.VIEW_HEIGHT / 2);
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, start: true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(start, end, t.Eased);
				fadeAlpha = t.Eased;
			};
			tween.OnComplete = (t) =>
			{
				// Input opens only once the panel has arrived, so a press during the slide-in does
				// nothing.
				canAct = true;
			};
			Add(tween);
		}

		public override void Removed()
		{
			base.Removed();
			menu.CanAct = true;
			button.Selected = true;
		}

		public override void Update()
		{
			base.Update();

			// The counter is tested directly as a condition, and it is advanced only while that
			// condition holds. Render jitters the panel during the same period.
			if (shakeCounter)
				shakeCounter.Update();
		
			if (canAct)
			{
				if (MenuInput.Back)
				{
					Sounds.ui_clickBack.Play();
					TweenOut();
				}
				else if (MenuInput.Confirm)
				{
					if (confirmLevel > 0)
					{
						SaveData.Instance.Clear();
						MainMenu.VersusMatchSettings = MatchSettings.GetDefaultVersus();
						MainMenu.QuestMatchSettings = MatchSettings.GetDefaultQuest();
						MainMenu.TrialsMatchSettings = MatchSettings.GetDefaultTrials();

						(Scene as MainMenu).Background.UndoAscensionTransition();

						MainMenu.PlayMenuMusic();
						TweenOut();
						Sounds.sfx_trainingSuccess.Play();
					}
					else
					{
						// This first press only arms the wipe. The shake and the new warning line
						// show that a second Confirm is required.
						shakeCounter.Set(30);
						confirmLevel = 1;
						Sounds.ui_click.Play();
					}
				}
			}
		}

		public override void Render()
		{
			Vector2 position = Calc.Floor(Position);

			if (shakeCounter)
			{
				// The jitter is added to a local copy, so Position itself never drifts while
				// shaking.
				position += Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2);
			}
			
			if (fadeAlpha > 0)
			{
				// At full fadeAlpha the overlay is 80% opaque black.
				Draw.Rect(0, 0, MainMenu.VIEW_WIDTH, MainMenu.VIEW_HEIGHT, Color.Black * fadeAlpha * 0.8f);
			}

			MenuPanel.DrawPanel(position.X - WIDTH / 2, position.Y - HEIGHT / 2, WIDTH, HEIGHT);
			Draw.TextCentered(TFGame.Font, "CLEAR DATA?", position + new Vector2(0, -40), Color.Red, Vector2.One * 2);
			Draw.TextCentered(TFGame.Font, "YOU WILL LOSE ALL QUEST, TRIALS,", position + new Vector2(0, -20), Color.White);
			Draw.TextCentered(TFGame.Font, "AND VERSUS RECORDS", position + new Vector2(0, -12), Color.White);
			if (confirmLevel >= 1)
				Draw.TextCentered(TFGame.Font, "ARE YOU SURE?", position + new Vector2(0, 6), Color.White);

			Draw.TextureCentered(MenuButtons.Confirm, position + new Vector2(-30, 38), Color.White);
			Draw.TextCentered(TFGame.Font, "CONFIRM", position + new Vector2(-30, 50), Color.White);

			Draw.TextureCentered(MenuButtons.Back, position + new Vector2(30, 38), Color.White);
			Draw.TextCentered(TFGame.Font, "CANCEL", position + new Vector2(30, 50), Color.White);
		}

		private void TweenOut()
		{
			Sounds.ui_swipeOut.Play();

			// Input is cut off at once, so another Back or Confirm during the exit cannot start a
			// second tween or run the wipe again.
			canAct = false;
			Vector2 start = Position;
			Vector2 end = new Vector2(MainMenu.VIEW_WIDTH + MainMenu.VIEW_WIDTH / 2, MainMenu.VIEW_HEIGHT / 2);
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, start: true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(start, end, t.Eased);
				fadeAlpha = 1 - t.Eased;
			};
			tween.OnComplete = (t) =>
			{
				// Removal calls Removed, which hands control back to the menu.
				RemoveSelf();
			};
			Add(tween);
		}
	}
}
