/*
 * Shows a full-screen settings overlay for the tower editor, drawn on top of the still-rendered
 * editor scene, with one panel of widgets per value of Modes. Opening the overlay lowers the music
 * volume, and End restores the captured volume. SetMode removes the previous panel's entities and
 * calls the matching InitMode method, which fills ModeUI with a fresh set of widgets. The current
 * mode lives on the editor, so reopening the overlay rebuilds the last panel. Widgets write edits
 * straight into Editor.Tower through delegates and mark it dirty, while Update keeps the editor's
 * save and autosave working.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Monocle;

namespace TowerFall.Editor
{
	public class OverlayScene : EditorBase
	{
		/// <summary>
		/// The declared order sets both the numeric value cast in Begin and the vertical order of
		/// the mode buttons, so reordering values moves the buttons.
		/// </summary>
		public enum Modes
		{
			Tower,
			Levels,
			Treasure,
			Background,
			SolidTiles,
			BGTiles,
			Music,
			Variants,
			Icon,
			Map,
		}

		EditorScene editor;
		public EditorScene Editor
		{
			get { return editor; }
			private set { editor = value; }
		}

		string modeName;
		public string ModeName
		{
			get { return modeName; }
			private set { modeName = value; }
		}

		/// <summary>
		/// Holds only the entities of the current panel, so SetMode can remove exactly these from
		/// the scene when switching.
		/// </summary>
		List<Entity> modeUI;
		public List<Entity> ModeUI
		{
			get { return modeUI; }
			private set { modeUI = value; }
		}

		/// <summary>
		/// Multiplier applied to the volume captured at construction; for example, a volume of 0.8
		/// becomes 0.52 while a non-music panel is open.
		/// </summary>
		const float MUSIC_DUCK = 0.65F;

		/// <summary>
		/// Captured once, before ducking, and used as the base for every later volume change, so
		/// switching panels never compounds the reduction.
		/// </summary>
		float oldMusicVolume;


		public OverlayScene(EditorScene editor)
		{
			Editor = editor;

			SetLayer(0, new Monocle.Layer());

			// Must be read before the multiplication on the next line, or End would restore the
			// already lowered value.
			oldMusicVolume = Music.MasterVolume;
			Music.MasterVolume *= MUSIC_DUCK;

			ModeUI = new List<Entity>();

			// Passes first = true because ModeUI is still empty; without it, a mode equal to the
			// stored one would skip building any widgets.
			SetMode(Mode, true);
		}

		public override void Begin()
		{
			Add(new OverlayBG(this));
			Add(new OverlayExit(new Vector2(120, 620)));
			Add(new SaveGem());

			// One button per enum value, stacked 40 px apart from y = 140, so value 3 lands at y =
			// 260.
			int modes = Calc.EnumLength(typeof(Modes));
			for (int i = 0; i < modes; i++)
				Add(new OverlayModeButton(new Vector2(120, 140 + 40 * i), (Modes)i));

			base.Begin();

			Sounds.ed_overlayOn.Play(160);
		}

		public override void End()
		{
			base.End();

			// Undoes both the constructor's ducking and any full-volume setting made by the Music
			// panel.
			Music.MasterVolume = oldMusicVolume;

			Sounds.ed_overlayOff.Play(160);
		}

		public override void Update()
		{
			//exit overlay
			if (FocusedTextBox == null && (MInput.Keyboard.Pressed(Keys.Enter) || MInput.Keyboard.Pressed(Keys.Space)))
				Exit();

			//ctrl-s to save
			if (Ctrl && MInput.Keyboard.Pressed(Keys.S))
				Editor.Save();

			// The editor is not the active scene while the overlay is shown, so its autosave timer
			// is driven from here.
			Editor.UpdateAutosave();
			
			base.Update();
		}

		public override void Render()
		{
			// Drawing the editor first lets the overlay entities from base.Render appear over the
			// level being edited.
			Editor.Render();

			base.Render();
		}

		public void Exit()
		{
			// Hands control back to the editor scene, then lets the editor react to the overlay
			// closing.
			Engine.Instance.Scene = Editor;
			Editor.ReturnFromOverlay();
		}

		public override void HandleGraphicsReset()
		{
			base.HandleGraphicsReset();

			// Forwarded because the editor is inactive but still renders through this scene, so
			// its graphics resources must be rebuilt too.
			Editor.HandleGraphicsReset();
		}

		public override void HandleGraphicsDispose()
		{
			base.HandleGraphicsDispose();

			Editor.HandleGraphicsDispose();
		}

		/// <summary>
		/// Stored on the editor rather than here, so a new overlay instance opens on the panel last
		/// used.
		/// </summary>
		public Modes Mode
		{
			get { return Editor.OverlayMode; }
			set { Editor.OverlayMode = value; }
		}

		public void SetMode(Modes mode, bool first = false)
		{
			// Reselecting the current mode does nothing unless first forces a rebuild.
			if (Mode != mode || first)
			{
			//change mode
				Mode = mode;
				
				//set name
				if (mode == Modes.SolidTiles)
					ModeName = "SOLID TILES";
				else if (mode == Modes.BGTiles)
					ModeName = "BG TILES";
				else
					ModeName = mode.ToString().ToUpperInvariant();

			//remove old ui
				Remove(ModeUI);
				// Both steps are needed: Remove takes the old widgets out of the scene, and Clear
				// keeps the list from carrying them into the next Add.
				ModeUI.Clear();

			//add initial ui
				switch (mode)
				{
					case Modes.Tower:
						InitModeTower();
						break;

					case Modes.Levels:
						InitModeLevels();
						break;

					case Modes.Treasure:
						InitModeTreasure();
						break;

					case Modes.Icon:
						InitModeIcon();
						break;
					
					case Modes.Map:
						InitModeMap();
						break;
					
					case Modes.Music:
						InitModeMusic();
						break;

					case Modes.SolidTiles:
						InitModeSolidTiles();
						break;

					case Modes.BGTiles:
						InitModeBGTiles();
						break;

					case Modes.Background:
						InitModeBackground();
						break;

					case Modes.Variants:
						InitModeVariants();
						break;

					// Any value added to Modes needs its own case here, or selecting it throws.
					default:
						throw new Exception("No initializer for mode!");
				}

			//open UI
				Add(ModeUI);

				// The Music panel plays at the captured volume so previews are heard in full;
				// every other panel returns to the ducked level.
				if (mode == Modes.Music)
					Music.MasterVolume = oldMusicVolume;
				else
					Music.MasterVolume = oldMusicVolume*MUSIC_DUCK;
			}
		}

		void InitModeTower()
		{
			// The delegate writes each edit straight into the tower, so there is no separate apply
			// step.
			OverlayTextBox titleBox = new OverlayTextBox(new Vector2(600, 130), "TITLE:", Editor.Tower.Title, 140, delegate(string s) {
				Editor.Tower.Title = s;
			});
			ModeUI.Add(titleBox);

			OverlayTextBox authorBox = new OverlayTextBox(new Vector2(600, 210), "AUTHOR:", Editor.Tower.Author, 180, delegate(string s) {
				Editor.Tower.Author = s;
			});
			ModeUI.Add(authorBox);

			// Checked maps to Dark and unchecked always to Normal, so unchecking replaces whatever
			// world the tower had.
			OverlayPictureCheckbox darkWorldButton = new OverlayPictureCheckbox(new Vector2(500,450), "DARK WORLD", TFGame.EditorAtlas["overlay/tower/darkWorld"], Editor.Tower.World == TowerTheme.Worlds.Dark, delegate(bool b) {
				Editor.Tower.World = b ? TowerTheme.Worlds.Dark : TowerTheme.Worlds.Normal;
			});
			ModeUI.Add(darkWorldButton);

			OverlayPictureCheckbox coldButton = new OverlayPictureCheckbox(new Vector2(700,450), "COLD", TFGame.EditorAtlas["overlay/tower/cold"], Editor.Tower.Cold, delegate(bool b) {
				Editor.Tower.Cold = b;
			});
			ModeUI.Add(coldButton);

			OverlayTowerDarknessSlider slider = new OverlayTowerDarknessSlider(new Vector2(500, 680));
			ModeUI.Add(slider);

			OverlayTowerLanterns lanterns = new OverlayTowerLanterns(new Vector2(700, 670));
			ModeUI.Add(lanterns);
		}

		void InitModeLevels()
		{
			OverlayLevelManager manager = new OverlayLevelManager(this);
			ModeUI.Add(manager);

			// Always builds 24 slots; slots at or past Levels.Count get a null level, for example
			// slots 5 to 23 when the tower has 5 levels.
			for (int i = 0; i < 24; i++)
			{
				Level level = null;
				if (i < Editor.Tower.Levels.Count)
					level = Editor.Tower.Levels[i];
				
				Vector2 pos = OverlayLevelButton.GetPosition(i);
				OverlayLevelButton button = new OverlayLevelButton(manager, pos, level, i);

				// Each button is added both to the scene list and to the manager, which the
				// manager needs to coordinate the level slots.
				ModeUI.Add(button);
				manager.Add(button);
			}
		}

		void InitModeTreasure()
		{
			OverlayTreasureDisplay display = new OverlayTreasureDisplay(new Vector2(600, 120));

			Vector2 pos;
			OverlayTreasurePreset preset;
			for (int i = 0; i < 16; i++)
			{
				// Sixteen presets in two rows of eight, 80 px apart; i = 9 gives x = 320 + 1 * 80
				// = 400 and y = 590 + 1 * 80 = 670.
				pos = new Vector2(320 + i % 8 * 80, 590 + i / 8 * 80);
				preset = new OverlayTreasurePreset(display, pos, i);
				ModeUI.Add(preset);
			}

			// Each row resets pos and then steps 100 px right per pickup, so this row of five runs
			// from x = 400 to x = 800.
			pos = new Vector2(400, 255);
			OverlayTreasureButton treasure = new OverlayTreasureButton(display, pos, Pickups.Arrows, TFGame.EditorAtlas["overlay/treasure/extraArrows"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.BombArrows, TFGame.EditorAtlas["overlay/treasure/bombArrows"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.LaserArrows, TFGame.EditorAtlas["overlay/treasure/laserArrows"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.BrambleArrows, TFGame.EditorAtlas["overlay/treasure/brambleArrows"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.DrillArrows, TFGame.EditorAtlas["overlay/treasure/drillArrows"]);
			ModeUI.Add(treasure);

			pos = new Vector2(400, 325);
			treasure = new OverlayTreasureButton(display, pos, Pickups.BoltArrows, TFGame.EditorAtlas["overlay/treasure/boltArrows"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.SuperBombArrows, TFGame.EditorAtlas["overlay/treasure/superBombArrows"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.FeatherArrows, TFGame.EditorAtlas["overlay/treasure/featherArrows"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.TriggerArrows, TFGame.EditorAtlas["overlay/treasure/triggerArrows"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.PrismArrows, TFGame.EditorAtlas["overlay/treasure/prismArrows"]);
			ModeUI.Add(treasure);

			// This row holds four items and starts 50 px further right than the five-item rows.
			pos = new Vector2(450, 395);
			treasure = new OverlayTreasureButton(display, pos, Pickups.Shield, TFGame.EditorAtlas["overlay/treasure/shield"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.Wings, TFGame.EditorAtlas["overlay/treasure/wings"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.SpeedBoots, TFGame.EditorAtlas["overlay/treasure/speedBoots"]);
			ModeUI.Add(treasure);
			
			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.Mirror, TFGame.EditorAtlas["overlay/treasure/lookingGlass"]);
			ModeUI.Add(treasure);

			pos = new Vector2(400, 465);
			treasure = new OverlayTreasureButton(display, pos, Pickups.TimeOrb, TFGame.EditorAtlas["overlay/treasure/timeOrb"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.DarkOrb, TFGame.EditorAtlas["overlay/treasure/darkOrb"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.LavaOrb, TFGame.EditorAtlas["overlay/treasure/lavaOrb"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.SpaceOrb, TFGame.EditorAtlas["overlay/treasure/scrollOrb"]);
			ModeUI.Add(treasure);

			pos.X += 100;
			treasure = new OverlayTreasureButton(display, pos, Pickups.Bomb, TFGame.EditorAtlas["overlay/treasure/bomb"]);
			ModeUI.Add(treasure);

			// The display is added after all the buttons that reference it, which keeps it later
			// in the list than they are.
			ModeUI.Add(display);

			OverlayTreasureSlider slider = new OverlayTreasureSlider(display);
			ModeUI.Add(slider);
		}

		void InitModeIcon()
		{
			// Inside this method the local editor is the icon editor widget, which hides the
			// Editor field; the tool buttons below receive this widget.
			OverlayIconEditor editor = new OverlayIconEditor(new Vector2(538, 360));
			ModeUI.Add(editor);

			OverlayIconPreview preview = new OverlayIconPreview(new Vector2(858, 180));
			ModeUI.Add(preview);

			int count = Calc.EnumLength(typeof(MapButton.TowerType));
			MapButton.TowerType type;
			OverlayIconTile tile;
			// Stops at count - 1, so the last TowerType value gets no tile; tiles stack 70 px
			// apart, for example i = 2 at y = 430.
			for (int i = 0; i < count - 1; i++)
			{
				type = (MapButton.TowerType)i;
				tile = new OverlayIconTile(new Vector2(833, 290 + (70 *i)), MapButton.GetBlockTexture(type), type);

				ModeUI.Add(tile);
			}

			OverlayIconRandomize randomize = new OverlayIconRandomize(editor, new Vector2(340, 650));
			ModeUI.Add(randomize);
			OverlayIconClear clear = new OverlayIconClear(editor, new Vector2(420, 650));
			ModeUI.Add(clear);
			OverlayIconUndo undo = new OverlayIconUndo(editor, new Vector2(500, 650));
			ModeUI.Add(undo);
			OverlayIconRedo redo = new OverlayIconRedo(editor, new Vector2(570, 650));
			ModeUI.Add(redo);
		}

		void InitModeMap()
		{
			OverlayMapView map = new OverlayMapView(new Vector2(600, 360));

			ModeUI.Add(map);
		}

		void InitModeMusic()
		{
			OverlayMusicDisplay display = new OverlayMusicDisplay(new Vector2(600, 160));
			ModeUI.Add(display);

			OverlayMusicPreview preview = new OverlayMusicPreview(new Vector2(750, 160));
			ModeUI.Add(preview);

			Vector2 pos;
			OverlayMusicButton button;
			
			// The first row holds song indices 0 to 7 at x = 320 to 880.
			for (int i = 0; i < 8; i++)
			{
				pos = new Vector2(320 + (i * 80), 380);
				button = new OverlayMusicButton(display, pos, i);
				ModeUI.Add(button);
			}

			// The second row holds nine buttons starting 40 px further left than the first row.
			for (int i = 0; i < 9; i++)
			{
				pos = new Vector2(280 + (i * 80), 460);

                // Slots 0 to 3 map to indices 8 to 11, slot 4 is the named "GauntletA" entry, and
                // slots 5 to 8 map to 12 to 15, for example slot 6 gives 6 - 5 + 12 = 13.
                if (i < 4)
                    button = new OverlayMusicButton(display, pos, i + 8);
                else if (i == 4)
                    button = new OverlayMusicButton(display, pos, "GauntletA");
                else
                    button = new OverlayMusicButton(display, pos, i - 5 + 12);

				ModeUI.Add(button);
			}

			OverlayCustomMusicButton custom = new OverlayCustomMusicButton(display, new Vector2(415, 570));
			ModeUI.Add(custom);

			// The second delegate enables the button only while the tower uses custom music; the
			// first imports a file chosen in a blocking dialog.
			OverlayTextButton import = new OverlayTextButton(new Vector2(555, 630), "IMPORT", delegate
			{
				XNAFileDialog.StartDirectory = null;
				if (XNAFileDialog.ShowDialogSynchronous("Load a .wav file", null))
				{
					// A null result leaves the tower untouched; otherwise the data is stored, the
					// tower is marked dirty, and the editor's music and the panel display are
					// refreshed.
					string data = CustomData.FileToString(XNAFileDialog.Path, 50000);
					if (data != null)
					{
						Editor.Tower.CustomMusic.Data = data;
						Editor.Tower.SetDirty();
						Editor.RefreshMusic();
						display.Refresh();

						// The new track is previewed unless the current song is "TheTale".
						if (Music.CurrentSong != "TheTale")
							Editor.PreviewMusic();
					}
				}
			}, delegate
			{ return Editor.Tower.Music == "Custom"; });
			ModeUI.Add(import);

			// Export writes out the stored custom data as it is and changes nothing on the tower.
			OverlayTextButton export = new OverlayTextButton(new Vector2(715, 630), "EXPORT", delegate
			{
				XNAFileDialog.StartDirectory = null;
				if (XNAFileDialog.ShowDialogSynchronous("Save a .wav file", "music.wav"))
				{
					CustomData.StringToFile(Editor.Tower.CustomMusic.Data, XNAFileDialog.Path);
				}
			}, delegate
			{ return Editor.Tower.Music == "Custom"; });
			ModeUI.Add(export);
		}

		void InitModeSolidTiles()
		{
			OverlaySolidTilesDisplay display = new OverlaySolidTilesDisplay(new Vector2(600, 195));
			ModeUI.Add(display);

			Vector2 pos;
			OverlaySolidTilesButton button;

			for (int i = 0; i < 8; i++)
			{
				pos = new Vector2(320 + (i * 80), 380);
				button = new OverlaySolidTilesButton(display, pos, i);
				ModeUI.Add(button);
			}

			for (int i = 0; i < 9; i++)
			{
				pos = new Vector2(280 + (i * 80), 460);

                // This uses the same slot mapping as the music panel: indices 8 to 11, then
                // "GauntletA", then 12 to 15.
                if (i < 4)
                    button = new OverlaySolidTilesButton(display, pos, i + 8);
                else if (i == 4)
                    button = new OverlaySolidTilesButton(display, pos, "GauntletA");
                else
                    button = new OverlaySolidTilesButton(display, pos, i - 5 + 12);
				
				ModeUI.Add(button);
			}

			OverlayCustomSolidTilesButton custom = new OverlayCustomSolidTilesButton(display, new Vector2(415, 570));
			ModeUI.Add(custom);

			OverlayTextButton import = new OverlayTextButton(new Vector2(555, 630), "IMPORT", delegate
			{
				XNAFileDialog.StartDirectory = null;
				if (XNAFileDialog.ShowDialogSynchronous("Load a tileset PNG file", null))
				{
					// This calls the same loader as the music import with a different second
					// argument; a null result aborts the import.
					string data = CustomData.FileToString(XNAFileDialog.Path, 50);
					if (data != null)
					{
						Editor.Tower.CustomTileset.Data = data;
						Editor.Tower.SetDirty();
						Editor.RefreshTileset();
						display.Refresh();

						// The solids layer UI keeps its own copy of the tileset, so it is
						// refreshed separately after the editor's refresh.
						Editor.SolidsLayerUI.RefreshTileset();
					}
				}
			}, delegate
			{ return Editor.Tower.Tileset == "Custom"; });
			ModeUI.Add(import);

			OverlayTextButton export = new OverlayTextButton(new Vector2(715, 630), "EXPORT", delegate
			{
				XNAFileDialog.StartDirectory = null;
				if (XNAFileDialog.ShowDialogSynchronous("Save a tileset PNG file", "tileset.png"))
				{
					CustomData.StringToFile(Editor.Tower.CustomTileset.Data, XNAFileDialog.Path);
				}
			}, delegate
			{ return Editor.Tower.Tileset == "Custom"; });
			ModeUI.Add(export);
		}

		void InitModeBGTiles()
		{
			OverlayBGTilesDisplay display = new OverlayBGTilesDisplay(new Vector2(600, 190));
			ModeUI.Add(display);

			Vector2 pos;
			OverlayBGTilesButton button;

			for (int i = 0; i < 8; i++)
			{
				pos = new Vector2(320 + (i * 80), 380);
				button = new OverlayBGTilesButton(display, pos, i);
				ModeUI.Add(button);
			}

			for (int i = 0; i < 9; i++)
			{
				pos = new Vector2(280 + (i * 80), 460);

                // This uses the same slot mapping as the music panel, applied to background
                // tilesets.
                if (i < 4)
                    button = new OverlayBGTilesButton(display, pos, i + 8);
                else if (i == 4)
                    button = new OverlayBGTilesButton(display, pos, "GauntletA");
                else
                    button = new OverlayBGTilesButton(display, pos, i - 5 + 12);
				
				ModeUI.Add(button);
			}

			OverlayCustomBGTilesButton custom = new OverlayCustomBGTilesButton(display, new Vector2(415, 570));
			ModeUI.Add(custom);

			OverlayTextButton import = new OverlayTextButton(new Vector2(555, 630), "IMPORT", delegate
			{
				XNAFileDialog.StartDirectory = null;
				if (XNAFileDialog.ShowDialogSynchronous("Load a background tileset PNG file", null))
				{
					string data = CustomData.FileToString(XNAFileDialog.Path, 50);
					if (data != null)
					{
						Editor.Tower.CustomBGTileset.Data = data;
						Editor.Tower.SetDirty();
						Editor.RefreshBGTileset();
						display.Refresh();

						// These three editor parts each draw from the background tileset, so all
						// of them are refreshed after a successful import.
						Editor.BGLayerUI.RefreshTileset();
						Editor.TilesLayerUI.RefreshTileset();
						Editor.TileSelector.RefreshTileset();
					}
				}
			}, delegate
			{ return Editor.Tower.BGTileset == "Custom"; });
			ModeUI.Add(import);

			OverlayTextButton export = new OverlayTextButton(new Vector2(715, 630), "EXPORT", delegate
			{
				XNAFileDialog.StartDirectory = null;
				if (XNAFileDialog.ShowDialogSynchronous("Save a background tileset PNG file", "backgroundTileset.png"))
				{
					CustomData.StringToFile(Editor.Tower.CustomBGTileset.Data, XNAFileDialog.Path);
				}
			}, delegate
			{ return Editor.Tower.BGTileset == "Custom"; });
			ModeUI.Add(export);
		}

		void InitModeBackground()
		{
			OverlayBackgroundDisplay display = new OverlayBackgroundDisplay(new Vector2(600, 195));
			ModeUI.Add(display);

			Vector2 pos;
			OverlayBackgroundButton button;

			for (int i = 0; i < 8; i++)
			{
				pos = new Vector2(320 + (i * 80), 380);
				button = new OverlayBackgroundButton(display, pos, i);
				ModeUI.Add(button);
			}

			for (int i = 0; i < 9; i++)
			{
				pos = new Vector2(280 + (i * 80), 460);

                // This uses the same slot mapping as the music panel, applied to backgrounds.
                if (i < 4)
                    button = new OverlayBackgroundButton(display, pos, i + 8);
                else if (i == 4)
                    button = new OverlayBackgroundButton(display, pos, "GauntletA");
                else
                    button = new OverlayBackgroundButton(display, pos, i - 5 + 12);
				
				ModeUI.Add(button);
			}

			OverlayCustomBackgroundButton custom = new OverlayCustomBackgroundButton(display, new Vector2(415, 570));
			ModeUI.Add(custom);

			OverlayTextButton import = new OverlayTextButton(new Vector2(555, 630), "IMPORT", delegate
			{
				XNAFileDialog.StartDirectory = null;
				if (XNAFileDialog.ShowDialogSynchronous("Load a background PNG file", null))
				{
					string data = CustomData.FileToString(XNAFileDialog.Path, 200);
					if (data != null)
					{
						// On success the stored image is replaced, and both the panel display and
						// the editor's live background are refreshed.
						Editor.Tower.CustomBackground.Data = data;
						Editor.Tower.SetDirty();
						Editor.RefreshBackground();
						display.Refresh();

						Editor.Background.Refresh();
					}
				}
			}, delegate
			{ return Editor.Tower.Background == "Custom"; });
			ModeUI.Add(import);

			OverlayTextButton export = new OverlayTextButton(new Vector2(715, 630), "EXPORT", delegate
			{
				XNAFileDialog.StartDirectory = null;
				if (XNAFileDialog.ShowDialogSynchronous("Save a background PNG file", "background.png"))
				{
					CustomData.StringToFile(Editor.Tower.CustomBackground.Data, XNAFileDialog.Path);
				}
			}, delegate
			{ return Editor.Tower.Background == "Custom"; });
			ModeUI.Add(export);

			// Each weather checkbox sets one flag, refreshes both the preview and the editor
			// background, and marks the tower dirty; it is enabled only for a custom background.
			OverlayCheckbox rainCb = new OverlayCheckbox(new Vector2(340, 670), "RAIN", Editor.Tower.CustomBackground.Rain, delegate(bool b)
			{
				Editor.Tower.CustomBackground.Rain = b;
				display.Refresh();
				Editor.Background.Refresh();
				Editor.Tower.SetDirty();
			}, delegate
			{ return Editor.Tower.Background == "Custom"; });
			ModeUI.Add(rainCb);

			// NextSpot from the previous checkbox sets this one's x, so the row of six packs left
			// to right from x = 340.
			OverlayCheckbox windCb = new OverlayCheckbox(new Vector2(rainCb.NextSpot, 670), "WIND", Editor.Tower.CustomBackground.Wind, delegate(bool b)
			{
				Editor.Tower.CustomBackground.Wind = b;
				display.Refresh();
				Editor.Background.Refresh();
				Editor.Tower.SetDirty();
			}, delegate
			{ return Editor.Tower.Background == "Custom"; });
			ModeUI.Add(windCb);

			OverlayCheckbox fogCb = new OverlayCheckbox(new Vector2(windCb.NextSpot, 670), "FOG", Editor.Tower.CustomBackground.Fog, delegate(bool b)
			{
				Editor.Tower.CustomBackground.Fog = b;
				display.Refresh();
				Editor.Background.Refresh();
				Editor.Tower.SetDirty();
			}, delegate
			{ return Editor.Tower.Background == "Custom"; });
			ModeUI.Add(fogCb);

			OverlayCheckbox wavyCb = new OverlayCheckbox(new Vector2(fogCb.NextSpot, 670), "WAVE", Editor.Tower.CustomBackground.Wavy, delegate(bool b)
			{
				Editor.Tower.CustomBackground.Wavy = b;
				display.Refresh();
				Editor.Background.Refresh();
				Editor.Tower.SetDirty();
			}, delegate
			{ return Editor.Tower.Background == "Custom"; });
			ModeUI.Add(wavyCb);

			OverlayCheckbox waterCb = new OverlayCheckbox(new Vector2(wavyCb.NextSpot, 670), "WATER", Editor.Tower.CustomBackground.Water, delegate(bool b)
			{
				Editor.Tower.CustomBackground.Water = b;
				display.Refresh();
				Editor.Background.Refresh();
				Editor.Tower.SetDirty();
			}, delegate
			{ return Editor.Tower.Background == "Custom"; });
			ModeUI.Add(waterCb);

			OverlayCheckbox snowCb = new OverlayCheckbox(new Vector2(waterCb.NextSpot, 670), "SNOW", Editor.Tower.CustomBackground.Snow, delegate(bool b)
			{
				Editor.Tower.CustomBackground.Snow = b;
				display.Refresh();
				Editor.Background.Refresh();
				Editor.Tower.SetDirty();
			}, delegate
			{ return Editor.Tower.Background == "Custom"; });
			ModeUI.Add(snowCb);
		}

		void InitModeVariants()
		{
			OverlayRecommendedModeButton recommend = new OverlayRecommendedModeButton(new Vector2(600, 100));
			ModeUI.Add(recommend);
			ModeUI.Add(new OverlayTournamentRules(new Vector2(800, 90)));
			
			Vector2 pos = new Vector2(350, 90);

			// Counts buttons placed in the current row; it resets at each header and after every
			// eleventh button.
			int columnTop = 0;
			OverlayVariantHeader header;

			// Set when a row wraps so that a header coming straight after the wrap does not add a
			// second 50 px gap.
			bool skipPosYOffset = false;

			foreach (Variant variant in Editor.Tower.Variants.Variants)
			{
				// Iteration stops here, so this variant and every later one in the list get no
				// button.
				if (variant.Title == "IGNORE TOWER ITEM SET")
					break;
				
				//Header
				if (!string.IsNullOrEmpty(variant.Header))
				{
					// A header starts a new block: X returns to 350, Y moves down 50 unless a wrap
					// already did, and buttons start 30 px below the header.
					columnTop = 0;
					pos.X = 350;
					if (!skipPosYOffset)
						pos.Y += 50;
					ModeUI.Add(new OverlayVariantHeader(pos, variant.Header));
					pos += new Vector2(0, 30);
				}
				// Cleared after every variant, so the skip applies only when the variant right
				// after a wrap carries a header.
				skipPosYOffset = false;
				
				//Exclude No Hazards
				if (variant.Title != "NO HAZARDS")
				{
					OverlayVariantButton vb = new OverlayVariantButton(pos, variant);
					ModeUI.Add(vb);
					
					columnTop++;
					// Eleven buttons fit per row, 50 px apart from x = 350 to 850; the eleventh
					// wraps to x = 350 one row (50 px) lower.
					if (columnTop == 11)
					{
						columnTop -= 11;
						pos.X = 350;
						skipPosYOffset = true;
						pos.Y += 50;
					}
					else
						pos.X += 50;
				}
			}

			// Arrow shuffle is not taken from the variant list; it gets its own fixed header, with
			// its button offset 30 px right and 30 px down from that header.
			pos = new Vector2(590, 560);
			header = new OverlayVariantHeader(pos, "POWERUPS");
			ModeUI.Add(header);
			OverlayVariantButton arrowSwap = new OverlayVariantButton(pos + new Vector2(30, 30), Editor.Tower.Variants.ArrowShuffle);
			ModeUI.Add(arrowSwap);
		}
	}
}
