/*
 * A selectable tower tile on the level map, built from a versus tower, a trials level or a quest
 * level; a null versus tower gives the "RANDOM" tile. Each public constructor chains to the
 * private one, which places the tile below the screen and sets up the select wiggle. The
 * constructor then fills images from one of the static Init*Graphics helpers and adds them. After
 * Added stores the owning MapScene, the map drives the tile through OnSelect/OnDeselect and
 * TweenIn/TweenOut. StartMatch writes the chosen LevelSystem into the match settings and hands
 * control back to the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class MapButton : Entity
	{
		private const int START_Y = 300;

		private const int TARGET_Y = 212;

		public MapScene Map;

		public static readonly Color LockedColor = Color.Lerp(Color.White, Color.Black, 0.33f);

		public static readonly Color SpecialTint = Calc.HexToColor("F6DA9C");

		public static readonly Color SuperSpecialTint = Calc.HexToColor("6194B8");

		public LevelSystem LevelSystem;

		public string Title;

		public Vector2 MapPosition;

		public int MapXIndex;

		public MapButton LeftButton;

		public MapButton RightButton;

		public MapButton UpButton;

		public MapButton DownButton;

		public bool Locked;

		public bool NoRandom;

		private bool selected;

		private Image[] images;

		private Sprite<int> lockSprite;

		private Wiggler wiggler;

		/// <summary>
		/// Vertical offset added to both tween targets. Only the trials constructor sets it, per
		/// row: -30, -3 or 15.
		/// </summary>
		private float addY;

		/// <summary>
		/// Set once the quest unlock fade begins, so that the wiggler stops touching the lock
		/// sprite while the fade tween animates it.
		/// </summary>
		private bool unlocking;

		private Counter shakeCounter;

		/// <summary>
		/// Tween progress from 0 to 1, shared by both tweens. Render uses it to slide the selected
		/// title from y -18 down to 12.
		/// </summary>
		private float tweenAt;

		private Image noRandomImage;

		private Wiggler noRandomWiggler;

		/// <summary>
		/// Only the non-null versus constructor creates noRandomImage, so random, trials and quest
		/// tiles cannot toggle.
		/// </summary>
		public bool CanToggleNoRandom
		{
			get
			{
				return noRandomImage;
			}
		}

		public MapButton(VersusTowerData data)
			: this()
		{
			addY = 0f;
			// The random tile gets no LevelSystem, no-random icon or no-random wiggler. Its level
			// is picked later, in the subclass StartMatch.
			if (data == null)
			{
				Title = "RANDOM";
				MapPosition = MapScene.RandomPosition;
				images = MapButton.InitRandomVersusGraphics();
				Add(images);
				return;
			}
			LevelSystem = new VersusLevelSystem(data);
			Title = data.Theme.Name;
			MapPosition = LevelSystem.Theme.MapPosition;
			images = MapButton.InitVersusGraphics(LevelSystem.ID.X);
			Add(images);
			noRandomImage = new Image(TFGame.MenuAtlas["towerIcons/noRandom"], null);
			noRandomImage.CenterOrigin();
			noRandomImage.Position = new Vector2(12f, 12f);
			noRandomImage.Visible = false;
			Add(noRandomImage);
			// Pops the no-random icon: with the wiggle value v at 1 the scale is 1.2.
			noRandomWiggler = Wiggler.Create(30, 4f, null, delegate(float v)
			{
				noRandomImage.Scale = Vector2.One * (1f + 0.2f * v);
			});
			Add(noRandomWiggler);
		}

		public MapButton(TrialsLevelData data)
			: this()
		{
			LevelSystem = new TrialsLevelSystem(data);
			// Row 0 tiles sit higher and row 2 or later lower. Row 0 tweens in to 212 - 30 = 182,
			// and row 2 to 227.
			if (LevelSystem.ID.Y == 0)
			{
				addY = -30f;
			}
			else if (LevelSystem.ID.Y == 1)
			{
				addY = -3f;
			}
			else
			{
				addY = 15f;
			}
			images = MapButton.InitTrainingGraphics(LevelSystem.ID);
			Add(images);
			Title = LevelSystem.Theme.Name;
			// Builds the roman numeral from the row. With ID.Y = 2, " I" plus two more "I" gives "
			// III". Row 0 keeps the bare theme name.
			if (LevelSystem.ID.Y > 0)
			{
				Title += " I";
				for (int i = 0; i < LevelSystem.ID.Y; i++)
				{
					Title += "I";
				}
			}
			MapPosition = LevelSystem.Theme.MapPosition;
		}

		public MapButton(QuestLevelData data)
			: this()
		{
			LevelSystem = new QuestLevelSystem(data);
			Title = data.Theme.Name;
			MapPosition = LevelSystem.Theme.MapPosition;
			images = MapButton.InitQuestGraphics(LevelSystem.ID.X, out lockSprite);
			Add(images);
			// InitQuestGraphics returns a lock sprite only for towers not yet revealed in the
			// save, so Locked mirrors that state.
			if (lockSprite != null)
			{
				Locked = true;
			}
		}

		private MapButton()
			: base(0)
		{
			// addY is still zero here, because the public constructors set it after this body
			// runs. Every tile therefore starts at 300, and addY acts only through TweenIn and
			// TweenOut.
			base.Y = 300f + addY;
			// The wiggle settles on scale 1.5 when selected and 1 when not. At v = 1 a selected
			// tile reaches scale 1.7 and -20 degrees (π/9), and an unselected one 1.1 and -5
			// degrees (π/36).
			wiggler = Wiggler.Create(20, 5f, null, delegate(float v)
			{
				if (selected)
				{
					Image[] array = images;
					foreach (Image image in array)
					{
						if (image != lockSprite || !unlocking)
						{
							image.Scale = Vector2.One * (1.5f + 0.2f * v);
							image.Rotation = -(float)Math.PI / 9f * v;
						}
					}
				}
				else
				{
					Image[] array = images;
					foreach (Image image in array)
					{
						if (image != lockSprite || !unlocking)
						{
							image.Scale = Vector2.One * (1f + 0.1f * v);
							image.Rotation = -(float)Math.PI / 36f * v;
						}
					}
				}
			});
			Add(wiggler);
			shakeCounter = new Counter();
		}

		public override void Added()
		{
			base.Added();
			Map = base.Scene as MapScene;
		}

		public override void Update()
		{
			base.Update();
			// The shake counter is only advanced while it is still running.
			if (shakeCounter)
			{
				shakeCounter.Update();
			}
		}

		public override void Render()
		{
			Vector2 position = base.Position;
			if (shakeCounter)
			{
				// While shaking, the tile is drawn up to one pixel off on each axis. The saved
				// position is restored afterwards, so the stored Position never drifts.
				base.Position = base.Position + new Vector2(Calc.Choose<int>(Calc.Random, -1, 0, 1), Calc.Choose<int>(Calc.Random, -1, 0, 1));
			}
			base.Render();
			base.Position = position;
			if (selected)
			{
				Vector2 position2 = Vector2.Lerp(new Vector2(X, -18f), new Vector2(X, 12f), tweenAt);
				// Eight black copies offset by one pixel around the title form an outline, and the
				// white copy is drawn on top.
				for (int i = -1; i < 2; i++)
				{
					for (int j = -1; j < 2; j++)
					{
						if (i != 0 || j != 0)
						{
							Draw.TextCentered(TFGame.Font, Title, position2 + new Vector2(i, j), Color.Black, Vector2.One * 2f, 0f);
						}
					}
				}
				Draw.TextCentered(TFGame.Font, Title, position2, Color.White, Vector2.One * 2f, 0f);
			}
		}

		public void OnSelect()
		{
			selected = true;
			// A lower depth draws the selected tile above its neighbours, which matters once it
			// scales up to 1.5.
			Depth = -10;
			wiggler.Start();
		}

		public void OnDeselect()
		{
			selected = false;
			Depth = 0;
			wiggler.Start();
		}

		/// <summary>
		/// Puts the tile straight into the selected look without a wiggle, setting images to the
		/// selected rest scale of 1.5.
		/// </summary>
		public void StartOn()
		{
			selected = true;
			Depth = -10;
			Image[] array = images;
			foreach (Image image in array)
			{
				image.Scale = Vector2.One * 1.5f;
			}
		}

		public void TweenIn()
		{
			// Starting from the current Y and tweenAt, rather than fixed ends, lets a tween that
			// interrupts another carry on smoothly from wherever the tile is.
			float from = Y;
			float fromTween = tweenAt;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Y = MathHelper.Lerp(from, 212f + addY, t.Eased);
				tweenAt = MathHelper.Lerp(fromTween, 1f, t.Eased);
			};
			Add(tween);
		}

		public void TweenOut()
		{
			float from = Y;
			float fromTween = tweenAt;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Y = MathHelper.Lerp(from, 300f + addY, t.Eased);
				tweenAt = MathHelper.Lerp(fromTween, 0f, t.Eased);
			};
			Add(tween);
		}

		/// <summary>
		/// Requires CanToggleNoRandom: on other tiles noRandomImage and noRandomWiggler are null.
		/// The icon wiggles only when it is switched on.
		/// </summary>
		public bool ToggleNoRandom()
		{
			if (NoRandom)
			{
				NoRandom = false;
				noRandomImage.Visible = false;
			}
			else
			{
				NoRandom = true;
				noRandomImage.Visible = true;
				noRandomWiggler.Start();
			}
			return NoRandom;
		}

		public virtual bool StartMatch()
		{
			// In quest mode a tile is refused while it is locked, and also while its tower data is
			// not Open; that case also plays the back click. In both cases StartMatch returns
			// false and nothing is written to the match settings.
			if (Map.Mode == MainMenu.RollcallModes.Quest)
			{
				if (Locked)
				{
					Shake();
					return false;
				}
				// The cast holds because in quest mode the map's tiles come from the quest
				// constructor.
				if (!((QuestLevelSystem)LevelSystem).QuestTowerData.Open)
				{
					Shake();
					Sounds.ui_clickBack.Play(160f, 1f);
					return false;
				}
				// Quest goes on to a difficulty picker. Other modes stop the music and zoom
				// straight into the tower's map position.
				MainMenu.CurrentMatchSettings.LevelSystem = LevelSystem;
				MainMenu.CurrentMatchSettings.RandomVersusTower = false;
				Map.TweenOutButtons();
				Map.Add(new QuestDifficultySelect());
			}
			else
			{
				MainMenu.CurrentMatchSettings.LevelSystem = LevelSystem;
				MainMenu.CurrentMatchSettings.RandomVersusTower = false;
				Map.TweenOutButtons();
				Music.Stop();
				Map.DoEnterAreaZoom(LevelSystem.Theme.MapPosition);
			}
			return true;
		}

		public void Shake()
		{
			shakeCounter.Set(30);
			Sounds.ui_levelLock.Play(160f, 1f);
		}

		/// <summary>
		/// Needs lockSprite, so it only works on a quest tile that was built unrevealed. The save
		/// is marked revealed first, then the map selects this tile. After a pause the lock jitters
		/// by up to one pixel for 20 steps and settles back to zero.
		/// </summary>
		public IEnumerator QuestUnlockSequence()
		{
			SaveData.Instance.Quest.Towers[LevelSystem.ID.X].Revealed = true;
			yield return 30;
			(base.Scene as MapScene).SelectLevel(this, true);
			yield return 30;
			Sounds.ui_levelUnlock.Play(160f, 1f);
			for (int i = 0; i < 20; i++)
			{
				lockSprite.Position = new Vector2(Calc.Choose<int>(Calc.Random, -1, 0, 1), Calc.Choose<int>(Calc.Random, -1, 0, 1));
				yield return 1;
			}
			lockSprite.Position = Vector2.Zero;
			yield return 10;
			lockSprite.CurrentFrame = 1;
			// Switches to the open-lock frame and clears Locked. Over 90 steps the lock then fades
			// out, drops 40 pixels, turns 45 degrees and shrinks from 1.7 to 1.4.
			unlocking = true;
			Locked = false;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 90, true);
			tween.OnUpdate = delegate(Tween t)
			{
				lockSprite.Color = Color.White * (1f - t.Eased);
				lockSprite.Position = Vector2.Lerp(Vector2.Zero, Vector2.UnitY * 40f, t.Eased);
				lockSprite.Rotation = MathHelper.Lerp(0f, (float)Math.PI / 4f, t.Eased);
				lockSprite.Scale = Vector2.One * MathHelper.Lerp(1.7f, 1.4f, t.Eased);
			};
			Add(tween);
			yield return 30;
		}

		/// <summary>
		/// Ids 11 and up get the super-special block, 8 to 10 the special block and the rest the
		/// plain one. For example, id 9 gives "specialLevelBlock". GetSmallBlockTexture and GetTint
		/// use the same thresholds.
		/// </summary>
		public static Subtexture GetBlockTexture(int levelID)
		{
			if (levelID >= 11)
			{
				return TFGame.MenuAtlas["superSpecialLevelBlock"];
			}
			if (levelID >= 8)
			{
				return TFGame.MenuAtlas["specialLevelBlock"];
			}
			return TFGame.MenuAtlas["levelBlock"];
		}

		public static Subtexture GetSmallBlockTexture(int levelID)
		{
			if (levelID >= 11)
			{
				return TFGame.MenuAtlas["smallSuperSpecialLevelBlock"];
			}
			if (levelID >= 8)
			{
				return TFGame.MenuAtlas["smallSpecialLevelBlock"];
			}
			return TFGame.MenuAtlas["smallLevelBlock"];
		}

		public static Color GetTint(int levelID)
		{
			if (levelID >= 11)
			{
				return SuperSpecialTint;
			}
			if (levelID >= 8)
			{
				return SpecialTint;
			}
			return Color.White;
		}

		public static Image[] InitRandomVersusGraphics()
		{
			Image block = new Image(TFGame.MenuAtlas["randomLevelBlock"], null);
			block.CenterOrigin();
			Image icon = new Image(TFGame.MenuAtlas["towerIcons/random"], null);
			icon.CenterOrigin();
			icon.Color = Color.Gray;
			return new Image[2]
			{
				block,
				icon
			};
		}

		public static Image[] InitVersusGraphics(int levelID)
		{
			Image block = new Image(MapButton.GetBlockTexture(levelID), null);
			block.CenterOrigin();
			Image icon = new Image(GameData.VersusTowers[levelID].Theme.Icon, null);
			icon.CenterOrigin();
			// Tower 0 always keeps its tint. Any other tower is greyed to LockedColor when
			// HasBoughtGame is false.
			if (!OuyaPurchaseData.HasBoughtGame && levelID != 0)
			{
				block.Color = icon.Color = MapButton.LockedColor;
			}
			else
			{
				icon.Color = GetTint(levelID);
			}
			return new Image[2]
			{
				block,
				icon
			};
		}

		public static Image[] InitQuestGraphics(int levelID, out Sprite<int> lockSprite)
		{
			List<Image> list = new List<Image>();
			Image block = new Image(MapButton.GetBlockTexture(levelID), null);
			block.CenterOrigin();
			list.Add(block);
			Image icon = new Image(GameData.QuestLevels[levelID].Theme.Icon, null);
			icon.CenterOrigin();
			list.Add(icon);
			if (!OuyaPurchaseData.HasBoughtGame && levelID != 0)
			{
				block.Color = icon.Color = MapButton.LockedColor;
			}
			else
			{
				icon.Color = GetTint(levelID);
			}
			// At most one skull is added, checked from no deaths to hardcore to normal. Raising
			// the origin by (10, 10) draws the skull 10 pixels up and left of centre.
			if (!SaveData.Instance.Quest.Towers[levelID].Revealed)
			{
				lockSprite = TFGame.MenuSpriteData.GetSpriteInt("TowerLock");
				list.Add(lockSprite);
			}
			else
			{
				lockSprite = null;
				if (SaveData.Instance.Quest.Towers[levelID].CompletedNoDeaths)
				{
					Image skull = new Image(TFGame.MenuAtlas["questResults/goldSkull"], null);
					skull.CenterOrigin();
					skull.Origin += new Vector2(10f, 10f);
					list.Add(skull);
				}
				else if (SaveData.Instance.Quest.Towers[levelID].CompletedHardcore)
				{
					Image skull = new Image(TFGame.MenuAtlas["questResults/redSkull"], null);
					skull.CenterOrigin();
					skull.Origin += new Vector2(10f, 10f);
					list.Add(skull);
				}
				else if (SaveData.Instance.Quest.Towers[levelID].CompletedNormal)
				{
					Image skull = new Image(TFGame.MenuAtlas["questResults/whiteSkull"], null);
					skull.CenterOrigin();
					skull.Origin += new Vector2(10f, 10f);
					list.Add(skull);
				}
			}
			return list.ToArray();
		}

		public static Image[] InitQuestStartLevelGraphics(int levelID)
		{
			List<Image> list = new List<Image>();
			Image block = new Image(MapButton.GetBlockTexture(levelID), null);
			block.CenterOrigin();
			list.Add(block);
			Image icon = new Image(GameData.QuestLevels[levelID].Theme.Icon, null);
			icon.CenterOrigin();
			icon.Color = GetTint(levelID);
			list.Add(icon);
			return list.ToArray();
		}

		public static Image[] InitTrainingGraphics(Point levelID)
		{
			List<Image> list = new List<Image>();
			// Row 0 gets the full block and theme icon. The numeral hangs below it, because an
			// origin Y of -7 pushes it 7 pixels down, and the icon is nudged up 2 pixels. The
			// award sits up-left and the yellow gem up-right, each 10 pixels out.
			if (levelID.Y == 0)
			{
				Image block = new Image(MapButton.GetBlockTexture(levelID.X), null);
				block.CenterOrigin();
				list.Add(block);
				Image icon = new Image(GameData.TrialsLevels[levelID.X, levelID.Y].Theme.Icon, null);
				icon.CenterOrigin();
				icon.Color = GetTint(levelID.X);
				list.Add(icon);
				if (GameData.TrialsLevels[levelID.X, levelID.Y].NumeralIcon != null)
				{
					Image numeral = new Image(GameData.TrialsLevels[levelID.X, levelID.Y].NumeralIcon, null);
					numeral.Origin.X = (float)numeral.Width / 2f;
					numeral.Origin.Y = -7f;
					icon.Origin.Y += 2f;
					list.Add(numeral);
				}
				Sprite<int> smallAwardIcon = SaveData.Instance.Trials.Levels[levelID.X][levelID.Y].GetSmallAwardIcon();
				if (smallAwardIcon != null)
				{
					smallAwardIcon.Play(0);
					smallAwardIcon.Origin += new Vector2(10f, 10f);
					list.Add(smallAwardIcon);
				}
				if (SaveData.Instance.Unlocks.YellowGemsFound.Contains(levelID))
				{
					Image gem = new Image(TFGame.MenuAtlas["trials/yellowGem"], null);
					gem.CenterOrigin();
					gem.Origin += new Vector2(-10f, 10f);
					list.Add(gem);
				}
			}
			else
			{
				// Later rows show only a small block with the numeral centred on it, 1 pixel
				// lower. Their award and gem sit just 3 pixels up, to match the smaller block.
				Image block = new Image(MapButton.GetSmallBlockTexture(levelID.X), null);
				block.CenterOrigin();
				if (!OuyaPurchaseData.HasBoughtGame)
				{
					block.Color = MapButton.LockedColor;
				}
				list.Add(block);
				if (GameData.TrialsLevels[levelID.X, levelID.Y].NumeralIcon != null)
				{
					Image numeral = new Image(GameData.TrialsLevels[levelID.X, levelID.Y].NumeralIcon, null);
					numeral.CenterOrigin();
					numeral.Origin.Y -= 1f;
					if (!OuyaPurchaseData.HasBoughtGame)
					{
						numeral.Color = MapButton.LockedColor;
					}
					else
					{
						numeral.Color = GetTint(levelID.X);
					}
					list.Add(numeral);
				}
				Sprite<int> smallAwardIcon = SaveData.Instance.Trials.Levels[levelID.X][levelID.Y].GetSmallAwardIcon();
				if (smallAwardIcon != null)
				{
					smallAwardIcon.Play(0);
					smallAwardIcon.Origin += new Vector2(10f, 3f);
					list.Add(smallAwardIcon);
				}
				if (SaveData.Instance.Unlocks.YellowGemsFound.Contains(levelID))
				{
					Image gem = new Image(TFGame.MenuAtlas["trials/yellowGem"], null);
					gem.CenterOrigin();
					gem.Origin += new Vector2(-10f, 3f);
					list.Add(gem);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Used for a level's start screen: like trials row 0 but with no lock colouring, award or
		/// gem, and with the numeral tinted like the icon.
		/// </summary>
		public static Image[] InitTrainingStartLevelGraphics(Point levelID)
		{
			List<Image> list = new List<Image>();
			Image block = new Image(MapButton.GetBlockTexture(levelID.X), null);
			block.CenterOrigin();
			list.Add(block);
			Image icon = new Image(GameData.TrialsLevels[levelID.X, levelID.Y].Theme.Icon, null);
			icon.CenterOrigin();
			icon.Color = GetTint(levelID.X);
			list.Add(icon);
			if (GameData.TrialsLevels[levelID.X, levelID.Y].NumeralIcon != null)
			{
				Image numeral = new Image(GameData.TrialsLevels[levelID.X, levelID.Y].NumeralIcon, null);
				numeral.Origin.X = (float)numeral.Width / 2f;
				numeral.Origin.Y = -7f;
				numeral.Color = GetTint(levelID.X);
				icon.Origin.Y += 2f;
				list.Add(numeral);
			}
			return list.ToArray();
		}
	}
}
