/*
 * Builds and runs the in-game pause and result menu for Versus, Trials and Quest play. The
 * constructor picks a title, a list of options with their actions, and the Start and Back
 * shortcuts from the menu type, then sizes a panel to fit the options. Each update reads menu
 * input to move the selection or run an action, unless a controller-disconnect notice is still
 * showing. Pause types halve the music volume, and the volume is put back when the menu is removed
 * or its scene ends.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;

namespace TowerFall {
	public class PauseMenu : Entity {
		public enum MenuType {
			VersusPause, // Versus Pause
			VersusMatchEnd, // Versus match end results
			TrialsPause, // Trials Pause
			TrialsComplete, // Trials Complete
			TrialsFailure, // Trials Failed
			QuestPause, // Quest Pause
			QuestGameOver, // Quest Failed
			QuestComplete // Quest Completed
		}

		private static readonly Color SelectionA = Calc.HexToColor("F87858");
		private static readonly Color SelectionB = Calc.HexToColor("F7BB59");
		private static readonly Color NotSelection = Calc.HexToColor("F8F8F8");
			
		/// <summary>
		/// Blocks Confirm, Start and Back for the first updates, so a held button from the previous
		/// screen does not pick an option at once.
		/// </summary>
		private Counter confirmCounter;

		private Level level;

		/// <summary>
		/// Index into the three parallel option lists below.
		/// </summary>
		private int optionIndex;
		private string title;

		private Action startAction;
		private Action backAction;

		private List<string> optionNames;
		private List<string> selectedOptionNames;
		private List<Action> optionActions;

		private MenuPanel panel;

		private float oldMusicVolume;

		/// <summary>
		/// Index of the player whose controller dropped, or -1 when there is none; while it is set,
		/// the menu shows only the notice and ignores input.
		/// </summary>
		private int controllerDisconnected;
		private Counter controllerDisconnectCounter;

		private Wiggler selectionWiggler;
		private bool selectionFlash;

		public PauseMenu(Level level, Vector2 position, MenuType menuType, int controllerDisconnected = -1)
			: base(position, 4) {
			this.controllerDisconnected = controllerDisconnected;
			this.level = level;

			if (controllerDisconnected != -1)
				controllerDisconnectCounter = new Counter(4 * 60);

			confirmCounter = new Counter();
			confirmCounter.Set(10);

			optionNames = new List<string>();
			optionActions = new List<Action>();
			selectedOptionNames = new List<string>();

			selectionWiggler = Wiggler.Create(20, 4);
			Add(selectionWiggler);

			// Saved before any pause type halves the volume, so Removed and SceneEnd can restore
			// the exact earlier value.
			oldMusicVolume = Music.MasterVolume;

			switch (menuType) {
				case MenuType.VersusPause:
					Music.MasterVolume *= 0.5f;
					title = "PAUSED";
					AddItem("RESUME", Resume);
					AddItem("QUIT", VersusMatchSettingsAndSave);
					startAction = Resume;
					backAction = Resume;
					break;
				case MenuType.VersusMatchEnd:
					// An empty title also turns off the dark backdrop and the title banner in
					// Render.
					title = "";
					AddItem("REMATCH!", VersusRematch);
					AddItem("MATCH SETTINGS", VersusMatchSettings);
					AddItem("ARCHER SELECT", VersusArcherSelect);
					AddItem("QUIT", Quit);
					startAction = null;
					// Back resumes play, but Start does nothing on the end-of-match screen.
					backAction = Resume;
					break;

				case MenuType.TrialsPause:
					Music.MasterVolume *= 0.5f;
					title = "PAUSED";
					AddItem("RESTART", TrialsRestart);
					AddItem("RESUME", Resume);
					AddItem("MAP", TrialsMapAndSave);
					AddItem("QUIT", QuitAndSave);
					startAction = Resume;
					backAction = Resume;
					break;
				case MenuType.TrialsComplete:
					title = "";
					int trialsY = level.Session.MatchSettings.LevelSystem.ID.Y;
					// Offered only when a later trial exists in the same column; for example, with
					// a second dimension of 4, Y values 0 to 2 show it and Y 3 does not.
					if (trialsY < GameData.TrialsLevels.GetLength(1) - 1)
						AddItem("NEXT TRIAL", TrialsNextLevel);
					AddItem("RESTART", TrialsRestart);
					AddItem("MAP", TrialsMap);
					AddItem("QUIT", Quit);
					startAction = null;
					backAction = null;
					break;
				case MenuType.TrialsFailure:
					title = "";
					AddItem("RESTART", TrialsRestart);
					trialsY = level.Session.MatchSettings.LevelSystem.ID.Y;
					if (trialsY < GameData.TrialsLevels.GetLength(1) - 1)
						AddItem("NEXT TRIAL", TrialsNextLevel);
					AddItem("MAP", TrialsMap);
					AddItem("QUIT", Quit);
					startAction = null;
					backAction = null;
					break;

				case MenuType.QuestPause:
					Music.MasterVolume *= 0.5f;
					title = "PAUSED";
					AddItem("RESUME", Resume);
					AddItem("RESTART", QuestRestart);
					AddItem("MAP", QuestMapAndSave);
					AddItem("QUIT", QuitAndSave);
					startAction = Resume;
					backAction = Resume;
					break;
				case MenuType.QuestGameOver:
					title = "";
					AddItem("RESTART", QuestRestart);
					AddItem("MAP", QuestMap);
					AddItem("QUIT", Quit);
					startAction = null;
					backAction = null;
					break;
				case MenuType.QuestComplete:
					title = "";
					AddItem("MAP", QuestMap);
					AddItem("RESTART", QuestRestart);
					AddItem("QUIT", Quit);
					startAction = null;
					backAction = null;
					break;
			}

			// For example, 2 options give a height of 50 and 4 options give 70.
			int panelHeight = optionNames.Count * 10 + 30;
			Add(panel = new MenuPanel(120, panelHeight));
		}

		public override void Removed() {
			base.Removed();
			MenuInput.Clear();
			Music.MasterVolume = oldMusicVolume;
		}

		public override void SceneEnd() {
			base.SceneEnd();
			Music.MasterVolume = oldMusicVolume;
		}

		/// <summary>
		/// Adds to all three lists together, so one index always names the same plain label, marked
		/// label and action.
		/// </summary>
		private void AddItem(string name, Action action) {
			optionNames.Add(name);
			selectedOptionNames.Add("> " + name);
			optionActions.Add(action);
		}

		public override void Update() {
			base.Update();

			if (Scene.OnInterval(4))
				selectionFlash = !selectionFlash;

			if (controllerDisconnected != -1) {
				controllerDisconnectCounter.Update();
				// The notice ends when its 240-tick counter converts to false or when that
				// player's input is attached again; until then, the rest of the update is skipped.
				if (!controllerDisconnectCounter || TFGame.PlayerInputs[controllerDisconnected].Attached) {
					controllerDisconnected = -1;
				} else
					return;
			}

			MenuInput.Update();

			// Up and Down are checked before the confirm delay, so the player can move the
			// selection while Confirm, Start and Back are still blocked.
			if (MenuInput.Down) {
				if (optionIndex < optionNames.Count - 1) {
					Sounds.ui_move1.Play(160, 1);
					optionIndex += 1;
					selectionWiggler.Start();
				}
			} else if (MenuInput.Up) {
				if (optionIndex > 0) {
					Sounds.ui_move1.Play(160, 1);
					optionIndex -= 1;
					selectionWiggler.Start();
				}
			} else if (confirmCounter) {
				confirmCounter.Update();
			} else if (MenuInput.Confirm) {
				// A null Start or Back action makes that button do nothing on this menu type.
				optionActions[optionIndex].Invoke();
			} else if (MenuInput.Start) {
				if (startAction != null)
					startAction.Invoke();
			} else if (MenuInput.Back) {
				if (backAction != null)
					backAction.Invoke();
			}
		}

		public override void Render() {
			// Only pause menus have a title, so result screens draw over the level without the dim
			// layer.
			if (title != "")
				Draw.Rect(0, 0, 320, 240, Color.Black * 0.5f);

			if (controllerDisconnected != -1) {
				Color playerColor = Player.LightColors[TFGame.Characters[controllerDisconnected]];

				MenuPanel.DrawPanel(75, 85, 170, 70);
				// The player number is shown one-based, so index 0 appears as P1.
				Draw.TextCentered(TFGame.Font, "CONTROLLER (P" + (controllerDisconnected + 1) + ") DISCONNECTED!", new Vector2(160, 135), playerColor);

				Draw.TextureCentered(TFGame.PlayerInputs[controllerDisconnected].Icon, new Vector2(160, 115), Color.White);
				Draw.TextureCentered(TFGame.MenuAtlas["controls/disconected"], new Vector2(160, 115), playerColor);
			} else {
				base.Render();

				// With 4 options this is 42 + 39 = 81; the first line then sits at Y - 40 + 20,
				// because 81 / 2 is 40 in integer division.
				int optionsHeight = (optionNames.Count - 1) * 14 + 20 + 20 - 1;

				if (title != "") {
					Vector2 titleArrowPos = Position + new Vector2(0, -panel.Height / 2f - 8);
					Draw.TextureCentered(TFGame.MenuAtlas["questResults/arrow"], titleArrowPos + new Vector2(0, -2), Color.White);
					Draw.OutlineTextCentered(TFGame.Font, title, titleArrowPos, Color.White, 2);
				}

				Vector2 gamePos = new Vector2(X, Y - optionsHeight / 2 + 20);
				for (int i = 0; i < optionNames.Count; i++) {
					Vector2 offset = Vector2.Zero;
					// Only the selected line shakes sideways, using the wiggler started when the
					// selection moves.
					if (i == optionIndex)
						offset.X = selectionWiggler.Value * 3;
					Color color;
					if (optionIndex == i)
						color = selectionFlash ? SelectionB : SelectionA;
					else
						color = NotSelection;
					// The selected line shows its "> " label and switches between the two
					// selection colours every 4 ticks.
					Draw.TextCentered(TFGame.Font, optionIndex == i ? selectedOptionNames[i] : optionNames[i], gamePos + offset, color);
					gamePos.Y += 14;
				}
			}
		}

		#region Menu actions
		/// <summary>
		/// Hides the menu at once as well as removing it, then unpauses the level, so Removed
		/// restores the music volume.
		/// </summary>
		private void Resume() {
			RemoveSelf();
			Visible = false;
			level.Paused = false;
		}

		private void Quit() {
			Sounds.ui_clickBack.Play(160, 1);
			// Clears all four player slots before going back to the main menu.
			for (int i = 0; i < 4; i++)
				TFGame.Players[i] = false;
			Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Main);
		}

		private void QuitAndSave() {
			Sounds.ui_clickBack.Play(160, 1);
			for (int i = 0; i < 4; i++)
				TFGame.Players[i] = false;
			var next = new MainMenu(MainMenu.MenuState.Main);
			// The "AndSave" variants are the ones used by pause menus; they flag the next scene to
			// save when it begins.
			next.SaveOnTransition = true;
			Engine.Instance.Scene = next;
		}

		private void VersusRematch() {
			Sounds.ui_click.Play(160, 1);
			Engine.Instance.Scene = new MapScene(MainMenu.RollcallModes.Versus);
		}

		private void VersusMatchSettings() {
			Sounds.ui_clickBack.Play(160, 1);
			Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.VersusOptions);
		}

		private void VersusMatchSettingsAndSave() {
			Sounds.ui_clickBack.Play(160, 1);
			var next = new MainMenu(MainMenu.MenuState.VersusOptions);
			next.SaveOnTransition = true;
			Engine.Instance.Scene = next;
		}

		private void VersusArcherSelect() {
			Sounds.ui_clickBack.Play(160, 1);
			Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Rollcall);
		}

		private void TrialsMap() {
			Sounds.ui_clickBack.Play(160, 1);
			Engine.Instance.Scene = new MapScene(MainMenu.RollcallModes.Trials);
		}

		private void TrialsMapAndSave() {
			Sounds.ui_clickBack.Play(160, 1);
			var next = new MapScene(MainMenu.RollcallModes.Trials);
			next.ShouldSave = true;
			Engine.Instance.Scene = next;
		}

		private void TrialsNextLevel() {
			// Switches the match settings to the next row in the same trials column, then starts a
			// new session from those settings. The restart flag is cleared first so the new trial
			// starts as a fresh run.
			RoundLogic.Restarted = false;
			Sounds.ui_clickBack.Play(160, 1);
			Point levelID = level.Session.MatchSettings.LevelSystem.ID;
			level.Session.MatchSettings.LevelSystem = GameData.TrialsLevels[levelID.X, levelID.Y + 1].GetLevelSystem();
			Session sess = new Session(level.Session.MatchSettings);
			sess.StartGame();
		}

		private void TrialsRestart() {
			// Starts the current session again without playing the click sound used by the quest
			// restart.
			level.Session.StartGame();
		}

		private void QuestRestart() {
			Sounds.ui_click.Play(160, 1);
			level.Session.StartGame();
		}

		private void QuestMap() {
			Sounds.ui_click.Play(160, 1);
			Engine.Instance.Scene = new MapScene(MainMenu.RollcallModes.Quest);
		}

		private void QuestMapAndSave() {
			Sounds.ui_click.Play(160, 1);
			var next = new MapScene(MainMenu.RollcallModes.Quest);
			next.ShouldSave = true;
			Engine.Instance.Scene = next;
		}
		#endregion
	}
}
