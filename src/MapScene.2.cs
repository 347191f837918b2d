/*
 * Runs the tower-selection map: it builds a button per unlocked tower, or a grid of trials levels
 * in Trials mode, links them for directional moves, and steers a camera and cursor between them.
 * Begin picks the starting selection from the saved match settings and starts an intro coroutine;
 * input stays locked through CanAct until that coroutine ends. Each Update sends input either to
 * free camera scrolling while the alt input is held, or to no-random toggles, confirm, back and
 * neighbour moves. The buttons slide so that the selection sits at x 160. SelectLevel retargets
 * cursor and camera through tweens, and DoEnterAreaZoom zooms and fades to black before starting a
 * session.
 */
using Microsoft.Xna.Framework.Input;
using System;
using Microsoft.Xna.Framework.Graphics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class MapScene : Scene
	{
		/// <summary>
		/// Duration given to the zoom tween in DoEnterAreaZoom.
		/// </summary>
		private const int ZOOM_IN_TIME = 60;
        /// <summary>
        /// Shared by MapCursor and the renderer entity; the constructor registers this layer.
        /// </summary>
        public const int MAP_LAYER = -1;
        /// <summary>
        /// Horizontal centre of the map at height 120, which is also the lowest camera Y that
        /// ClampCamera allows.
        /// </summary>
        public static Vector2 RandomPosition { get { return new Vector2(MapRenderer.Width / 2, 120); } }

        public MapCursor Cursor;
        public MapButton Selection;
        public List<MapButton> Buttons; 
		/// <summary>
		/// Starts at 20 in the constructor; Update ticks it while it converts to true, and confirm
		/// is accepted only once it converts to false.
		/// </summary>
		public Counter CanConfirmCounter;
        public MainMenu.RollcallModes Mode;
        public MapRenderer Renderer;
        /// <summary>
        /// Read once by IntroSequence: if set, a Saver runs and finishes before CanAct is restored,
        /// unless an archer unlock panel clears it first.
        /// </summary>
        public bool ShouldSave = false;

        private MapButton startSelection;
		
		/// <summary>
		/// False during the intro coroutine; it gates all input handling and doubles the button
		/// slide speed.
		/// </summary>
		public bool CanAct = true;
		/// <summary>
		/// Set once a match start or buy screen is under way; it stops input handling and the
		/// fade-in. CancelStartMatch and TweenInButtons clear it.
		/// </summary>
		private bool done;
		/// <summary>
		/// Starts at 1 so the scene fades in from black; DoEnterAreaZoom later drives it back up.
		/// </summary>
		private float fadeAlpha = 1f;
		/// <summary>
		/// Never added to an entity, so Update advances it by hand; assigning a new tween abandons
		/// the old one.
		/// </summary>
		private Tween cameraTween;

        /// <summary>
        /// Becomes true only after the alt input has been seen released, so alt held on entry does
        /// not drop straight into scroll mode.
        /// </summary>
        private bool canFreeScroll;
        private bool scrollMode;
        /// <summary>
        /// False on the first handled frame and while done, so a Back press in those frames is
        /// ignored.
        /// </summary>
        private bool canBack;

        public MapScene(MainMenu.RollcallModes mode)
			: base()
		{
            this.Mode = mode;
            SetLayer(MAP_LAYER, new Layer());
            SetLayer(0, new Layer(0f));

            Camera.CenterOrigin();
            // 120 is half the 240 px screen height, the minimum Y that ClampCamera allows.
            Camera.Y = 120;

            this.CanConfirmCounter = new Counter(20);

            RoundLogic.Restarted = false;

            // StartSession later builds its Session from whichever settings object is chosen here.
            if (mode == MainMenu.RollcallModes.Quest)
                MainMenu.CurrentMatchSettings = MainMenu.QuestMatchSettings;
            else if (mode == MainMenu.RollcallModes.Trials)
                MainMenu.CurrentMatchSettings = MainMenu.TrialsMatchSettings;
            else
                MainMenu.CurrentMatchSettings = MainMenu.VersusMatchSettings;

            this.scrollSine = new SineWave(120);
        }

        public override void Begin()
		{
			base.Begin();

            Entity renderer = new Entity(MAP_LAYER);
            renderer.Add(this.Renderer = new MapRenderer(false));
            Add(renderer);

            this.Buttons = new List<MapButton>();

            // Index 0 is the random-select button, then each unlocked tower in order, all chained
            // left and right.
            if (this.Mode == MainMenu.RollcallModes.Versus)
            {
                this.Buttons.Add(new VersusRandomSelect());

                for (int i = 0; i < GameData.VersusTowers.Count; i++)
                {
                    if (SaveData.Instance.Unlocks.GetTowerUnlocked(i))
                        this.Buttons.Add(new MapButton(GameData.VersusTowers[i]));
                }
                for (int i = 0; i < this.Buttons.Count; i++)
                {
                    if (i > 0)
                        this.Buttons[i].LeftButton = this.Buttons[i - 1];
                    if (i < this.Buttons.Count - 1)
                        this.Buttons[i].RightButton = this.Buttons[i + 1];

                    // The column is the list index, so the random button occupies column 0.
                    this.Buttons[i].MapXIndex = i;
                }
            }
            else if (this.Mode == MainMenu.RollcallModes.Trials)
            {
                // Each unlocked tower becomes one column of its trials levels, linked up and down;
                // matching rows of neighbouring columns are then linked left and right.
                var outerButtons = new List<MapButton[]>();
                for (int i = 0; i < GameData.VersusTowers.Count; i++)
                {
                    if (SaveData.Instance.Unlocks.GetTowerUnlocked(i))
                    {
                        // Every column has the same length (the second dimension of TrialsLevels),
                        // so the row-by-row links below never run past a neighbour's end.
                        var innerButtons = new MapButton[GameData.TrialsLevels.GetLength(1)];
                        for (int j = 0; j < innerButtons.Length; j++)
                        {
                            innerButtons[j] = new MapButton(GameData.TrialsLevels[i, j]);
                            this.Buttons.Add(innerButtons[j]);
                        }
                        for (int j = 0; j < innerButtons.Length; j++)
                        {
                            if (j > 0)
                                innerButtons[j].UpButton = innerButtons[j - 1];
                            if (j < innerButtons.Length - 1)
                                innerButtons[j].DownButton = innerButtons[j + 1];
                        }
                        outerButtons.Add(innerButtons);
                    }
                }
                for (int x = 0; x < outerButtons.Count; x++)
                {
                    if (x > 0)
                    {
                        for (int y = 0; y < outerButtons[x].Length; y++)
                            outerButtons[x][y].LeftButton = outerButtons[x - 1][y];
                    }
                    if (x < outerButtons.Count - 1)
                    {
                        for (int y = 0; y < outerButtons[x].Length; y++)
                            outerButtons[x][y].RightButton = outerButtons[x + 1][y];
                    }

                    for (int y = 0; y < outerButtons[x].Length; y++)
                    {
                        // The column index counts only unlocked towers, so locked towers leave no
                        // gap on the map.
                        outerButtons[x][y].MapXIndex = x;
                    }
                }
            }
            else if (this.Mode == MainMenu.RollcallModes.Quest)
            {
                for (int i = 0; i < GameData.QuestLevels.Length; i++)
                {
                    if (SaveData.Instance.Unlocks.GetQuestTowerUnlocked(i))
                        this.Buttons.Add(new MapButton(GameData.QuestLevels[i]));
                }
                for (int i = 0; i < this.Buttons.Count; i++)
                {
                    if (i > 0)
                        this.Buttons[i].LeftButton = this.Buttons[i - 1];
                    if (i < this.Buttons.Count - 1)
                        this.Buttons[i].RightButton = this.Buttons[i + 1];

                    this.Buttons[i].MapXIndex = i;
                }
            }
            else
                throw new Exception("Mode not recognized!");

            // Buttons enter the scene before their X is set below.
            foreach (MapButton button in this.Buttons)
                Add(button);

            //Setting Selection
            if (this.Mode == MainMenu.RollcallModes.Versus)
            {
                // Versus falls back to Buttons[1], the first real tower, when the saved tower is
                // no longer listed; the other modes fall back to Buttons[0].
                if (MainMenu.VersusMatchSettings.RandomVersusTower)
                    this.startSelection = this.Buttons[0];
                else
                {
                    this.startSelection = this.GetButtonFromID(MainMenu.VersusMatchSettings.LevelSystem.ID);
                    if (this.startSelection == null)
                        this.startSelection = this.Buttons[1];
                }
            }
            else if (this.Mode == MainMenu.RollcallModes.Trials)
            {
                this.startSelection = this.GetButtonFromID(MainMenu.TrialsMatchSettings.LevelSystem.ID);
                if (this.startSelection == null)
                    this.startSelection = this.Buttons[0];
            }
            else if (this.Mode == MainMenu.RollcallModes.Quest)
            {
                this.startSelection = this.GetButtonFromID(MainMenu.QuestMatchSettings.LevelSystem.ID);
                if (this.startSelection == null)
                    this.startSelection = this.Buttons[0];
            }
            else
                throw new Exception("Mode not recognized!");

            // The renderer gets -1 for the random button, otherwise the tower column ID.X.
            this.Renderer.OnStartSelection(this.startSelection.LevelSystem == null ? -1 : this.startSelection.LevelSystem.ID.X);
            this.Selection = this.startSelection;

            foreach (MapButton button in Buttons)
            {
                // Selection is now set, so GetButtonX places the selected button at x 160 and the
                // rest 40 px apart.
                button.X = GetButtonX(button.MapXIndex);
                button.TweenIn();
            }
            // IntroSequence sets this back to true as its final step.
            this.CanAct = false;

            this.Add(new CoroutineEntity(this.IntroSequence()));
			
			Camera.Position = ClampCamera(this.Selection.MapPosition);

            // Created after Selection is set because MapCursor.Added reads Selection.MapPosition.
            Cursor = new MapCursor(this.Selection);
            Add(Cursor);

            if (Mode == MainMenu.RollcallModes.Trials)
                Add(this.trialsOverlay = new TrialsLevelSelectOverlay(this));
            else if (Mode == MainMenu.RollcallModes.Quest)
                Add(this.questOverlay = new QuestLevelSelectOverlay(this));

            this.Selection.StartOn();
        }

        /// <summary>
        /// Linear search that skips the random button; returns the first match, or null when no
        /// button has that ID.
        /// </summary>
        public MapButton GetButtonFromID(Point ID)
        {
            foreach (MapButton b in Buttons)
            {
                if (b.LevelSystem != null && b.LevelSystem.ID == ID)
                    return b;
            }
            return null;
        }

        /// <summary>
        /// Static, so it persists across MapScene instances; it holds the ID.X of the last random
        /// pick to avoid repeating it.
        /// </summary>
        static int lastRandomVersusTower = -1;
        public MapButton GetRandomTower()
        {
            var options = new List<MapButton>(Buttons);
            options.Remove(Buttons[0]); //Don't allow selecting the random tower when randomly selecting. Duh.
            // If any option is still in the random pool, marked ones are dropped; otherwise every
            // option stays and each toggleable one is flipped.
            if (options.Count(b => !b.NoRandom) > 0)
                options.RemoveAll(b => b.NoRandom);
            else
            {
                foreach (var b in options)
                {
                    if (b.CanToggleNoRandom)
                        b.ToggleNoRandom();
                }
            }
            // Checked before removing, so at least one option always survives. E.g. options 1, 2
            // and 3 with last pick 2 leave 1 and 3 to shuffle.
            if (options.Count > 1 && lastRandomVersusTower != -1)
            {
                foreach (var b in options)
                {
                    if (b.LevelSystem.ID.X == lastRandomVersusTower)
                    {
                        options.Remove(b);
                        break;
                    }
                }
            }
            options.Shuffle(new Random());
            lastRandomVersusTower = options[0].LevelSystem.ID.X;
            return options[0];
        }

        public override void Update()
		{
			// Input is refreshed before entities update so they and the checks below see this
			// frame's state.
			MenuInput.Update();
			base.Update();

			if (CanConfirmCounter)
				CanConfirmCounter.Update();

			// cameraTween belongs to no entity, so it only advances here.
			if (cameraTween != null && cameraTween.Active)
				cameraTween.Update();

            if (!this.canFreeScroll && !MenuInput.AltCheck)
                this.canFreeScroll = true;


            if (scrollMode)
            {
                // Left/right and up/down are each exclusive, but one of each can combine into a
                // diagonal.
                Vector2 move = Vector2.Zero;
                if (MenuInput.LeftCheck)
                    move.X = -1;
                else if (MenuInput.RightCheck)
                    move.X = 1;

                if (MenuInput.UpCheck)
                    move.Y = -1;
                else if (MenuInput.DownCheck)
                    move.Y = 1;

                if (move != Vector2.Zero)
                {
                    // SafeNormalize(4) keeps speed at 4 per frame in any direction, e.g. (1,1)
                    // becomes about (2.83, 2.83), then TimeMult scales it.
                    Camera.Position += (move.SafeNormalize(4) * Engine.TimeMult);
                    Camera.Position = ClampCamera(Camera.Position);
                }

                if (!MenuInput.AltCheck)
                    this.LeaveScrollMode();

                this.scrollSine.Update();
            }
            else if (!done)
            {
                // Fades 0.2 per frame at TimeMult 1, so the fade-in takes five frames.
                fadeAlpha = Math.Max(fadeAlpha - 0.2f * Engine.TimeMult, 0f);

                if (this.Selection != null && this.CanAct)
                {
                    // One action per frame in priority order; scroll mode opens only after the
                    // fade-in has fully ended.
                    if (fadeAlpha == 0f && this.canFreeScroll && MenuInput.AltCheck)
                        this.EnterScrollMode();
                    else if (this.Selection.CanToggleNoRandom && MenuInput.Alt2)
                    {
                        // A true result from ToggleNoRandom plays the "off" click, a false one the
                        // "on" click.
                        if (this.Selection.ToggleNoRandom())
                            Sounds.ui_subclickOff.Play(160);
                        else
                            Sounds.ui_subclickOn.Play(160);
                    }
                    else if (MenuInput.ConfirmOrStart && !this.CanConfirmCounter)
                    {
                        Sounds.ui_click.Play(160);
                        
                        if (this.ShouldShowBuyScreen)
                        {
                            // done is set before the buy screen opens so input stays blocked while
                            // it is shown; its confirm callback stores StartMatch's result and its
                            // cancel callback clears done.
                            done = true;
                            this.Add(new BuyScreen(false, 0,
                                                   (Mode == MainMenu.RollcallModes.Versus) ? 
                                                   BuyScreen.BuyModes.Versus : BuyScreen.BuyModes.Trials,
                                                   delegate { done = this.Selection.StartMatch(); }, CancelStartMatch, 0));
                        }
                        else
                            done = this.Selection.StartMatch();
                    }
                    else if (MenuInput.Back && this.canBack)
                    {
                        Sounds.ui_clickBack.Play(160);
                        
                        if (this.Mode == MainMenu.RollcallModes.Versus)
                            Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.VersusOptions);
                        else if (Mode == MainMenu.RollcallModes.Trials)
                            Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Rollcall);
                        else if (Mode == MainMenu.RollcallModes.Quest)
                            Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Rollcall);
                        else
                            throw new Exception("Mode not recognized!");
                    }
                    else if (MenuInput.Left)
                        this.SelectLevel(this.Selection.LeftButton);
                    else if (MenuInput.Right)
                        this.SelectLevel(this.Selection.RightButton);
                    else if (MenuInput.Up)
                        this.SelectLevel(this.Selection.UpButton);
                    else if (MenuInput.Down)
                        this.SelectLevel(this.Selection.DownButton);
                }

                if (!this.canBack)
                    canBack = true;
            }
            else
                canBack = false;
            // Buttons slide toward slots relative to the selection at 6 px per frame, or 12 while
            // CanAct is false.
            if (Selection != null)
            {
                foreach (var b in Buttons)
                    b.X = Calc.Approach(b.X, GetButtonX(b.MapXIndex), (this.CanAct ? 6f : 12f) * Engine.TimeMult);
            }
        }

        QuestLevelSelectOverlay questOverlay;
        TrialsLevelSelectOverlay trialsOverlay;
        SineWave scrollSine;

        /// <summary>
        /// Clearing cameraTween stops any running scroll so the input-driven camera movement is not
        /// overwritten.
        /// </summary>
        private void EnterScrollMode()
        {
            this.scrollMode = true;
            this.ScrollToButton(null);
            this.cameraTween = null;

            // The overlays are tested by their conversion to bool; Begin creates at most one of
            // them.
            if (trialsOverlay)
                trialsOverlay.Visible = false;
            if (questOverlay)
                questOverlay.Visible = false;

            TweenOutAllButtons();
        }

        private void LeaveScrollMode()
        {
            this.scrollMode = false;
            // Camera and cursor tween back to the current selection.
            this.ScrollToButton(this.Selection);

            if (trialsOverlay)
                trialsOverlay.Visible = true;
            if (questOverlay)
                questOverlay.Visible = true;

            TweenInAllButtons();
        }

        /// <summary>
        /// False once the game has been bought; otherwise the answer depends on the mode, and any
        /// mode other than Versus or Trials throws.
        /// </summary>
        private bool ShouldShowBuyScreen
        {
            get
            {
                if (OuyaPurchaseData.HasBoughtGame)
                    return false;
                if (Mode == MainMenu.RollcallModes.Versus)
                    return this.Selection.X != 1;
                else if (Mode == MainMenu.RollcallModes.Trials)
                    return this.Selection.Y != 0;
                else
                    throw new Exception("Mode not recognized!");
            }
        }

        /// <summary>
        /// Cancel callback for the buy screen; clearing done reopens input.
        /// </summary>
        private void CancelStartMatch()
        {
            this.done = false;
        }

		public override void Render()
		{
			base.Render();

            if (this.scrollMode)
            {
                // Shifts each arrow by up to 5 px on the sine so the arrows pulse.
                float sineOff = this.scrollSine.Value * 5f;

                Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

                Color col = Color.White * 0.5f;
                // Each arrow appears only while the camera can still move that way. The screen is
                // 320x240 and the camera centre is clamped 160/120 from the map edges.
                if (Camera.X < MapRenderer.Width - 160)
                    Draw.TextureJustify(TFGame.MenuAtlas["map/arrow"], new Vector2(320 - 8 - sineOff, 120), col, Vector2.One, 0f, new Vector2(1f, 0.5f));
                if (Camera.X > 160)
                    Draw.TextureJustify(TFGame.MenuAtlas["map/arrow"], new Vector2(8 + sineOff, 120), col, Vector2.One, (float)Math.PI, new Vector2(1f, 0.5f));

                if (Camera.Y > 120)
                    Draw.TextureJustify(TFGame.MenuAtlas["map/arrow"], new Vector2(160, 8 + sineOff), col, Vector2.One, -(float)Math.PI / 2f, new Vector2(1f, 0.5f));
                if (Camera.Y < MapRenderer.Height - 120)
                    Draw.TextureJustify(TFGame.MenuAtlas["map/arrow"], new Vector2(160, 240 - 8 - sineOff), col, Vector2.One, (float)Math.PI / 2f, new Vector2(1f, 0.5f));

                Draw.SpriteBatch.End();
            }

			if (fadeAlpha > 0)
			{
				Draw.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				// Covers the whole 320x240 screen in black at the current fade level.
				Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);
				Draw.SpriteBatch.End();
			}
		}

        private float GetButtonX(int xIndex)
        {
            // E.g. with the selection in column 3, a column-5 button targets 160 + 2 * 40 = 240.
            return 160 + (xIndex - this.Selection.MapXIndex) * 40;
        }

        public void TweenInButtons()
        {
            // Also clears done, so returning the buttons after a cancelled start reopens input.
            this.done = false;
            foreach (MapButton button in Buttons)
            {
                if (button != Selection)
                    button.TweenIn();
            }
        }

        public void TweenOutButtons()
        {
            foreach (MapButton button in Buttons)
            {
                if (button != Selection)
                    button.TweenOut();
            }
        }

        public void TweenInAllButtons()
        {
            foreach (MapButton button in Buttons)
                button.TweenIn();
        }

        public void TweenOutAllButtons()
        {
            foreach (MapButton button in Buttons)
                button.TweenOut();
        }

        /// <summary>
        /// Zoom goes from 1 to 3 on the eased value, but position moves on the linear percent; the
        /// fade rises to full black along a sine-in curve.
        /// </summary>
        public void DoEnterAreaZoom(Vector2 position)
		{
			Sounds.ui_mapZoom.Play(160, 1f);

			Vector2 start = Camera.Position;
			cameraTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, ZOOM_IN_TIME, start: true);
			cameraTween.OnUpdate = delegate(Tween t)
			{
				Camera.Zoom = MathHelper.Lerp(1f, 3f, t.Eased);
				Camera.Position = Vector2.Lerp(start, position, t.Percent);
				fadeAlpha = Ease.SineIn(t.Percent);
			};
			cameraTween.OnComplete = delegate(Tween t)
			{
				// The alarm needs a host entity; 20 steps after the zoom ends it calls
				// StartSession.
				Entity e = new Entity(0);
				Add(e);
				Alarm.Set(e, 20, StartSession, Alarm.AlarmMode.Oneshot);
			};
		}

		private void StartSession()
		{
			// Uses the CurrentMatchSettings chosen in the constructor for this mode.
			Session session = new Session(MainMenu.CurrentMatchSettings);
            session.StartGame();
		}

		public void SelectLevel(MapButton button, bool scrollTo = true)
        {
            // A null target is ignored and plays no sound.
            if (button == null)
                return;

			// The old selection is deselected before the new one is selected.
			Selection.OnDeselect();
			Selection = button;
			Selection.OnSelect();


            // The sound is chosen by tower column: 11 and up, 8 to 10, the random button, or any
            // other tower.
            if (this.Selection.LevelSystem != null && this.Selection.LevelSystem.ID.X >= 11)
                Sounds.ui_clickSpecialAsc.Play(160, 1f);
            else if (this.Selection.LevelSystem != null && this.Selection.LevelSystem.ID.X >= 8)
                Sounds.ui_clickSpecial.Play(160, 1f);
            else if (this.Selection.LevelSystem == null)
                Sounds.ui_moveRandMap.Play(160, 1f);
            else
                Sounds.ui_move2.Play(160, 1f);
			
			// With scrollTo false, camera and cursor stay where they are; only the selection and
			// renderer change.
			if (scrollTo)
				ScrollToButton(Selection);

			this.Renderer.OnSelectionChange(button.LevelSystem == null ? -1 : button.LevelSystem.ID.X);
		}

		public void ScrollToButton(MapButton button)
		{
			// With no button, the cursor fades out in place and the camera is left alone.
			if (button == null)
			{
				Cursor.SetTarget(Cursor.Position, true);
				return;
			}
			
			// Moving onto the random button also fades the cursor out.
			Cursor.SetTarget(button.MapPosition, button.LevelSystem == null);
			ScrollToPosition(button.MapPosition);
		}

		public void ScrollToPosition(Vector2 position)
		{
			Vector2 start = Camera.Position;
			cameraTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, start: true);
			cameraTween.OnUpdate = delegate(Tween t)
			{
                    // The target is clamped on every update, so the camera never tweens outside
                    // the map.
                    Camera.Position = Vector2.Lerp(start, ClampCamera(position), t.Eased);
			};
		}

		public static Vector2 ClampCamera(Vector2 position)
		{
			// Half the 320x240 screen, so the view never shows past the map edges; e.g. X 50
			// becomes 160.
			const int edgeX = 160, edgeY = 120;
			return new Vector2(MathHelper.Clamp(position.X, edgeX, MapRenderer.Width - edgeX), MathHelper.Clamp(position.Y, edgeY, MapRenderer.Height - edgeY));
		}

		IEnumerator IntroSequence()
		{
			MapButton selected = Selection;

            if (this.Mode == MainMenu.RollcallModes.Quest)
            {
                // Quest tower reveals play before music and the rest of the intro.
                yield return this.QuestIntroSequence();
            }

            int archerIntro = SaveData.Instance.Unlocks.GetArcherToIntro();
			// -1 means no archer is waiting for an intro; otherwise music stops for the unlock
			// panel.
			if (archerIntro == -1) 
                MainMenu.PlayMenuMusic();
			else
                Music.Stop();

			// If the reveal moved the selection, return to the original with pauses on both sides.
			if (Selection != selected)
			{
				yield return 10;
				SelectLevel(selected, true);
				yield return 10;
			}

			if (archerIntro != -1)
			{
				// Clearing ShouldSave here means no save runs in this intro when an archer panel
				// is shown.
				ShouldSave = false;
				Add(new ArcherUnlockPanel(archerIntro));
				yield return 2;
			}

			if (this.ShouldSave)
			{
				this.ShouldSave = false;
				Saver saver = new Saver(true);
				Add(saver);
				saver.CanHandleError = true;
				// Polls until the save finishes before input is allowed.
				while (!saver.Finished)
					yield return 0;
			}

			CanAct = true;
		}

        IEnumerator QuestIntroSequence()
        {
            for (int i = 0; i < this.Buttons.Count; i++)
            {
                // Each button whose tower column should be revealed stops music and runs its
                // unlock sequence, one after another in list order.
                if (SaveData.Instance.Quest.ShouldRevealTower(this.Buttons[i].LevelSystem.ID.X))
                {
                    Music.Stop();
                    yield return this.Buttons[i].QuestUnlockSequence();
                }
            }
        }
	}
}
