/*
 * Plays a scripted reveal of a newly unlocked archer inside either the main menu or the map scene.
 * A panel slides in, the player presses Confirm three times to break a lock, then the archer's
 * name appears, progress is saved, and a final Confirm slides the panel out. The constructor
 * builds every visual piece, and Added takes input focus from the host scene while remembering its
 * selection. The Sequence coroutine drives all timing, while Update and Render only apply the
 * state it sets: revealed starts the side-arrow glow, and lockShake jitters the drawing. At the
 * end the matching OnComplete method hands the stored selection back before the entity removes
 * itself.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace TowerFall
{
	public class ArcherUnlockPanel : Entity
	{
		/// <summary>
		/// WIDTH is also passed to most sound Play calls and feeds the final button position, so
		/// changing it affects those too.
		/// </summary>
		private const int WIDTH = 160;
		private const int HEIGHT = 200;

		private ArcherPortrait portrait;
		private int characterIndex;
		private Sprite<int> lockSprite;
		private Image chain;
		/// <summary>
		/// Random offset of -2 to 2 per axis, set each frame while shaking. Render moves the panel
		/// by half of it in the opposite direction and the lock by the full amount.
		/// </summary>
		private Vector2 lockShake;
		/// <summary>
		/// Runs from 0 to 1 with the panel tweens and scales a black overlay that is at most 80%
		/// opaque.
		/// </summary>
		private float fadeAlpha;
		private ArcherData archerData;
		/// <summary>
		/// Ten images added in left/right pairs, so even indexes sit at x = -50 and odd ones at x =
		/// 50, across five rows 25 apart starting at y = -70.
		/// </summary>
		private List<Image> littleArrows;
		private float littleArrowAlpha;
		private SineWave littleArrowSine;
		/// <summary>
		/// Set once, after the title leaves, and only then does Update fade in the side arrows.
		/// </summary>
		private bool revealed;

		public ArcherUnlockPanel(int archerID)
			: base()
		{
			Depth = -1000000;
			
			// Starts one panel width left of the origin, off screen; Sequence slides it from here
			// to (160, 120).
			Position = new Vector2(-WIDTH, 120);
			characterIndex = archerID;
			archerData = ArcherData.Get(archerID, ArcherData.ArcherTypes.Normal);

			portrait = new ArcherPortrait(new Vector2(0, -20), characterIndex, ArcherData.ArcherTypes.Normal, false);
			Add(portrait);

			littleArrows = new List<Image>();
			for (int i = 0; i < 5; i++)
			{
				Image arrow;

				arrow = new Image(TFGame.MenuAtlas["littleArrows"]);
				arrow.CenterOrigin();
				arrow.Position = new Vector2(-50, -70 + i * 25);
				arrow.Color = Color.Transparent;
				Add(arrow);
				littleArrows.Add(arrow);

				arrow = new Image(TFGame.MenuAtlas["littleArrows"]);
				arrow.CenterOrigin();
				arrow.Position = new Vector2(50, -70 + i * 25);
				arrow.Color = Color.Transparent;
				Add(arrow);
				littleArrows.Add(arrow);
			}
			Add(littleArrowSine = new SineWave(120));

			chain = new Image(TFGame.MenuAtlas["portraits/archerLockChain"]);
			chain.CenterOrigin();
			chain.Y = -11;
			Add(chain);

			lockSprite = TFGame.MenuSpriteData.GetSpriteInt("ArcherLock");
			lockSprite.Play(0);
			lockSprite.Y = -20;
			// Render draws the lock explicitly after base.Render, outlined while it is mostly
			// opaque, so Visible stays false.
			lockSprite.Visible = false;
			Add(lockSprite);

			Add(new Coroutine(Sequence()));
		}

		/// <summary>
		/// Only the field matching the host scene type is filled: Added takes the selection away
		/// and OnComplete restores it.
		/// </summary>
		private List<MenuItem> menuSelected;
		private MapButton mapSelected;

		public override void Added()
		{
			base.Added();

			// Only MainMenu and MapScene are handled; any other scene throws. CanAct is cleared so
			// the menu does not act during the sequence.
			if (Scene is MainMenu)
			{
				MainMenu menu = Scene as MainMenu;
				menu.CanAct = false;
				menuSelected = new List<MenuItem>();
				if (menu.ToStartSelected != null)
					menuSelected.Add(menu.ToStartSelected);
				// Every selected item on layer -1 is deselected and remembered, along with
				// ToStartSelected when it is not null.
				foreach (MenuItem item in menu.Layers[-1].GetList<MenuItem>())
				{
					if (item.Selected)
					{
						item.Selected = false;
						menuSelected.Add(item);
					}
				}
			}
			else if (Scene is MapScene)
			{
				MapScene map = Scene as MapScene;
				// Expects the map to have a selection, since OnDeselect is called on it directly.
				mapSelected = map.Selection;
				mapSelected.OnDeselect();
				map.Selection = null;
			}
			else throw new Exception("Scene type not supported");
		}

		private void OnCompleteMainMenu()
		{
			MainMenu menu = Scene as MainMenu;
			// Re-enables the menu, reselects every stored item and restarts menu music, replacing
			// any unlock track Sequence started.
			menu.CanAct = true;
			foreach (MenuItem item in menuSelected)
				item.Selected = true;
			MainMenu.PlayMenuMusic();
		}

		private void OnCompleteMap()
		{
			// Clears menu input and sets the map's CanConfirmCounter to 20 before restoring the
			// selection; this runs right after the closing Confirm press in Sequence.
			MenuInput.Clear();
			MapScene map = Scene as MapScene;
			map.CanConfirmCounter.Set(20);
			map.Selection = mapSelected;
			mapSelected.OnSelect();
			MainMenu.PlayMenuMusic();
		}

		public override void Update()
		{
			base.Update();
			if (revealed)
			{
				// Rises by 0.01 per update scaled by TimeMult, so it takes about 100 updates at a
				// TimeMult of 1.
				littleArrowAlpha = Calc.Approach(littleArrowAlpha, 1, 0.01f * Engine.TimeMult);
				for (int i = 0; i < littleArrows.Count; i++)
				{
					float offset;
					// i / 2 is the row, so indexes 0-1 use the wave and 2-3 use it shifted by PI,
					// making neighbouring rows pulse in opposite phase. For an offset of 1 and
					// full alpha, the tint is ColorB at 0.5.
					if ((i / 2) % 2 != 0)
						offset = littleArrowSine.ValueOffset(Calc.PI);
					else
						offset = littleArrowSine.Value;
					littleArrows[i].Color = archerData.ColorB * (0.4f + offset * 0.1f) * littleArrowAlpha;
				}
			}
		}

		public override void Render()
		{
			Vector2 pos = Position;
			// Both Position and the lock position are restored at the end, so the shake never
			// persists into Update or collision.
			Position -= lockShake * 0.5f;

			// Fade Out
			if (fadeAlpha > 0)
				Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha * 0.8f);

			// Panel
			MenuPanel.DrawPanel(X - 80, Y - HEIGHT / 2, WIDTH, HEIGHT);

			Vector2 lockPos = lockSprite.Position;
			lockSprite.Position += lockShake;

			base.Render();

			// Lock
			if (lockSprite.Color.A >= 200)
				lockSprite.DrawOutline();
			lockSprite.Render();

			lockSprite.Position = lockPos;
			Position = pos;
		}

		private IEnumerator Sequence()
		{
			Sounds.sfx_multiStartLevelControlFlyin.Play(WIDTH, 1);
			Sounds.ui_newFoeMainIn.Play(WIDTH, 1);

			yield return 10;

			// Panel In
			Vector2 panelStart = Position, panelEnd = new Vector2(320 / 2, 120);
			Tween panelTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			panelTween.OnUpdate = delegate (Tween t)
			{
				Position = Vector2.Lerp(panelStart, panelEnd, t.Eased);
				fadeAlpha = t.Eased;
			};
			Add(panelTween);

			yield return 20;

			// Title
			int titleYA = -80, titleYB = -65;
			OutlineText textA = new OutlineText(
				TFGame.Font, "A NEW FOE",
				new Vector2(-320, titleYA),
				Text.HorizontalAlign.Center, Text.VerticalAlign.Center
			);
			textA.Color = archerData.ColorB;
			textA.Scale = Vector2.One * 2;
			Add(textA);
			OutlineText textB = new OutlineText(
				TFGame.Font, "APPROACHES!",
				new Vector2(320, titleYB),
				Text.HorizontalAlign.Center, Text.VerticalAlign.Center
			);
			textB.Color = archerData.ColorB;
			textB.Scale = Vector2.One * 2;
			Add(textB);
			Tween titleInTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			titleInTween.OnUpdate = delegate (Tween t)
			{
				textA.Position = Vector2.Lerp(new Vector2(-320, titleYA), new Vector2(0, titleYA), t.Eased);
				textB.Position = Vector2.Lerp(new Vector2(320, titleYB), new Vector2(0, titleYB), t.Eased);
			};
			Add(titleInTween);

			yield return 10;

			// New button
			Image button = new Image(MenuButtons.Confirm);
			button.CenterOrigin();
			button.Position = new Vector2(0, 70);
			Add(button);
			Wiggler fireWiggler = Wiggler.Create(40, 4, null, delegate (float v)
			{
				button.Scale = Vector2.One * (1 + 0.2f * v);
			}, false, false);
			Add(fireWiggler);
			fireWiggler.Start();

			// Lock Shake!
			int lockRotateDir = 1;
			// lockRotateDir is captured by the closure and read on every wiggle step, so setting
			// it before each Start flips the rotation: presses 1 and 3 tilt positive, press 2
			// negative.
			Wiggler lockWiggler = Wiggler.Create(40, 4, null, delegate (float v)
			{
				lockSprite.Rotation = 20 * lockRotateDir * Calc.DEG2RAD * v;
				lockSprite.Scale = Vector2.One * (1 + 0.05f * v);
			}, false, false);
			Add(lockWiggler);
			// Each of the three Confirm presses plays its own sound, rumbles, advances the lock to
			// frame i + 1 and shakes. The third shakes 30 frames instead of 20 and drops the lock
			// 40 pixels while fading it.
			for (int i = 0; i < 3; i++)
			{
				// Wait for player to press Confirm
				while (!MenuInput.Confirm)
					yield return 0;

				// Unlock SFX
				if (i == 0)
					Sounds.ui_newFoeLock1.Play(WIDTH, 1);
				else if (i == 1)
					Sounds.ui_newFoeLock2.Play(WIDTH, 1);
				else
					Sounds.ui_newFoeLock3.Play(WIDTH, 1);

				// Rumble
				foreach (PlayerInput input in TFGame.PlayerInputs)
					if (input != null)
						if (i == 2)
							input.Rumble(0.8f, 40);
						else
							input.Rumble(0.4f, 20);

				// Lock Shake
				fireWiggler.Start();
				lockSprite.Play(i + 1);
				lockRotateDir = i % 2 == 0 ? 1 : -1;
				lockWiggler.Start();

				// Open Lock
				Tween lockOpenTween = null;
				if (i == 2)
				{
					Vector2 lockStart = lockSprite.Position, lockEnd = lockStart + new Vector2(0, 40);
					lockOpenTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 60, true);
					lockOpenTween.OnUpdate = delegate (Tween t)
					{
						lockSprite.Position = Vector2.Lerp(lockStart, lockEnd, t.Eased);
						lockSprite.Color = Color.White * (1 - t.Eased);
						lockSprite.Rotation = MathHelper.Lerp(0, -20 * Calc.DEG2RAD, t.Eased);
					};
					Add(lockOpenTween);
				}

				for (int j = 0; j < ((i < 2) ? 20 : 30); j++)
				{
					lockShake = new Vector2(Calc.Choose(Calc.Random, -2, -1, 0, 1, 2), Calc.Choose(Calc.Random, -2, -1, 0, 1, 2));
					yield return 1;
				}
				lockShake = Vector2.Zero;
			}

			// Chain Move out
			Vector2 chainStart = chain.Position, chainEnd = chainStart + new Vector2(0, 40);
			Tween chainOpenTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 60, true);
			chainOpenTween.OnUpdate = delegate (Tween t)
			{
				chain.Position = Vector2.Lerp(chainStart, chainEnd, t.Eased);
				chain.Color = Color.White * (1 - t.Eased);
			};
			Add(chainOpenTween);

			// Change Music
			switch (characterIndex)
			{
				case 4: // White
					Music.Play("UnlockMoonstone");
					break;
				case 5: // Yellow
					Music.Play("UnlockTowerForge");
					break;
				case 6: // Cyan
					Music.Play("UnlockSunkenCity");
					break;
				case 7: // Purple
					Music.Play("UnlockTwilightSpire");
					break;
			}

			button.Visible = false;
			yield return 120;

			// Title Move Out
			float titleYStartA = textA.Y, titleYStartB = textB.Y;
			Tween titleOutTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			titleOutTween.OnUpdate = delegate (Tween t)
			{
				textA.Position = Vector2.Lerp(new Vector2(0, titleYStartA), new Vector2(320, titleYStartA), t.Eased);
				textB.Position = Vector2.Lerp(new Vector2(0, titleYStartB), new Vector2(-320, titleYStartB), t.Eased);
			};
			Add(titleOutTween);
			// By this point the open tween has already faded the lock to transparent.
			Remove(lockSprite);

			Sounds.ui_newFoeTextOut.Play(160, 1);

			yield return 40;

			// The screen shake reuses lockShake, so the panel jitters through Render as it does
			// for the lock.
			revealed = true;
			portrait.Join(true);
			foreach (PlayerInput input in TFGame.PlayerInputs)
				if (input != null)
					input.Rumble(1, 60);

			// Screen Shake!
			for (int i = 0; i < 20; i++)
			{
				lockShake = new Vector2(Calc.Choose(Calc.Random, -2, -1, 0, 1, 2), Calc.Choose(Calc.Random, -2, -1, 0, 1, 2));
				yield return 1;
			}

			Remove(textA, textB);

			// Title Move In
			int titleYB_New_A = 66, titleYB_New_B = 81;
			OutlineText titleA = new OutlineText(
				TFGame.Font, archerData.Name0,
				new Vector2(320, titleYB_New_A),
				Text.HorizontalAlign.Center, Text.VerticalAlign.Center
			);
			titleA.Color = archerData.ColorB;
			titleA.Scale = Vector2.One * 2;
			Add(titleA);
			OutlineText titleB = new OutlineText(
				TFGame.Font, archerData.Name1,
				new Vector2(-320, titleYB_New_B),
				Text.HorizontalAlign.Center, Text.VerticalAlign.Center
			);
			titleB.Color = archerData.ColorB;
			titleB.Scale = Vector2.One * 2;
			Add(titleB);
			Tween title_2_InTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			title_2_InTween.OnUpdate = delegate (Tween t)
			{
				titleA.Position = Vector2.Lerp(new Vector2(320, titleYB_New_A), new Vector2(0, titleYB_New_A), t.Eased);
				titleB.Position = Vector2.Lerp(new Vector2(-320, titleYB_New_B), new Vector2(0, titleYB_New_B), t.Eased);
			};
			Add(title_2_InTween);

			Sounds.ui_newFoeTextIn.Play(160, 1);

			yield return 20 * 3;

			// Save
			Saver save = new Saver(true, null);
			Scene.Add(save);

			yield return 120;

			save.CanHandleError = true;
			while (!save.Finished)
				yield return 0;

			// Press Any To Continue
			button.Position = new Vector2(24 + 38, WIDTH / 4 + 42);
			button.Visible = true;
			fireWiggler.Start();

			while (!MenuInput.Confirm)
				yield return 0;

			button.Visible = false;

			// Achievement
			switch (characterIndex)
			{
				case 4: // White
					SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.WhiteArcher);
					break;
				case 5: // Yellow
					SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.YellowArcher);
					break;
				case 6: // Cyan
					SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.CyanArcher);
					break;
				case 7: // Purple
					SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.PurpleArcher);
					break;
			}

			// Panel Out
			Tween panelOutTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			// 320 + 160 places the panel past the right edge, and fadeAlpha runs back to 0.
			Vector2 panelOutStart = Position, panelOutEnd = new Vector2(320 + 160, 120);
			panelOutTween.OnUpdate = delegate (Tween t)
			{
				Position = Vector2.Lerp(panelOutStart, panelOutEnd, t.Eased);
				fadeAlpha = 1 - t.Eased;
			};
			Add(panelOutTween);

			Sounds.sfx_multiStartLevelControlFlyout.Play(WIDTH, 1);

			// The host scene is restored as the out-tween starts, not after it, so input resumes
			// while the panel is still sliding.
			if (Scene is MainMenu)
				OnCompleteMainMenu();
			else
				OnCompleteMap();

			yield return 20;

			// The 20 wait matches the out-tween length, so removal happens once the panel is off
			// screen.
			RemoveSelf();

			yield break;
		}
	}
}
