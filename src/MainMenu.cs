/*
 * Drives the title and menu screens as a single scene that moves between named menu states, each
 * with its own set of menu entities. Setting State only queues the next state; the next Update
 * applies it by calling the public method named "Destroy" plus the old state and "Create" plus the
 * new one, found by reflection, then tweens items, logo and cameras. Create methods add items,
 * link their navigation neighbours, choose ToStartSelected and BackState, and move the background
 * camera. A scheduler removes the old state's items after TWEEN_OUT_TIME frames and ends the
 * transition after TRANSITION_TIME frames, which may save data and then select ToStartSelected.
 * Music choice and some options persist through static fields and SaveData.Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class MainMenu : Scene
	{
		/// <summary>
		/// Each member's name is joined to "Create" or "Destroy" by CallStateFunc, so renaming a
		/// member silently unhooks its methods. A member with no matching public method simply gets
		/// no setup or teardown.
		/// </summary>
		public enum MenuState
		{
			None,
			Loading,
			PressStart,
			Main,
			Fade,
			Rollcall,
			CoOp,
			VersusOptions,
			Variants,
			TeamSelect,
			Archives,
			Workshop,
			Options,
			Credits,
			ControlOptions,
			KeyboardConfig,
		}
		/// <summary>
		/// Static, so the choice of mode outlives this scene. CreateMain and CreateCoOp read it to
		/// decide which button starts selected.
		/// </summary>
		public enum RollcallModes
		{
			Versus,
			Quest,
			DarkWorld,
			Trials
		}

		/// <summary>
		/// Called by FinishTransition in place of the usual wrap-up once a switch to Fade
		/// completes. It must be assigned before State is set to Fade.
		/// </summary>
		public Action FadeAction;

		/// <summary>
		/// Upper limit on the menu-items camera's Y in TweenUICameraToY. CreateVariants sets it
		/// through BuildMenu, so a scrolled menu stops at its last row.
		/// </summary>
		public float MaxUICameraY;

		/// <summary>
		/// True from the moment a state switch is applied until FinishTransition. While set, Back
		/// input and gamepad polling are skipped.
		/// </summary>
		public bool Transitioning;
		public bool CanAct = true;

		/// <summary>
		/// Layers are stacked in order -3 background, -2 logo, -1 menu items (the scrolling
		/// UILayer), then 0.
		/// </summary>
		public const int BACKGROUND_LAYER = -3;
		public const int LOGO_LAYER = BACKGROUND_LAYER + 1;
		public const int MENU_ITEMS_LAYER = LOGO_LAYER + 1;

		/// <summary>
		/// Background camera Y spacing per step. TweenBGCameraToY(2) targets Y 600.
		/// </summary>
		private const int CAMERA_INTERVAL = 300;
		public const int TWEEN_OUT_TIME = 12;
		/// <summary>
		/// Integer maths gives 12 * 5 / 3 = 20 frames. Old items are removed at frame 12 and the
		/// transition finishes at frame 20.
		/// </summary>
		public const int TRANSITION_TIME = TWEEN_OUT_TIME * 5 / 3;

        public static MatchSettings VersusMatchSettings;
	    public static MatchSettings TrialsMatchSettings;
        public static MatchSettings QuestMatchSettings;
	    public static MatchSettings DarkWorldMatchSettings;
        /// <summary>
        /// Reset to null each time the main menu is created.
        /// </summary>
        public static MatchSettings CurrentMatchSettings;

		public static RollcallModes RollcallMode;

		/// <summary>
		/// State that Back input switches to. Back is ignored while BackState equals the current
		/// state, so a Create method that sets it to its own state turns Back off.
		/// </summary>
		public MenuState BackState;

		public ScreenTitle ScreenTitle;
		/// <summary>
		/// When set, the next FinishTransition (or Begin) adds a Saver before selecting
		/// ToStartSelected.
		/// </summary>
		public bool SaveOnTransition;

		/// <summary>
		/// state is the live state. switchTo is the queued one, and a difference between them is
		/// what starts a transition in Update.
		/// </summary>
		private MenuState state;
		private Entity cameraTweener;
		private MenuState switchTo;
		private Scheduler scheduler;
		/// <summary>
		/// Loading step enumerator, advanced once per frame while in Loading. It is null in every
		/// other case.
		/// </summary>
		private IEnumerator loading;
		private Tween uiCameraTween;
		/// <summary>
		/// Non-null while a save is running. Back input is ignored until its callback clears it.
		/// </summary>
		private Saver saver;
		private CheatListener cheats;

		public CameraLayer UILayer { get; private set; }
		public MenuState OldState { get; private set; }
		public Logo Logo { get; private set; }
		public MenuButtonGuide ButtonGuideA { get; private set; }
		public MenuButtonGuide ButtonGuideB { get; private set; }
		public MenuButtonGuide ButtonGuideC { get; private set; }
		public MenuButtonGuide ButtonGuideD { get; private set; }
		public MenuBackground Background { get; private set; }
		/// <summary>
		/// Item the current state wants selected once its transition finishes. States that handle
		/// their own input set it to null.
		/// </summary>
		public MenuItem ToStartSelected { get; private set; }
		public float FadeAlpha { get; private set; }

		public static bool NoQuit;
		public static string LoadError;
		public static bool NoGamepads = false;
		public static bool NoGamepadUpdates;

		/// <summary>
		/// Starting with state and switchTo equal means no transition runs for the first state.
		/// Begin creates it directly instead.
		/// </summary>
		public MainMenu(MenuState state)
		{
			SetLayer(BACKGROUND_LAYER, new Layer());
			SetLayer(LOGO_LAYER, new Layer(0f));
			SetLayer(MENU_ITEMS_LAYER, UILayer = new CameraLayer());
			SetLayer(0, new Layer(0f));
			FadeAlpha = 1;
			OldState = MenuState.None;

			this.state = switchTo = state;
			// Loading keeps BackState equal to itself, so Back does nothing until loading has
			// finished.
			if (state == MenuState.Loading)
			{
				BackState = MenuState.Loading;
				loading = TFGame.MainMenuLoadWait();
				if (!TFGame.GameLoaded || SaveData.NewDataCreated)
					Add(new Loader(true));
			}

			scheduler = new Scheduler();

			Add(cameraTweener = new Entity());

			Engine.Instance.Screen.ClearColor = Color.Black;
		}

		/// <summary>
		/// OldState is still None here, so the TweenBGCameraToY and TweenUICameraToY calls made by
		/// the first Create method snap the cameras instead of tweening.
		/// </summary>
		public override void Begin()
		{
			base.Begin();

			Add(Background = new MenuBackground());

			CallStateFunc("Create", State);
			Add(ScreenTitle = new ScreenTitle(State));
			Add(Logo = new Logo());
			// The logo is only shown on the press-start and main screens. In every other starting
			// state it starts hidden.
			if (State != MenuState.PressStart && State != MenuState.Main)
				Logo.StartOut();

			Entity buttonGuides = new Entity();
			buttonGuides.Add(ButtonGuideA = new MenuButtonGuide(0));
			buttonGuides.Add(ButtonGuideB = new MenuButtonGuide(1));
			buttonGuides.Add(ButtonGuideC = new MenuButtonGuide(2));
			buttonGuides.Add(ButtonGuideD = new MenuButtonGuide(3));
			Add(buttonGuides);

			bool blockOtherMenuItemSelection = false;
			// GetArcherToIntro returns -1 when no archer is waiting to be introduced. Otherwise
			// the unlock panel takes over, music stops, and neither the save nor the default
			// selection happens.
			if (SaveData.Instance != null && (State == MenuState.Main || State == MenuState.VersusOptions))
			{
				int archer = SaveData.Instance.Unlocks.GetArcherToIntro();
				if (archer == -1)
					PlayMenuMusic();
				else
				{
					SaveOnTransition = false;
					blockOtherMenuItemSelection = true;
					Music.Stop();
					Add(new ArcherUnlockPanel(archer));
				}
			}
			else if (State == MenuState.Workshop)
				Music.Play("TheTale");
			else if (State != MenuState.Loading)
				PlayMenuMusic();

			if (SaveOnTransition)
			{
				SaveOnTransition = false;
				// Selection is held back until the save callback runs, so input cannot reach a
				// menu item mid-save.
				saver = new Saver(true, () =>
					{
						ToStartSelected.Selected = true;
						saver = null;
					});

				saver.CanHandleError = true;
				Add(saver);
			}
			else if (ToStartSelected != null && !blockOtherMenuItemSelection)
				ToStartSelected.Selected = true;
		}

		public override void Update()
		{
			// Controllers are re-scanned only on screens where joining or input matters, and only
			// when OnInterval(60) fires. Input is reassigned when the set of gamepads changed.
			if ((state == MenuState.Rollcall || state == MenuState.PressStart || state == MenuState.Main || state == MenuState.CoOp || state == MenuState.Workshop) &&
				!Transitioning && SaveData.Instance.Options.GamepadDiscovery && !NoGamepadUpdates && !NoGamepads && OnInterval(60))
			{
				MInput.UpdateJoysticks();
				if (MInput.GamepadsChanged)
					PlayerInput.AssignInputs();
			}

			base.Update();

			scheduler.Update();

			// When the loading enumerator ends, PressStart is queued, and the switch check below
			// applies it in this same frame.
			if (State == MenuState.Loading)
			{
				if (!loading.MoveNext())
				{
					loading = null;
					State = MenuState.PressStart;
				}
			}

			// Fades toward black only in Fade and toward clear otherwise, at 0.055 per frame. From
			// the starting value of 1, a full fade-in takes about 19 frames at TimeMult 1.
			FadeAlpha = Calc.Approach(FadeAlpha, State == MenuState.Fade ? 1 : 0, 0.055f * Engine.TimeMult);

			// switchTo == state prevents Back from overriding a switch that was already queued
			// this frame.
			if (CanAct && MenuInput.Back && BackState != State && switchTo == state && !Transitioning && saver == null)
			{
				switchTo = BackState;
				Sounds.ui_clickBack.Play();
			}

			// Order matters here. state is updated before Destroy runs, so Destroy methods see the
			// new State. UpdateEntityLists makes the items just added by Create visible to
			// TweenInOutDeselect's layer scan.
			if (switchTo != state)
			{
				OldState = state;
				state = switchTo;

				Transitioning = true;

				ButtonGuideA.Clear();
				ButtonGuideB.Clear();
				ButtonGuideC.Clear();
				ButtonGuideD.Clear();
				TweenUICameraToY(0);

				CallStateFunc("Destroy", OldState);
				CallStateFunc("Create", State);
				UpdateEntityLists();

				scheduler.ScheduleAction(RemoveOldMenuItems, TWEEN_OUT_TIME);
				scheduler.ScheduleAction(FinishTransition, TRANSITION_TIME);

				TweenInOutDeselect();
				ScreenTitle.ChangeState(State);

				// The logo stays on PressStart, Main and Credits. Its letters show only on
				// PressStart, and Credits gets a dark version that turns light again on the way
				// out.
				if (State != MenuState.PressStart && State != MenuState.Main && State != MenuState.Credits)
					Logo.TweenOut();
				else
					Logo.TweenIn(State == MenuState.PressStart);

				if (State != MenuState.PressStart)
					Logo.TweenOutLetters();
				else
					Logo.TweenInLetters();

				if (State == MenuState.Credits)
					Logo.TweenDark();
				else if (OldState == MenuState.Credits)
					Logo.TweenLight();
			}

			MenuInput.Update();
		}

		public override void Render()
		{
			base.Render();

			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

			// Text is centred at X 160, the middle of the 320x240 screen that the fade rectangle
			// below also covers.
			if (LoadError != null && (State == MenuState.PressStart || State == MenuState.Loading))
			{
				Draw.TextCentered(TFGame.Font, "ERROR LOADING SAVE FILE!", new Vector2(160, 205), Color.Red);
				Draw.TextCentered(TFGame.Font, LoadError, new Vector2(160, 215), Color.Red);
				Draw.TextCentered(TFGame.Font, "FILE WILL BE OVERWRITTEN IF YOU SAVE", new Vector2(160, 225), Color.Red);
			}

			if (State == MenuState.Options)
				Draw.TextJustify(TFGame.Font, "V" + TFGame.Version, new Vector2(318, 238), Color.White, Vector2.One);

			if (FadeAlpha > 0)
				Draw.Rect(new Rectangle(0, 0, 320, 240), Color.Black * FadeAlpha);

			Draw.SpriteBatch.End();
		}

		/// <summary>
		/// The setter only queues the value. The getter keeps returning the old state until the
		/// next Update applies the switch.
		/// </summary>
		public MenuState State
		{
			get
			{
				return state;
			}
			set
			{
				switchTo = value;
			}
		}

		/// <summary>
		/// Splices item out of the navigation graph. Any neighbour that pointed at it now points
		/// past it in the same direction: if A.DownItem is B and B.DownItem is C, A.DownItem
		/// becomes C. The item itself stays in the scene with its links unchanged.
		/// </summary>
		public void ExtractItem(MenuItem item)
		{
			foreach (MenuItem other in Layers[MENU_ITEMS_LAYER].GetList<MenuItem>())
			{
				if (other.RightItem == item)
					other.RightItem = item.RightItem;
				if (other.LeftItem == item)
					other.LeftItem = item.LeftItem;
				if (other.UpItem == item)
					other.UpItem = item.UpItem;
				if (other.DownItem == item)
					other.DownItem = item.DownItem;
			}
		}

		#region State Functions

		/// <summary>
		/// Looks up a public instance method such as "CreateMain" by its exact name. If none
		/// exists, for example "DestroyControlOptions", the call does nothing.
		/// </summary>
		private void CallStateFunc(string name, MenuState state)
		{
			MethodInfo m = typeof(MainMenu).GetMethod(name + state);
			if (m != null)
				m.Invoke(this, new object[0]);
		}

		private void FinishTransition()
		{
			// For Fade, control passes to FadeAction and Transitioning is left set, so no further
			// menu input is handled.
			if (State == MenuState.Fade)
			{
				FadeAction();
				return;
			}

			// Covers an archer unlock on returning to Main, which Begin only checks when the scene
			// starts.
			if (State == MenuState.Main)
			{
				int archer = SaveData.Instance.Unlocks.GetArcherToIntro();
				if (archer != -1)
				{
					Music.Stop();
					Add(new ArcherUnlockPanel(archer));
				}
			}

			Transitioning = false;

			if (SaveOnTransition)
			{
				SaveOnTransition = false;
				saver = new Saver(true, () =>
					{
						saver = null;
						if (ToStartSelected != null)
						{
							ToStartSelected.Selected = true;
						}
					});

				Add(saver);
				saver.CanHandleError = true;
			}
			else if (ToStartSelected != null)
				ToStartSelected.Selected = true;
		}

		#endregion

		#region Transition Helpers

		/// <summary>
		/// Items are matched by the state that created them. The new state's items tween in, the
		/// old state's tween out, and any others are only deselected.
		/// </summary>
		private void TweenInOutDeselect()
		{
			foreach (MenuItem item in Layers[MENU_ITEMS_LAYER].GetList<MenuItem>())
			{
				item.Selected = false;
				if (item.CreatedState == State)
					item.TweenIn();
				else if (item.CreatedState == OldState)
					item.TweenOut();
			}

			// The first matching case wins. Leaving Rollcall always uses its own swipe, and
			// returning to Main from PressStart plays no sound.
			if (OldState == MenuState.Rollcall)
				Sounds.ui_characterSelectSwipeOut.Play();
			else if (State == MenuState.Main && OldState != MenuState.PressStart)
				Sounds.ui_swipeOut.Play();
			else if (State == MenuState.VersusOptions && OldState == MenuState.Variants)
				Sounds.ui_swipeOut.Play();
			else if (State != MenuState.Main && State != MenuState.VersusOptions)
				Sounds.ui_swipeIn.Play();
		}

		/// <summary>
		/// Runs TWEEN_OUT_TIME frames after a switch, once old items have tweened out. It removes
		/// every menu item not created by the state current at that moment.
		/// </summary>
		private void RemoveOldMenuItems()
		{
			foreach (MenuItem item in Layers[MENU_ITEMS_LAYER].GetList<MenuItem>())
				if (item.CreatedState != state)
					Remove(item);
		}

		#endregion

		#region Custom Transitions

		public static void GotoVersusLevelSelect()
		{
			Engine.Instance.Scene = new MapScene(RollcallModes.Versus);
		}
		#endregion

		#region Camera Tweeners

		/// <summary>
		/// Takes a step index, not pixels. Step 1 becomes Y 300. The first state snaps the camera,
		/// and later states ease it over TRANSITION_TIME frames with CubeOut. Each call adds a new
		/// tween to cameraTweener.
		/// </summary>
		private void TweenBGCameraToY(int y)
		{
			y *= CAMERA_INTERVAL;

			if (!HasBegun || OldState == MenuState.None)
				Camera.Y = y;
			else
			{
				float start = Camera.Y;
				Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, TRANSITION_TIME);
				
				tween.OnUpdate = delegate(Tween t)
				{
					Camera.Y = MathHelper.Lerp(start, y, t.Eased);
				};

				cameraTweener.Add(tween);
			}
		}

		/// <summary>
		/// The target is clamped to MaxUICameraY, and each frame's value is rounded to whole
		/// pixels.
		/// </summary>
		public void TweenUICameraToY(float y, int tweenTime = 10)
		{
			if (!HasBegun || OldState == MenuState.None)
				UILayer.Camera.Y = y;
			else
			{
				// A running UI tween is stopped and removed first, so only one tween writes
				// UILayer.Camera.Y at a time.
				if (uiCameraTween && cameraTweener.Contains(uiCameraTween))
				{
					uiCameraTween.Stop();
					uiCameraTween.RemoveSelf();
				}

				float start = UILayer.Camera.Y;
				float target = Math.Min(y, MaxUICameraY);
				uiCameraTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, tweenTime);
				
				uiCameraTween.OnUpdate = delegate(Tween t)
				{
					UILayer.Camera.Y = (float)Math.Round(MathHelper.Lerp(start, target, t.Eased));
				};

				cameraTweener.Add(uiCameraTween);
			}
		}

		#endregion

		#region States

		public void CreatePressStart()
		{
			Add(new PressStartText(new Vector2(160, 180)));
			ToStartSelected = null;
			BackState = MenuState.PressStart;
			TweenBGCameraToY(0);

            // Assigns each of the four player indices its own controller light-bar colour through
            // the FNA extension.
            FNAExtensions.SetLightBarEXT(PlayerIndex.One, new Microsoft.Xna.Framework.Color(0, 0, 1));
            FNAExtensions.SetLightBarEXT(PlayerIndex.Two, new Microsoft.Xna.Framework.Color(1, 0, 0));
            FNAExtensions.SetLightBarEXT(PlayerIndex.Three, new Microsoft.Xna.Framework.Color(0, 1, 0));
            FNAExtensions.SetLightBarEXT(PlayerIndex.Four, new Microsoft.Xna.Framework.Color(2, 0, 1));
		}

		public void DestroyPressStart()
		{
			// Removed at once, because RemoveOldMenuItems only sweeps MenuItems on the menu-items
			// layer.
			Layers[0].Remove<PressStartText>();
		}

		// -- MAIN MENU

		public void CreateMain()
		{
			List<MenuItem> buttons = new List<MenuItem>();

			// The first vector is where the button rests. The second lies off the 320x240 screen.
			FightButton fightButton = new FightButton(new Vector2(100, 140), new Vector2(-160, 120));
			buttons.Add(fightButton);
			CoOpButton coOpButton = new CoOpButton(new Vector2(220, 140), new Vector2(480, 120));
			buttons.Add(coOpButton);

			WorkshopButton worshopButton = null;
			worshopButton = new WorkshopButton(new Vector2(270, 210), new Vector2(270, 300));
			buttons.Add(worshopButton);

			ArchivesButton archivesButton = new ArchivesButton(new Vector2(200, 210), new Vector2(200, 300));
			buttons.Add(archivesButton);
			TrialsButton trialsButton = new TrialsButton(new Vector2(130, 210), new Vector2(130, 300));
			buttons.Add(trialsButton);

			BladeButton optionsButton;
			BladeButton creditsButton;

			// Without a quit button, Options and Credits move down 14 pixels, from 192 and 210 to
			// 206 and 224, to fill its slot.
			if (NoQuit)
			{
				optionsButton = new BladeButton(206, "OPTIONS", MainOptions);
				buttons.Add(optionsButton);
				creditsButton = new BladeButton(224, "CREDITS", MainCredits);
				buttons.Add(creditsButton);
			}
			else
			{
				optionsButton = new BladeButton(192, "OPTIONS", MainOptions);
				buttons.Add(optionsButton);
				creditsButton = new BladeButton(210, "CREDITS", MainCredits);
				buttons.Add(creditsButton);
			}
			
			BladeButton quitButton = null;
			if (!NoQuit)
			{
				quitButton = new BladeButton(228, "QUIT", MainQuit);
				buttons.Add(quitButton);
			}

			Add(buttons);

			fightButton.DownItem = optionsButton;
			fightButton.RightItem = coOpButton;
			coOpButton.DownItem = trialsButton;
			coOpButton.LeftItem = fightButton;
			optionsButton.UpItem = fightButton;
			optionsButton.DownItem = creditsButton;
			optionsButton.RightItem = trialsButton;
			creditsButton.UpItem = optionsButton;
			creditsButton.RightItem = trialsButton;
			if (!NoQuit)
			{
				creditsButton.DownItem = quitButton;
				quitButton.UpItem = creditsButton;
				quitButton.RightItem = trialsButton;
			}
			trialsButton.RightItem = archivesButton;
			trialsButton.LeftItem = optionsButton;
			trialsButton.UpItem = coOpButton;
			archivesButton.LeftItem = trialsButton;
			archivesButton.UpItem = coOpButton;
			// worshopButton is always assigned above, so this block always runs. It overrides the
			// earlier links so CoOp goes down to Archives and Trials goes up to Fight.
			if (worshopButton != null)
			{
				archivesButton.RightItem = worshopButton;
				coOpButton.DownItem = archivesButton;
				trialsButton.UpItem = fightButton;
				worshopButton.RightItem = null;
				worshopButton.LeftItem = archivesButton;
				worshopButton.UpItem = coOpButton;
			}

            // The button that was just left is reselected first. Otherwise the last rollcall mode
            // decides: Quest or DarkWorld give CoOp, Trials gives Trials, and anything else gives
            // Fight.
            if (OldState == MenuState.Options)
                ToStartSelected = optionsButton;
            else if (OldState == MenuState.Archives)
                ToStartSelected = archivesButton;
            else if (OldState == MenuState.Workshop)
                ToStartSelected = worshopButton;
            else if (OldState == MenuState.Credits)
                ToStartSelected = creditsButton;
            else if (OldState == MenuState.CoOp || RollcallMode == RollcallModes.Quest || RollcallMode == RollcallModes.DarkWorld)
                ToStartSelected = coOpButton;
            else if (RollcallMode == RollcallModes.Trials)
                ToStartSelected = trialsButton;
            else
                ToStartSelected = fightButton;

			BackState = MenuState.PressStart;
			TweenBGCameraToY(0);
            CurrentMatchSettings = null;
		}

		public void DestroyMain()
		{
		}

		private void MainOptions()
		{
			State = MenuState.Options;
		}

		private void MainCredits()
		{
			State = MenuState.Credits;
		}

		private void MainQuit()
		{
			Engine.Instance.Exit();
		}

		public void CreateRollcall()
		{
			// Trials and Quest start with no joined players. Versus and DarkWorld keep earlier
			// joins.
			if (RollcallMode == RollcallModes.Trials || RollcallMode == RollcallModes.Quest)
			{
				for (int i = 0; i < 4; i++) TFGame.Players[i] = false;
			}

			if (RollcallMode != RollcallModes.Trials)
			{
				ReadyBanner banner = new ReadyBanner();
				Add(banner);
			}

			for (int i = 0; i < 4; i++)
			{
				RollcallElement element = new RollcallElement(i);
				Add(element);
			}

			BackState = MenuState.Rollcall;
			ToStartSelected = null;
			// Versus and Trials put the background at step 1, co-op modes at step 2.
			if (RollcallMode == RollcallModes.Versus || RollcallMode == RollcallModes.Trials)
				TweenBGCameraToY(1);
			else
				TweenBGCameraToY(2);

			for (int i = 0; i < 4; i++)
				TFGame.CoOpCrowns[i] = false;
		}

		public void DestroyRollcall()
		{
		}

		public void CreateCoOp()
		{
			List<MenuItem> buttons = new List<MenuItem>();

			QuestButton questButton = new QuestButton(new Vector2(100, 90), new Vector2(-160, 120));
			buttons.Add(questButton);
			DarkWorldButton darkWorldButton = new DarkWorldButton(new Vector2(220, 90), new Vector2(480, 120));
			buttons.Add(darkWorldButton);

			Add(buttons);

			questButton.RightItem = darkWorldButton;
			darkWorldButton.LeftItem = questButton;

            if (RollcallMode == RollcallModes.DarkWorld)
                ToStartSelected = darkWorldButton;
            else
                ToStartSelected = questButton;
			BackState = MenuState.Main;
			TweenBGCameraToY(1);

			CoOpDataDisplay data = new CoOpDataDisplay(questButton, darkWorldButton);
			Add(data);
		}

		public void DestroyCoOp()
		{
		}

		public void CreateVersusOptions()
		{
            // Uses the static VersusMatchSettings, which must already be set when this state is
            // created.
            VersusMatchSettings.CleanSettingsVersus();

			VersusModeButton versusModeButton = new VersusModeButton(new Vector2(160, 90), new Vector2(-100, 90));
			VersusCoinButton coinButton = new VersusCoinButton(new Vector2(160, 135), new Vector2(420, 135));
			VersusVariantsButton variantsButton = new VersusVariantsButton(new Vector2(160, 170), new Vector2(-100, 170));
			VersusBeginButton beginButton = new VersusBeginButton(new Vector2(160, 210), new Vector2(160, 480));

			Add<MenuItem>(beginButton, versusModeButton, coinButton, variantsButton);

			versusModeButton.DownItem = coinButton;
			coinButton.UpItem = versusModeButton;
			coinButton.DownItem = variantsButton;
			variantsButton.UpItem = coinButton;
			variantsButton.DownItem = beginButton;
			beginButton.UpItem = variantsButton;

			// Coming back from Variants keeps the cursor on the Variants button. Otherwise Begin
			// is selected.
			if (OldState == MenuState.Variants)
				ToStartSelected = variantsButton;
			else
				ToStartSelected = beginButton;
			BackState = MenuState.Rollcall;
			TweenBGCameraToY(2);
		}

		public void DestroyVersusOptions()
		{
		}

		public void CreateVariants()
		{
			MenuItem selectable;
			// BuildMenu returns the menu's items, the item to select first and the UI camera's
			// scroll limit through its out parameters.
			Add(VersusMatchSettings.Variants.BuildMenu(this, out selectable, out MaxUICameraY));
			ToStartSelected = selectable;
			BackState = MenuState.VersusOptions;
			TweenBGCameraToY(3);

			ButtonGuideA.SetDetails(MenuButtonGuide.ButtonModes.Confirm, "SELECT");
			ButtonGuideB.SetDetails(MenuButtonGuide.ButtonModes.Back, "DONE");
		}

		public void DestroyVariants()
		{
		}

		public void CreateSaveVariantPreset()
		{
			ToStartSelected = null;
			BackState = MenuState.Variants;
			TweenBGCameraToY(2);
		}

		public void DestroySaveVariantPreset()
		{
		}

		public void CreateTeamSelect()
		{
			TeamBanner leftBanner = new TeamBanner(new Vector2(64, 80), new Vector2(-40, 50), "teamA2x");
			TeamBanner rightBanner = new TeamBanner(new Vector2(256, 80), new Vector2(360, 50), "teamB2x");

			Add(leftBanner, rightBanner);

			ReadyBanner rb = new ReadyBanner();
			Add(rb);

			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					// TRANSITION_TIME (20) is used as row spacing here. Players 0 to 3 rest at Y
					// 145, 165, 185 and 205, and even players slide in from X -40, odd ones from
					// 360.
					Vector2 position = new Vector2(160, 145 + TRANSITION_TIME * i);
					Vector2 from = new Vector2(160, 135 + TRANSITION_TIME * i);
					if (i % 2 == 0)
						from.X = -40;
					else
						from.X = 360;

					TeamSelector teamSelector = new TeamSelector(position, from, i);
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

		public void CreateOptions()
		{
			List<OptionsButton> buttons = new List<OptionsButton>();

			OptionsButton fullscreen = new OptionsButton("FULLSCREEN");
			// A button with a confirm callback gets four delegates: refresh its label, left,
			// right, and confirm, which returns a bool. Null skips left and right.
			fullscreen.SetCallbacks(
				delegate()
				{
					fullscreen.State = BoolToString(SaveData.Instance.Options.Fullscreen);
				},
				null,
				null,
				delegate()
				{
					SaveData.Instance.Options.Fullscreen = !SaveData.Instance.Options.Fullscreen;
					if (SaveData.Instance.Options.Fullscreen)
					{
						Engine.Instance.Screen.EnableFullscreen(Screen.FullscreenMode.LargestScale);
						return true;
					}
					Engine.Instance.Screen.DisableFullscreen(3f);
					return false;
				});
			buttons.Add(fullscreen);

			OptionsButton music = new OptionsButton("MUSIC");
			music.SetCallbacks(
				delegate
				{
					music.State = Music.MasterVolumeInt.ToString();
					// Volume is kept in steps from 0 to 10. CanLeft and CanRight stop the value at
					// those ends.
					music.CanLeft = Music.MasterVolumeInt > 0;
					music.CanRight = Music.MasterVolumeInt < 10;
				},
				delegate
				{
					Music.MasterVolumeInt--;
					SaveData.Instance.Options.MusicVolume = Music.MasterVolume;
				},
				delegate
				{
					Music.MasterVolumeInt++;
					SaveData.Instance.Options.MusicVolume = Music.MasterVolume;
				});
			buttons.Add(music);

			OptionsButton sfx = new OptionsButton("SOUNDS");
			sfx.SetCallbacks(
				delegate
				{
					sfx.State = Audio.MasterVolumeInt.ToString();
					sfx.CanLeft = Audio.MasterVolumeInt > 0;
					sfx.CanRight = Audio.MasterVolumeInt < 10;
				},
				delegate
				{
					Audio.MasterVolumeInt--;
					SaveData.Instance.Options.SFXVolume = Audio.MasterVolume;
				},
				delegate
				{
					Audio.MasterVolumeInt++;
					SaveData.Instance.Options.SFXVolume = Audio.MasterVolume;
				});
			buttons.Add(sfx);

			OptionsButton controlOptions = new OptionsButton("CONTROL OPTIONS");
			controlOptions.SetCallbacks(
				delegate
				{
					State = MenuState.ControlOptions;
				});
			buttons.Add(controlOptions);

			OptionsButton showTips = new OptionsButton("SHOW VERSUS LESSONS");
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
					if (SaveData.Instance.Options.ShowTips)
						SaveData.Instance.Stats.ClearTips();
					return SaveData.Instance.Options.ShowTips;
				});
			buttons.Add(showTips);

			OptionsButton replayMode = new OptionsButton("INSTANT REPLAY RECORDING");
			replayMode.SetCallbacks(
				delegate
				{
					switch (SaveData.Instance.Options.ReplayMode)
					{
						case Options.ReplayModes.UseGPU:
							replayMode.State = "USE GPU";
							break;
						case Options.ReplayModes.UseCPU:
							replayMode.State = "USE CPU";
							break;
						case Options.ReplayModes.Off:
							replayMode.State = "OFF";
							break;
					}
				},
				null,
				null,
				delegate
				{
					// The frame cache is cleared before the mode changes. The cycle is GPU to CPU
					// to Off and back to GPU, and any other stored value becomes CPU.
					ReplayRecorder.ClearFrameCache();

					switch (SaveData.Instance.Options.ReplayMode)
					{
						case Options.ReplayModes.UseGPU:
							SaveData.Instance.Options.ReplayMode = Options.ReplayModes.UseCPU;
							return true;
						case Options.ReplayModes.UseCPU:
							SaveData.Instance.Options.ReplayMode = Options.ReplayModes.Off;
							return false;
						case Options.ReplayModes.Off:
							SaveData.Instance.Options.ReplayMode = Options.ReplayModes.UseGPU;
							return true;
					}

					SaveData.Instance.Options.ReplayMode = Options.ReplayModes.UseCPU;
					return true;
				});
			buttons.Add(replayMode);

			OptionsButton canSkipReplays = new OptionsButton("REPLAYS SKIPPABLE");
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
				});
			buttons.Add(canSkipReplays);

			OptionsButton showInputReplays = new OptionsButton("SHOW BUTTONS DURING REPLAYS");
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
				});
			buttons.Add(showInputReplays);

			OptionsButton removeSlowMotionWaveEffect = new OptionsButton("SCREEN WAVE EFFECTS");
			removeSlowMotionWaveEffect.SetCallbacks(
				delegate
				{
					// The label shows the inverse of the stored flag, so "ON" means the effect is
					// not removed. The next two buttons work the same way.
					removeSlowMotionWaveEffect.State = BoolToString(!SaveData.Instance.Options.RemoveSlowMotionWaveEffect);
				},
				null,
				null,
				delegate
				{
					SaveData.Instance.Options.RemoveSlowMotionWaveEffect = !SaveData.Instance.Options.RemoveSlowMotionWaveEffect;
					return SaveData.Instance.Options.RemoveSlowMotionWaveEffect;
				});
			buttons.Add(removeSlowMotionWaveEffect);

			OptionsButton removeFlashEffects = new OptionsButton("SCREEN FLASH EFFECTS");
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
				});
			buttons.Add(removeFlashEffects);

			OptionsButton removeScrollEffects = new OptionsButton("SCREEN SCROLL EFFECTS");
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
					if (SaveData.Instance.Options.RemoveScrollEffects)
						VersusMatchSettings.Variants.DisableScrollEffects();

					return SaveData.Instance.Options.RemoveScrollEffects;
				});
			buttons.Add(removeScrollEffects);

			OptionsButton vsync = new OptionsButton("VERTICAL SYNC");
			vsync.SetCallbacks(
				delegate
				{
					vsync.State = BoolToString(SaveData.Instance.Options.VerticalSync);
				},
				null,
				null,
				delegate
				{
					// Making BackState equal to Options disables Back input while the alert is up.
					BackState = MenuState.Options;
					Add(new VsyncAlert(vsync));
					SaveData.Instance.Options.VerticalSync = !SaveData.Instance.Options.VerticalSync;
					return SaveData.Instance.Options.VerticalSync;
				});
			buttons.Add(vsync);
			
			OptionsButton devConsole = new OptionsButton("ENABLE DEV CONSOLE");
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
					// Applied to the engine at once as well as stored in the save data.
					Engine.ConsoleEnabled = SaveData.Instance.Options.DevConsole;
					return SaveData.Instance.Options.DevConsole;
				});
			buttons.Add(devConsole);

			OptionsButton clearData = new OptionsButton("CLEAR ALL GAME DATA");
			clearData.SetCallbacks(
				delegate
				{
					// Deselected before the ClearAllData entity is added, so the button does not
					// keep taking input behind it.
					clearData.Selected = false;
					Add(new ClearAllData(clearData));
				});
			buttons.Add(clearData);

			InitOptions(buttons);
			
			ToStartSelected = fullscreen;
			BackState = MenuState.Main;
			TweenBGCameraToY(1);
		}

		public void DestroyOptions()
		{
			// State is already the new state when Destroy runs. Going into ControlOptions skips
			// the save, and any other exit saves during FinishTransition. ControlOptions has no
			// Destroy method, so its changes are saved when Options is finally left.
			if (State != MenuState.ControlOptions)
				SaveOnTransition = true;
		}

		/// <summary>
		/// Stacks buttons 12 pixels apart from Y 45, alternates their slide-in side between X -160
		/// and 480, and links each to its neighbours above and below. The first has no UpItem and
		/// the last has no DownItem.
		/// </summary>
		private void InitOptions(List<OptionsButton> buttons)
		{
			for (int i = 0; i < buttons.Count; i++)
			{
				var b = buttons[i];
				b.TweenTo = new Vector2(200, 45 + i * TWEEN_OUT_TIME);
				b.Position = b.TweenFrom = new Vector2(i % 2 == 0 ? -160 : 480, 45 + i * TWEEN_OUT_TIME);
				
				if (i > 0)
					b.UpItem = buttons[i - 1];
				if (i < buttons.Count - 1)
					b.DownItem = buttons[i + 1];
			}

			Add(buttons);
		}

		private string BoolToString(bool value)
		{
			return value ? "ON" : "OFF";
		}

		public void CreateCredits()
		{
			Add(new DrawCredits());

			Music.Play("TheTale");
			cheats = new CheatListener();
			// Each character names one menu input. The cheat strings below are sequences of these
			// characters.
			cheats.AddInput('l', delegate()
			{
				return MenuInput.Left;
			});
			cheats.AddInput('r', delegate()
			{
				return MenuInput.Right;
			});
			cheats.AddInput('u', delegate()
			{
				return MenuInput.Up;
			});
			cheats.AddInput('d', delegate()
			{
				return MenuInput.Down;
			});
			cheats.AddInput('L', delegate()
			{
				return MenuInput.Alt2;
			});
			cheats.AddInput('R', delegate()
			{
				return MenuInput.Alt;
			});
			cheats.AddInput('A', delegate()
			{
				return MenuInput.Confirm;
			});
			cheats.AddCheat("lrLRuudlRA", delegate()
			{
				SaveOnTransition = true;
				// Sets SaveOnTransition so the unlocks are saved when the credits are left.
				SaveData.Instance.Unlocks.UnlockAll();
				SaveData.Instance.Quest.RevealAll();
				if (GameData.DarkWorldDLC)
					SaveData.Instance.DarkWorld.RevealAll();
				Background.AscensionTransition();
				PlayMenuMusic(false, true);
				Add(new ScreenFlash(Color.White, 1f, 0));
				Sounds.sfx_trainingSuccess.Play();
			});
			// This code is registered only while it can still change something.
			if (!SaveData.Instance.Unlocks.GunnStyle)
			{
				cheats.AddCheat("lruudA", delegate()
				{
					SaveOnTransition = true;
					SaveData.Instance.Unlocks.GunnStyle = true;
					SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.GunnStyle);
					Add(new ScreenFlash(Color.White, 1f, 0));
					Sounds.sfx_trainingSuccess.Play();
				});
			}
			Add(cheats);

			ToStartSelected = null;
			BackState = MenuState.Main;
			TweenBGCameraToY(1);
		}

		public void DestroyCredits()
		{
			Remove(cheats);
			cheats = null;
			// fromArchives true brings back whichever title theme, chip or normal, was last
			// picked.
			PlayMenuMusic(true);
		}

		public void CreateControlOptions()
		{
			List<OptionsButton> buttons = new List<OptionsButton>();

			OptionsButton holdToPause = new OptionsButton("HOLD TO PAUSE");
			holdToPause.SetCallbacks(
				delegate
				{
					holdToPause.State = BoolToString(SaveData.Instance.Options.HoldToPause);
				},
				null,
				null,
				delegate
				{
					SaveData.Instance.Options.HoldToPause = !SaveData.Instance.Options.HoldToPause;
					return SaveData.Instance.Options.HoldToPause;
				});
			buttons.Add(holdToPause);

			OptionsButton gamepadDiscovery = new OptionsButton("GAMEPAD DISCOVERY");
			gamepadDiscovery.SetCallbacks(
				delegate
				{
					gamepadDiscovery.State = BoolToString(SaveData.Instance.Options.GamepadDiscovery);
				},
				null,
				null,
				delegate
				{
					SaveData.Instance.Options.GamepadDiscovery = !SaveData.Instance.Options.GamepadDiscovery;
					return SaveData.Instance.Options.GamepadDiscovery;
				});
			buttons.Add(gamepadDiscovery);

			OptionsButton rumble = new OptionsButton("GAMEPAD RUMBLE");
			rumble.SetCallbacks(
				delegate
				{
					rumble.State = BoolToString(SaveData.Instance.Options.GamepadVibration);
				},
				null,
				null,
				delegate
				{
					SaveData.Instance.Options.GamepadVibration = !SaveData.Instance.Options.GamepadVibration;
					MInput.GamepadVibration = SaveData.Instance.Options.GamepadVibration;

					if (MInput.GamepadVibration)
						MenuInput.RumbleAll(.5f, 30);
					return SaveData.Instance.Options.GamepadVibration;
				});
			buttons.Add(rumble);

			OptionsButton keyboardConfig = new OptionsButton("CONFIGURE KEYBOARD");
			keyboardConfig.SetCallbacks(
				delegate
				{
					State = MenuState.KeyboardConfig;
				});
			buttons.Add(keyboardConfig);

			InitOptions(buttons);

			// Returning from keyboard setup selects its button again. Otherwise the first option
			// is selected.
			if (OldState == MenuState.KeyboardConfig)
				ToStartSelected = keyboardConfig;
			else
				ToStartSelected = holdToPause;
			BackState = MenuState.Options;
			TweenBGCameraToY(2);
		}

		public void CreateKeyboardConfig()
		{
			KeyboardConfigMenu config = new KeyboardConfigMenu();
			Add(config);

			ToStartSelected = config;
			BackState = MenuState.ControlOptions;
			TweenBGCameraToY(3);
		}

		public void CreateArchives()
		{
			ArchivesController controller = new ArchivesController();
			ArchivesStatsPage stats = new ArchivesStatsPage();
			ArchivesSessionPage session = new ArchivesSessionPage();
			ArchivesDeathsPage deaths = new ArchivesDeathsPage();
			ArchivesAwardsPage awards = new ArchivesAwardsPage();
			ArchivesQuestPage quest = new ArchivesQuestPage();
			ArchivesDarkWorldPage darkworld = new ArchivesDarkWorldPage();
			ArchivesTrialsPage trials = new ArchivesTrialsPage();
			ArchivesTipsPage tips = new ArchivesTipsPage();
			ArchivesAscensionPage ascension = new ArchivesAscensionPage();

			// The controller gets the pages in this order. They are also added to the scene one by
			// one.
			controller.SetPages(new ArchivesPage[] { stats, session, deaths, awards, quest, darkworld, trials, tips, ascension });

			Add(controller);
			Add(stats);
			Add(session);
			Add(deaths);
			Add(awards);
			Add(quest);
			Add(darkworld);
			Add(trials);
			Add(tips);
			Add(ascension);

			Music.Play("TheArchives");

			ToStartSelected = null;
			BackState = MenuState.Main;
			TweenBGCameraToY(1);
		}

		public void DestroyArchives()
		{
			PlayMenuMusic(true);
		}

		public void CreateWorkshop()
		{
			EditorButton editor = new EditorButton(new Vector2(120, 90), new Vector2(-240, 120));
			Add(editor);
			BrowseWorkshopButton browseWorkshop = new BrowseWorkshopButton(new Vector2(200, 90), new Vector2(560, 120));
			Add(browseWorkshop);

			editor.RightItem = browseWorkshop;
			browseWorkshop.LeftItem = editor;

			Add(new WorkshopDataDisplay(new MainModeButton[] { editor, browseWorkshop }));

			ToStartSelected = editor;
			BackState = MenuState.Main;
			TweenBGCameraToY(1);
		}

		public void DestroyWorkshop()
		{
			// When leaving by fade, the menu music is not restarted.
			if (State != MenuState.Fade)
				PlayMenuMusic(true);
		}

		public static void PlayMenuMusic(bool fromArchives = false, bool forceNormal = false)
		{
			// Does nothing if any title theme is already playing, so the track in progress is not
			// restarted.
			if (Music.CurrentSong == "AltTitle" || Music.CurrentSong == "ChipTitle" || Music.CurrentSong == "Title")
				return;

			if (SaveData.Instance.Unlocks.Ascension)
			{
				if (forceNormal)
				{
					Music.Play("AltTitle");
					wasChipTheme = false;
				}
				else if (fromArchives)
				{
					if (wasChipTheme) Music.Play("ChipTitle");
					else Music.Play("AltTitle");
				}
				else if (Calc.Chance(Calc.Random, .01f))
				{
					Music.Play("ChipTitle");
					wasChipTheme = true;
				}
				else
				{
					Music.Play("AltTitle");
					wasChipTheme = false;
				}
			}
			else
				Music.Play("Title");
		}
		/// <summary>
		/// Remembers whether the last title theme picked was the chip version, so
		/// PlayMenuMusic(true) can bring back the same one.
		/// </summary>
		public static bool wasChipTheme = false;
		#endregion
	}
}
