/*
 * Runs the level editor scene. It builds the toolbar, the layer tabs, the four layer editors, the
 * actor palette and the level background and grid, and it binds hotkeys to widgets. Each Update
 * first fires hotkeys, then finds the topmost editor widget under the mouse, sends it enter,
 * leave, over, press and release events, clears stale click flags on the others, and finally
 * updates the entities. Only the active layer editor is collidable, so only that layer gets mouse
 * events. The tower, the actor brush and the key modifiers are static and shared with the widgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TowerFall.Editor
{
	public class EditorScene : Scene
	{
		// Vars
		public static Tower Tower;

		/// <summary>
		/// Null means no brush, so a left press on the actors layer grabs an existing actor instead
		/// of placing one.
		/// </summary>
		public static Actor.Types? ActorBrush;

		private LevelBackground levelBackground;
		private LevelGrid levelGrid;
		private EditorUI lastMoused;

		/// <summary>
		/// Counted in Update frames: a held repeatable key fires on the press, then again at frame
		/// 30 and every 4 frames after that.
		/// </summary>
		private const int FIRST_REPEAT = 30;
		private const int FURTHER_REPEATS = 4;
		private List<HotkeyInfo> hotkeys;
		private class HotkeyInfo
		{
			public EditorUI UI;
			public SharpDX.DirectInput.Key Key;
			public bool Ctrl;
			public bool CanRepeat;
			/// <summary>
			/// Zero means the key is not being tracked; the press sets it to 1 and each held frame
			/// adds 1.
			/// </summary>
			public int RepeatCounter;

			public HotkeyInfo(EditorUI ui, SharpDX.DirectInput.Key key, bool ctrl, bool canRepeat)
			{
				this.UI = ui;
				this.Key = key;
				this.Ctrl = ctrl;
				this.CanRepeat = canRepeat;

				this.RepeatCounter = 0;
			}
		}

		// Layer UIs
		public BGLayerUI BGLayerUI { get; private set; }

		public TilesLayerUI TilesLayerUI { get; private set; }

		public SolidsLayerUI SolidsLayerUI { get; private set; }

		public ActorsLayerUI ActorsLayerUI { get; private set; }

		// Editor Data
		public static readonly Color SelectedColor = Calc.HexToColor("F4FF7C");

		/// <summary>
		/// Top-left of the 640x480 level view; layer editors and the level canvas are drawn here.
		/// </summary>
		public static readonly Vector2 LevelUIPosition = new Vector2(320-10, 50);

		public static bool Ctrl
		{
			get
			{
				return MInput.Keyboard.Check(SharpDX.DirectInput.Key.LeftControl, SharpDX.DirectInput.Key.RightControl);
			}
		}

		public static bool Shift
		{
			get
			{
				return MInput.Keyboard.Check(SharpDX.DirectInput.Key.LeftShift, SharpDX.DirectInput.Key.RightShift);
			}
		}

		/// <summary>
		/// Returns the inclusive cell rectangle between two corners given in either order; for
		/// example, start (5,3) and end (2,7) give x 2, y 3, width 4, height 5.
		/// </summary>
		public static Rectangle GetDrawnRect(Point start, Point end)
		{
			int x = Math.Min(start.X, end.X);
			int y = Math.Min(start.Y, end.Y);
			int w = Math.Max(start.X, end.X);
			int h = Math.Max(start.Y, end.Y);
			return new Rectangle(x, y, w - x + 1, h - y + 1);
		}

		public Level CurrentLevel { get; private set; }

		public EditorScene()
		{
			// The level canvas layer sits on layer -1, beneath the UI on layer 0.
			SetLayer(-1, new EditorLevelLayer());
			SetLayer(0, new Monocle.Layer());
			// The tower is static, so edits survive leaving and re-entering the editor; a new
			// Versus tower is made only the first time.
			if (Tower == null)
				Tower = new Tower(Tower.TowerMode.Versus);

			hotkeys = new List<HotkeyInfo>();
			ActorBrush = null;
		}

		public override void Begin()
		{
			// Music
			Music.Play("TheArchives");

			// Engine setup
			Engine.Instance.Screen.Resize(960, 720, 1f);
			Engine.Instance.Screen.ClearColor = Color.White;
			Engine.Instance.IsMouseVisible = true;

			// Toolbar UI
			ToolbarButton tool;

			tool = new ToolbarButton(new Vector2(22, 22), "QUIT", "quit", delegate() { ToolbarQuit(); }, null);
			RegisterHotkey(tool, SharpDX.DirectInput.Key.Escape, false, false);
			Add(tool);
			
			tool = new ToolbarButton(new Vector2(72, 22), "UNDO", "quit", delegate() { ToolbarUndo(); }, ToolbarCanUndo);
			RegisterHotkey(tool, SharpDX.DirectInput.Key.Z, true, true);
			Add(tool);

			tool = new ToolbarButton(new Vector2(115, 22), "REDO", "quit", delegate() { ToolbarRedo(); }, ToolbarCanRedo);
			RegisterHotkey(tool, SharpDX.DirectInput.Key.Y, true, true);
			Add(tool);

			tool = new ToolbarButton(new Vector2(165, 22), "THEME", "quit", delegate() { NextTowerTheme(); }, null);
			Add(tool);

			// Layer UIs
			LayerSelectButton layer;

			layer = new LayerSelectButton(new Vector2(40, 140), 0);
			RegisterHotkey(layer, SharpDX.DirectInput.Key.D1, false, false);
			Add(layer);
			
			layer = new LayerSelectButton(new Vector2(115, 140), 1);
			RegisterHotkey(layer, SharpDX.DirectInput.Key.D2, false, false);
			Add(layer);
			
			layer = new LayerSelectButton(new Vector2(190, 140), 2);
			RegisterHotkey(layer, SharpDX.DirectInput.Key.D3, false, false);
			Add(layer);
			
			layer = new LayerSelectButton(new Vector2(265, 140), 3);
			RegisterHotkey(layer, SharpDX.DirectInput.Key.D4, false, false);
			Add(layer);

			// Layers
			Add(BGLayerUI = new BGLayerUI());
			Add(TilesLayerUI = new TilesLayerUI());
			Add(SolidsLayerUI = new SolidsLayerUI());
			Add(ActorsLayerUI = new ActorsLayerUI());

			// Actor Selectors
			int actorTypes = Calc.EnumLength(typeof(Actor.Types));
			// Palette buttons sit in rows of 12, spaced 50 apart; for example, type 13 goes in
			// column 1 of row 1.
			for (int i = 0; i < actorTypes; ++i)
				Add(new ActorSelector(LevelUIPosition + new Vector2(30 + (i % 12) * 50, 510 + (i / 12) * 50), (Actor.Types)i));

			// Level Render
			Add(levelBackground = new LevelBackground(Tower.Theme));
			Add(levelGrid = new LevelGrid());

			// Layer test
			SetLevel(Tower[0]);
			// SetLevel must run before SetActiveLayer and before any update, because the layer
			// editors and the undo buttons read CurrentLevel.
			SetActiveLayer(this.SolidsLayerUI);

			base.Begin();
		}

		public override void End()
		{
			base.End();
			Engine.Instance.Screen.Resize(320, 240, 3f);
			Engine.Instance.IsMouseVisible = false;
		}

		public override void Update()
		{
			// Hotkeys
			CheckHotkeys();

			// Mouse
			EditorUI mouseUI = CollideFirst(MInput.Mouse.Position, GameTags.EditorUI) as EditorUI;
			Vector2 mouseUILocal = Vector2.Zero;
			if (mouseUI)
				mouseUILocal = MInput.Mouse.Position - mouseUI.Position;

			// Mouse Left Enter/Exit
			if (mouseUI != lastMoused)
			{
				if (lastMoused != null)
				{
					lastMoused.Depth += 1;
					lastMoused.Hovered = false;
					lastMoused.OnMouseLeave();
				}
				if (mouseUI != null)
				{
					mouseUI.Depth -= 1;
					mouseUI.Hovered = true;
					mouseUI.OnMouseEnter();
				}
			}
			lastMoused = mouseUI;

			// Mouse over
			if (mouseUI != null)
			{
				mouseUI.OnMouseOver(mouseUILocal);

				// Mouse Left
				if (!mouseUI.RightClicked)
				{
					if (MInput.Mouse.Pressed(MouseButtons.Left))
					{
						mouseUI.Clicked = true;
						mouseUI.OnMouseClick(mouseUILocal);
					}
					else if (MInput.Mouse.Released(MouseButtons.Left))
					{
						mouseUI.Clicked = false;
						mouseUI.OnMouseUp(mouseUILocal);
					}	
				}

				// Mouse Right
				if (!mouseUI.Clicked)
				{
					if (MInput.Mouse.Pressed(MouseButtons.Right))
					{
						mouseUI.RightClicked = true;
						mouseUI.OnMouseRightClick(mouseUILocal);
					}

					else if (MInput.Mouse.Released(MouseButtons.Right))
					{
						mouseUI.RightClicked = false;
						mouseUI.OnMouseRightUp(mouseUILocal);
					}
				}

			}

			// Unclick all
			if (MInput.Mouse.Released(MouseButtons.Left))
				foreach (EditorUI e in this[GameTags.EditorUI])
					if (e != mouseUI)
						e.Clicked = false;

			// Unclick all
			if (MInput.Mouse.Released(MouseButtons.Right))
				foreach (EditorUI e in this[GameTags.EditorUI])
					if (e != mouseUI)
						e.RightClicked = false;

			// Update Scene
			base.Update();
		}

		// Instance Methods
		public void NextTowerTheme()
		{
			// Go to first
			int index = 0;
			// If the theme is not in the list, index ends at Count and the step below gives 1
			// (Count 5 gives 6 % 5 = 1); the last theme wraps to 0.
			for (; index < GameData.VersusTowers.Count; ++index)
				if (Tower.Theme == GameData.VersusTowers[index].Theme)
					break;

			// Get next
			index += 1;
			index %= GameData.VersusTowers.Count;

			// Change
			SetTowerTheme(index);
		}

		public void SetTowerTheme(int index)
		{
			// Set Theme
			Tower.Theme = GameData.VersusTowers[index].Theme;

			// Set Theme on LayerUI
			this.BGLayerUI.HandleGraphicsReset();
			this.SolidsLayerUI.HandleGraphicsReset();

			// Set Background
			this.levelBackground.SetTheme(Tower.Theme);
		}

		/// <summary>
		/// Exactly one layer editor becomes collidable; this is how the scene routes the mouse and
		/// how the layer tabs know which one is selected.
		/// </summary>
		public void SetActiveLayer(LayerUI layer)
		{
			this.BGLayerUI.SetActive(layer == this.BGLayerUI);
			this.TilesLayerUI.SetActive(layer == this.TilesLayerUI);
			this.SolidsLayerUI.SetActive(layer == this.SolidsLayerUI);
			this.ActorsLayerUI.SetActive(layer == this.ActorsLayerUI);
		}

		public void SetLevel(Level level)
		{
			CurrentLevel = level;
			this.BGLayerUI.SetLevel(level);
			this.TilesLayerUI.SetLevel(level);
			this.SolidsLayerUI.SetLevel(level);
			this.ActorsLayerUI.SetLevel(level);
		}

		// Buttons
		private void ToolbarQuit()
		{
			Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Main);
		}

		private void ToolbarUndo()
		{
			if (CurrentLevel.AgentStack.CanUndo)
				CurrentLevel.AgentStack.Undo();
		}

		private void ToolbarRedo()
		{
			if (CurrentLevel.AgentStack.CanRedo)
				CurrentLevel.AgentStack.Redo();
		}

		// Hotkey Checks
		public void RegisterHotkey(EditorUI ui, SharpDX.DirectInput.Key key, bool ctrl, bool canRepeat)
		{
			hotkeys.Add(new HotkeyInfo(ui, key, ctrl, canRepeat));
		}

		private void CheckHotkeys()
		{
			foreach (HotkeyInfo h in hotkeys)
			{
				// A Ctrl hotkey pressed without Ctrl does not fire; its counter is 0, so the
				// repeat branch resets it to 0.
				if (MInput.Keyboard.Pressed(h.Key))
				{
					if (!h.Ctrl || Ctrl)
					{
						// Starting at 1 makes the 30th frame, counting the press, the first
						// repeat; continue skips the repeat check on the press frame.
						h.RepeatCounter = 1;
						h.UI.OnHotkey();
						continue;
					}
				}

				// Repeats only check that the key is still held, not Ctrl, and a release resets
				// the counter.
				if (h.CanRepeat && h.RepeatCounter > 0 && MInput.Keyboard.Check(h.Key))
				{
					h.RepeatCounter += 1;
					if (h.RepeatCounter >= FIRST_REPEAT && (h.RepeatCounter - FIRST_REPEAT) % FURTHER_REPEATS == 0)
					{
						h.UI.OnHotkey();
					}	
				}
				else
				{
					h.RepeatCounter = 0;
				}
			}
		}

		// Toolbar button enable checks
		private bool ToolbarCanUndo()
		{
			return CurrentLevel.AgentStack.CanUndo;
		}

		private bool ToolbarCanRedo()
		{
			return CurrentLevel.AgentStack.CanRedo;
		}
	}
}
