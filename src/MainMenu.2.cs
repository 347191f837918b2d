/*
 * Drives the title scene's menu as a state machine over MenuState. Assigning State only queues the
 * next state; on the next Update the scene records the old state and invokes a public Create
 * method for the new state by reflection, along with a Destroy method for the old one. It also
 * tweens items in or out by the state that built them, moves the background and UI cameras, and
 * schedules removal of old items and the end of the transition. Static match settings and the
 * rollcall mode outlive the scene, so later menus reopen where the player left off. Saving, fading
 * to another scene and the archer unlock panel all hang off the transition's end.
 */
using System;
using System.Collections;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class MainMenu : Scene
    {
        /// <summary>
        /// Each value except None, Loading and Fade names a screen. A public method named Create or
        /// Destroy followed by the value's name is found by reflection when the menu enters or
        /// leaves that screen.
        /// </summary>
        public enum MenuState
        {
            None,
            Loading,
            PressStart,
            Main,
            Fade,
            Rollcall,
            VersusOptions,
            Variants,
            TeamSelect,
            Archives,
            Options,
            Credits,
        }

        public enum RollcallModes
        {
            Versus,
            Quest,
            Trials,
        }

        /// <summary>
        /// Scene layer indices. Background draws first, then the logo, then menu items on a layer
        /// with its own camera, then layer 0.
        /// </summary>
        public const int BACKGROUND_LAYER = -3;
        public const int LOGO_LAYER = -2;
        public const int MENU_ITEMS_LAYER = -1;
        /// <summary>
        /// Background camera spacing in pixels: TweenBGCameraToY multiplies its row index by this,
        /// so row 2 sits at Y = 600.
        /// </summary>
        private const int CAMERA_INTERVAL = 300;
        /// <summary>
        /// Scheduler delays counted from a state switch: old items are removed after 12 ticks and
        /// the transition finishes after 20. Both also serve as pixel spacings in InitOptions and
        /// CreateTeamSelect.
        /// </summary>
        public const int TWEEN_OUT_TIME = 12;
        public const int TRANSITION_TIME = 20;

        /// <summary>
        /// One settings object per mode, kept in statics so choices survive leaving and re-entering
        /// the menu scene. CurrentMatchSettings is reset to null whenever the main screen is built.
        /// </summary>
        public static MatchSettings VersusMatchSettings;
        public static MatchSettings TrialsMatchSettings;
        public static MatchSettings QuestMatchSettings;
        public static MatchSettings CurrentMatchSettings;
        /// <summary>
        /// Last chosen rollcall mode. It decides which players are cleared in rollcall and which
        /// main button is preselected on return.
        /// </summary>
        public static RollcallModes RollcallMode;
        /// <summary>
        /// When set, the main screen has no QUIT button and its blade buttons shift down to fill
        /// the gap.
        /// </summary>
        public static bool NoQuit;
        /// <summary>
        /// When non-null, a red error message with this text is drawn under the press-start and
        /// loading screens.
        /// </summary>
        public static string LoadError;

        public CameraLayer UILayer { get; private set; }
        /// <summary>
        /// Upper bound for the UI camera's target Y. Only the variants screen sets it, through
        /// BuildMenu, so the long variant list can scroll.
        /// </summary>
        public float MaxUICameraY;
        /// <summary>
        /// Run by FinishTransition when a transition into Fade completes, in place of the normal
        /// finish.
        /// </summary>
        public Action FadeAction;
        /// <summary>
        /// True from a state switch until FinishTransition runs. While set, Back input and joystick
        /// polling are ignored.
        /// </summary>
        public bool Transitioning;
        /// <summary>
        /// Reads return the current state, but writes only set switchTo. The change, with its
        /// Create and Destroy calls, happens at the next Update, so several writes in one frame
        /// leave only the last.
        /// </summary>
        public MenuState State
        {
            get
            {
                return this.state;
            }
            set
            {
                this.switchTo = value;
            }
        }
        public MenuState OldState { get; private set; }
        /// <summary>
        /// State that Back input switches to. Each Create method sets it. When it equals the
        /// current state, Back does nothing.
        /// </summary>
        public MenuState BackState;
        /// <summary>
        /// Gates Back input only. Other code can clear it to stop the menu leaving the screen.
        /// </summary>
        public bool CanAct = true;
        public Logo Logo { get; private set; }
        public ScreenTitle ScreenTitle;
        public MenuButtonGuide ButtonGuideA { get; private set; }
        public MenuButtonGuide ButtonGuideB { get; private set; }
        public MenuButtonGuide ButtonGuideC { get; private set; }
        public MenuButtonGuide ButtonGuideD { get; private set; }
        public MenuBackground Background { get; private set; }
        /// <summary>
        /// Item selected once a transition finishes. Create methods set it, and null means nothing
        /// is preselected.
        /// </summary>
        public MenuItem ToStartSelected { get; private set; }
        /// <summary>
        /// When set, the next transition end, or Begin, starts a Saver before selecting
        /// ToStartSelected. DestroyOptions and the credits cheats set it.
        /// </summary>
        public bool SaveOnTransition;

        private MenuState state;
        private Entity cameraTweener;
        /// <summary>
        /// Pending state written by the State setter. It differs from state only between a write
        /// and the next Update.
        /// </summary>
        private MenuState switchTo;
        private Scheduler scheduler;
        /// <summary>
        /// Coroutine stepped once per Update while in the Loading state. When it runs out, the menu
        /// moves to PressStart.
        /// </summary>
        private IEnumerator loading;
        /// <summary>
        /// Current UI camera tween, kept so a new call can stop it before starting another.
        /// </summary>
        private Tween uiCameraTween;
        /// <summary>
        /// Non-null while a save is running. Back input is blocked until the save callback clears
        /// it.
        /// </summary>
        private Saver saver;
        /// <summary>
        /// Input-sequence listener for the credits screen. DestroyCredits removes it from the
        /// scene.
        /// </summary>
        private CheatListener cheats;

        public float FadeAlpha { get; private set; }

        /// <summary>
        /// Sets up the four layers and the starting state without building any items; Begin does
        /// that.
        /// </summary>
        public MainMenu(MenuState state)
        {
            SetLayer(BACKGROUND_LAYER, new Layer());
            SetLayer(LOGO_LAYER, new Layer(0));
            SetLayer(MENU_ITEMS_LAYER, this.UILayer = new CameraLayer());
            SetLayer(0, new Layer(0));

            // Starting fully black lets Update fade the screen in, since FadeAlpha approaches 0
            // outside the Fade state.
            FadeAlpha = 1;
            // OldState None makes both camera tween methods snap instead of animate on the first
            // screen.
            this.OldState = MenuState.None;
            // Setting both fields to the same value means the first Update sees no pending switch,
            // so no transition runs for the initial state.
            this.state = this.switchTo = state;

            if (state == MenuState.Loading)
            {
                this.BackState = MenuState.Loading;
                this.loading = TFGame.MainMenuLoadWait();
                // A Loader is added only when the game hasn't finished loading or fresh save data
                // was just created.
                if (!TFGame.GameLoaded || SaveData.NewDataCreated)
                    Add(new Loader(true));
            }

            this.scheduler = new Scheduler();
            Add(this.cameraTweener = new Entity());
            Engine.Instance.Screen.ClearColor = Color.Black;
        }

        /// <summary>
        /// Builds the initial state's items through its Create method, then the title, logo and the
        /// four button-guide slots. It decides between starting the archer unlock panel and the
        /// menu music, and between saving and selecting the first item.
        /// </summary>
        public override void Begin()
        {
            base.Begin();

            Add(this.Background = new MenuBackground());
            // Create runs before the title and logo are added, so ToStartSelected and BackState
            // are already set when this method checks them below.
            CallStateFunc("Create", this.State);
            Add(ScreenTitle = new ScreenTitle(this.State));
            Add(Logo = new Logo());

            // Button guide!
            var entity = new Entity();
            entity.Add(ButtonGuideA = new MenuButtonGuide(0));
            entity.Add(ButtonGuideB = new MenuButtonGuide(1));
            entity.Add(ButtonGuideC = new MenuButtonGuide(2));
            entity.Add(ButtonGuideD = new MenuButtonGuide(3));
            Add(entity);

            // Logo will be visible by default,
            // so make sure it's out if required.
            if (this.State != MenuState.PressStart && this.State != MenuState.Main)
                Logo.StartOut();

            // If we have unlocked archers, start the cutscene!
            bool startedArcherIntro = false;
            // An archer intro is checked only when opening on Main or VersusOptions.
            // GetArcherToIntro returns -1 when no archer is waiting. The panel replaces the menu
            // music, and the first item is left unselected.
            if (SaveData.Instance != null && (State == MenuState.Main || State == MenuState.VersusOptions))
            {
                var unlockArcher = SaveData.Instance.Unlocks.GetArcherToIntro();
                if (unlockArcher != -1)
                {
                    SaveOnTransition = false;
                    startedArcherIntro = true;
                    Music.Stop();
                    Add(new ArcherUnlockPanel(unlockArcher));
                }
                else
                    PlayMenuMusic();
            }
            else if (State != MenuState.Loading)
                PlayMenuMusic();

            // A save pending from the previous scene runs now. Its callback selects the first item
            // and clears saver, which re-enables Back.
            if (SaveOnTransition)
            {
                SaveOnTransition = false;
                saver = new Saver(true, delegate()
                {
                    ToStartSelected.Selected = true;
                    saver = null;
                });
                saver.CanHandleError = true;
                Add(saver);
            }
            else if (ToStartSelected != null && !startedArcherIntro) // Select first option
            {
                ToStartSelected.Selected = true;
            }
        }

        /// <summary>
        /// Per-frame order: poll gamepads on some screens, update entities, run scheduled actions,
        /// step loading, move the fade, handle Back, and then carry out any pending state switch.
        /// Menu input is refreshed last.
        /// </summary>
        public override void Update()
        {
            if (this.State == MenuState.Rollcall
            || this.State == MenuState.PressStart
            || this.State == MenuState.Main)
            {
                // Every 60 frames on screens that accept new players, joysticks are rescanned, and
                // inputs are reassigned if the set of gamepads changed.
                if (!Transitioning && base.OnInterval(60))
                {
                    MInput.UpdateJoysticks();
                    if (MInput.GamepadsChanged)
                        TFGame.AssignInputs();
                }
            }

            base.Update();

            // Scheduled RemoveOldMenuItems and FinishTransition calls fire here, after entities
            // have updated.
            scheduler.Update();

            // The loading coroutine is only advanced while in Loading. When MoveNext returns
            // false, the menu moves to press-start.
            if (this.State == MenuState.Loading && !loading.MoveNext())
            {
                loading = null;
                State = MenuState.PressStart;
            }
            // At 0.055 per frame with TimeMult 1, a full fade from 1 to 0 takes about 19 frames.
            // The Fade state drives it back toward black.
            FadeAlpha = Calc.Approach(FadeAlpha, (this.State == MenuState.Fade ? 1 : 0), 0.055f * Engine.TimeMult);

            // Back is taken only if the screen has a different back target, no switch is already
            // queued, no transition or save is running, and acting is allowed.
            if (CanAct && MenuInput.Back && this.BackState != this.State && switchTo == this.state && !Transitioning && saver == null)
            {
                switchTo = this.BackState;
                Sounds.ui_clickBack.Play(160);
            }

            // Carries out a queued switch. Old items stay in the scene and tween out, new items
            // are created and tween in, and two scheduled calls finish the job 12 and 20 ticks
            // later.
            if (switchTo != this.state)
            {
                this.OldState = this.state;
                this.state = switchTo;
                Transitioning = true;

                ButtonGuideA.Clear();
                ButtonGuideB.Clear();
                ButtonGuideC.Clear();
                ButtonGuideD.Clear();

                // Each new screen starts with the UI camera scrolling back to the top.
                TweenUICameraToY(0, 10);
                // Destroy for the old state runs before Create for the new one, so settings a
                // Destroy method sets, such as SaveOnTransition, are in place when the new screen
                // is built.
                CallStateFunc("Destroy", this.OldState);
                CallStateFunc("Create", this.State);
                // Flushes pending adds so TweenInOutDeselect below can see the items just created.
                UpdateEntityLists();

                scheduler.ScheduleAction(RemoveOldMenuItems, TWEEN_OUT_TIME);
                scheduler.ScheduleAction(FinishTransition, TRANSITION_TIME);
                TweenInOutDeselect();

                // The logo stays only on PressStart and Main. Its letters show only on PressStart.
                ScreenTitle.ChangeState(this.State);
                if (this.State != MenuState.PressStart && this.State != MenuState.Main)
                    Logo.TweenOut();
                else
                    Logo.TweenIn(this.State == MenuState.PressStart);

                if (this.State != MenuState.PressStart)
                    Logo.TweenOutLetters();
                else
                    Logo.TweenInLetters();
            }

            MenuInput.Update();
        }

        /// <summary>
        /// Draws overlays on top of the scene: the load-error text, the version number on Options,
        /// and a full-screen black rectangle scaled by FadeAlpha on the 320 by 240 screen.
        /// </summary>
        public override void Render()
        {
            base.Render();

            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            
            if (LoadError != null)
            {
                if (this.State == MenuState.PressStart || this.State == MenuState.Loading)
                {
                    Draw.TextCentered(TFGame.Font, "ERROR LOADING SAVE FILE!", new Vector2(160, 205), Color.Red);
                    Draw.TextCentered(TFGame.Font, LoadError, new Vector2(160, 215), Color.Red);
                    Draw.TextCentered(TFGame.Font, "FILE WILL BE OVERWRITTEN IF YOU SAVE", new Vector2(160, 225), Color.Red);
                }
            }

            if (this.State == MenuState.Options)
            {
                // Drawn with Vector2.One justification at (318, 238), so the version text hangs
                // from the bottom-right corner.
                Draw.TextJustify(TFGame.Font, "V" + TFGame.Version.ToString(), new Vector2(318, 238), Color.White, Vector2.One);
            }

            if (FadeAlpha > 0)
                Draw.Rect(new Rectangle(0, 0, 320, 240), Color.Black * FadeAlpha);

            Draw.SpriteBatch.End();
        }

        /// <summary>
        /// Unlinks an item from menu navigation. Any neighbour pointing at it is pointed one step
        /// further in the same direction. For example, if A.RightItem is the item and the item's
        /// RightItem is C, A.RightItem becomes C.
        /// </summary>
        public void ExtractItem(MenuItem item)
        {
            foreach (var menuItem in Layers[MENU_ITEMS_LAYER].GetList<MenuItem>())
            {
                if (menuItem.RightItem == item)
                    menuItem.RightItem = item.RightItem;
                if (menuItem.LeftItem == item)
                    menuItem.LeftItem = item.LeftItem;
                if (menuItem.UpItem == item)
                    menuItem.UpItem = item.UpItem;
                if (menuItem.DownItem == item)
                    menuItem.DownItem = item.DownItem;
            }
        }

        /// <summary>
        /// Looks up a public parameterless MainMenu method named by prefix plus state name, such as
        /// CreateMain, and invokes it. When no such method exists, as for Fade or Loading, nothing
        /// happens.
        /// </summary>
        void CallStateFunc(string name, MenuState state)
        {
            var method = typeof(MainMenu).GetMethod(name + state.ToString());
            if (method != null)
                method.Invoke(this, new object[] { });
        }

        /// <summary>
        /// Runs 20 ticks after a switch. It either hands off to FadeAction, or ends the transition,
        /// shows any pending archer unlock on Main, and then saves or selects the first item.
        /// </summary>
        void FinishTransition()
        {
            // Returning here leaves Transitioning true, so Back stays blocked while FadeAction
            // moves elsewhere.
            if (this.State == MenuState.Fade)
            {
                FadeAction();
                return;
            }

            if (State == MenuState.Main)
            {
                // Returning to Main checks again for an archer to introduce, since one may have
                // been unlocked in between.
                var unlockArcher = SaveData.Instance.Unlocks.GetArcherToIntro();
                if (unlockArcher != -1)
                {
                    Music.Stop();
                    Add(new ArcherUnlockPanel(unlockArcher));
                }
            }
            Transitioning = false;

            // The save callback selects the first item only once the save finishes and clears
            // saver, so input isn't taken mid-save.
            if (SaveOnTransition)
            {
                SaveOnTransition = false;
                saver = new Saver(true, delegate()
                {
                    saver = null;

                    if (ToStartSelected != null)
                        ToStartSelected.Selected = true;
                });
                Add(saver);
                saver.CanHandleError = true;
            }
            else if (ToStartSelected != null)
            {
                ToStartSelected.Selected = true;
            }
        }

        /// <summary>
        /// Deselects every menu item, tweens in those built for the new state and tweens out those
        /// of the old state, then picks a swipe sound from the direction of travel.
        /// </summary>
        void TweenInOutDeselect()
        {
            foreach (var item in Layers[MENU_ITEMS_LAYER].GetList<MenuItem>())
            {
                item.Selected = false;
                if (item.CreatedState == this.State)
                    item.TweenIn();
                else if (item.CreatedState == this.OldState)
                    item.TweenOut();
            }

            // Leaving rollcall has its own sound. Moving back toward Main or from Variants to
            // VersusOptions swipes out. Other moves forward swipe in, except press-start to Main.
            if (this.OldState == MenuState.Rollcall)
                Sounds.ui_characterSelectSwipeOut.Play(160);
            else if (this.State == MenuState.Main && this.OldState != MenuState.PressStart)
                Sounds.ui_swipeOut.Play(160);
            else if (this.State == MenuState.VersusOptions && this.OldState == MenuState.Variants)
                Sounds.ui_swipeOut.Play(160);
            else if (this.State != MenuState.Main && this.State != MenuState.VersusOptions)
                Sounds.ui_swipeIn.Play(160);
        }

        /// <summary>
        /// Removes every menu item not built for the current state. It runs 12 ticks after a
        /// switch, once the old items have had time to tween out.
        /// </summary>
        void RemoveOldMenuItems()
        {
            foreach (var item in Layers[MENU_ITEMS_LAYER].GetList<MenuItem>())
            {
                if (item.CreatedState != this.state)
                    Remove(item);
            }
        }

        /// <summary>
        /// Leaves the menu scene for the versus map screen.
        /// </summary>
        public static void GotoVersusLevelSelect()
        {
            Engine.Instance.Scene = new MapScene(MainMenu.RollcallModes.Versus);
        }
        
        /// <summary>
        /// Moves the background camera to row y, where each row is 300 pixels. Before the scene
        /// begins, or on the first state, it snaps. Otherwise it eases over 20 ticks from the
        /// position it has at call time.
        /// </summary>
        void TweenBGCameraToY(int y)
        {
            y *= CAMERA_INTERVAL;
            if (!HasBegun || OldState == MenuState.None)
            {
                Camera.Y = y;
                return;
            }

            float start = Camera.Y;

            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, TRANSITION_TIME, true);
            tween.OnUpdate = delegate(Tween t)
            {
                Camera.Y = MathHelper.Lerp(start, y, t.Eased);
            };
            cameraTweener.Add(tween);
        }

        /// <summary>
        /// Eases the UI layer's camera to y, capped at MaxUICameraY. A running tween is stopped
        /// first so two tweens never fight over the camera.
        /// </summary>
        public void TweenUICameraToY(float y, int tweenTime = 10)
        {
            if (!HasBegun || OldState == MenuState.None)
            {
                UILayer.Camera.Y = y;
                return;
            }

            if (uiCameraTween != null && cameraTweener.Contains(uiCameraTween))
            {
                uiCameraTween.Stop();
                uiCameraTween.RemoveSelf();
            }

            float start = UILayer.Camera.Y;
            // With MaxUICameraY at its default 0, any positive y is clamped to 0, so only screens
            // that set a maximum can scroll.
            float target = Math.Min(y, MaxUICameraY);
            uiCameraTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, tweenTime, true);
            uiCameraTween.OnUpdate = delegate(Tween t)
            {
                // Rounded to whole pixels so the menu items don't shimmer between pixel positions.
                UILayer.Camera.Y = (float)Math.Round(MathHelper.Lerp(start, target, (float)t.Eased));
            };
            cameraTweener.Add(uiCameraTween);
        }

        /// <summary>
        /// Press-start shows only a prompt. With no selected item and BackState equal to itself,
        /// Back does nothing here.
        /// </summary>
        public void CreatePressStart()
        {
            Add(new PressStartText(new Vector2(160, 180)));
            ToStartSelected = null;
            BackState = MenuState.PressStart;
            TweenBGCameraToY(0);
        }

        public void DestroyPressStart()
        {
            // The prompt lives on layer 0, not the menu items layer, so RemoveOldMenuItems never
            // removes it. This Destroy method must.
            Layers[0].Remove<PressStartText>();
        }

        /// <summary>
        /// Builds the main screen, with two large buttons on top and a row of small buttons below.
        /// It wires their navigation by hand and picks the preselected button from where the player
        /// came from.
        /// </summary>
        public void CreateMain()
        {
            // In each button, the first vector is the resting position and the second the
            // off-screen point it tweens from, so Fight enters from the left and Quest from the
            // right.
            var fight = new FightButton(new Vector2(100, 140), new Vector2(-160, 120));
            var quest = new QuestButton(new Vector2(220, 140), new Vector2(480, 120));
            var archives = new ArchivesButton(new Vector2(270, 210), new Vector2(270, 300));
            var trials = new TrialsButton(new Vector2(200, 210), new Vector2(200, 300));

            BladeButton options, credits, quit = null;

            // Without QUIT, the two blade buttons sit 14 pixels lower, at 206 and 224 instead of
            // 192 and 210, to fill the gap.
            if (NoQuit)
            {
                Add<MenuItem>(fight, quest, trials, archives,
                    options = new BladeButton(206, "OPTIONS", MainOptions), credits = new BladeButton(224, "CREDITS", MainCredits)
                    );
            }
            else
            {
                Add<MenuItem>(fight, quest, trials, archives,
                    options = new BladeButton(192, "OPTIONS", MainOptions), credits = new BladeButton(210, "CREDITS", MainCredits), quit = new BladeButton(228, "QUIT", MainQuit)
                    );
            }

            // Navigation is one-way per link, so every move must be set on both ends. Left and
            // right from the blade column lead to Trials.
            fight.DownItem = options;
            fight.RightItem = quest;

            quest.DownItem = trials;
            quest.LeftItem = fight;

            options.UpItem = fight;
            options.DownItem = credits;
            options.RightItem = trials;

            credits.UpItem = options;
            credits.RightItem = trials;

            if (!NoQuit)
            {
                credits.DownItem = quit;
                quit.UpItem = credits;
                quit.RightItem = trials;
            }

            trials.RightItem = archives;
            trials.LeftItem = options;
            trials.UpItem = quest;

            archives.LeftItem = trials;
            archives.UpItem = quest;

            // When the purchase data reports the game not bought, a buy button is slotted between
            // the blade column and Trials. The links that pointed from that column to Trials are
            // redirected to it.
            if (!OuyaPurchaseData.HasBoughtGame)
            {
                var buyTheGame = new BuyButton(new Vector2(130, 210), new Vector2(130, 300));
                Add(buyTheGame);
                buyTheGame.UpItem = fight;
                buyTheGame.LeftItem = options;
                buyTheGame.RightItem = trials;
                trials.LeftItem = buyTheGame;
                if (quit != null)
                    quit.RightItem = buyTheGame;
                options.RightItem = credits.RightItem = buyTheGame;
            }

            // Coming back from Options, Archives or Credits reselects that button. Otherwise the
            // last rollcall mode picks Trials, Quest or Fight.
            if (OldState == MenuState.Options)
                ToStartSelected = options;
            else if (OldState == MenuState.Archives)
                ToStartSelected = archives;
            else if (OldState == MenuState.Credits)
                ToStartSelected = credits;
            else if (RollcallMode == RollcallModes.Trials)
                ToStartSelected = trials;
            else if (RollcallMode == RollcallModes.Quest)
                ToStartSelected = quest;
            else
                ToStartSelected = fight;

            BackState = MenuState.PressStart;
            TweenBGCameraToY(0);
            // Clearing this means any mode started from here must set it afresh.
            CurrentMatchSettings = null;
        }

        void MainOptions()
        {
            State = MenuState.Options;
        }

        void MainCredits()
        {
            State = MenuState.Credits;
        }

        void MainQuit()
        {
            Engine.Instance.Exit();
        }

        /// <summary>
        /// Builds one rollcall slot per player, four in all. Quest and Trials first clear all four
        /// player flags, so everyone must join again. Versus keeps the players from last time.
        /// </summary>
        public void CreateRollcall()
        {
            if (RollcallMode == RollcallModes.Trials || RollcallMode == RollcallModes.Quest)
            {
                for (int i = 0; i < 4; i++)
                {
                    TFGame.Players[i] = false;
                }
            }

            // Trials has no ready banner.
            if (RollcallMode != RollcallModes.Trials)
            {
                var banner = new ReadyBanner();
                Add(banner);
            }

            for (int i = 0; i < 4; i++)
            {
                var rollcall = new RollcallElement(i);
                Add(rollcall);
            }
            BackState = MenuState.Rollcall;
            ToStartSelected = null;
            TweenBGCameraToY(1);
        }

        public void DestroyRollcall()
        {
        }

        /// <summary>
        /// Builds the versus options column and chains it top to bottom: mode, coin tax, variants,
        /// begin. Returning from Variants reselects that button. Any other arrival selects Begin.
        /// </summary>
        public void CreateVersusOptions()
        {
            VersusMatchSettings.OnEnterSettingsScreen();

            var mode = new VersusModeButton(new Vector2(160, 90), new Vector2(-100, 90));
            var coinTax = new VersusCoinButton(new Vector2(160, 135), new Vector2(420, 135));
            var variants = new VersusVariantsButton(new Vector2(160, 170), new Vector2(-100, 170));
            var begin = new VersusBeginButton(new Vector2(160, 210), new Vector2(160, 480));

            Add<MenuItem>(begin, mode, coinTax, variants);

            mode.DownItem = coinTax;

            coinTax.UpItem = mode;
            coinTax.DownItem = variants;

            variants.UpItem = coinTax;
            variants.DownItem = begin;

            begin.UpItem = variants;

            if (OldState == MenuState.Variants)
                ToStartSelected = variants;
            else
                ToStartSelected = begin;

            BackState = MenuState.Rollcall;
            TweenBGCameraToY(2);
        }

        public void DestroyVersusOptions()
        {
        }

        /// <summary>
        /// BuildMenu returns the menu to add, and also outputs the item to select first and the UI
        /// camera's scroll limit, which TweenUICameraToY then clamps against.
        /// </summary>
        public void CreateVariants()
        {
            MenuItem cursorStart;
            Add(VersusMatchSettings.Variants.BuildMenu(this, out cursorStart, out this.MaxUICameraY));
            ToStartSelected = cursorStart;
            BackState = MenuState.VersusOptions;
            TweenBGCameraToY(3);
            ButtonGuideA.SetDetails(MenuButtonGuide.ButtonModes.Confirm, "SELECT");
            ButtonGuideB.SetDetails(MenuButtonGuide.ButtonModes.Back, "DONE");
        }

        public void DestroyVariants()
        {
        }

        /// <summary>
        /// Holds only navigation and camera settings. It adds no items.
        /// </summary>
        public void CreateSaveVariantPreset()
        {
            ToStartSelected = null;
            BackState = MenuState.Variants;
            TweenBGCameraToY(2);
        }

        public void DestroySaveVariantPreset()
        {
        }

        /// <summary>
        /// Builds two team banners and a selector for each joined player, stacked 20 pixels apart.
        /// Even players slide in from the left and odd ones from the right; player 1, for instance,
        /// rests at (160, 160) and starts at (360, 170).
        /// </summary>
        public void CreateTeamSelect()
        {
            var teamA = new TeamBanner(new Vector2(64, 80), new Vector2(-40, 50), "teamA");
            var teamB = new TeamBanner(new Vector2(256, 80), new Vector2(360, 50), "teamB");

            Add(teamA, teamB);

            var banner = new ReadyBanner();
            Add(banner);

            for (int i = 0; i < 4; i++)
            {
                if (TFGame.Players[i])
                {
                    var pos = new Vector2(160, 140 + TRANSITION_TIME * i);
                    var off = new Vector2(160, 150 + TRANSITION_TIME * i);
                    if (i % 2 == 0)
                        off.X = -40;
                    else
                        off.X = 360;

                    var teamSelector = new TeamSelector(pos, off, i);
                    Add(teamSelector);
                }
            }

            ToStartSelected = null;
            BackState = MenuState.VersusOptions;
            TweenBGCameraToY(3);
        }

        public void DestroyTeamSelect()
        {
        }

        /// <summary>
        /// Builds one button per setting. Each button gets up to four callbacks in the order
        /// update, left, right and action. The update callback refreshes the shown text each frame,
        /// and the action callback toggles the saved option and returns its new value.
        /// </summary>
        public void CreateOptions()
        {
            var fullscreen = new OptionsButton("FULLSCREEN");
            fullscreen.SetCallbacks(
                delegate // Update
                {
                    fullscreen.State = BoolToString(SaveData.Instance.Options.Fullscreen);
                },
                null,
                null,
                delegate // Action
                {
                    // Switching on goes to the largest scaled fullscreen mode. Switching off
                    // returns to a window at the value 3 passed to DisableFullscreen.
                    SaveData.Instance.Options.Fullscreen = !SaveData.Instance.Options.Fullscreen;
                    if (SaveData.Instance.Options.Fullscreen)
                    {
                        Engine.Instance.Screen.EnableFullscreen(Screen.FullscreenMode.LargestScale);
                        return true;
                    }
                    else
                    {
                        Engine.Instance.Screen.DisableFullscreen(3);
                        return false;
                    }
                }
                );

            var holdToPause = new OptionsButton("HOLD TO PAUSE");
            holdToPause.SetCallbacks(
                delegate // Update
                {
                    holdToPause.State = BoolToString(SaveData.Instance.Options.HoldToPause);
                },
                null,
                null,
                delegate // Action
                {
                    SaveData.Instance.Options.HoldToPause = !SaveData.Instance.Options.HoldToPause;
                    return SaveData.Instance.Options.HoldToPause;
                }
                );

            var music = new OptionsButton("MUSIC");
            music.SetCallbacks(
                delegate // Update
                {
                    // Volume runs in steps from 0 to 10. The arrows are disabled at the ends, and
                    // each step writes the engine's master volume back into the saved options.
                    music.State = Music.MasterVolumeInt.ToString();
                    music.CanLeft = Music.MasterVolumeInt > 0;
                    music.CanRight = Music.MasterVolumeInt < 10;
                },
                delegate // Left
                {
                    Music.MasterVolumeInt--;
                    SaveData.Instance.Options.MusicVolume = Music.MasterVolume;
                },
                delegate // Right
                {
                    Music.MasterVolumeInt++;
                    SaveData.Instance.Options.MusicVolume = Music.MasterVolume;
                },
                null
                );

            var sfx = new OptionsButton("SOUNDS");
            sfx.SetCallbacks(
                delegate // Update
                {
                    sfx.State = Audio.MasterVolumeInt.ToString();
                    sfx.CanLeft = Audio.MasterVolumeInt > 0;
                    sfx.CanRight = Audio.MasterVolumeInt < 10;
                },
                delegate // Left
                {
                    Audio.MasterVolumeInt--;
                    SaveData.Instance.Options.SFXVolume = Audio.MasterVolume;
                },
                delegate // Right
                {
                    Audio.MasterVolumeInt++;
                    SaveData.Instance.Options.SFXVolume = Audio.MasterVolume;
                },
                null
                );


            var instantReplay = new OptionsButton("INSTANT REPLAY");
            instantReplay.SetCallbacks(
                delegate
                {
                    instantReplay.State = BoolToString(SaveData.Instance.Options.InstantReplay);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.InstantReplay = !SaveData.Instance.Options.InstantReplay;
                    return SaveData.Instance.Options.InstantReplay;
                }
                );

            var canSkipReplays = new OptionsButton("REPLAYS SKIPPABLE");
            canSkipReplays.SetCallbacks(
                delegate
                {
                    canSkipReplays.State = BoolToString(SaveData.Instance.Options.CanSkipReplays);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.CanSkipReplays = !SaveData.Instance.Options.CanSkipReplays;
                    return SaveData.Instance.Options.CanSkipReplays;
                }
                );

            var showInputReplays = new OptionsButton("SHOW BUTTONS DURING REPLAYS");
            showInputReplays.SetCallbacks(
                delegate
                {
                    showInputReplays.State = BoolToString(SaveData.Instance.Options.ShowInputDuringReplays);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.ShowInputDuringReplays = !SaveData.Instance.Options.ShowInputDuringReplays;
                    return SaveData.Instance.Options.ShowInputDuringReplays;
                }
                );

            var removeSlowMotionWaveEffect = new OptionsButton("SCREEN WAVE EFFECTS");
            removeSlowMotionWaveEffect.SetCallbacks(
                delegate
                {
                    // The three screen effect buttons store a Remove flag but show its inverse, so
                    // ON means the effect is kept.
                    removeSlowMotionWaveEffect.State = BoolToString(!SaveData.Instance.Options.RemoveSlowMotionWaveEffect);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.RemoveSlowMotionWaveEffect = !SaveData.Instance.Options.RemoveSlowMotionWaveEffect;
                    return SaveData.Instance.Options.RemoveSlowMotionWaveEffect;
                }
                );

            var removeFlashEffects = new OptionsButton("SCREEN FLASH EFFECTS");
            removeFlashEffects.SetCallbacks(
                delegate
                {
                    removeFlashEffects.State = BoolToString(!SaveData.Instance.Options.RemoveScreenFlashEffects);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.RemoveScreenFlashEffects = !SaveData.Instance.Options.RemoveScreenFlashEffects;
                    return SaveData.Instance.Options.RemoveScreenFlashEffects;
                }
                );

            var removeScrollEffects = new OptionsButton("SCREEN SCROLL EFFECTS");
            removeScrollEffects.SetCallbacks(
                delegate
                {
                    removeScrollEffects.State = BoolToString(!SaveData.Instance.Options.RemoveScrollEffects);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.RemoveScrollEffects = !SaveData.Instance.Options.RemoveScrollEffects;
                    // Turning scroll effects off also switches off the matching versus variants so
                    // they can't stay selected.
                    if (SaveData.Instance.Options.RemoveScrollEffects)
                        VersusMatchSettings.Variants.DisableScrollEffects();
                    return SaveData.Instance.Options.RemoveScrollEffects;
                }
                );

            var headHuntersEndEarly = new OptionsButton("HEADHUNTERS CAN END EARLY");
            headHuntersEndEarly.SetCallbacks(
                delegate
                {
                    headHuntersEndEarly.State = BoolToString(SaveData.Instance.Options.HeadHuntersCanEndEarly);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.HeadHuntersCanEndEarly = !SaveData.Instance.Options.HeadHuntersCanEndEarly;
                    return SaveData.Instance.Options.HeadHuntersCanEndEarly;
                }
                );

            var finalKillSpotlight = new OptionsButton("FINAL KILL SPOTLIGHT");
            finalKillSpotlight.SetCallbacks(
                delegate
                {
                    finalKillSpotlight.State = BoolToString(SaveData.Instance.Options.FinalKillSpotlight);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.FinalKillSpotlight = !SaveData.Instance.Options.FinalKillSpotlight;
                    return SaveData.Instance.Options.FinalKillSpotlight;
                }
                );

            var showTips = new OptionsButton("SHOW VERSUS LESSONS");
            showTips.SetCallbacks(
                delegate
                {
                    showTips.State = BoolToString(SaveData.Instance.Options.ShowTips);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.ShowTips = !SaveData.Instance.Options.ShowTips;
                    // Turning lessons back on clears the stats that track which lessons were seen.
                    if (SaveData.Instance.Options.ShowTips)
                        SaveData.Instance.Stats.ClearTips();
                    return SaveData.Instance.Options.ShowTips;
                }
                );

            var devConsole = new OptionsButton("ENABLE DEV CONSOLE");
            devConsole.SetCallbacks(
                delegate
                {
                    devConsole.State = BoolToString(SaveData.Instance.Options.DevConsole);
                },
                null,
                null,
                delegate
                {
                    SaveData.Instance.Options.DevConsole = !SaveData.Instance.Options.DevConsole;
                    // The engine's console flag is updated right away, not only in saved data.
                    Engine.ConsoleEnabled = SaveData.Instance.Options.DevConsole;
                    return SaveData.Instance.Options.DevConsole;
                }
                );

            var clearData = new OptionsButton("CLEAR ALL GAME DATA");
            clearData.SetCallbacks(
                delegate
                {
                    // Shows no value text, since the button opens a confirmation instead of
                    // toggling.
                    clearData.State = "";
                },
                null,
                null,
                delegate
                {
                    // Deselects itself and hands control to the ClearAllData entity, which
                    // receives this button.
                    clearData.Selected = false;
                    Add(new ClearAllData(clearData));
                    return true;
                }
                );

            // The argument order here sets the on-screen order and the up/down chain, not the
            // order the buttons were built.
            InitOptions(
                fullscreen,
                music,
                sfx,
                holdToPause,
                showTips,
                instantReplay,
                canSkipReplays,
                showInputReplays,
                headHuntersEndEarly,
                finalKillSpotlight,
                removeSlowMotionWaveEffect,
                removeFlashEffects,
                removeScrollEffects,
                devConsole,
                clearData
                );

            ToStartSelected = fullscreen;
            BackState = MenuState.Main;
            TweenBGCameraToY(1);
        }

        /// <summary>
        /// Setting this here makes FinishTransition save the options once the menu has moved to the
        /// next screen.
        /// </summary>
        public void DestroyOptions()
        {
            SaveOnTransition = true;
        }

        /// <summary>
        /// Stacks the buttons 12 pixels apart from Y = 50 at X = 200, alternating the side they
        /// slide in from, and links each to its neighbours with no wraparound. Button 3, for
        /// instance, rests at (200, 86) and starts at (480, 86).
        /// </summary>
        void InitOptions(params OptionsButton[] buttons)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Position = buttons[i].TweenTo = new Vector2(200, 50 + i * TWEEN_OUT_TIME);
                buttons[i].TweenFrom = new Vector2(i % 2 == 0 ? -160 : 480, 50 + i * TWEEN_OUT_TIME);
                if (i > 0)
                    buttons[i].UpItem = buttons[i - 1];
                if (i < buttons.Length - 1)
                    buttons[i].DownItem = buttons[i + 1];
            }

            Add(buttons);
        }

        /// <summary>
        /// Text for boolean options.
        /// </summary>
        string BoolToString(bool value)
        {
            return (value ? "ON" : "OFF");
        }

        /// <summary>
        /// Lays out the credits as text and image displays that slide in from alternating sides,
        /// then attaches a cheat listener that only exists while this screen is up.
        /// </summary>
        public void CreateCredits()
        {
            Add(new CreditsDisplay(new Vector2(160, 12), new Vector2(-160, 12), "A GAME BY", 1, true));
            Add(new CreditsDisplay(new Vector2(160, 24), new Vector2(480, 24), "ROBIN ASHCROFT", 2, false));

            // Each letter entity takes x by reference and advances it, so the letters run on from
            // one another. The extra 6 pixels leave gaps between groups.
            float x = 25;
            Add(new NORVOTECLetter(ref x, 42, 0));
            Add(new NORVOTECLetter(ref x, 42, 1));
            Add(new NORVOTECLetter(ref x, 42, 2));
            Add(new NORVOTECLetter(ref x, 42, 3));
            x += 6;
            Add(new NORVOTECLetter(ref x, 42, 4));
            Add(new NORVOTECLetter(ref x, 42, 5));
            Add(new NORVOTECLetter(ref x, 42, 6));
            Add(new NORVOTECLetter(ref x, 42, 7));
            Add(new NORVOTECLetter(ref x, 42, 8));
            x += 6;
            Add(new NORVOTECLetter(ref x, 42, 9));
            Add(new NORVOTECLetter(ref x, 42, 10));
            Add(new NORVOTECLetter(ref x, 42, 11));
            Add(new NORVOTECLetter(ref x, 42, 12));
            Add(new NORVOTECLetter(ref x, 42, 13));

            Add(new CreditsDisplay(new Vector2(85, 62), new Vector2(-160, 92), "GRAPHICS BY", 1, true));
            Add(new CreditsDisplay(new Vector2(85, 82), new Vector2(-160, 112), TFGame.MenuAtlas["norvotec/miniboss"]));
            Add(new CreditsDisplay(new Vector2(225, 62), new Vector2(480, 92), "SOUNDS BY", 1, true));
            Add(new CreditsDisplay(new Vector2(225, 82), new Vector2(480, 112), TFGame.MenuAtlas["norvotec/powerupAudio"]));

            Add(new CreditsDisplay(new Vector2(160, 110), new Vector2(-160, 110), "MUSIC AND MORAL SUPPORT FROM", 1, true));
            Add(new CreditsDisplay(new Vector2(160, 121), new Vector2(480, 121), "PERRY VANCE", 2, false));
            Add(new CreditsDisplay(new Vector2(160, 135), new Vector2(-160, 135), "PS4 PORTING", 1, true));
            Add(new CreditsDisplay(new Vector2(160, 146), new Vector2(480, 146), "BRIGHTFORGE STUDIO", 2, false));

            float[] xpos = new float[] { 60, 160, 260 };
            Vector2[] soff = new Vector2[] {
                new Vector2(-160, 0),
                new Vector2(0, 160),
                new Vector2(160, 0),
            };

            string[] names = new string[]
            {
                "ADA WREN",
                "BRAM OSKE",
                "CORA LINDQVIST",
                "DEV MARLOW",
                "ELLA FINCH",
                "FARO DUNMORE",
                "GIL HAVERTY",
                "HANA IVERSEN",
                "IVO JARRETT",
                "JUNO KESTREL",
                "KAI LOWDEN",
                "LENA MORROW",
                "MILO NORTHCOTE",
                "NINA OAKLEY",
                "OSCAR PENROSE",
                "PIA QUILLON",
                "QUINN RADLEY",
                "RUTH SELLWOOD",
                "SAUL TREMAINE",
                "TESS UPTON",
                "CELLAR DOOR",
                "CIPHER PRIME",
                "INDIECADE",
                "MONOGAME"
            };

            Add(new CreditsDisplay(new Vector2(160, 164), new Vector2(-160, 164), "THANK YOU", 1, true));
            // Names fill a three-column grid, with X at 60, 160 or 260 and rows 8 pixels apart
            // from Y = 172. Name 4 lands at (160, 180) and slides up from 160 pixels below, while
            // name 5 lands at (260, 180) and slides in from the right.
            for (int i = 0; i < names.Length; i++)
            {
                var pos = Vector2.Zero;
                pos.X = xpos[i % xpos.Length];
                pos.Y = 172 + (i / xpos.Length) * 8;
                var off = pos + soff[i % soff.Length];
                Add(new CreditsDisplay(pos, off, names[i]));
            }

            // Each character stands for one menu input, and a cheat fires when its character
            // sequence is entered in order.
            cheats = new CheatListener();
            cheats.AddInput('l', () => MenuInput.Left);
            cheats.AddInput('r', () => MenuInput.Right);
            cheats.AddInput('u', () => MenuInput.Up);
            cheats.AddInput('d', () => MenuInput.Down);
            cheats.AddInput('L', () => MenuInput.Alt2);
            cheats.AddInput('R', () => MenuInput.Alt);
            cheats.AddInput('A', () => MenuInput.Confirm);
            cheats.AddCheat("lrLRuudlRA", delegate
            {
                // The cheat only marks the save as pending. The save runs when the player leaves
                // credits and FinishTransition fires.
                this.SaveOnTransition = true;
                SaveData.Instance.Unlocks.UnlockAll();
                SaveData.Instance.Quest.RevealAll();
                // The background transition and music restart follow the unlock, since
                // PlayMenuMusic picks its track from the Ascension unlock.
                this.Background.AscensionTransition();
                PlayMenuMusic();
                Add(new ScreenFlash(Color.White, 1f, -1));
                Sounds.sfx_trainingSuccess.Play(160);
            });

            // This cheat is only registered while its unlock is still locked, so it can't fire
            // twice.
            if (!SaveData.Instance.Unlocks.GunnStyle)
                cheats.AddCheat("lruudA", delegate
                {
                    SaveOnTransition = true;
                    SaveData.Instance.Unlocks.GunnStyle = true;
                    SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.GunnStyle);
                    Add(new ScreenFlash(Color.White, 1f, -1));
                    Sounds.sfx_trainingSuccess.Play(160);
                });

            Add(cheats);

            ToStartSelected = null;
            BackState = MenuState.Main;
            TweenBGCameraToY(1);
        }

        /// <summary>
        /// Removing the listener ends cheat input as soon as credits are left.
        /// </summary>
        public void DestroyCredits()
        {
            Remove(cheats);
            cheats = null;
        }

        public void CreateArchives()
        {
            var archives = new ArchivesController();
            var statsPage = new ArchivesStatsPage();
            var deathsPage = new ArchivesDeathsPage();
            var awardsPage = new ArchivesAwardsPage();
            var questHelp = new ArchivesQuestPage();
            var trialsHelp = new ArchivesTrialsPage();
            var tipsPage = new ArchivesTipsPage();
            var ascensionPage = new ArchivesAscensionPage();
            var globalStats = new ArchivesGlobalStatsPage();
            // SetPages gets the controller's page order. The Add call below only puts the pages in
            // the scene as menu items, in a different order.
            archives.SetPages(statsPage, deathsPage, awardsPage, questHelp, trialsHelp, globalStats, tipsPage, ascensionPage);
            Add<MenuItem>(archives, statsPage, deathsPage, awardsPage, globalStats, questHelp, trialsHelp, tipsPage, ascensionPage);
            Music.Play("TheArchives");

            ToStartSelected = null;
            BackState = MenuState.Main;
            TweenBGCameraToY(1);
        }

        /// <summary>
        /// Switches back from the archives track to the menu track.
        /// </summary>
        public void DestroyArchives()
        {
            PlayMenuMusic();
        }

        /// <summary>
        /// Picks the alternate title track once the Ascension unlock is owned. Otherwise it plays
        /// the standard title track.
        /// </summary>
        public static void PlayMenuMusic()
        {
            if (SaveData.Instance.Unlocks.Ascension)
                Music.Play("AltTitle");
            else
                Music.Play("Title");
        }
    }
}
