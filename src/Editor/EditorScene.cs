/*
 * Runs the tower level editor as one scene. It builds the toolbar, level navigation, layer
 * selectors, actor palette and tile selector once, then routes toolbar and hotkey actions into
 * undoable agents on the current level's AgentStack. It loads and disposes custom textures and
 * music for the open tower. Save, open and new flows go through confirmation scenes when there are
 * unsaved changes, and a countdown autosaves a tower that already has a file name. SetLevel and
 * the Refresh methods must run again whenever the Tower object is replaced, because the layer UIs
 * and buttons hold onto the previous tower's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;
using System.Xml;

namespace TowerFall.Editor {
    public class EditorScene : EditorBase {
        public const int MAX_LEVELS = 24;
        /// <summary>
        /// Counted down by Engine.TimeMult in each UpdateAutosave call, so 20 * 60 = 1200 units; at
        /// a TimeMult of 1 that is 1200 updates between autosave checks.
        /// </summary>
        private const float AUTOSAVE_TIME = 20f * 60f;

        public readonly static Color SelectedColor = Calc.HexToColor("88FF51");
        public readonly static Vector2 LevelUIPosition = new Vector2(310, 60);
        public readonly static Color DeleteColor = Calc.HexToColor("FF633D");
        /// <summary>
        /// Cycled by ToolbarGrid. The fourth entry is transparent, so one step of the cycle hides
        /// the grid lines without needing a separate on/off flag.
        /// </summary>
        private readonly static Color[] GridColors = new Color[] {
            Color.Yellow,
            Color.Cyan,
            Color.Magenta,
            Color.Transparent,
        };

        public Tower Tower { get; private set; }

        /// <summary>
        /// Public mode value that is only stored here; nothing in this class reads it.
        /// </summary>
        public OverlayScene.Modes OverlayMode;

        // Level
        public int LevelIndex { get; private set; }

        public Level CurrentLevel { get; private set; }

        public Level PreviousLevel { get; private set; }

        public Level NextLevel { get; private set; }

        public EditorLevelLayer LevelLayer { get; private set; }

        // Brushes
        public ActorData ActorBrush;

        public TilesBrush TilesBrush;


        // Layers
        public BGLayerUI BGLayerUI { get; private set; }

        public TilesLayerUI TilesLayerUI { get; private set; }

        public SolidsLayerUI SolidsLayerUI { get; private set; }

        public ActorsLayerUI ActorsLayerUI { get; private set; }


        public LevelBackground Background { get; private set; }

        public TileSelector TileSelector { get; private set; }

        public bool Autosaving { get; private set; }

        public bool Autosaved { get; private set; }

        // UI
        public ParticleSystem Particles { get; private set; }

        public LevelTitleDisplay LevelTitleDisplay { get; private set; }

        private LevelGrid levelGrid;
        private TowerOverlayButton overlayButton;
        private LevelLeftButton levelLeftButton;
        private LevelRightButton levelRightButton;
        /// <summary>
        /// Starts at 1 and drops to 0 during the first updates; Render uses it as the alpha of a
        /// black full-screen rectangle to fade the editor in.
        /// </summary>
        private float fadeCounter;
        /// <summary>
        /// Set after the first Begin so that a later Begin, run when the scene is made current
        /// again after a confirm dialog, keeps the existing UI entities instead of adding a second
        /// copy.
        /// </summary>
        private bool hasBegun;
        /// <summary>
        /// Index into GridColors, always kept in the range 0 to GridColors.Length - 1 by the modulo
        /// in ToolbarGrid.
        /// </summary>
        private int gridColorIndex;
        /// <summary>
        /// The palette entry built for the "BGLantern" actor, kept so RefreshLanternGraphics can
        /// redraw its image when the tower's lantern style changes.
        /// </summary>
        private ActorSelector lanternSelector;
        private float autosaveCounter;

        public EditorScene(Tower tower)
            : base() {
            // The level layer sits at index -1 and the default Monocle layer at 0.
            this.SetLayer(-1, LevelLayer = new EditorLevelLayer());
            this.SetLayer(0, new Monocle.Layer());
            if (tower == null) {
                // Tower has not been set yet on a new instance, so a null argument always yields a
                // fresh empty tower.
                if (Tower == null) {
                    Tower = new Tower();
                }
            } else {
                Tower = tower;
            }
            ActorBrush = null;
            // Must run before Begin, whose palette loop enumerates ActorData.Data.
            ActorData.Init();

            this.fadeCounter = 1;

            // Builds any custom textures and music the starting tower asks for before the first
            // frame.
            RefreshCustomAssets();
            this.Autosaving = true;
            // Autosave starts enabled with a full countdown, but UpdateAutosave does nothing until
            // the tower has a file name.
            this.autosaveCounter = AUTOSAVE_TIME;
        }

        public override void Begin() {
            if (!hasBegun) {
                // Particles
                Particles = new ParticleSystem(0, -100000000, 1000);
                Add(Particles);

                Add(new EditorBG());
                Add(new EditorTutorial());
                this.Add(new SaveGem());
                this.Add(new ActorWeightBar());

                // Toolbar Construction
                float toolbarx = 32;
                // Exit
                var btn = new ToolbarButton(new Vector2(toolbarx, 30), "EXIT", "quit", false, ToolbarQuit, null);
                RegisterHotkey(btn, Keys.Escape, false, false);
                Add(btn);

                toolbarx += 65;
                // New
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "NEW", "new", true, ToolbarNew, null);
                RegisterHotkey(btn, Keys.N, true, false);
                Add(btn);

                toolbarx += 50;
                // Open
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "OPEN", "open", true, ToolbarOpen, null);
                RegisterHotkey(btn, Keys.O, true, false);
                Add(btn);

                toolbarx += 50;
                // Save
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "SAVE", "save", true, ToolbarSave, null);
                RegisterHotkey(btn, Keys.S, true, false);
                Add(btn);

                toolbarx += 65;
                // Undo
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "UNDO", "undo", false,
                    ToolbarUndo,
                    () => {
                        // Read each time it is called, so the button follows whichever level is
                        // current rather than the one active when Begin ran.
                        return CurrentLevel.AgentStack.CanUndo;
                    },
                    null
                );
                RegisterHotkey(btn, Keys.Z, true, true);
                Add(btn);

                toolbarx += 50;
                // Redo
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "REDO", "redo", false,
                    ToolbarRedo,
                    () => {
                        return CurrentLevel.AgentStack.CanRedo;
                    },
                    null
                );
                RegisterHotkey(btn, Keys.Y, true, true);
                Add(btn);

                toolbarx += 65;
                // Symmetry
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "SYMMETRY", "symmetry", true,
                    ToolbarSymmetry, null, "symmetryFlipped");
                RegisterHotkey(btn, Keys.F, true, false);
                Add(btn);

                // Each shift button is bound to an arrow key with both flags set; the level
                // buttons below bind Left and Right again with different flags.
                toolbarx += 65;
                // Shift Left
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "SHIFT", "shiftLeft", false, ToolbarShiftLeft, null);
                RegisterHotkey(btn, Keys.Left, true, true);
                Add(btn);

                toolbarx += 50;
                // Shift Right
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "SHIFT", "shiftRight", false, ToolbarShiftRight, null);
                RegisterHotkey(btn, Keys.Right, true, true);
                Add(btn);

                toolbarx += 50;
                // Shift Up
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "SHIFT", "shiftUp", false, ToolbarShiftUp, null);
                RegisterHotkey(btn, Keys.Up, true, true);
                Add(btn);

                toolbarx += 50;
                // Shift Down
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "SHIFT", "shiftDown", false, ToolbarShiftDown, null);
                RegisterHotkey(btn, Keys.Down, true, true);
                Add(btn);

                toolbarx += 65;
                // Clear Layer
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "CLEAR LAYER", "clearLayer", false, ToolbarClearLayer, null);
                RegisterHotkey(btn, Keys.Delete, false, false);
                Add(btn);

                toolbarx += 65;
                // Grid
                btn = new ToolbarButton(new Vector2(toolbarx, 30), "GRID", "grid", true, ToolbarGrid, null);
                RegisterHotkey(btn, Keys.G, false, false);
                Add(btn);

                // Tower Overlay
                overlayButton = new TowerOverlayButton(new Vector2(LevelUIPosition.X / 2, 100));
                Add(overlayButton);
                RegisterHotkey(overlayButton, Keys.Enter, false, false);

                // Play
                var playbtn = new PlayButton(new Vector2(LevelUIPosition.X / 2, 680));
                Add(playbtn);
                RegisterHotkey(playbtn, Keys.Space, false, false);

                // Level Title Display
                Add(LevelTitleDisplay = new LevelTitleDisplay(new Vector2(LevelUIPosition.X / 2, 160)));

                // Level Selector
                Add(levelLeftButton = new LevelLeftButton(new Vector2(LevelUIPosition.X / 2 - 120, 160)));
                // Left and Right are also bound to the shift buttons with a different first flag,
                // and the bracket keys give a second binding for level stepping.
                RegisterHotkey(levelLeftButton, Keys.Left, false, true);
                RegisterHotkey(levelLeftButton, Keys.OemOpenBrackets, false, true);
                Add(levelRightButton = new LevelRightButton(new Vector2(LevelUIPosition.X / 2 + 120, 160)));
                RegisterHotkey(levelRightButton, Keys.Right, false, true);
                RegisterHotkey(levelRightButton, Keys.OemCloseBrackets, false, true);

                // Layer Selectors
                var layerBtn = new LayerSelectButton(new Vector2(40, 300), 0);
                RegisterHotkey(layerBtn, Keys.D1, false, false);
                Add(layerBtn);
                layerBtn = new LayerSelectButton(new Vector2(115, 300), 1);
                RegisterHotkey(layerBtn, Keys.D2, false, false);
                Add(layerBtn);
                layerBtn = new LayerSelectButton(new Vector2(190, 300), 2);
                RegisterHotkey(layerBtn, Keys.D3, false, false);
                Add(layerBtn);
                layerBtn = new LayerSelectButton(new Vector2(265, 300), 3);
                RegisterHotkey(layerBtn, Keys.D4, false, false);
                Add(layerBtn);

                // Layer Sub Toolbars
                Add(BGLayerUI = new BGLayerUI());
                Add(TilesLayerUI = new TilesLayerUI());
                Add(SolidsLayerUI = new SolidsLayerUI());
                Add(ActorsLayerUI = new ActorsLayerUI());

                // Actor Palette
                int num = 0;
                foreach (KeyValuePair<string, ActorData> kvp in ActorData.Data) {
                    var selector = new ActorSelector(LevelUIPosition + new Vector2(50 + num % 12 * 50, 515 + (num / 12 * 50)), kvp.Value);
                    Add(selector);
                    num++;

                    if (kvp.Key == "BGLantern")
                        lanternSelector = selector;
                }

                // Tile Selector
                TileSelector = new TileSelector(LevelUIPosition + new Vector2(325, 565));
                Add(TileSelector);
                // S is also bound to the Save button, with the opposite flags.
                RegisterHotkey(TileSelector, Keys.W, false, true);
                RegisterHotkey(TileSelector, Keys.A, false, true);
                RegisterHotkey(TileSelector, Keys.S, false, true);
                RegisterHotkey(TileSelector, Keys.D, false, true);

                Add(Background = new LevelBackground());
                Add(levelGrid = new LevelGrid());
                levelGrid.SetColor(GridColors[0]);

                // Must come after the layer UIs, title display and level buttons exist, since
                // SetLevel calls each of them.
                SetLevel(Tower[LevelIndex], false);
                // Needs TileSelector to exist because SetActiveLayer sets its visibility; the
                // editor opens on the solids layer.
                SetActiveLayer(SolidsLayerUI);

            } else {
                // On a repeat Begin only stale particles are dropped; the level and active layer
                // stay as they were.
                Particles.Clear();
            }

            base.Begin();
            hasBegun = true;
        }

        /// <summary>
        /// Leaves the level layer's editor state and frees the custom textures and music, which
        /// this scene owns.
        /// </summary>
        protected override void EndEditor() {
            base.EndEditor();
            LevelLayer.EndEditor();
            DisposeCustomAssets();
        }

        public override void HandleGraphicsDispose() {
            // Rebuilds the custom textures and sound from the tower's stored data before the base
            // handler runs.
            RefreshCustomAssets();
            base.HandleGraphicsDispose();
        }

        public override void Update() {
            // Shared animation counter that advances with frame time and is used for actor
            // drawing.
            ActorDraw.Counter += Engine.TimeMult;

            if (fadeCounter > 0) {
                fadeCounter -= 0.1f * Engine.TimeMult;
            }

            base.Update();

            // Runs after the entities update so that an edit made this frame already counts toward
            // Tower.IsDirty when the countdown expires.
            UpdateAutosave();
        }

        public override void Render() {
            base.Render();

            if (fadeCounter > 0) {
                Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                // Covers the whole 960 by 720 screen. With a TimeMult of 1 the alpha goes 1, 0.9,
                // 0.8 and so on, and the overlay is gone after about ten updates.
                Draw.Rect(0, 0, 960, 720, Color.Black * fadeCounter);
                Draw.SpriteBatch.End();
            }

        }

        /// <summary>
        /// Exactly one of the four layer UIs becomes active when the argument is one of them. The
        /// actor palette is shown and clickable only for the actors layer, and the tile selector
        /// only for the tiles layer.
        /// </summary>
        public void SetActiveLayer(LayerUI layer) {
            BGLayerUI.SetActive(layer == BGLayerUI);
            TilesLayerUI.SetActive(layer == TilesLayerUI);
            SolidsLayerUI.SetActive(layer == SolidsLayerUI);
            ActorsLayerUI.SetActive(layer == ActorsLayerUI);

            bool togglePalette = layer is ActorsLayerUI;
            // Both Collidable and Visible are switched, so hidden palette entities also stop
            // taking clicks.
            foreach (Entity e in this[GameTags.EditorActorPalette]) {
                e.Collidable = e.Visible = togglePalette;
            }

            TileSelector.Collidable = TileSelector.Visible = (layer is TilesLayerUI);
        }

        /// <summary>
        /// Makes a level current and recomputes its neighbours. Every layer UI, the title display
        /// and both arrow buttons are told about it so they all point at the same level.
        /// </summary>
        public void SetLevel(Level level, bool silent = false) {
            CurrentLevel = level;
            // Matches by reference. A level that is not in Tower.Levels gives an index of -1.
            LevelIndex = Tower.Levels.FindIndex(
                delegate (Level l) {
                    return l == level;
                }
            );

            // With three levels at index 2, PreviousLevel is Levels[1] and NextLevel is null; at
            // index 0 PreviousLevel is null.
            if (LevelIndex == 0) {
                PreviousLevel = null;
            } else {
                PreviousLevel = Tower.Levels[LevelIndex - 1];
            }
            if (LevelIndex == Tower.Levels.Count - 1) {
                NextLevel = null;
            } else {
                NextLevel = Tower.Levels[LevelIndex + 1];
            }

            BGLayerUI.SetLevel(level);
            TilesLayerUI.SetLevel(level);
            SolidsLayerUI.SetLevel(level);
            ActorsLayerUI.SetLevel(level);

            LevelTitleDisplay.OnSetLevel(LevelIndex, Tower.Levels.Count, silent);
            levelLeftButton.OnSetLevel(this);
            levelRightButton.OnSetLevel(this);
        }

        /// <summary>
        /// If the current level is no longer in the tower, the old index is clamped to the last
        /// level. For example, with five levels at index 4 and the last one removed, Min(3, 4) = 3
        /// selects the new last level.
        /// </summary>
        public void ReturnFromOverlay() {
            if (Tower.Levels.Contains(CurrentLevel)) {
                SetLevel(CurrentLevel, true);
            } else {
                SetLevel(Tower.Levels[Math.Min(Tower.Levels.Count - 1, LevelIndex)], true);
            }
        }

        public void ReturnFromTesting(int levelIndex) {
            // Re-selects the level by index silently, so the title display is not announced again.
            SetLevel(Tower.Levels[levelIndex], true);
        }

        public void RefreshLanternGraphics() {
            // Changes the shared ActorData entry, so every lantern actor and the palette entry
            // draw with the new texture from the "actors/" path built from Tower.Lanterns.
            ActorData.Data["BGLantern"].Subtexture = TFGame.EditorAtlas["actors/" + Tower.Lanterns];
            lanternSelector.RefreshImage();
        }

        // Autosaving

        public void ToggleAutosave() {
            Autosaving = !Autosaving;

            // Turning autosave back on restarts the full countdown instead of resuming the old
            // remainder.
            if (Autosaving)
                autosaveCounter = AUTOSAVE_TIME;
        }

        public void UpdateAutosave() {
            // Autosaved is true for one update only: the update in which the countdown expired. It
            // is cleared at the start of the next call.
            if (Autosaved)
                Autosaved = false;

            // Requires an existing file name, so autosave always writes in place and never opens
            // the Save As dialog.
            if (Autosaving && Tower.LastSavedFilename != null) {
                autosaveCounter -= Engine.TimeMult;
                if (autosaveCounter <= 0) {
                    Autosaved = true;
                    // The countdown restarts even when nothing is saved, so a clean tower is
                    // checked again one full period later.
                    autosaveCounter = AUTOSAVE_TIME;

                    if (Tower.IsDirty) {
                        Save();
                        Sounds.ed_autosave.Play();
                    }
                }
            }
        }

        // Custom Assets

        public Texture2D CustomBackground { get; private set; }

        public Texture2D CustomTileset { get; private set; }

        public Texture2D CustomBGTileset { get; private set; }

        public SoundEffect CustomMusic { get; private set; }

        public SoundEffectInstance CustomMusicInstance { get; private set; }

        /// <summary>
        /// Each Refresh method first disposes the texture it built before, then builds a new one
        /// from the tower's stored data only when the setting is "Custom". For any other setting
        /// the property is left null.
        /// </summary>
        public void RefreshBackground() {
            if (CustomBackground != null) {
                CustomBackground.Dispose();
                CustomBackground = null;
            }

            if (Tower.Background == "Custom") {
                CustomBackground = CustomData.StringToTexture(Tower.CustomBackground.Data);
            }
        }

        public void RefreshTileset() {
            if (CustomTileset != null) {
                CustomTileset.Dispose();
                CustomTileset = null;
            }

            if (Tower.Tileset == "Custom") {
                CustomTileset = CustomData.StringToTexture(Tower.CustomTileset.Data);
            }
        }

        public void RefreshBGTileset() {
            if (CustomBGTileset != null) {
                CustomBGTileset.Dispose();
                CustomBGTileset = null;
            }

            if (Tower.BGTileset == "Custom") {
                CustomBGTileset = CustomData.StringToTexture(Tower.CustomBGTileset.Data);
            }
        }

        public void RefreshMusic() {
            if (CustomMusic != null) {
                CustomMusic.Dispose();
                CustomMusic = null;
                // The instance is disposed together with its SoundEffect because RefreshMusic
                // always creates the pair at the same time.
                CustomMusicInstance.Dispose();
                CustomMusicInstance = null;
            }

            if (Tower.Music == "Custom") {
                SoundEffect sfx;
                SoundEffectInstance sfxInstance;
                // Fills both out values from the tower's stored music data; the instance is what
                // PreviewMusic plays.
                CustomData.StringToSounds(Tower.CustomMusic.Data, out sfx, out sfxInstance);
                CustomMusic = sfx;
                CustomMusicInstance = sfxInstance;
            }
        }

        public void PreviewMusic() {
            if (Tower.Music != "Custom") {
                if (CustomMusicInstance != null)
                    CustomMusicInstance.Stop();
                Music.PlayImmediate(Tower.Music);
            } else {
                Music.Stop();
                CustomMusicInstance.Play();
            }
        }

        public void StopPreviewingMusic() {
            if (CustomMusicInstance != null)
                CustomMusicInstance.Stop();
            // Stops any custom preview and goes back to the named music track.
            Music.Play("TheTale");
        }

        /// <summary>
        /// Called after the tower is replaced or its custom data changes, so that all four custom
        /// resources match the tower.
        /// </summary>
        public void RefreshCustomAssets() {
            RefreshBackground();
            RefreshTileset();
            RefreshBGTileset();
            RefreshMusic();
        }

        /// <summary>
        /// Frees the same four resources as the Refresh methods but builds nothing. Setting each
        /// property to null makes a later Refresh skip the dispose step.
        /// </summary>
        public void DisposeCustomAssets() {
            if (CustomBackground != null) {
                CustomBackground.Dispose();
                CustomBackground = null;
            }

            if (CustomTileset != null) {
                CustomTileset.Dispose();
                CustomTileset = null;
            }

            if (CustomBGTileset != null) {
                CustomBGTileset.Dispose();
                CustomBGTileset = null;
            }

            if (CustomMusic != null) {
                CustomMusic.Dispose();
                CustomMusic = null;
                CustomMusicInstance.Dispose();
                CustomMusicInstance = null;
            }
        }

        // I/O
        public bool Save() {
            // An unnamed tower goes through SaveAs, so the result is false if the user cancels the
            // dialog.
            if (Tower.LastSavedFilename == null) {
                return SaveAs();
            } else {
                XmlDocument xml = Tower.ToXML();
                xml.Save(Tower.LastSavedFilename);
                // Called after the XML is written, so a failed write throws before the tower is
                // marked as saved.
                Tower.ConfirmSave();
                return true;
            }
        }

        public bool SaveAs() {
            // Set before the dialog, which blocks until it closes.
            IgnoreHotkeysFrame = true;
            XNAFileDialog.StartDirectory = WorkshopDirectory;
            // Suggests the current file name, or "custom.tower" for a tower that has never been
            // saved.
            bool result = XNAFileDialog.ShowDialogSynchronous("Save a .tower file", Tower.LastSavedFilename ?? "custom.tower");
            if (!result) {
                return false;
            } else {
                // The chosen path is stored before writing, so later Save calls and autosave write
                // to the same file.
                Tower.LastSavedFilename = XNAFileDialog.Path;
                XmlDocument xml = Tower.ToXML();
                xml.Save(Tower.LastSavedFilename);
                Tower.ConfirmSave();
                return true;
            }
        }

        public void Open() {
            IgnoreHotkeysFrame = true;
            XNAFileDialog.StartDirectory = WorkshopDirectory;
            bool result = XNAFileDialog.ShowDialogSynchronous("Load a .tower file", null);
            if (!result) {
                return;
            } else {
                // A cancelled dialog leaves the current tower untouched. After a load the file
                // path is kept so Save writes back to the opened file.
                Tower = new Tower(Calc.LoadXML(XNAFileDialog.Path));
                Tower.LastSavedFilename = XNAFileDialog.Path;
                // The first level is selected before the refreshes below, so the layer UIs already
                // point at the new tower's levels.
                SetLevel(Tower.Levels[0], false);
                // Custom assets are rebuilt before the background and tileset refreshes, so
                // anything they read through GetEditingBackground or GetEditingTileset gets the
                // new tower's textures.
                RefreshCustomAssets();
                Background.Refresh();
                SolidsLayerUI.RefreshTileset();
                BGLayerUI.RefreshTileset();
                TilesLayerUI.RefreshTileset();
                TileSelector.RefreshTileset();
                RefreshLanternGraphics();
                overlayButton.Refresh();
            }
        }

        /// <summary>
        /// Uses the same refresh sequence as Open, but with an empty tower and no file name, so
        /// autosave stays idle until the first save.
        /// </summary>
        public void New() {
            Tower = new Tower();
            SetLevel(Tower.Levels[0], false);
            RefreshCustomAssets();
            Background.Refresh();
            SolidsLayerUI.RefreshTileset();
            BGLayerUI.RefreshTileset();
            TilesLayerUI.RefreshTileset();
            TileSelector.RefreshTileset();
            RefreshLanternGraphics();
            overlayButton.Refresh();
        }

        private void ToolbarQuit() {
            Sounds.ui_clickBack.Play();
            if (Tower.IsDirty) {
                var saveconfirm = new EditorConfirm(this, "SAVE YOUR CHANGES?");
                // Leaves only when Save succeeds. Cancelling the Save As dialog keeps the confirm
                // scene open.
                saveconfirm.SetOption("SAVE AND QUIT", Calc.HexToColor("6BFF5E"), delegate {
                    Sounds.ed_buttonClick.Play();
                    if (Save())
                        Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Workshop);
                });
                saveconfirm.SetOption("QUIT", Calc.HexToColor("FF5538"), delegate {
                    Sounds.ed_buttonClick.Play();
                    Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Workshop);
                });
                saveconfirm.SetOption("CANCEL", Calc.HexToColor("FFFC5E"), delegate {
                    Sounds.ed_undo.Play();
                    // Makes this scene current again; Begin then only clears particles because
                    // hasBegun is set.
                    Engine.Instance.Scene = this;
                });
                Engine.Instance.Scene = saveconfirm;

            } else {
                Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Workshop);
            }
        }

        private void ToolbarNew() {
            if (Tower.IsDirty) {
                var newconfirm = new EditorConfirm(this, "SAVE YOUR CHANGES?");
                newconfirm.SetOption("SAVE FIRST", Calc.HexToColor("6BFF5E"), delegate {
                    Sounds.ed_buttonClick.Play();
                    // If saving fails or is cancelled, the current tower is kept and the confirm
                    // scene stays up.
                    if (Save()) {
                        New();
                        Engine.Instance.Scene = this;
                    }
                });
                newconfirm.SetOption("START A NEW TOWER", Calc.HexToColor("FF5538"), delegate {
                    Sounds.ed_buttonClick.Play();
                    New();
                    Engine.Instance.Scene = this;
                });
                newconfirm.SetOption("CANCEL", Calc.HexToColor("FFFC5E"), delegate {
                    Sounds.ed_undo.Play();
                    Engine.Instance.Scene = this;
                });
                Engine.Instance.Scene = newconfirm;
            } else {
                New();
            }
        }

        private void ToolbarOpen() {
            if (Tower.IsDirty) {
                var openconfirm = new EditorConfirm(this, "SAVE YOUR CHANGES?");
                openconfirm.SetOption("SAVE FIRST", Calc.HexToColor("6BFF5E"), delegate {
                    Sounds.ed_buttonClick.Play();
                    if (Save()) {
                        Open();
                        Engine.Instance.Scene = this;
                    }
                });
                openconfirm.SetOption("OPEN A TOWER", Calc.HexToColor("FF5538"), delegate {
                    Sounds.ed_buttonClick.Play();
                    Open();
                    Engine.Instance.Scene = this;
                });
                openconfirm.SetOption("CANCEL", Calc.HexToColor("FFFC5E"), delegate {
                    Sounds.ed_undo.Play();
                    Engine.Instance.Scene = this;
                });
                Engine.Instance.Scene = openconfirm;
            } else {
                Open();
            }
        }

        private void ToolbarSave() {
            bool result;
            // Holding Shift always asks for a new path, even when the tower already has a file
            // name.
            if (Shift)
                result = SaveAs();
            else
                result = Save();

            // The save sound plays only after a write that succeeded.
            if (result)
                Sounds.ed_save.Play();
        }

        private void ToolbarUndo() {
            if (CurrentLevel.AgentStack.CanUndo)
                CurrentLevel.AgentStack.Undo();
        }

        private void ToolbarRedo() {
            if (CurrentLevel.AgentStack.CanRedo)
                CurrentLevel.AgentStack.Redo();
        }

        private void ToolbarSymmetry() {
            Sounds.ed_symmetry.Play();
            // Shift selects flipped symmetry and a plain press selects mirrored. The change goes
            // through the AgentStack, so Undo can reverse it.
            CurrentLevel.AgentStack.Do(new SymmetryAgent(Shift ? SymmetryAgent.SymmetryType.Flipped : SymmetryAgent.SymmetryType.Mirrored));
        }

        private void ToolbarShiftLeft() {
            // The check comes first, so a shift that cannot be done plays no sound and adds
            // nothing to the undo history. Each press moves the level by one unit in the given
            // direction.
            if (ShiftAgent.CanShift(CurrentLevel, new Point(-1, 0))) {
                Sounds.ed_shiftLeft.Play();
                CurrentLevel.AgentStack.Do(new ShiftAgent(new Point(-1, 0)));
            }
        }

        private void ToolbarShiftRight() {
            if (ShiftAgent.CanShift(CurrentLevel, new Point(1, 0))) {
                Sounds.ed_shiftRight.Play();
                CurrentLevel.AgentStack.Do(new ShiftAgent(new Point(1, 0)));
            }
        }

        private void ToolbarShiftUp() {
            if (ShiftAgent.CanShift(CurrentLevel, new Point(0, -1))) {
                Sounds.ed_shiftUp.Play();
                CurrentLevel.AgentStack.Do(new ShiftAgent(new Point(0, -1)));
            }
        }

        private void ToolbarShiftDown() {
            if (ShiftAgent.CanShift(CurrentLevel, new Point(0, 1))) {
                Sounds.ed_shiftDown.Play();
                CurrentLevel.AgentStack.Do(new ShiftAgent(new Point(0, 1)));
            }
        }

        /// <summary>
        /// Clears the layer whose UI is collidable, checking solids, actors, background and tiles
        /// in that order; only the first match is cleared. Each clear is skipped unless its agent's
        /// CanClear allows it, and it goes through the AgentStack so it can be undone.
        /// </summary>
        private void ToolbarClearLayer() {
            if (SolidsLayerUI.Collidable) {
                if (ClearSolidsAgent.CanClear(CurrentLevel.SolidsLayer)) {
                    Sounds.ed_clear.Play();
                    CurrentLevel.AgentStack.Do(new ClearSolidsAgent());
                }
            } else if (ActorsLayerUI.Collidable) {
                if (ClearActorsAgent.CanClear(CurrentLevel.ActorsLayer)) {
                    Sounds.ed_clear.Play();
                    CurrentLevel.AgentStack.Do(new ClearActorsAgent());
                }
            } else if (BGLayerUI.Collidable) {
                if (ClearBGAgent.CanClear(CurrentLevel.BGLayer)) {
                    Sounds.ed_clear.Play();
                    CurrentLevel.AgentStack.Do(new ClearBGAgent());
                }
            } else if (TilesLayerUI.Collidable) {
                if (ClearTilesAgent.CanClear(CurrentLevel.TilesLayer)) {
                    Sounds.ed_clear.Play();
                    CurrentLevel.AgentStack.Do(new ClearTilesAgent());
                }
            }
        }

        private void ToolbarGrid() {
            // Steps through the colours and wraps around: from index 3, 4 % 4 = 0 returns to
            // yellow.
            gridColorIndex++;
            gridColorIndex %= GridColors.Length;
            levelGrid.SetColor(GridColors[gridColorIndex]);
        }

        /// <summary>
        /// A custom background pairs the texture built by RefreshBackground with the tower's stored
        /// custom data; otherwise the "Background" entry of the named built-in set is used.
        /// </summary>
        public Background GetEditingBackground() {
            if (Tower.Background == "Custom") {
                return new Background(null, CustomBackground, Tower.CustomBackground);
            } else {
                return new Background(null, GameData.BGs[Tower.Background]["Background"]);
            }
        }

        public Background GetEditingForeground() {
            if (Tower.Background == "Custom") {
                // A custom background builds its foreground only from the stored data. A built-in
                // set with no "Foreground" entry gives null, so callers must handle a missing
                // foreground.
                return new Background(null, Tower.CustomBackground);
            } else {
                if (GameData.BGs[Tower.Background]["Foreground"] != null) {
                    return new Background(null, GameData.BGs[Tower.Background]["Foreground"]);
                } else {
                    return null;
                }
            }
        }

        public TilesetData GetEditingTileset() {
            // A custom tileset creates a new TilesetData on each call from the texture built by
            // RefreshTileset and the tower's autotiling data. A built-in tileset returns the
            // shared GameData entry itself.
            if (Tower.Tileset == "Custom") {
                return new TilesetData(CustomTileset, Tower.CustomTileset.Autotiling);
            } else {
                return GameData.Tilesets[Tower.Tileset];
            }
        }

        public TilesetData GetEditingBGTileset() {
            // Same choice as GetEditingTileset, but for the background tileset setting and its
            // custom texture.
            if (Tower.BGTileset == "Custom") {
                return new TilesetData(CustomBGTileset, Tower.CustomBGTileset.Autotiling);
            } else {
                return GameData.Tilesets[Tower.BGTileset];
            }
        }

        public void AddActorParticles(Actor actor) {
            // Level coordinates are doubled and offset by LevelUIPosition to reach screen space.
            // Eight particles spread over half the actor's size plus 4 horizontally, also doubled.
            Particles.Emit(TowerFall.Particles.EdAddActor, 8, LevelUIPosition + (actor.Position * 2), new Vector2(actor.Width / 2 + 4, actor.Height / 2) * 2);
        }

        public void RemoveActorParticles(Actor actor) {
            // At least 8 particles, with more for larger actors. A 10 by 10 actor gives 2 + 100 /
            // 100 = 3, raised to 8; a 40 by 40 actor gives 2 + 1600 / 100 = 18.
            var dustcount = Math.Max(8, (2 + (actor.Width * actor.Height) / 100));
            Particles.Emit(TowerFall.Particles.EdRemoveActor, dustcount, LevelUIPosition + (actor.Position * 2), new Vector2(actor.Width / 2, actor.Height / 2) * 2);
        }
    }
}
