/*
 * Shows an in-level menu whose options, title and Start/Back behaviour depend on a MenuType, and
 * runs the chosen action when the player confirms. The constructor fills three parallel lists
 * through AddItem and sizes a MenuPanel from the option count. For four of the pause types it also
 * halves the music volume after saving the old value, which Removed and SceneEnd put back. Update
 * first waits out any disconnected-controller notice, then moves the selection and, once the
 * confirm delay has run down, fires the selected, Start or Back action. Most actions replace the
 * scene and then dispose the session's level system.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;
using TowerFall.Editor;

namespace TowerFall
{
    public class PauseMenu : Entity
    {
        public enum MenuType
        {
            VersusPause,
            VersusMatchEnd,
            TrialsPause,
            TrialsComplete,
            TrialsFailure,
            QuestPause,
            QuestGameOver,
            QuestComplete,
            DarkWorldPause,
            DarkWorldGameOver,
            DarkWorldComplete,
            EditorTestPause,
            TestPause,
        }

        /// <summary>
        /// Kept after construction so that Render can add the hotkey list for EditorTestPause.
        /// </summary>
        MenuType menuType;
        /// <summary>
        /// Set to 10 in the constructor. While it still tests true, Update advances it instead of
        /// accepting Confirm, Start or Back. Up and Down are checked earlier, so they work at once,
        /// and the counter is not advanced on frames where one of them is pressed.
        /// </summary>
        Counter confirmCounter;
        Level level;
        /// <summary>
        /// Index into all three option lists; Update keeps it between 0 and Count - 1.
        /// </summary>
        int optionIndex;
        /// <summary>
        /// An empty title means Render draws no dimmed backdrop and no title header.
        /// </summary>
        string title;
        /// <summary>
        /// A null action means that button does nothing for this menu type.
        /// </summary>
        Action startAction, backAction;
        /// <summary>
        /// Parallel to selectedOptionNames and optionActions; AddItem is the only place that adds
        /// to them, so entry i of each describes the same option.
        /// </summary>
        List<string> optionNames;
        List<string> selectedOptionNames;
        List<Action> optionActions;
        MenuPanel panel;
        float oldMusicVolume;
        /// <summary>
        /// Player index of the disconnected controller, or -1 for none. While it is set, Update
        /// reads no menu input and Render shows only the notice.
        /// </summary>
        int controllerDisconnected;
        /// <summary>
        /// Created with 240 only when an index is passed; the notice ends when it runs out or the
        /// controller is attached again.
        /// </summary>
        Counter controllerDisconnectCounter;
        Wiggler selectionWiggler;
        /// <summary>
        /// Flipped by Update on Scene.OnInterval(4); it picks SelectionA or SelectionB for the
        /// highlighted option.
        /// </summary>
        bool selectionFlash;

        private static readonly Color SelectionA = Calc.HexToColor("F87858");
        private static readonly Color SelectionB = Calc.HexToColor("F7BB59");
        private static readonly Color NotSelection = Calc.HexToColor("F8F8F8");

        public PauseMenu(Level level, Vector2 position, MenuType menuType, int controllerDisconnected = -1)
            : base(position, 4)
        {
            this.controllerDisconnected = controllerDisconnected;
            this.level = level;
            this.menuType = menuType;
            if (controllerDisconnected != -1)
                controllerDisconnectCounter = new Counter(240);

            confirmCounter = new Counter();
            confirmCounter.Set(10);

            optionNames = new List<string>();
            optionActions = new List<Action>();
            selectedOptionNames = new List<string>();

            // Its Value, times 3, shifts the highlighted option sideways in Render, and it
            // restarts on every move.
            selectionWiggler = Wiggler.Create(20, 4f);
            Add(selectionWiggler);

            // Saved before the switch so that the halving below (0.8 becoming 0.4, say) is undone
            // exactly in Removed or SceneEnd.
            oldMusicVolume = Music.MasterVolume;
            switch (menuType)
            {
                case MenuType.VersusPause:
                    Music.MasterVolume *= 0.5f;
                    // Only this pause case tells the level system about the change here; Removed
                    // always notifies it on the way out.
                    level.Session.MatchSettings.LevelSystem.OnMusicVolumeChange();
                    title = "PAUSED";
                    AddItem("RESUME", Resume);
                    AddItem("QUIT", VersusMatchSettingsAndSave);
                    startAction = Resume;
                    backAction = Resume;
                    break;
                case MenuType.VersusMatchEnd:
                    title = "";
                    AddItem("REMATCH!", VersusRematch);
                    AddItem("MATCH SETTINGS", VersusMatchSettings);
                    AddItem("ARCHER SELECT", VersusArcherSelect);
                    AddItem("QUIT", Quit);
                    startAction = null;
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
                    // ID.Y is the trial's position along the second dimension of
                    // GameData.TrialsLevels. NEXT TRIAL is offered only when another entry
                    // follows: with GetLength(1) of 4, a Y of 0 to 2 qualifies and 3 does not.
                    int trialsLevels = level.Session.MatchSettings.LevelSystem.ID.Y;
                    if (trialsLevels < GameData.TrialsLevels.GetLength(1) - 1)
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
                    
                    // Same check as TrialsComplete, but here NEXT TRIAL is listed after RESTART.
                    trialsLevels = level.Session.MatchSettings.LevelSystem.ID.Y;
                    if (trialsLevels < GameData.TrialsLevels.GetLength(1) - 1)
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
                case MenuType.DarkWorldPause:
                    Music.MasterVolume *= 0.5f;
                    title = "PAUSED";
                    AddItem("RESUME", Resume);
                    // The restart-level option appears only after the first round. A negative
                    // ContinuesRemaining adds it with no number, a positive one shows the count,
                    // as in "RESTART LEVEL (2)", and zero leaves it out.
                    if (level.Session.RoundIndex > 0)
                    {
                        if (level.Session.DarkWorldState.ContinuesRemaining < 0)
                            AddItem("RESTART LEVEL", DarkWorldContinue);
                        else if (level.Session.DarkWorldState.ContinuesRemaining > 0)
                            AddItem("RESTART LEVEL (" + level.Session.DarkWorldState.ContinuesRemaining + ")", DarkWorldContinue);
                    }
                    AddItem("RESTART", DarkWorldRestart);
                    AddItem("MAP", DarkWorldMapAndSave);
                    AddItem("QUIT", QuitAndSave);
                    startAction = Resume;
                    backAction = Resume;
                    break;
                case MenuType.DarkWorldGameOver:
                    title = "";
                    // Same rule as the pause case, labelled CONTINUE.
                    if (level.Session.RoundIndex > 0)
                    {
                        if (level.Session.DarkWorldState.ContinuesRemaining < 0)
                            AddItem("CONTINUE", DarkWorldContinue);
                        else if (level.Session.DarkWorldState.ContinuesRemaining > 0)
                            AddItem("CONTINUE (" + level.Session.DarkWorldState.ContinuesRemaining + ")", DarkWorldContinue);
                    }
                    AddItem("RESTART", DarkWorldRestart);
                    AddItem("MAP", DarkWorldMap);
                    AddItem("QUIT", Quit);
                    startAction = null;
                    backAction = null;
                    break;
                case MenuType.DarkWorldComplete:
                    title = "";
                    AddItem("MAP", DarkWorldMap);
                    AddItem("RESTART", DarkWorldRestart);
                    AddItem("QUIT", Quit);
                    startAction = null;
                    backAction = Resume;
                    break;
                case MenuType.EditorTestPause:
                    title = "PAUSED";
                    AddItem("RESUME", Resume);
                    AddItem("BACK TO EDITOR", BackToEditing);
                    // Raised by 60 to leave room for the hotkey list that Render draws below the
                    // options.
                    Position += new Vector2(0, -60);
                    startAction = Resume;
                    backAction = Resume;
                    break;
                case MenuType.TestPause:
                    title = "PAUSED";
                    AddItem("RESUME", Resume);
                    AddItem("QUIT", Quit);
                    startAction = Resume;
                    backAction = Resume;
                    break;
            }
            
            // Height is 10 per option plus 30, so 4 options give 70; Render places the title
            // relative to this height.
            int height = optionNames.Count * 10 + 30;
            Add(panel = new MenuPanel(120, height));
        }

        /// <summary>
        /// Clears menu input state, restores the saved volume and notifies the level system.
        /// Because Resume removes the menu, this undoes the pause halving.
        /// </summary>
        public override void Removed()
        {
            base.Removed();

            MenuInput.Clear();
            Music.MasterVolume = oldMusicVolume;
            level.Session.MatchSettings.LevelSystem.OnMusicVolumeChange();
        }

        /// <summary>
        /// Restores the volume when the scene ends, which covers actions that swap the scene;
        /// unlike Removed, it does not notify the level system.
        /// </summary>
        public override void SceneEnd()
        {
            base.SceneEnd();

            Music.MasterVolume = oldMusicVolume;
        }
        
        /// <summary>
        /// The highlighted label is the plain name with "&gt; " in front, stored once here rather
        /// than built each frame.
        /// </summary>
        void AddItem(string name, Action action)
        {
            optionNames.Add(name);
            selectedOptionNames.Add("> " + name);
            optionActions.Add(action);
        }

        public override void Update()
        {
            base.Update();

            if (Scene.OnInterval(4))
                selectionFlash = !selectionFlash;

            // While the notice is up, the method returns here every frame. Once the 240 counter
            // runs out or that player's input reports Attached, the index is reset to -1 and
            // normal handling continues in the same frame.
            if (controllerDisconnected != -1)
            {
                controllerDisconnectCounter.Update();
                if (!controllerDisconnectCounter || TFGame.PlayerInputs[controllerDisconnected].Attached)
                    controllerDisconnected = -1;
                else
                    return;
            }

            // Only one branch runs per frame, in this order. Moving comes before the confirm
            // delay, so Confirm, Start and Back wait for confirmCounter while Up and Down do not.
            MenuInput.Update();
            if (MenuInput.Down)
            {
                // Movement stops at the ends instead of wrapping; the sound and wiggle play only
                // when the index actually changes.
                if (optionIndex < optionNames.Count - 1)
                {
                    Sounds.ui_move1.Play(160);
                    optionIndex++;
                    selectionWiggler.Start();
                }
            }
            else if (MenuInput.Up)
            {
                if (optionIndex > 0)
                {
                    Sounds.ui_move1.Play(160);
                    optionIndex--;
                    selectionWiggler.Start();
                }
            }
            else if (confirmCounter)
                confirmCounter.Update();
            else if (MenuInput.Confirm)
            {
                // Runs the action stored at the same index as the highlighted name.
                optionActions[optionIndex]();
            }
            else if (MenuInput.Start)
            {
                if (startAction != null)
                    startAction();
            }
            else if (MenuInput.Back)
            {
                if (backAction != null)
                    backAction();
            }
        }

        public override void Render()
        {
            // Titled menus get a half-transparent black overlay across the whole 320 by 240
            // screen.
            if (title != "")
                Draw.Rect(0, 0, 320, 240, Color.Black * 0.5f);

            // The notice replaces the whole menu. It is drawn in the player's archer colour, with
            // the disconnected mark drawn over the controller icon, and the method returns before
            // the panel or options are drawn.
            if (controllerDisconnected != -1)
            {
                Color archerColorB = ArcherData.GetColorB(controllerDisconnected, Allegiance.Neutral);
                MenuPanel.DrawPanel(75, 85, 170, 70);
                // Players are numbered from 1 on screen, so index 0 reads P1.
                Draw.TextCentered(TFGame.Font, "CONTROLLER (P" + (controllerDisconnected + 1) + ") DISCONNECTED!", new Vector2(160, 135), archerColorB);
                
                Draw.TextureCentered(TFGame.PlayerInputs[controllerDisconnected].Icon, new Vector2(160, 115), Color.White);
                Draw.TextureCentered(TFGame.MenuAtlas["controls/disconected"], new Vector2(160, 115), archerColorB);
                return;
            }

            base.Render();

            // With 4 options this is 3 * 14 + 39 = 81. The first row then sits at Y - 81 / 2 + 20
            // = Y - 20 (integer division), and each row is 14 lower: Y - 20, -6, 8, 22.
            int optionHeight = (optionNames.Count - 1) * 14 + 20 + 20 - 1;
            if (title != "")
            {
                // The title sits 8 above the panel's top edge, 43 above Position for a 70-high
                // panel; the arrow is drawn first, 2 higher, so the text covers it.
                Vector2 titlePos = Position + new Vector2(0, -panel.Height / 2f - 8);
                Draw.TextureCentered(TFGame.MenuAtlas["questResults/arrow"], titlePos + new Vector2(0, -2), Color.White);
                Draw.OutlineTextCentered(TFGame.Font, title, titlePos, Color.White, 2f);
            }

            Vector2 textPosition = new Vector2(X, Y - optionHeight / 2 + 20);
            Color color;
            for (int i = 0; i < optionNames.Count; i++)
            {
                // The highlighted row gets the wiggle offset, the flashing colour and its "> "
                // label.
                Vector2 offset = Vector2.Zero;
                if (i == optionIndex)
                    offset.X = selectionWiggler.Value * 3;

                if (optionIndex == i)
                    color = selectionFlash ? SelectionB : SelectionA;
                else
                    color = NotSelection;

                Draw.TextCentered(TFGame.Font, optionIndex == i ? selectedOptionNames[i] : optionNames[i], textPosition + offset, color);
                textPosition.Y += 14;
            }

            // Hotkey rows stack downward from 40 below Position, each icon row followed by its
            // caption.
            if (menuType == MenuType.EditorTestPause)
            {
                Vector2 at = Position + new Vector2(0, 40);
                Draw.OutlineTextCentered(TFGame.Font, "HOTKEYS", at);
                at.Y += 5;
                Draw.Line(at + new Vector2(-40, 0), at + new Vector2(40, 0), Color.White);
                at.Y += 12;
                DrawCenter(at, TFGame.MenuAtlas["controls/keyboard/D1"], "SPAWN TREASURE");
                at.Y += 16;
                DrawCenter(at, TFGame.MenuAtlas["controls/keyboard/D2"], "SYMMETRICAL TREASURE");
                at.Y += 16;
                DrawCenter(at, TFGame.MenuAtlas["controls/keyboard/D3"], "SPAWN BIG TREASURE");
                at.Y += 16;
                DrawCenter(at, TFGame.MenuAtlas["controls/keyboard/D4"], "OPEN PORTAL");
                at.Y += 20;
                Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/OemOpenBrackets"], at + Vector2.UnitX * -10, Color.White);
                Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/OemCloseBrackets"], at + Vector2.UnitX * 10, Color.White);
                at.Y += 12;
                Draw.OutlineTextCentered(TFGame.Font, "PREVIOUS/NEXT LEVEL", at);
                at.Y += 18;
                Draw.TextureCentered(TFGame.MenuAtlas["controls/keyboard/Space"], at, Color.White);
                at.Y += 12;
                Draw.OutlineTextCentered(TFGame.Font, "RETURN TO EDITOR", at);
            }
        }

        /// <summary>
        /// Aligns an icon and a label on a fixed column at x 114: the icon ends 2 left of it and
        /// the text starts 2 right of it, each centred using half its width. Only at.Y is used, so
        /// rows line up whatever the menu's X.
        /// </summary>
        void DrawCenter(Vector2 at, Subtexture sub, string text)
        {
            float width = TFGame.Font.MeasureString(text).X;
            Draw.TextureCentered(sub, new Vector2(114 - sub.Width / 2 - 2, at.Y), Color.White);
            Draw.OutlineTextCentered(TFGame.Font, text, new Vector2(114 + 2 + width / 2, at.Y));
        }

        /// <summary>
        /// Removal restores the music through Removed; the menu is also hidden and the level
        /// unpaused.
        /// </summary>
        void Resume()
        {
            RemoveSelf();
            Visible = false;
            level.Paused = false;
        }

        /// <summary>
        /// Clears all four player slots, switches to the main menu and then disposes the finished
        /// level system. The AndSave variants below differ only by flagging the new scene to save.
        /// </summary>
        void Quit()
        {
            Sounds.ui_clickBack.Play(160);
            for (int i = 0; i < 4; i++)
                TFGame.Players[i] = false;
            Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Main);
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        void QuitAndSave()
        {
            Sounds.ui_clickBack.Play(160);
            for (int i = 0; i < 4; i++)
                TFGame.Players[i] = false;
            MainMenu mainMenu = new MainMenu(MainMenu.MenuState.Main);
            mainMenu.SaveOnTransition = true;
            Engine.Instance.Scene = mainMenu;
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        /// <summary>
        /// Returns to the versus map screen without clearing player slots, unlike Quit and
        /// VersusArcherSelect.
        /// </summary>
        void VersusRematch()
        {
            Sounds.ui_click.Play(160);
            Engine.Instance.Scene = new MapScene(MainMenu.RollcallModes.Versus);
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        void VersusMatchSettings()
        {
            Sounds.ui_clickBack.Play(160);
            Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.VersusOptions);
            level.Session.MatchSettings.LevelSystem.Dispose();
        }
        
        /// <summary>
        /// Used by QUIT in the versus pause menu, so quitting mid-match leads to the options screen
        /// and keeps player slots.
        /// </summary>
        void VersusMatchSettingsAndSave()
        {
            Sounds.ui_clickBack.Play(160);
            MainMenu mainMenu = new MainMenu(MainMenu.MenuState.VersusOptions);
            mainMenu.SaveOnTransition = true;
            Engine.Instance.Scene = mainMenu;
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        void VersusArcherSelect()
        {
            Sounds.ui_clickBack.Play(160);
            for (int i = 0; i < 4; i++)
                TFGame.Players[i] = false;
            Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Rollcall);
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        void TrialsMap()
        {
            Sounds.ui_clickBack.Play(160);
            Engine.Instance.Scene = new MapScene(MainMenu.RollcallModes.Trials);
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        void TrialsMapAndSave()
        {
            Sounds.ui_clickBack.Play(160);
            MapScene mapScene = new MapScene(MainMenu.RollcallModes.Trials);
            mapScene.ShouldSave = true;
            Engine.Instance.Scene = mapScene;
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        /// <summary>
        /// Resets RoundLogic.Restarted, disposes the level system, reads its ID and swaps in the
        /// system for the trial at [X, Y + 1]; the constructor lists this option only when that
        /// index exists. A new Session on the same match settings then starts, without changing the
        /// scene here.
        /// </summary>
        void TrialsNextLevel()
        {
            RoundLogic.Restarted = false;
            Sounds.ui_clickBack.Play(160);
            level.Session.MatchSettings.LevelSystem.Dispose();
            Point point = level.Session.MatchSettings.LevelSystem.ID;
            level.Session.MatchSettings.LevelSystem = GameData.TrialsLevels[point.X, point.Y + 1].GetLevelSystem();
            Session newSession = new Session(level.Session.MatchSettings);
            newSession.StartGame();
        }

        /// <summary>
        /// Restarts on the existing session with no sound. QuestRestart adds a click, and
        /// DarkWorldRestart builds a fresh Session from the match settings instead.
        /// </summary>
        void TrialsRestart()
        {
            level.Session.StartGame();
        }

        void QuestRestart()
        {
            Sounds.ui_click.Play(160);
            level.Session.StartGame();
        }

        void QuestMap()
        {
            Sounds.ui_click.Play(160);
            Engine.Instance.Scene = new MapScene(MainMenu.RollcallModes.Quest);
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        void QuestMapAndSave()
        {
            Sounds.ui_click.Play(160);
            MapScene mapScene = new MapScene(MainMenu.RollcallModes.Quest);
            mapScene.ShouldSave = true;
            Engine.Instance.Scene = mapScene;
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        /// <summary>
        /// The constructor offers this only after the first round and when ContinuesRemaining is
        /// non-zero.
        /// </summary>
        void DarkWorldContinue()
        {
            Sounds.ui_click.Play(160);
            level.Session.EndlessContinue();
        }

        void DarkWorldRestart()
        {
            Sounds.ui_click.Play(160);
            Session newSession = new Session(level.Session.MatchSettings);
            newSession.StartGame();
        }

        void DarkWorldMap()
        {
            Sounds.ui_click.Play(160);
            Engine.Instance.Scene = new MapScene(MainMenu.RollcallModes.DarkWorld);
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        void DarkWorldMapAndSave()
        {
            Sounds.ui_click.Play(160);
            MapScene mapScene = new MapScene(MainMenu.RollcallModes.DarkWorld);
            mapScene.ShouldSave = true;
            Engine.Instance.Scene = mapScene;
            level.Session.MatchSettings.LevelSystem.Dispose();
        }

        /// <summary>
        /// Only the EditorTestPause menu offers this; it hands control back through the session's
        /// RoundLogic cast to EditorTestRoundLogic.
        /// </summary>
        void BackToEditing()
        {
            (level.Session.RoundLogic as EditorTestRoundLogic).ReturnToEditing();
        }
    }
}
