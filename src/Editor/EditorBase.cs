/*
 * Base scene for the editor screens. Each frame it dispatches registered keyboard hotkeys, then
 * routes hover, click and release events to the topmost EditorUI entity under the mouse. It also
 * swaps between a 960x720 editor screen and the game screen. Begin and End check the previous or
 * next scene to tell apart four cases: opening from the main menu, coming back from a test level,
 * closing to the menu, and leaving to test. The two screens live in static fields, so the editor
 * screen survives a test run and is only disposed on the way back to the menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall.Editor
{
	public class EditorBase : Scene
	{
		/// <summary>
		/// Binds a key and a required Ctrl state either to an EditorUI, which gets OnHotkey with
		/// the key, or to a plain Action. RepeatCounter counts held time; zero means the key is not
		/// being held for this binding.
		/// </summary>
		public class HotkeyInfo
		{
			public EditorUI UI;
			public Action Action;
			public Keys Key;
			public bool Ctrl;
			public bool CanRepeat;
			public float RepeatCounter;
			public HotkeyInfo(EditorUI ui, Keys key, bool ctrl, bool canRepeat)
			{
				this.UI = ui;
				this.Action = null;
				this.Key = key;
				this.Ctrl = ctrl;
				this.CanRepeat = canRepeat;
				this.RepeatCounter = 0;
			}

			public HotkeyInfo(Action action, Keys key, bool ctrl, bool canRepeat)
			{
				this.UI = null;
				this.Action = action;
				this.Key = key;
				this.Ctrl = ctrl;
				this.CanRepeat = canRepeat;
				this.RepeatCounter = 0;
			}

			/// <summary>
			/// Calls whichever target is set. The constructors each set only one of them.
			/// </summary>
			public void Perform(Keys key, bool repeating)
			{
				if (this.UI != null)
					this.UI.OnHotkey(key, repeating);
				if (this.Action != null)
					this.Action();
			}
		}

		/// <summary>
		/// Repeat timings in frames, advanced by Engine.TimeMult. The first repeat waits past
		/// FIRST_REPEAT + FURTHER_REPEATS, and later repeats come every FURTHER_REPEATS.
		/// </summary>
		private const int FIRST_REPEAT = 30;
		private const int FURTHER_REPEATS = 4;

		private EditorUI lastMoused;
		public EditorUI FocusedTextBox;
		/// <summary>
		/// When set, CheckHotkeys skips one whole frame of hotkeys and then clears the flag.
		/// </summary>
		public bool IgnoreHotkeysFrame;

		/// <summary>
		/// Static so they outlive a single editor scene instance. gameScreen is the screen to
		/// restore, and editorScreen is reused across test runs.
		/// </summary>
		private static Screen gameScreen;
		private static Screen editorScreen;

		/// <summary>
		/// Makes sure the editor's Fullscreen is reset to false only on the first BeginEditor of
		/// the process. After that, the toggled value is kept.
		/// </summary>
		private static bool firstInit;
		private List<HotkeyInfo> hotkeys;

		public EditorBase()
		{
			this.hotkeys = new List<HotkeyInfo>();
		}

		public override void Begin()
		{
			base.Begin();
			if (Engine.Instance.PreviousScene is MainMenu)
				this.BeginEditor();
			else if (Engine.Instance.PreviousScene is TowerFall.Level)
				this.ReturnToEditor();
		}

		public override void End()
		{
			base.End();
			// Undoes the hover state, including the Depth change made on enter, so the last
			// hovered element is not left raised or hovered when the scene ends.
			if (this.lastMoused != null)
			{
				this.lastMoused.Depth++;
				this.lastMoused.Hovered = false;
				this.lastMoused.OnMouseLeave();
				this.lastMoused = null;
			}

			if (Engine.Instance.NextScene is MainMenu)
				this.EndEditor();
			else if (Engine.Instance.NextScene is LevelLoaderXML)
				this.TestFromEditor();
		}

		public override void Update()
		{
			// Check Hotkeys
			this.CheckHotkeys();

			// Mouse interactions
			EditorUI mouseover = this.CollideFirst(MInput.Mouse.Position, GameTags.EditorUI) as EditorUI;
			// Mouse position relative to the hovered entity, halved for LayerUI. For example, a
			// mouse 100 px right of a layer's position gives x = 50.
			Vector2 localMouse = Vector2.Zero;
			if (mouseover)
			{
				localMouse = MInput.Mouse.Position - mouseover.Position;
				if (mouseover is LayerUI)
					localMouse /= 2;
			}

			// Mouseover and Mouseleave
			if (mouseover != this.lastMoused)
			{
				if (this.lastMoused != null)
				{
					this.lastMoused.Depth++;
					this.lastMoused.Hovered = false;
					this.lastMoused.OnMouseLeave();
				}

				if (mouseover != null)
				{
					mouseover.Depth--;
					mouseover.Hovered = true;
					mouseover.OnMouseEnter();
				}
			}
			this.lastMoused = mouseover;

			// Clicking
			if (mouseover != null)
			{
				mouseover.OnMouseOver(localMouse);

				// Left click
				if (!mouseover.RightClicked)
				{
					if (MInput.Mouse.LeftPressed)
					{
						// Clicking any element other than the focused text box takes focus away
						// from it.
						if (this.FocusedTextBox != null && this.FocusedTextBox != mouseover)
						{
							this.FocusedTextBox.UnFocusTextBox();
							this.FocusedTextBox = null;
						}

						mouseover.Clicked = true;
						mouseover.OnMouseClick(localMouse);
					}
					else if (MInput.Mouse.LeftReleased)
					{
						mouseover.Clicked = false;
						mouseover.OnMouseUp(localMouse);
					}
				}

				// Right click
				if (!mouseover.Clicked)
				{
					if (MInput.Mouse.RightPressed)
					{
						if (this.FocusedTextBox != null && this.FocusedTextBox != mouseover)
						{
							this.FocusedTextBox.UnFocusTextBox();
							this.FocusedTextBox = null;
						}

						mouseover.RightClicked = true;
						mouseover.OnMouseRightClick(localMouse);
					}
					else if (MInput.Mouse.RightReleased)
					{
						mouseover.RightClicked = false;
						mouseover.OnMouseRightUp(localMouse);
					}
				}
			}
			else if (this.FocusedTextBox != null && (MInput.Mouse.LeftPressed || MInput.Mouse.RightPressed))
			{
				this.FocusedTextBox.UnFocusTextBox();
				this.FocusedTextBox = null;
			}

			EditorUI ui;
			// A release clears the pressed flags on every other element. Without this, a drag that
			// ends off its element would leave that element stuck as clicked. The hovered element
			// was already handled above through OnMouseUp or OnMouseRightUp.
			if (MInput.Mouse.LeftReleased)
			{
				foreach (Entity ent in this[GameTags.EditorUI])
				{
					ui = (ent as EditorUI);
					if (ui != mouseover)
						ui.Clicked = false;
				}
			}

			if (MInput.Mouse.RightReleased)
			{
				foreach (Entity ent in this[GameTags.EditorUI])
				{
					ui = (ent as EditorUI);
					if (ui != mouseover)
						ui.RightClicked = false;
				}
			}

			// Update all this
			base.Update();
		}

		public static bool Fullscreen { get; private set; }

		/// <summary>
		/// Setup for entering from the main menu: clears the replay frame cache, disables the dev
		/// console, creates the workshop and upload folders, and starts music and the rain loop.
		/// </summary>
		protected virtual void BeginEditor()
		{
			if (!firstInit)
			{
				firstInit = true;
				Fullscreen = false;
			}

			// Reset ReplayCache
			ReplayRecorder.ClearFrameCache();

			Engine.ConsoleEnabled = false;
			Engine.Instance.Commands.Open = false;

			// Create the directories
			if (!Directory.Exists(WorkshopDirectory))
				Directory.CreateDirectory(WorkshopDirectory);
			if (!Directory.Exists(UploadDirectory))
				Directory.CreateDirectory(UploadDirectory);

			// Start the music and sound
			Music.Play("TheTale");
			Sounds.env_rain.Play(160, 1f);

			// The editor screen has to be installed before fullscreen is applied, so the setting
			// affects that screen and not the game one.
			this.InitEditorScreen();
			// Set fullscreen
			if (Fullscreen)
				Engine.Instance.Screen.EnableFullscreen(Screen.FullscreenMode.LargestScale);
			else
				Engine.Instance.Screen.DisableFullscreen();
		}

		/// <summary>
		/// Restores the console and fullscreen from saved options, switches back to the game
		/// screen, and disposes the editor screen. Both statics are nulled so the next BeginEditor
		/// builds a fresh editor screen.
		/// </summary>
		protected virtual void EndEditor()
		{
			Engine.ConsoleEnabled = SaveData.Instance.Options.DevConsole;
			Sounds.env_rain.Stop();

			this.ReturnToGameScreen();
			editorScreen.Dispose();

			gameScreen = null;
			editorScreen = null;
			// Set fullscreen
			if (SaveData.Instance.Options.Fullscreen)
				Engine.Instance.Screen.EnableFullscreen(Screen.FullscreenMode.LargestScale);
			else
				Engine.Instance.Screen.DisableFullscreen();
		}

		/// <summary>
		/// Coming back from a test level reuses the stored editorScreen and only refreshes the
		/// fullscreen viewport.
		/// </summary>
		protected virtual void ReturnToEditor()
		{
			Sounds.env_rain.Play(160, 1f);
			this.InitEditorScreen();
			// Set fullscreen
			if (Fullscreen)
				Engine.Instance.Screen.HandleFullscreenViewport();
		}

		/// <summary>
		/// ReturnToGameScreen stores the editor screen without disposing it, so ReturnToEditor can
		/// put it back.
		/// </summary>
		protected virtual void TestFromEditor()
		{
			Sounds.env_rain.Stop();
			this.ReturnToGameScreen();
			// Set fullscreen
			if (Fullscreen)
				Engine.Instance.Screen.HandleFullscreenViewport();
		}

		/// <summary>
		/// Records the current screen as the game screen before switching, so ReturnToGameScreen
		/// can restore it.
		/// </summary>
		private void InitEditorScreen()
		{
			gameScreen = Engine.Instance.Screen;
			if (editorScreen != null)
				Engine.Instance.SetScreen(editorScreen);
			else
			{
				Engine.Instance.SetScreen(new Screen(Engine.Instance, 960, 720));
				Engine.Instance.Screen.ClearColor = Color.Black;
			}
			Engine.Instance.IsMouseVisible = true;
		}

		/// <summary>
		/// The game screen is always set back to scale 3. The fallback is 320x240 at scale 3, which
		/// gives the same 960x720 as the editor screen.
		/// </summary>
		private void ReturnToGameScreen()
		{
			editorScreen = Engine.Instance.Screen;
			if (gameScreen != null)
			{
				gameScreen.Scale = 3f;
				Engine.Instance.SetScreen(gameScreen);
			}
			else
				Engine.Instance.SetScreen(new Screen(Engine.Instance, 320, 240, 3f));
			Engine.Instance.IsMouseVisible = false;
		}

		public static void ToggleEditorFullscreen()
		{
			Fullscreen = !Fullscreen;
			if (Fullscreen)
				Engine.Instance.Screen.EnableFullscreen(Screen.FullscreenMode.LargestScale);
			else
				Engine.Instance.Screen.DisableFullscreen(1f);
		}

		public void RegisterHotkey(EditorUI ui, Keys key, bool ctrl, bool canRepeat)
		{
			this.hotkeys.Add(new HotkeyInfo(ui, key, ctrl, canRepeat));
		}

		public void RegisterHotkey(Action action, Keys key, bool ctrl, bool canRepeat)
		{
			this.hotkeys.Add(new HotkeyInfo(action, key, ctrl, canRepeat));
		}

		/// <summary>
		/// Removes every binding owned by ui. Decrementing i after RemoveAt re-checks the element
		/// that shifted into that slot. Action bindings have a null UI, so passing null removes all
		/// of them.
		/// </summary>
		public void UnregisterHotkeys(EditorUI ui)
		{
			for (int i = 0; i < this.hotkeys.Count; i++)
			{
				if (this.hotkeys[i].UI == ui)
				{
					this.hotkeys.RemoveAt(i);
					i--;
				}
			}
		}

		/// <summary>
		/// A fresh press fires once, but only if the Ctrl state matches the binding. Holding the
		/// key then keeps counting, whatever the Ctrl state. With TimeMult 1, the counter is 1 on
		/// the press frame, the first repeat fires when it reaches 34 (33 frames later), and it
		/// then drops back to 30, so a repeat fires every 4 frames. Letting go resets the counter
		/// to 0.
		/// </summary>
		private void CheckHotkeys()
		{
			if (this.IgnoreHotkeysFrame)
				this.IgnoreHotkeysFrame = false;
			else
			{
				foreach (var hk in this.hotkeys)
				{
					// Ctrl must match exactly, so a plain hotkey does not fire while Ctrl is held,
					// and the reverse.
					if (MInput.Keyboard.Pressed(hk.Key) && hk.Ctrl == Ctrl)
					{
						hk.RepeatCounter += Engine.TimeMult;
						hk.Perform(hk.Key, false);
					}
					else if (hk.CanRepeat && hk.RepeatCounter > 0 && MInput.Keyboard.Check(hk.Key))
					{
						hk.RepeatCounter += Engine.TimeMult;
						if (hk.RepeatCounter >= FIRST_REPEAT)
						{
							if (hk.RepeatCounter >= (FIRST_REPEAT + FURTHER_REPEATS))
							{
								hk.RepeatCounter -= FURTHER_REPEATS;
								hk.Perform(hk.Key, true);
							}
						}
					}
					else
						hk.RepeatCounter = 0;
				}
			}
		}

		/// <summary>
		/// Builds a rectangle that includes both corners, whatever order they come in. For example,
		/// start (5,2) and end (3,4) give x 3, y 2, width 3, height 3.
		/// </summary>
		public static Rectangle GetDrawnRect(Point start, Point end)
		{
			int x = Math.Min(start.X, end.X);
			int y = Math.Min(start.Y, end.Y);
			int tx = Math.Max(start.X, end.X);
			int ty = Math.Max(start.Y, end.Y);
			return new Rectangle(x, y, tx - x + 1, ty - y + 1);
		}

		public static string WorkshopDirectory
		{
			get
			{
				// The path is relative to the folder of the entry assembly, not the current
				// directory.
				string exeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
				return Path.Combine(exeDir, "Workshop");
			}
		}

		public static string UploadDirectory
		{
			get
			{
				return Path.Combine(WorkshopDirectory, "Temp");
			}
		}

		public static bool Ctrl
		{
			get
			{
				return MInput.Keyboard.Check(Keys.LeftControl, Keys.RightControl);
			}
		}

		public static bool Shift
		{
			get
			{
				return MInput.Keyboard.Check(Keys.LeftShift, Keys.RightShift);
			}
		}

		#region Editor Functions

		/// <summary>
		/// Draws a 640x480 guide image to a render target and saves it as grid.png on the desktop,
		/// replacing any existing file. It has faint lines every 20 px, bolder lines at the quarter
		/// marks (x 160/480, y 120/360), and centre lines at 320 and 240, all inset 5 px from the
		/// edges. The render target is unbound before the PNG is written.
		/// </summary>
		public static void SaveGrid()
		{
			RenderTarget2D render = new RenderTarget2D(Engine.Instance.GraphicsDevice, 640, 480);
			Engine.Instance.GraphicsDevice.SetRenderTarget(render);
			Engine.Instance.GraphicsDevice.Clear(Color.Transparent);

			Color colorInc = Color.White * 0.1f;
			Color colorBold = Color.White * 0.4f;
			Color colorCenter = Color.White * 0.4f;

			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

			for (int i = 1; i < 32; i++)
				Draw.Line(new Vector2(20 * i, 5), new Vector2(20 * i, 475), colorInc);
			for (int i = 1; i < 24; i++)
				Draw.Line(new Vector2(5, 20 * i), new Vector2(635, 20 * i), colorInc);

			Draw.Line(new Vector2(160, 5), new Vector2(160, 475), colorBold);
			Draw.Line(new Vector2(480, 5), new Vector2(480, 475), colorBold);
			Draw.Line(new Vector2(5, 120), new Vector2(635, 120), colorBold);
			Draw.Line(new Vector2(5, 360), new Vector2(635, 360), colorBold);

			Draw.Line(new Vector2(320, 5), new Vector2(320, 475), colorCenter);
			Draw.Line(new Vector2(5, 240), new Vector2(635, 240), colorCenter);

			Draw.SpriteBatch.End();

			Engine.Instance.GraphicsDevice.SetRenderTarget(null);

			string desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "grid.png");
			using (FileStream fs = new FileStream(desktop, FileMode.Create))
				render.SaveAsPng(fs, 640, 480);
			render.Dispose();
		}

		public static void SFXTick()
		{
			Sounds.Characters[0].AimDir.Play(160, 1f);
		}

		public static void SFXActorPlaceFail()
		{
			Sounds.ui_invalid.Play(160, 1f);
		}

		#endregion
	}
}
