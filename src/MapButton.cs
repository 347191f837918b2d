/*
 * Defines the abstract base for a tower tile on the map screen: an entity that draws a stack of
 * images, wiggles when its selection changes, slides vertically with its title, and reacts to
 * confirmation. Subclasses supply the images through InitImages and the lock state through
 * GetLocked; the constructor calls both and adds the lock sprite to the same list, so the wiggler
 * animates it with the rest. TweenIn and TweenOut move Y between START_Y and TARGET_Y and drive
 * TweenAt, which Render uses to slide the title. Confirmed needs Map, which is only set once the
 * entity is added to a scene. The static helpers turn a TowerType and save data into textures,
 * tints, sounds and ready-made image lists for each game mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TowerFall
{
	public abstract class MapButton : Entity
	{
		/// <summary>
		/// Chooses the block texture, tint, numeral variant and move sound in the static helpers
		/// below.
		/// </summary>
		public enum TowerType
		{
			Normal,
			Secret,
			Ascension,
			Dark,
			Cataclysm,
			Random,
		}

		/// <summary>
		/// Resting Y before TweenIn and after TweenOut; TARGET_Y is where TweenIn ends, and both
		/// are shifted by AddY.
		/// </summary>
		private const int START_Y = 300;
		private const int TARGET_Y = 212;
		/// <summary>
		/// White moved a third of the way toward black.
		/// </summary>
		public static readonly Color LockedColor = Color.Lerp(Color.White, Color.Black, 0.33f);
		public static readonly Color SpecialTint = Calc.HexToColor("F6DA9C");
		public static readonly Color SuperSpecialTint = Calc.HexToColor("6194B8");
		public static readonly Color DarkTint = Calc.HexToColor("8261B8");

		public MapScene Map { get; private set; }
		public TowerMapData Data { get; private set; }
		public string Title { get; private set; }
		public string Author { get; private set; }
		public bool Selected { get; private set; }
		public int MapXIndex;
		public MapButton LeftButton;
		public MapButton RightButton;
		public MapButton UpButton;
		public MapButton DownButton;
		public Sprite<int> LockSprite { get; private set; }
		public bool Locked;
		public bool DarkWorldDLCLocked;
		/// <summary>
		/// Runs from 0 (tweened out) to 1 (tweened in); Render lerps the title's Y with it.
		/// </summary>
		public float TweenAt { get; private set; }
		public Vector2 TitleDrawAdd;

		/// <summary>
		/// Holds the subclass images plus LockSprite when locked; the wiggler rescales and rotates
		/// every entry.
		/// </summary>
		private List<Image> images;
		private Wiggler wiggler;
		/// <summary>
		/// Set once the unlock fade begins so the wiggler stops overwriting LockSprite's scale and
		/// rotation while UnlockFunc tweens them.
		/// </summary>
		private bool unlocking;
		/// <summary>
		/// While this counter is active, Render jitters the draw position; Shake starts it and
		/// Update counts it down.
		/// </summary>
		private Counter shakeCounter;

		/// <summary>
		/// Author keeps its default when the data's author is empty, and Render then draws no
		/// author line.
		/// </summary>
		protected MapButton(TowerMapData data)
			: this(data, data.Title)
		{
			if (data.Author != "")
			{
				Author = "BY " + data.Author;
			}
		}

		/// <summary>
		/// Used by buttons with no tower data, so Data is null; MapPosition then falls back to
		/// MapScene.RandomPosition and Removed skips disposal.
		/// </summary>
		protected MapButton(string title)
			: this(null, title)
		{
		}

		/// <summary>
		/// InitImages, AddY and GetLocked are virtual calls made during construction, so subclass
		/// overrides run before the subclass constructor body and can only rely on state already
		/// set.
		/// </summary>
		private MapButton(TowerMapData data, string title)
			: base(0)
		{
			Data = data;
			Title = title;

			images = InitImages();
			foreach (Image image in images)
			{
				Add(image);
			}

			Y = START_Y + AddY;
			Locked = GetLocked();
			if (Locked)
			{
				// Added after the subclass images, so it is also part of images and picked up by
				// the wiggler.
				LockSprite = TFGame.MenuSpriteData.GetSpriteInt("TowerLock");
				images.Add(LockSprite);
				Add(LockSprite);
			}

			// v is the wiggle value; when it is 0 the images rest at scale 1.5 if selected and 1
			// if not. For example, v = 1 while selected gives scale 1.7 and a rotation of -20
			// degrees (about -0.349 rad); deselected gives 1.1 and -5 degrees.
			wiggler = Wiggler.Create(20, 5, null, v =>
			{
				if (Selected)
					foreach (Image image in images)
					{
						// During the unlock animation the lock sprite belongs to UnlockFunc, so it
						// is skipped here.
						if (image != LockSprite || !unlocking)
						{
							image.Scale = Vector2.One * (1.5f + 0.2f * v);
							image.Rotation = (-20f * (float)Math.PI / 180f) * v;
						}
					}
				else
					foreach (Image image in images)
					{
						if (image != LockSprite || !unlocking)
						{
							image.Scale = Vector2.One * (1 + 0.1f * v);
							image.Rotation = (-5f * (float)Math.PI / 180f) * v;
						}
					}
			}, false, false);
			Add(wiggler);
			shakeCounter = new Counter();
		}

		protected abstract List<Image> InitImages();

		protected virtual bool GetLocked()
		{
			return false;
		}

		public override void Added()
		{
			base.Added();
			// Becomes null if the scene is not a MapScene; Confirmed dereferences Map, so the
			// button must live in a MapScene.
			Map = Scene as MapScene;
		}

		public override void Removed()
		{
			// The button disposes its TowerMapData on removal, so the data must not be reused
			// after the button leaves the scene.
			base.Removed();
			if (Data != null)
			{
				Data.Dispose();
			}
		}

		public override void Update()
		{
			base.Update();
			if (shakeCounter)
				shakeCounter.Update();
		}

		public override void Render()
		{
			// The random offset of -1, 0 or 1 per axis is applied only for this draw and then
			// restored, so shaking never drifts the real position.
			Vector2 position = Position;
			if (shakeCounter)
				Position += new Vector2(Calc.Choose<int>(Calc.Random, -1, 0, 1), Calc.Choose<int>(Calc.Random, -1, 0, 1));
			base.Render();
			Position = position;
			if (Selected)
			{
				// At TweenAt 0 the title sits at y -18 and at 1 at y 12; halfway it is at -3, then
				// TitleDrawAdd is added. The author line goes 12 pixels below.
				Vector2 pos = Vector2.Lerp(new Vector2(X, -18), new Vector2(X, 12), TweenAt) + TitleDrawAdd;
				Draw.OutlineTextCentered(TFGame.Font, Title, pos, Color.White, 2f);
				if (!string.IsNullOrEmpty(Author))
					Draw.OutlineTextCentered(TFGame.Font, Author, pos + new Vector2(0, 12));
			}
		}

		public void OnSelect()
		{
			// Depth -10 while selected versus 0 otherwise separates the selected tile's draw order
			// from the others.
			Selected = true;
			Depth = -10;
			// Restarting the wiggler makes the images settle around the new rest scale (1.5
			// selected, 1 deselected).
			wiggler.Start();
		}

		public void OnDeselect()
		{
			Selected = false;
			Depth = 0;
			wiggler.Start();
		}

		/// <summary>
		/// Selects without animation: scale snaps straight to the selected rest value of 1.5 and no
		/// wiggle starts.
		/// </summary>
		public void StartOn()
		{
			Selected = true;
			Depth = -10;
			foreach (Image image in images)
				image.Scale = Vector2.One * 1.5f;
		}

		public void TweenIn()
		{
			// Starting from the current Y and TweenAt lets a tween that interrupts another
			// continue from where things are instead of jumping.
			float startY = Y, startTween = TweenAt;
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = (t) =>
			{
				// Over 20 steps with cube-out easing, from Y 300 with AddY 0, an eased value of
				// 0.5 gives Y 256.
				Y = MathHelper.Lerp(startY, TARGET_Y + AddY, t.Eased);
				TweenAt = MathHelper.Lerp(startTween, 1f, t.Eased);
			};
			Add(tween);
		}

		public void TweenOut()
		{
			// Mirror of TweenIn: cube-in easing back to START_Y + AddY while TweenAt falls to 0.
			float startY = Y, startTween = TweenAt;
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween.OnUpdate = (t) =>
			{
				Y = MathHelper.Lerp(startY, START_Y + AddY, t.Eased);
				TweenAt = MathHelper.Lerp(startTween, 0f, t.Eased);
			};
			Add(tween);
		}

		/// <summary>
		/// Lets a subclass shift both the start and target heights by the same amount.
		/// </summary>
		public virtual float AddY { get { return 0; } }

		/// <summary>
		/// Hooks for extra inputs; the base class offers no action and does nothing.
		/// </summary>
		public virtual bool HasAltAction { get { return false; } }

		public virtual void AltAction()
		{ }

		public virtual bool HasDownAction { get { return false; } }

		public virtual void DownAction()
		{ }

		public void Confirmed()
		{
            // The DLC check comes first; if the store does not open, the code falls through to the
            // normal lock check.
            if (DarkWorldDLCLocked && TFGame.OpenStoreDarkWorldDLC())
                return;

			// A locked tile only shakes, plays the lock sound and rumbles controllers at full
			// strength; nothing starts.
			if (Locked)
			{
				Shake();
				MenuInput.RumblePlayers(1f, 20);
			}
			else
			{
				// MatchStarting guards OnConfirm so repeated confirms run it once per match start.
				if (Map.MatchStarting)
					return;
				Map.MatchStarting = true;
				OnConfirm();
			}
		}

		public Vector2 MapPosition
		{
			get
			{
				if (Data != null)
					return Data.Position;
				return MapScene.RandomPosition;
			}
		}

        public void Shake()
        {
            // Gives 30 counter ticks of render jitter.
            shakeCounter.Set(30);
            Sounds.ui_levelLock.Play(160f, 1f);
        }

		public abstract void OnConfirm();

		/// <summary>
		/// Coroutine for revealing a locked tower; the yielded numbers pause it between steps. It
		/// needs Data and a LockSprite, so it applies to a button created locked. The tower is
		/// marked revealed in the quest or Dark World save, selected on the map, its lock shaken
		/// for 20 steps and reset, then switched to frame 1 and faded out.
		/// </summary>
		public IEnumerator UnlockSequence(bool questMode)
		{
			if (questMode)
				SaveData.Instance.Quest.Towers[Data.ID.X].Revealed = true;
			else
				SaveData.Instance.DarkWorld.Towers[Data.ID.X].Revealed = true;
			yield return 30;

			(Scene as MapScene).SelectLevel(this, true);
			yield return 30;

			Sounds.ui_levelUnlock.Play(160f, 1f);
			for (int i = 0; i < 20; i++)
			{
				LockSprite.Position = new Vector2(Calc.Choose<int>(Calc.Random, -1, 0, 1), Calc.Choose<int>(Calc.Random, -1, 0, 1));
				yield return 1;
			}
			LockSprite.Position = Vector2.Zero;
			yield return 10;

			LockSprite.CurrentFrame = 1;
			// unlocking is raised before the tween is added so the wiggler leaves the lock sprite
			// to UnlockFunc; clearing Locked lets Confirmed start matches from now on.
			unlocking = true;
			Locked = false;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 90, true);
			tween.OnUpdate = UnlockFunc;
			Add(tween);
			yield return 30;
		}

		/// <summary>
		/// Over the 90-step tween the lock fades to transparent, drops 40 pixels, turns to pi/4
		/// radians (45 degrees) and shrinks from 1.7 to 1.4; at eased 0.5 it is half transparent,
		/// 20 pixels down, 22.5 degrees and scale 1.55.
		/// </summary>
		private void UnlockFunc(Tween t)
		{
			this.LockSprite.Color = Color.White * (1f - t.Eased);
			this.LockSprite.Position = Vector2.Lerp(Vector2.Zero, Vector2.UnitY * 40f, t.Eased);
			this.LockSprite.Rotation = MathHelper.Lerp(0f, 0.7853982f, t.Eased);
			this.LockSprite.Scale = Vector2.One * MathHelper.Lerp(1.7f, 1.4f, t.Eased);
		}

		/// <summary>
		/// Normal and any type without a case use the plain level block.
		/// </summary>
		public static Subtexture GetBlockTexture(MapButton.TowerType type)
		{
			switch (type)
			{
				case TowerType.Secret:
					return TFGame.MenuAtlas["specialLevelBlock"];
				case TowerType.Ascension:
					return TFGame.MenuAtlas["superSpecialLevelBlock"];
				case TowerType.Dark:
					return TFGame.MenuAtlas["darkLevelBlock"];
				case TowerType.Cataclysm:
					return TFGame.MenuAtlas["vortexLevelBlock"];
				case TowerType.Random:
					return TFGame.MenuAtlas["randomLevelBlock"];
				default:
					return TFGame.MenuAtlas["levelBlock"];
			}
		}

		/// <summary>
		/// Random has no small variant and falls to the plain small block.
		/// </summary>
		public static Subtexture GetSmallBlockTexture(MapButton.TowerType type)
		{
			switch (type)
			{
				case TowerType.Secret:
					return TFGame.MenuAtlas["smallSpecialLevelBlock"];
				case TowerType.Ascension:
					return TFGame.MenuAtlas["smallSuperSpecialLevelBlock"];
				case TowerType.Dark:
					return TFGame.MenuAtlas["smallDarkLevelBlock"];
				case TowerType.Cataclysm:
					return TFGame.MenuAtlas["smallVortexLevelBlock"];
				default:
					return TFGame.MenuAtlas["smallLevelBlock"];
			}
		}

		/// <summary>
		/// Maps a trials sub-level index to the next numeral up: 1 gets the "2" texture and 2 gets
		/// "3". Cataclysm uses inverted variants, and any other value returns null.
		/// </summary>
		public static Subtexture GetNumeralTexture(MapButton.TowerType type, int numeral)
		{
			if (numeral == 1)
			{
				if (type == TowerType.Cataclysm)
					return TFGame.MenuAtlas["towerIcons/numerals/2inverted"];
				return TFGame.MenuAtlas["towerIcons/numerals/2"];
			}
			else if (numeral == 2)
			{
				if (type == TowerType.Cataclysm)
					return TFGame.MenuAtlas["towerIcons/numerals/3inverted"];
				return TFGame.MenuAtlas["towerIcons/numerals/3"];
			}
			return null;
		}

		/// <summary>
		/// Normal, Cataclysm and Random all return white, so their icons are drawn untinted.
		/// </summary>
		public static Color GetTint(MapButton.TowerType type)
		{
			switch (type)
			{
				case TowerType.Secret:
					return SpecialTint;
				case TowerType.Ascension:
					return SuperSpecialTint;
				case TowerType.Dark:
					return DarkTint;
				default:
					return Color.White;
			}
		}

		/// <summary>
		/// Every sound plays with the same two arguments; Normal and any uncased type get the plain
		/// move sound.
		/// </summary>
		public static void PlayTowerSound(MapButton.TowerType type)
		{
			switch (type)
			{
				case TowerType.Secret:
					Sounds.ui_clickSpecial.Play(160f, 1f);
					break;
				case TowerType.Ascension:
					Sounds.ui_clickSpecialAsc.Play(160f, 1f);
					break;
				case TowerType.Dark:
					Sounds.ui_mapDark.Play(160f, 1f);
					break;
				case TowerType.Cataclysm:
					Sounds.ui_mapCataclysm.Play(160f, 1f);
					break;
				case TowerType.Random:
					Sounds.ui_moveRandMap.Play(160f, 1f);
					break;
				default:
					Sounds.ui_move2.Play(160f, 1f);
					break;
			}
		}

		/// <summary>
		/// The next three builders share one layout: the random block with a grey icon on top.
		/// </summary>
		public static List<Image> InitRandomVersusGraphics()
		{
			Image image = new Image(TFGame.MenuAtlas["randomLevelBlock"], null);
			image.CenterOrigin();
			Image image2 = new Image(TFGame.MenuAtlas["towerIcons/random"], null);
			image2.CenterOrigin();
			image2.Color = Color.Gray;
			return new List<Image>
			{
				image,
				image2
			};
		}

		public static List<Image> InitWorkshopGraphics()
		{
			Image image = new Image(TFGame.MenuAtlas["randomLevelBlock"], null);
			image.CenterOrigin();
			Image image2 = new Image(TFGame.MenuAtlas["towerIcons/workshop"], null);
			image2.CenterOrigin();
			image2.Color = Color.Gray;
			return new List<Image>
			{
				image,
				image2
			};
		}

		public static List<Image> InitBackToStandardGraphics()
		{
			Image image = new Image(TFGame.MenuAtlas["randomLevelBlock"], null);
			image.CenterOrigin();
			Image image2 = new Image(TFGame.MenuAtlas["towerIcons/backToStandard"], null);
			image2.CenterOrigin();
			image2.Color = Color.Gray;
			return new List<Image>
			{
				image,
				image2
			};
		}

		/// <summary>
		/// Block texture and icon tint both come from the versus tower's theme.
		/// </summary>
		public static List<Image> InitVersusGraphics(int levelID)
		{
			TowerTheme theme = GameData.VersusTowers[levelID].Theme;
			Image image = new Image(GetBlockTexture(theme.TowerType), null);
			image.CenterOrigin();
			Image image2 = new Image(theme.Icon, null);
			image2.CenterOrigin();
			image2.Color = GetTint(theme.TowerType);
			return new List<Image>
			{
				image,
				image2
			};
		}

		public static List<Image> InitQuestGraphics(int levelID)
		{
			TowerTheme theme = GameData.QuestLevels[levelID].Theme;
			List<Image> list = new List<Image>();
			Image image = new Image(GetBlockTexture(theme.TowerType), null);
			image.CenterOrigin();
			list.Add(image);
			Image image2 = new Image(theme.Icon, null);
			image2.CenterOrigin();
			list.Add(image2);
			image2.Color = GetTint(theme.TowerType);
			// At most one badge is added, and only once the tower is revealed, in order no-death
			// gold, then hardcore red, then normal white. Adding (10, 10) to a centred origin
			// draws the badge 10 pixels left of and above the centre.
			if (SaveData.Instance.Quest.Towers[levelID].Revealed)
			{
				if (SaveData.Instance.Quest.Towers[levelID].CompletedNoDeaths)
				{
					Image image3 = new Image(TFGame.MenuAtlas["questResults/goldSkull"], null);
					image3.CenterOrigin();
					image3.Origin += new Vector2(10f, 10f);
					list.Add(image3);
				}
				else if (SaveData.Instance.Quest.Towers[levelID].CompletedHardcore)
				{
					Image image4 = new Image(TFGame.MenuAtlas["questResults/redSkull"], null);
					image4.CenterOrigin();
					image4.Origin += new Vector2(10f, 10f);
					list.Add(image4);
				}
				else if (SaveData.Instance.Quest.Towers[levelID].CompletedNormal)
				{
					Image image5 = new Image(TFGame.MenuAtlas["questResults/whiteSkull"], null);
					image5.CenterOrigin();
					image5.Origin += new Vector2(10f, 10f);
					list.Add(image5);
				}
			}
			return list;
		}

		/// <summary>
		/// Same block and icon as InitQuestGraphics without any badge, returned as an array.
		/// </summary>
		public static Image[] InitQuestStartLevelGraphics(int levelID)
		{
			TowerTheme theme = GameData.QuestLevels[levelID].Theme;
			List<Image> list = new List<Image>();
			Image image = new Image(GetBlockTexture(theme.TowerType), null);
			image.CenterOrigin();
			list.Add(image);
			Image image2 = new Image(theme.Icon, null);
			image2.CenterOrigin();
			image2.Color = GetTint(theme.TowerType);
			list.Add(image2);
			return list.ToArray();
		}

		public static List<Image> InitDarkWorldGraphics(int levelID)
		{
			TowerTheme theme = GameData.DarkWorldTowers[levelID].Theme;
			List<Image> list = new List<Image>();
			Image image = new Image(GetBlockTexture(theme.TowerType), null);
			image.CenterOrigin();
			list.Add(image);
			Image image2 = new Image(theme.Icon, null);
			image2.CenterOrigin();
			list.Add(image2);
			image2.Color = GetTint(theme.TowerType);
			// Only the best result gets a badge, checked in order gold eye, eye, legendary,
			// hardcore, normal.
			if (SaveData.Instance.DarkWorld.Towers[levelID].Revealed)
			{
				if (SaveData.Instance.DarkWorld.Towers[levelID].EarnedGoldEye)
				{
					Image image3 = new Image(TFGame.MenuAtlas["questResults/goldEye"], null);
					image3.CenterOrigin();
					image3.Origin += new Vector2(10f, 10f);
					list.Add(image3);
				}
				else if (SaveData.Instance.DarkWorld.Towers[levelID].EarnedEye)
				{
					Image image4 = new Image(TFGame.MenuAtlas["questResults/eye"], null);
					image4.CenterOrigin();
					image4.Origin += new Vector2(10f, 10f);
					list.Add(image4);
				}
				else if (SaveData.Instance.DarkWorld.Towers[levelID].CompletedLegendary)
				{
					Image image5 = new Image(TFGame.MenuAtlas["questResults/goldSkull"], null);
					image5.CenterOrigin();
					image5.Origin += new Vector2(10f, 10f);
					list.Add(image5);
				}
				else if (SaveData.Instance.DarkWorld.Towers[levelID].CompletedHardcore)
				{
					Image image6 = new Image(TFGame.MenuAtlas["questResults/redSkull"], null);
					image6.CenterOrigin();
					image6.Origin += new Vector2(10f, 10f);
					list.Add(image6);
				}
				else if (SaveData.Instance.DarkWorld.Towers[levelID].CompletedNormal)
				{
					Image image7 = new Image(TFGame.MenuAtlas["questResults/whiteSkull"], null);
					image7.CenterOrigin();
					image7.Origin += new Vector2(10f, 10f);
					list.Add(image7);
				}
			}
			return list;
		}

		/// <summary>
		/// Dark World counterpart of InitQuestStartLevelGraphics: block and tinted icon only.
		/// </summary>
		public static Image[] InitDarkWorldStartLevelGraphics(int levelID)
		{
			TowerTheme theme = GameData.DarkWorldTowers[levelID].Theme;
			List<Image> list = new List<Image>();
			Image image = new Image(GetBlockTexture(theme.TowerType), null);
			image.CenterOrigin();
			list.Add(image);
			Image image2 = new Image(theme.Icon, null);
			image2.CenterOrigin();
			image2.Color = GetTint(theme.TowerType);
			list.Add(image2);
			return list.ToArray();
		}

		/// <summary>
		/// Takes the theme directly rather than looking it up by level id.
		/// </summary>
		public static Image[] InitVersusStartLevelGraphics(TowerTheme theme)
		{
			List<Image> list = new List<Image>();
			Image image = new Image(GetBlockTexture(theme.TowerType), null);
			image.CenterOrigin();
			list.Add(image);
			Image image2 = new Image(theme.Icon, null);
			image2.CenterOrigin();
			image2.Color = GetTint(theme.TowerType);
			list.Add(image2);
			return list.ToArray();
		}

		/// <summary>
		/// levelID.X selects the tower and levelID.Y the sub-level. Sub-level 0 gets the full block
		/// and icon, with the award icon at offset (10, 10) and a found yellow gem at (-10, 10),
		/// which sits to the right. Other sub-levels get the small block and a numeral, with the
		/// badges pulled in to a vertical offset of 3 to fit the smaller tile.
		/// </summary>
		public static List<Image> InitTrialsGraphics(Point levelID)
		{
			TowerTheme theme = GameData.TrialsLevels[levelID.X, levelID.Y].Theme;
			List<Image> list = new List<Image>();
			if (levelID.Y == 0)
			{
				Image image = new Image(GetBlockTexture(theme.TowerType), null);
				image.CenterOrigin();
				list.Add(image);
				Image image2 = new Image(theme.Icon, null);
				image2.CenterOrigin();
				image2.Color = GetTint(theme.TowerType);
				list.Add(image2);
				Sprite<int> smallAwardIcon = SaveData.Instance.Trials.Levels[levelID.X][levelID.Y].GetSmallAwardIcon();
				if (smallAwardIcon != null)
				{
					smallAwardIcon.Play(0, false);
					smallAwardIcon.Origin += new Vector2(10f, 10f);
					list.Add(smallAwardIcon);
				}
				if (SaveData.Instance.Unlocks.YellowGemsFound.Contains(levelID))
				{
					Image image4 = new Image(TFGame.MenuAtlas["trials/yellowGem"], null);
					image4.CenterOrigin();
					image4.Origin += new Vector2(-10f, 10f);
					list.Add(image4);
				}
			}
			else
			{
				Image image5 = new Image(GetSmallBlockTexture(theme.TowerType), null);
				image5.CenterOrigin();
				list.Add(image5);
				if (levelID.Y > 0)
				{
					Image image6 = new Image(GetNumeralTexture(theme.TowerType, levelID.Y), null);
					image6.CenterOrigin();
					// Lowering the origin by 1 draws the numeral one pixel lower than centred.
					image6.Origin.Y -= 1f;
					image6.Color = GetTint(theme.TowerType);
					list.Add(image6);
				}
				Sprite<int> smallAwardIcon2 = SaveData.Instance.Trials.Levels[levelID.X][levelID.Y].GetSmallAwardIcon();
				if (smallAwardIcon2 != null)
				{
					smallAwardIcon2.Play(0, false);
					smallAwardIcon2.Origin += new Vector2(10f, 3f);
					list.Add(smallAwardIcon2);
				}
				if (SaveData.Instance.Unlocks.YellowGemsFound.Contains(levelID))
				{
					Image image7 = new Image(TFGame.MenuAtlas["trials/yellowGem"], null);
					image7.CenterOrigin();
					image7.Origin += new Vector2(-10f, 3f);
					list.Add(image7);
				}
			}
			return list;
		}

		/// <summary>
		/// Unlike the map tile, the start-level graphic uses the full block for every sub-level and
		/// adds no award or gem.
		/// </summary>
		public static Image[] InitTrialsStartLevelGraphics(Point levelID)
		{
			TowerTheme theme = GameData.TrialsLevels[levelID.X, levelID.Y].Theme;
			List<Image> list = new List<Image>();
			Image image = new Image(GetBlockTexture(theme.TowerType), null);
			image.CenterOrigin();
			list.Add(image);
			Image image2 = new Image(theme.Icon, null);
			image2.CenterOrigin();
			image2.Color = GetTint(theme.TowerType);
			list.Add(image2);
			// A numeral origin Y of -7 places it below the anchor point, and the icon's origin
			// grows by 2 so the icon is drawn 2 pixels higher.
			if (levelID.Y > 0)
			{
				Image image3 = new Image(GetNumeralTexture(theme.TowerType, levelID.Y), null);
				image3.Origin.X = image3.Width / 2f;
				image3.Origin.Y = -7f;
				image3.Color = GetTint(theme.TowerType);
				image2.Origin.Y += 2f;
				list.Add(image3);
			}
			return list.ToArray();
		}
	}
}
