/*
 * Runs the map level-select screen for Versus, Quest, Trials and Dark World. Begin builds a
 * mode-specific list of MapButtons, links their neighbours for directional navigation, picks a
 * starting selection from that mode's saved match settings, and starts an intro coroutine; input
 * stays locked through CanAct until that coroutine finishes. Update turns menu input into
 * selection moves, confirm, back, or a free-scroll camera mode held on the alt button, and slides
 * every button toward an X offset from the current selection. Camera moves are one-shot tweens
 * kept in cameraTween and advanced by Update; the zoom tween fades to black and then starts a
 * Session.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TowerFall
{
	public class MapScene : Scene
	{
		/// <summary>
		/// Duration of the zoom tween in DoEnterAreaZoom, twice the 30 used by ScrollToPosition.
		/// </summary>
		private const int ZOOM_IN_TIME = 60;

		public const int MAP_LAYER = -1;

		public bool CanAct = true;
		public bool UpdateButtonPositions = true;

		public MapCursor Cursor;
		public MapButton Selection;
		public List<MapButton> Buttons;
		public Counter CanConfirmCounter;
		public MainMenu.RollcallModes Mode;
		public MapRenderer Renderer;
		public bool ShouldSave;
		public MapSeedSelect SeedSelector;
		public bool MatchStarting;
		public bool ScrollMode;
		public bool WorkshopLevels;
		/// <summary>
		/// Starts at 1 so the scene fades in from black; Update lowers it by 0.2 per TimeMult, so
		/// about 5 frames at normal speed, and the zoom tween raises it again.
		/// </summary>
		private float fadeAlpha = 1f;
		private Monocle.Tween cameraTween;
		/// <summary>
		/// Becomes true only after alt has been seen released, so an alt held while the scene opens
		/// does not drop straight into scroll mode.
		/// </summary>
		private bool canFreeScroll;
		/// <summary>
		/// Set true at the end of the first input-handling frame, so Back is ignored on that frame;
		/// cleared while MatchStarting.
		/// </summary>
		private bool canBack;
		private QuestLevelSelectOverlay questOverlay;
		private TrialsLevelSelectOverlay trialsOverlay;
		private DarkWorldLevelSelectOverlay darkWorldOverlay;
		private SineWave scrollSine;

		/// <summary>
		/// Map point used for buttons with no Data (random and workshop entries): horizontally
		/// centred, 120 down.
		/// </summary>
		public static Vector2 RandomPosition
		{
			get
			{
				return new Vector2(MapRenderer.Width / 2, 120);
			}
		}

		/// <summary>
		/// Data.ID.X of the last tower returned by GetRandomVersusTower, -1 before any pick;
		/// static, so it carries over to later MapScenes.
		/// </summary>
		private static int lastRandomVersusTower = -1;

		public static bool[] NoRandomStates = new bool[GameData.VersusTowers.Count];

		public static int CustomSeed;

		/// <summary>
		/// Points MainMenu.CurrentMatchSettings at this mode's own settings object, so later writes
		/// such as SetSeed and the Session built in StartSession use that mode's settings. Camera.Y
		/// 120 is half the 240-pixel view height used by ClampCamera.
		/// </summary>
		public MapScene(MainMenu.RollcallModes mode)
		{
			Mode = mode;
			SetLayer(MAP_LAYER, new Layer());
			SetLayer(0, new Layer(0f));
			Camera.CenterOrigin();
			Camera.Y = 120;
			// Used as a bool in Update: Confirm is ignored while it tests true, and Update
			// advances it only while it does.
			CanConfirmCounter = new Counter(20);
			RoundLogic.Restarted = false;
			if (mode == MainMenu.RollcallModes.Quest)
				MainMenu.CurrentMatchSettings = MainMenu.QuestMatchSettings;
			else if (mode == MainMenu.RollcallModes.Trials)
				MainMenu.CurrentMatchSettings = MainMenu.TrialsMatchSettings;
			else if (mode == MainMenu.RollcallModes.DarkWorld)
				MainMenu.CurrentMatchSettings = MainMenu.DarkWorldMatchSettings;
			else
				MainMenu.CurrentMatchSettings = MainMenu.VersusMatchSettings;
			scrollSine = new SineWave(120);
		}

		/// <summary>
		/// Camera origin is centred, so position is the view centre; clamping by half the 320x240
		/// view keeps it inside the map. Example: X 50 becomes 160, and X equal to the map width
		/// becomes width minus 160.
		/// </summary>
		public static Vector2 ClampCamera(Vector2 position)
		{
			return new Vector2(
				MathHelper.Clamp(position.X, 160, MapRenderer.Width - 160),
				MathHelper.Clamp(position.Y, 120, MapRenderer.Height - 120));
		}

		public override void Begin()
		{
			Entity rendererEntity = new Entity(MAP_LAYER);
			rendererEntity.Add(Renderer = new MapRenderer(false));
			Add(rendererEntity);
			Buttons = new List<MapButton>();
			int i;
			if (Mode == MainMenu.RollcallModes.Versus)
				InitVersusButtons();
			else if (Mode == MainMenu.RollcallModes.Quest)
			{
				// Only unlocked towers get buttons, so a button's position in Buttons need not
				// match its tower index.
				for (i = 0; i < GameData.QuestLevels.Length; i++)
					if (SaveData.Instance.Unlocks.GetQuestTowerUnlocked(i))
						Buttons.Add(new QuestMapButton(GameData.QuestLevels[i]));
				LinkButtonsList();
			}
			else if (Mode == MainMenu.RollcallModes.DarkWorld)
			{
				for (i = 0; i < GameData.DarkWorldTowers.Count; i++)
					if (SaveData.Instance.Unlocks.GetDarkWorldTowerUnlocked(i))
						Buttons.Add(new DarkWorldMapButton(GameData.DarkWorldTowers[i]));
				LinkButtonsList();
			}
			else if (Mode == MainMenu.RollcallModes.Trials)
			{
				// Builds a grid: each unlocked versus tower gives a column of trials levels linked
				// up and down, columns are linked left and right at the same row, and every level
				// in a column shares that column's MapXIndex.
				List<MapButton[]> maps = new List<MapButton[]>();
				for (i = 0; i < GameData.VersusTowers.Count; i++)
				{
					if (SaveData.Instance.Unlocks.GetTowerUnlocked(i))
					{
						MapButton[] map = new MapButton[GameData.TrialsLevels.GetLength(1)];
						for (int j = 0; j < map.Length; j++)
						{
							map[j] = new TrialsMapButton(GameData.TrialsLevels[i, j]);
							Buttons.Add(map[j]);
						}
						for (int j = 0; j < map.Length; j++)
						{
							if (j > 0)
								map[j].UpButton = map[j - 1];
							if (j < map.Length - 1)
								map[j].DownButton = map[j + 1];
						}
						maps.Add(map);
					}
				}
				for (i = 0; i < maps.Count; i++)
				{
					if (i > 0)
					{
						// Every column has GetLength(1) entries, so row j always exists in the
						// neighbouring column.
						for (int j = 0; j < maps[i].Length; j++)
							maps[i][j].LeftButton = maps[i - 1][j];
					}
					if (i < maps.Count - 1)
					{
						for (int j = 0; j < maps[i].Length; j++)
							maps[i][j].RightButton = maps[i + 1][j];
					}
					for (int j = 0; j < maps[i].Length; j++)
						maps[i][j].MapXIndex = i;
				}
			}
			else
				throw new Exception ("Mode not recognized!");
			foreach (MapButton button in Buttons)
				Add(button);

			MapButton selected;
			if (Mode == MainMenu.RollcallModes.Versus)
			{
				// Relies on InitVersusButtons' fixed order: workshop at 0, random select at 1,
				// towers from 2. A stale or missing ID falls back to the random button.
				if (MainMenu.VersusMatchSettings.LevelSystem.CustomTower)
					selected = Buttons[0];
				else if (MainMenu.VersusMatchSettings.RandomVersusTower)
				{
					selected = Buttons[1];
					for (i = 0; i < Buttons.Count; i++)
					{
						if (Buttons[i] is VersusRandomSelect)
						{
							selected = Buttons[i];
							break;
						}
					}
				}
				else
				{
					selected = GetButtonFromID(MainMenu.VersusMatchSettings.LevelSystem.ID);
					if (selected == null)
						selected = Buttons[1];
				}
			}
			else if (Mode == MainMenu.RollcallModes.Trials)
			{
				selected = GetButtonFromID(MainMenu.TrialsMatchSettings.LevelSystem.ID);
				// With no unlocked towers Buttons is empty and this index throws.
				if (selected == null)
					selected = Buttons[0];
			}
			else if (Mode == MainMenu.RollcallModes.Quest)
			{
				selected = GetButtonFromID(MainMenu.QuestMatchSettings.LevelSystem.ID);
				if (selected == null)
					selected = Buttons[0];
			}
			else if (Mode == MainMenu.RollcallModes.DarkWorld)
			{
				selected = GetButtonFromID(MainMenu.DarkWorldMatchSettings.LevelSystem.ID);
				if (selected == null)
					selected = Buttons[0];
			}
			else
				throw new Exception("Mode not recognized!");
			if (selected.Data == null)
				Renderer.OnStartSelection("");
			else
				Renderer.OnStartSelection(selected.Data.Title);
			// InitButtons must assign Selection before the camera and cursor below read it; CanAct
			// stays false until IntroSequence sets it.
			InitButtons(selected);
			CanAct = false;
			Add(new CoroutineEntity(IntroSequence()));
			Camera.Position = ClampCamera(Selection.MapPosition);
			Cursor = new MapCursor(Selection);
			Add(Cursor);
			if (Mode == MainMenu.RollcallModes.Trials)
				Add(trialsOverlay = new TrialsLevelSelectOverlay(this));
			else if (Mode == MainMenu.RollcallModes.Quest)
				Add(questOverlay = new QuestLevelSelectOverlay(this));
			else if (Mode == MainMenu.RollcallModes.DarkWorld)
				Add(darkWorldOverlay = new DarkWorldLevelSelectOverlay(this));
			if ((Mode == MainMenu.RollcallModes.Trials || Mode == MainMenu.RollcallModes.Versus) && !GameData.DarkWorldDLC)
				Add(new MapDarkWorldGate(this));
			base.Begin();
		}

		/// <summary>
		/// Links the buttons as one row; the end buttons keep null neighbours, which SelectLevel
		/// ignores.
		/// </summary>
		public void LinkButtonsList()
		{
			for (int i = 0; i < Buttons.Count; i++)
			{
				if (i > 0)
					Buttons[i].LeftButton = Buttons[i - 1];
				if (i < Buttons.Count - 1)
					Buttons[i].RightButton = Buttons[i + 1];
				Buttons[i].MapXIndex = i;
			}
		}

		public void InitButtons(MapButton startSelection)
		{
			Selection = startSelection;
			foreach (MapButton button in Buttons)
			{
				// GetButtonX reads Selection.MapXIndex, which is why Selection is assigned before
				// this loop.
				button.X = GetButtonX(button.MapXIndex);
				button.TweenIn();
			}
			if (Selection != null)
				Selection.StartOn();
		}

		private void InitVersusButtons()
		{
			// Insert order matters: Begin's defaults use indices 0 and 1, and a rebuilt list
			// selects index 2, the first unlocked tower.
			Buttons.Add(new GoToWorkshopMapButton());
			Buttons.Add(new VersusRandomSelect());
			for (int i = 0; i < GameData.VersusTowers.Count; i++)
				if (SaveData.Instance.Unlocks.GetTowerUnlocked(i))
					Buttons.Add(new VersusMapButton(GameData.VersusTowers[i]));

			LinkButtonsList();

			// When rebuilt after Begin (from ExitWorkshop), Begin's Add loop will not run again,
			// so the buttons are selected and added here.
			if (HasBegun)
			{
				InitButtons(Buttons[2]);
				foreach (MapButton button in Buttons)
					Add(button);
			}
		}

		private void InitWorkshopButtons()
		{
			Add(new WorkshopListLoader(this));
		}

		public void GoToWorkshop()
		{
			WorkshopLevels = true;
			TweenOutAllButtons();
			// Buttons is emptied but Selection still refers to the old button.
			Buttons.Clear();
			InitWorkshopButtons();
		}

		public void ExitWorkshop()
		{
			WorkshopLevels = false;
			TweenOutAllButtons();
			Buttons.Clear();
			InitVersusButtons();
			ScrollToButton(Selection);
			// Any no-levels notice left on layer 0 from the workshop view is tweened out.
			WorkshopNoLevels noLevels = Layers[0].GetFirst<WorkshopNoLevels>();
			if (noLevels != null)
				noLevels.TweenOut();
		}

		/// <summary>
		/// Linear search; buttons without Data are skipped; returns the first match or null.
		/// </summary>
		public MapButton GetButtonFromID(Point ID)
		{
			foreach (MapButton button in Buttons)
				if (button.Data != null && button.Data.ID == ID)
					return button;
			return null;
		}

		/// <summary>
		/// Picks a random versus tower. Candidates are VersusMapButtons, minus locked ones without
		/// the Dark World DLC; NoRandom ones are dropped unless that would leave none, in which
		/// case each with an alt action runs it and all stay. The last pick is then excluded when
		/// another remains. Example: A and C allowed, last pick A, so C is returned. An empty
		/// candidate list makes buttons[0] throw.
		/// </summary>
		public MapButton GetRandomVersusTower()
		{
			List<MapButton> buttons = new List<MapButton>(Buttons);
			buttons.RemoveAll((MapButton button) => { return !(button is VersusMapButton); });
			if (!GameData.DarkWorldDLC)
			{
				for (int i = 0; i < buttons.Count; i++)
				{
					if (buttons[i].Locked)
					{
						buttons.RemoveAt(i);
						i--;
					}
				}
			}
			int count = buttons.Count(delegate(MapButton button)
			{
				return button is VersusMapButton && !(button as VersusMapButton).NoRandom;
			});
			if (count > 0)
				buttons.RemoveAll((MapButton button) => { return (button as VersusMapButton).NoRandom; });
			else
			{
				foreach (MapButton button in buttons)
					if (button.HasAltAction)
						button.AltAction();
			}
			// Count > 1 guarantees at least one candidate survives the removal.
			if (buttons.Count > 1 && lastRandomVersusTower != -1)
			{
				foreach (MapButton button in buttons)
				{
					if (button.Data.ID.X == lastRandomVersusTower)
					{
						buttons.Remove(button);
						break;
					}
				}
			}
			Calc.Shuffle(buttons, new Random());
			lastRandomVersusTower = buttons[0].Data.ID.X;
			return buttons[0];
		}

		public override void Update()
		{
			// Input is refreshed before entities update so everything reads this frame's state.
			MenuInput.Update();
			base.Update();
			if (CanConfirmCounter)
				CanConfirmCounter.Update();
			// cameraTween is advanced only here, so setting it to null stops a running scroll or
			// zoom.
			if (cameraTween && cameraTween.Active)
				cameraTween.Update();
			if (!canFreeScroll && !MenuInput.AltCheck)
				canFreeScroll = true;

			// Scroll Mode
			if (ScrollMode)
			{
				Vector2 offset = Vector2.Zero;
				if (MenuInput.LeftCheck)
					offset.X = -1;
				else if (MenuInput.RightCheck)
					offset.X = 1;
				if (MenuInput.UpCheck)
					offset.Y = -1;
				else if (MenuInput.DownCheck)
					offset.Y = 1;
				if (offset != Vector2.Zero)
				{
					// SafeNormalize(3) keeps diagonal scrolling at the same speed of 3 per
					// TimeMult as straight moves.
					Camera.Position += offset.SafeNormalize(3) * Engine.TimeMult;
					Camera.Position = ClampCamera(Camera.Position);
				}
				if (!MenuInput.AltCheck)
					LeaveScrollMode();
				scrollSine.Update();
			}
			else if (!MatchStarting)
			{
				fadeAlpha = Math.Max(fadeAlpha - 0.2f * Engine.TimeMult, 0);
				if (Selection != null && CanAct && SeedSelector == null)
				{
					// Only the first matching action runs each frame, in this priority: scroll
					// mode, alt action, confirm, back, then directions.
					if (fadeAlpha == 0 && canFreeScroll && MenuInput.AltCheck)
						EnterScrollMode();
					else if (Selection.HasAltAction && MenuInput.Alt2)
						Selection.AltAction();
					else if (MenuInput.ConfirmOrStart && !CanConfirmCounter)
					{
						Sounds.ui_click.Play();
						Selection.Confirmed();
					}
					else if (MenuInput.Back && canBack)
					{
						Sounds.ui_clickBack.Play();
						if (WorkshopLevels)
							ExitWorkshop();
						else if (Mode == MainMenu.RollcallModes.Versus)
							Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.VersusOptions);
						else if (Mode == MainMenu.RollcallModes.Trials)
							Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Rollcall);
						else if (Mode == MainMenu.RollcallModes.Quest)
							Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Rollcall);
						else if (Mode == MainMenu.RollcallModes.DarkWorld)
							Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Rollcall);
						else
							throw new Exception("Mode not recognized!");
					}
					else if (MenuInput.Left)
						SelectLevel(Selection.LeftButton);
					else if (MenuInput.Right)
						SelectLevel(Selection.RightButton);
					else if (MenuInput.Up)
						SelectLevel(Selection.UpButton);
					else if (MenuInput.Down)
					{
						// A button with its own down action takes Down instead of moving to
						// DownButton.
						if (Selection.HasDownAction)
							Selection.DownAction();
						else
							SelectLevel(Selection.DownButton);
					}
				}
				else if (Selection == null && WorkshopLevels && CanAct && MenuInput.Back && canBack)
				{
					Sounds.ui_clickBack.Play();
					ExitWorkshop();
				}
				if (!canBack)
					canBack = true;
			}
			else
				canBack = false;
			if (Selection != null && UpdateButtonPositions)
			{
				foreach (MapButton button in Buttons)
					button.X = Calc.Approach(button.X, GetButtonX(button.MapXIndex), (CanAct ? 6 : 12) * Engine.TimeMult);
			}
		}

		/// <summary>
		/// With no chosen seed a new one in [0, 1000000000) is rolled and kept in the static
		/// CustomSeed; either way it is written to the current mode's settings.
		/// </summary>
		public void SetSeed(bool selectedSeed)
		{
			if (!selectedSeed)
				CustomSeed = new Random().Next(1000000000);
			MainMenu.CurrentMatchSettings.RandomLevelSeed = CustomSeed;
		}

		/// <summary>
		/// Runs AltAction on each versus button flagged NoRandom.
		/// </summary>
		public void ClearNoRandoms()
		{
			foreach (MapButton button in Buttons)
				if (button is VersusMapButton && (button as VersusMapButton).NoRandom)
					button.AltAction();
		}

		private void EnterScrollMode()
		{
			ScrollMode = true;
			// A null target pins the cursor at its current position; dropping cameraTween stops
			// any tween fighting the manual camera movement.
			ScrollToButton(null);
			cameraTween = null;
			if (trialsOverlay)
				trialsOverlay.Visible = false;
			if (questOverlay)
				questOverlay.Visible = false;
			if (darkWorldOverlay)
				darkWorldOverlay.Visible = false;
			TweenOutAllButtons();
		}

		/// <summary>
		/// Reverses EnterScrollMode: camera and cursor return to the selection, overlays and
		/// buttons come back.
		/// </summary>
		private void LeaveScrollMode()
		{
			ScrollMode = false;
			ScrollToButton(Selection);
			if (trialsOverlay)
				trialsOverlay.Visible = true;
			if (questOverlay)
				questOverlay.Visible = true;
			if (darkWorldOverlay)
				darkWorldOverlay.Visible = true;
			TweenInAllButtons();
		}

		public override void Render()
		{
			base.Render();
			if (ScrollMode)
			{
				Color color = Color.White * 0.5f;
				float sine = scrollSine.Value * 5;
				Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				// Arrows appear only on sides where ClampCamera still allows movement, bobbing 5
				// pixels with scrollSine.
				if (Camera.X < MapRenderer.Width - 160)
					Draw.TextureJustify(TFGame.MenuAtlas["map/arrow"], new Vector2(312 - sine, 120), color, Vector2.One, 0, new Vector2(1, 0.5f));
				if (Camera.X > 160)
					Draw.TextureJustify(TFGame.MenuAtlas["map/arrow"], new Vector2(8 + sine, 120), color, Vector2.One, (float)Math.PI, new Vector2(1, 0.5f));
				if (Camera.Y > 120)
					Draw.TextureJustify(TFGame.MenuAtlas["map/arrow"], new Vector2(160, 8 + sine), color, Vector2.One, -(float)Math.PI / 2, new Vector2(1, 0.5f));
				if (Camera.Y < MapRenderer.Height - 120)
					Draw.TextureJustify(TFGame.MenuAtlas["map/arrow"], new Vector2(160, 232 - sine), color, Vector2.One, (float)Math.PI / 2, new Vector2(1, 0.5f));
				Draw.SpriteBatch.End();
			}
			if (fadeAlpha > 0)
			{
				// Drawn last so the fade rectangle covers the whole 320x240 view.
				Draw.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
				Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);
				Draw.SpriteBatch.End();
			}
		}

		/// <summary>
		/// Selected button sits at 160, others 40 apart by index distance. Example: selection index
		/// 3, button index 5 gives 160 + 2 * 40 = 240.
		/// </summary>
		float GetButtonX(int xIndex)
		{
			return 160 + (xIndex - Selection.MapXIndex) * 40;
		}

		/// <summary>
		/// Leaves the selected button alone, unlike the All variants below.
		/// </summary>
		public void TweenInButtons()
		{
			foreach (MapButton button in Buttons)
				if (button != Selection)
					button.TweenIn();
		}

		public void TweenOutButtons()
		{
			foreach (MapButton button in Buttons)
				if (button != Selection)
					button.TweenOut();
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
		/// Replaces any running camera tween: zoom eases from 1 to 3, position moves linearly, fade
		/// rises with SineIn; on completion an entity's 20-frame alarm starts the session.
		/// </summary>
		public void DoEnterAreaZoom(Vector2 position)
		{
			Sounds.ui_mapZoom.Play();
			Vector2 start = Camera.Position;
			cameraTween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Ease.CubeOut, ZOOM_IN_TIME, true);
			cameraTween.OnUpdate = delegate(Monocle.Tween t)
			{
				Camera.Zoom = MathHelper.Lerp(1, 3, t.Eased);
				Camera.Position = Vector2.Lerp(start, position, t.Percent);
				fadeAlpha = Ease.SineIn(t.Percent);
			};
			cameraTween.OnComplete = delegate(Monocle.Tween t)
			{
				Entity entity = new Entity(0);
				Add(entity);
				Alarm.Set(entity, 20, StartSession, Alarm.AlarmMode.Oneshot);
			};
		}

		private void StartSession()
		{
			// Uses CurrentMatchSettings, which the constructor set for this mode.
			Session session = new Session(MainMenu.CurrentMatchSettings);
			session.StartGame();
		}

		public void SelectLevel(MapButton button, bool scrollTo = true)
		{
			// Null neighbours at grid or row edges make moves into a no-op.
			if (button == null)
				return;
			int type = -1;
			if (button.Data != null)
				type = button.Data.ID.X;
			// The old button is deselected before Selection changes so each button gets matching
			// deselect and select calls.
			Selection.OnDeselect();
			Selection = button;
			Selection.OnSelect();
			if (button.Data == null)
				MapButton.PlayTowerSound(MapButton.TowerType.Random);
			else
				MapButton.PlayTowerSound(button.Data.IconTile);
			if (scrollTo)
				ScrollToButton(Selection);
			if (button.Data == null)
				Renderer.OnSelectionChange("");
			else
				Renderer.OnSelectionChange(button.Data.Title);
		}

		public void ScrollToButton(MapButton button)
		{
			// Null keeps the cursor where it is; buttons without Data go to RandomPosition, others
			// to their map position.
			if (button == null)
				Cursor.SetTarget(Cursor.Position, true);
			else if (button.Data == null)
			{
				Cursor.SetTarget(RandomPosition, true);
				ScrollToPosition(RandomPosition);
			}
			else
			{
				Cursor.SetTarget(button.Data.Position, false);
				ScrollToPosition(button.Data.Position);
			}
		}

		public void ScrollToPosition(Vector2 position)
		{
			Vector2 start = Camera.Position;
			// Each call replaces cameraTween, easing from the current camera position to the
			// clamped target over 30.
			cameraTween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			cameraTween.OnUpdate = delegate(Monocle.Tween t)
			{
				Camera.Position = Vector2.Lerp(start, ClampCamera(position), t.Eased);
			};
		}

		private IEnumerator IntroSequence()
		{
			// Reveal sequences can change Selection, so the starting one is kept and reselected
			// afterwards with short waits around it.
			MapButton cur = Selection;
			if (Mode == MainMenu.RollcallModes.Quest)
				yield return QuestIntroSequence();
			else if (Mode == MainMenu.RollcallModes.DarkWorld)
				yield return DarkWorldIntroSequence();
			// -1 means no archer to introduce; otherwise music stops and the unlock panel is
			// shown, and the save step below is skipped.
			int unlock = SaveData.Instance.Unlocks.GetArcherToIntro();
			if (unlock == -1)
				MainMenu.PlayMenuMusic(false, false);
			else
				Music.Stop();
			if (Selection != cur)
			{
				yield return 10;
				SelectLevel(cur);
				yield return 10;
			}
			if (unlock != -1)
			{
				ShouldSave = false;
				Add(new ArcherUnlockPanel(unlock));
				yield return 2;
			}
			if (ShouldSave)
			{
				ShouldSave = false;
				Saver ss = new Saver(true, null);
				Add(ss);
				ss.CanHandleError = true;
				// Waits frame by frame until the Saver finishes before input is unlocked.
				while (!ss.Finished)
					yield return 0;
			}
			// Last step: only now does Update accept map input.
			CanAct = true;
		}

		private IEnumerator QuestIntroSequence()
		{
			for (int i = 0; i < Buttons.Count; i++)
			{
				// Each tower reveal is awaited in button order, so several reveals play one after
				// another.
				if (SaveData.Instance.Quest.ShouldRevealTower(Buttons[i].Data.ID.X))
				{
					Music.Stop();
					yield return Buttons[i].UnlockSequence(true);
				}
			}
		}

		private IEnumerator DarkWorldIntroSequence()
		{
			for (int i = 0; i < Buttons.Count; i++)
			{
				if (SaveData.Instance.DarkWorld.ShouldRevealTower(Buttons[i].Data.ID.X))
				{
					Music.Stop();
					yield return Buttons[i].UnlockSequence(false);
				}
			}
		}
	}
}
