/*
 * Shows a panel that flies in from the left over a dimmed screen and makes the player press
 * confirm three times to break a lock over an archer portrait. It then reveals the archer's
 * two-part name, saves, waits for one more confirm and flies out to the right. When added, it
 * takes selection away from the host scene (a main menu or a map) and remembers what was selected.
 * The Sequence coroutine drives every step with frame waits, tweens and wigglers. As the fly-out
 * starts, it hands selection back through the completion method that matches the host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class ArcherUnlockPanel : Entity
	{
		/// <summary>
		/// Panel size in pixels; Render centers the panel background on Position using these, so
		/// Position is the middle of the panel.
		/// </summary>
		private const int WIDTH = 160;
		private const int HEIGHT = 200;

		private ArcherPortrait portrait;
		private int characterIndex;
		private Sprite<int> lockSprite;
		private Image chain;
		/// <summary>
		/// Random offset added to the lock only while Render draws it and then undone, so the
		/// stored lock position read by the fall tween is never shaken.
		/// </summary>
		private Vector2 lockShake;
		/// <summary>
		/// Runs from 0 to 1 and scales the full-screen black overlay; the fly-in tween raises it
		/// and the fly-out tween lowers it.
		/// </summary>
		private float fadeAlpha;

		// Resume Menu Selections
		private List<MenuItem> menuSelected;

		// Map selection
		private MapButton mapSelected;

		public ArcherUnlockPanel(int archerID) : base(0)
		{
			Depth = -1000000;
			// Starts one panel width left of the origin, off screen, at the same height as the
			// fly-in target.
			Position = new Vector2(-WIDTH, 120);
			characterIndex = archerID;
			portrait = new ArcherPortrait(new Vector2(0, -20), characterIndex, false);
			Add(portrait);
			chain = new Image(TFGame.MenuAtlas["portraits/archerLockChain"]);
			chain.CenterOrigin();
			chain.Y = -11;
			Add(chain);
			lockSprite = TFGame.MenuSpriteData.GetSpriteInt("ArcherLock");
			// Frame 0 is the intact lock, and each confirm press moves it to frame i+1. The sprite
			// stays invisible so the normal component pass skips it; Render draws it by hand after
			// the other components, with shake and outline.
			lockSprite.Play(0, false);
			lockSprite.Y = -20;
			lockSprite.Visible = false;
			Add(lockSprite);

			Add(new Coroutine(Sequence()));
		}

		public override void Added()
		{
			base.Added();
			// Only MainMenu and MapScene hosts are handled, and any other scene throws. Both
			// branches clear the current selection so the host does not act while the panel runs.
			if (Scene is MainMenu)
			{
				MainMenu menu = Scene as MainMenu;
				menu.CanAct = false;
				menuSelected = new List<MenuItem>();
				// ToStartSelected is kept together with the selected items on layer -1, so it is
				// reselected as well.
				if (menu.ToStartSelected != null)
					menuSelected.Add(menu.ToStartSelected);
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
				MapScene mapScene = Scene as MapScene;
				this.mapSelected = mapScene.Selection;
				this.mapSelected.OnDeselect();
				mapScene.Selection = null;
			}
			else
			{
				throw new Exception("Scene type not supported");
			}
		}

		private void OnCompleteMainMenu()
		{
			((Scene as MainMenu)).CanAct = true;

			foreach (MenuItem item in menuSelected)
				item.Selected = true;

			MainMenu.PlayMenuMusic();
		}

		private void OnCompleteMap()
		{
			// Menu input is cleared so the press that closed the panel is not read again by the
			// map before the old selection is restored.
			MenuInput.Clear();
			MapScene mapScene = Scene as MapScene;
			mapScene.CanConfirmCounter.Set(20);
			mapScene.Selection = this.mapSelected;
			this.mapSelected.OnSelect();
			MainMenu.PlayMenuMusic();
		}

		public override void Render()
		{
			// The overlay covers the whole 320x240 screen and is at most 80% black, reached when
			// fadeAlpha is 1.
			if (fadeAlpha > 0)
				Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha * 0.8f);
			MenuPanel.DrawPanel(X - WIDTH/2, Y - HEIGHT/2, WIDTH, HEIGHT);
			// The saved position is put back after drawing, so tweens that read or set
			// lockSprite.Position never see the shake.
			var lockPos = this.lockSprite.Position;
			this.lockSprite.Position += this.lockShake;
			base.Render();
			// The outline shows only while alpha is at least 200. The falling lock's alpha is
			// 255*(1-e), so the outline vanishes once e passes about 0.22.
			if (this.lockSprite.Color.A >= 200)
				this.lockSprite.DrawOutline();
			this.lockSprite.Render();
			this.lockSprite.Position = lockPos;
		}

		private IEnumerator Sequence()
		{
			Sounds.sfx_multiStartLevelControlFlyin.Play(160);
			Sounds.ui_newFoeMainIn.Play(160);
			// Integer yields wait that many frames, so the fly-in starts 10 frames after the
			// sounds.
			yield return 10;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			Vector2 start = Position;
			// Screen center; over 20 frames the panel moves from x -160 to 160 while the overlay
			// fades in.
			Vector2 end = new Vector2(160, 120);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(start, end, t.Eased);
				this.fadeAlpha = t.Eased;
			};
			Add(tween);

			yield return 20;
			// "A NEW FOE APPROACHES"
			OutlineText textA = new OutlineText(TFGame.Font, "A NEW FOE", new Vector2(-320, -80), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			textA.Color = Player.LightColors[characterIndex];
			textA.Scale = Vector2.One * 2f;
			Add(textA);
			OutlineText textB = new OutlineText(TFGame.Font, "APPROACHES!", new Vector2(320, -65), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			textB.Color = Player.LightColors[characterIndex];
			textB.Scale = Vector2.One * 2f;
			Add(textB);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				textA.Position = Vector2.Lerp(new Vector2(-320, -80), new Vector2(0, -80), t.Eased);
				textB.Position = Vector2.Lerp(new Vector2(320, -65), new Vector2(0, -65), t.Eased);
			};
			Add(tween);

			yield return 10;
			// Lock
			var button = new Image(MenuButtons.Confirm);
			button.CenterOrigin();
			button.Position = new Vector2(0, 70);
			Add(button);
			Wiggler wiggler = Wiggler.Create(40, 4f, null, delegate(float v)
			{
				button.Scale = Vector2.One * (1 + 0.2f * v);				
			});
			Add(wiggler);
			wiggler.Start();

			// Direction of the lock wiggle, set on each press: +1 on the first and third, -1 on
			// the second, so the lock rocks back and forth.
			int lockRotateDir = 1;
			Wiggler wiggler2 = Wiggler.Create(40, 4f, null, delegate(float v)
			{
				this.lockSprite.Rotation = 0.35f * lockRotateDir * v;
				this.lockSprite.Scale = Vector2.One * (1 + 0.05f * v);
			});
			Add(wiggler2);

			// Three confirm presses are needed. Each one plays its own sound, rumbles every
			// connected pad (harder and longer on the third), pulses the button, advances the lock
			// frame and shakes the lock.
			for (int i = 0; i < 3; ++i)
			{
				while (!MenuInput.Confirm)
					yield return 0;

				if (i == 0)
					Sounds.ui_newFoeLock1.Play(160);
				else if (i == 1)
					Sounds.ui_newFoeLock2.Play(160);
				else
					Sounds.ui_newFoeLock3.Play(160);

				foreach (PlayerInput pInput in TFGame.PlayerInputs)
				{
					if (pInput != null)
					{
						if (i == 2)
							pInput.Rumble(0.8f, 40);
						else
							pInput.Rumble(0.4f, 20);
					}
				}
				wiggler.Start();
				this.lockSprite.Play(i + 1, false);
				lockRotateDir = i % 2 == 0 ? 1 : -1;
				wiggler2.Start();
				Tween t2 = null;
				// Only the third press drops the lock 40 pixels over 60 frames while fading and
				// tilting it.
				if (i == 2)
				{
					Vector2 start2 = this.lockSprite.Position;
					Vector2 end2 = start2 + new Vector2(0, 40);
					t2 = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 60, true);
					t2.OnUpdate = delegate(Tween t)
					{
						this.lockSprite.Position = Vector2.Lerp(start2, end2, t.Eased);
						this.lockSprite.Color = Color.White * (1 - t.Eased);
						this.lockSprite.Rotation = MathHelper.Lerp(0, -0.35f, t.Eased);
					};
					Add(t2);
				}
				// The shake runs 5 steps of 2 frames (10 frames) for the first two presses and 10
				// steps (20 frames) for the last, then resets to zero.
				for (int j = 0; j < (i < 2 ? 5 : 10); ++j)
				{
					this.lockShake = new Vector2(
						Calc.Choose<int>(Calc.Random, -2, -1, 0, 1, 2),
						Calc.Choose<int>(Calc.Random, -2, -1, 0, 1, 2)
					);
					yield return 2;
				}	
				this.lockShake = Vector2.Zero;
			}
			// Once the lock breaks, the chain falls 40 pixels and fades over 60 frames in the same
			// way.
			Vector2 start1 = chain.Position;
			Vector2 end1 = start1 + new Vector2(0, 40);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 60, true);
			tween.OnUpdate = delegate(Tween t)
			{
				chain.Position = Vector2.Lerp(start1, end1, t.Eased);
				chain.Color = Color.White * (1 - t.Eased);
			};
			Add(tween);

			// Only indices 4 to 7 start an unlock track here; any other index plays nothing.
			switch (characterIndex)
			{
				case 4:
					Music.Play("UnlockMoonstone");
					break;
				case 5:
					Music.Play("UnlockTowerForge");
					break;
				case 6:
					Music.Play("UnlockSunkenCity");
					break;
				case 7:
					Music.Play("UnlockTwilightSpire");
					break;
			}

			// "You're free!!"
			button.Visible = false;
			yield return 120;

			// The 60-frame fall tween has ended within the 120-frame wait, so the faded lock can
			// be removed.
			Remove(lockSprite);
			// The current heights are kept so the headlines slide out sideways without moving
			// vertically, A to the right and B to the left.
			float aY = textA.Y;
			float bY = textB.Y;
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				textA.Position = Vector2.Lerp(new Vector2(0, aY), new Vector2(320, aY), t.Eased);
				textB.Position = Vector2.Lerp(new Vector2(0, bY), new Vector2(-320, bY), t.Eased);
			};
			Add(tween);
			Sounds.ui_newFoeTextOut.Play(160);
			yield return 40;

			portrait.Join(true);
			foreach (PlayerInput pInput in TFGame.PlayerInputs)
			{
				if (pInput != null)
					pInput.Rumble(1.0f, 60);
			}

			yield return 20;

			// The headline is replaced by the archer's name from NamesA and NamesB, sliding in
			// from the opposite sides.
			Remove(new Component[] { textA, textB });
			OutlineText titleA = new OutlineText(TFGame.Font, ArcherPortrait.NamesA[characterIndex], new Vector2(320, 66), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			titleA.Color = Player.LightColors[characterIndex];
			titleA.Scale = Vector2.One * 2f;
			Add(titleA);
			OutlineText titleB = new OutlineText(TFGame.Font, ArcherPortrait.NamesB[characterIndex], new Vector2(-320, 81), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			titleB.Color = Player.LightColors[characterIndex];
			titleB.Scale = Vector2.One * 2f;
			Add(titleB);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				titleA.Position = Vector2.Lerp(new Vector2(320, 66), new Vector2(0, 66), t.Eased);
				titleB.Position = Vector2.Lerp(new Vector2(-320, 81), new Vector2(0, 81), t.Eased);
			};
			Add(tween);
			Sounds.ui_newFoeTextIn.Play(160);

			// Save!
			yield return 60;
			// Saving runs as a separate scene entity. CanHandleError is turned on only after 120
			// frames, and the panel then waits for the save to finish before showing the confirm
			// button in the corner.
			Saver saver = new Saver(true, null);
			Scene.Add(saver);
			yield return 120;
			saver.CanHandleError = true;
			while (!saver.Finished)
				yield return 0;
			button.Position = new Vector2(62, 82);
			button.Visible = true;
			wiggler.Start();
			while (!MenuInput.Confirm)
				yield return 0;
			button.Visible = false;

			// After the final confirm, the matching unlock is handled for indices 4 to 7; other
			// indices record nothing.
			switch (this.characterIndex)
			{
				case 4:
					SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.WhiteArcher);
					break;
				case 5:
					SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.YellowArcher);
					break;
				case 6:
					SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.CyanArcher);
					break;
				case 7:
					SaveData.Instance.Unlocks.HandleVariantsAndAchievements(UnlockData.Unlocks.PurpleArcher);
					break;

			}

			Sounds.sfx_multiStartLevelControlFlyout.Play(160);
			// Flies out to x 480, half a screen past the right edge, while the overlay fades.
			start = Position;
			end = new Vector2(480, 120);
			tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween.OnUpdate = delegate (Tween t)
			{
				Position = Vector2.Lerp(start, end, tween.Eased);
				this.fadeAlpha = 1 - t.Eased;
			};
			Add(tween);

			// Selection goes back to the host as the fly-out starts; the panel removes itself 20
			// frames later, when the tween ends.
			if (Scene is MainMenu)
				OnCompleteMainMenu();
			else
				OnCompleteMap();
			yield return 20;
			RemoveSelf();
		}
	}
}
