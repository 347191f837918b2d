/*
 * Shows a banner at the bottom of the menu once enough players have joined, listing each distinct
 * confirm-button icon followed by FIGHT!. Each frame, Update compares its cached copy of the four
 * joined flags with TFGame.Players. It rebuilds the icon list when they differ or gamepads change,
 * and wiggles when someone joins. GetReadyState decides visibility: team select needs a valid team
 * split, quest needs one player, and anything else needs two. Confirm or start presses while shown
 * only replay the wiggle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;


namespace TowerFall
{
	public class ReadyBanner : MenuItem
	{
		/// <summary>
		/// This is the resting point; tweenFrom sits 55 pixels lower for entering and leaving.
		/// </summary>
		private static readonly Vector2 tweenTo = new Vector2(160, 225);
		private static readonly Vector2 tweenFrom = new Vector2(160, 280);
		
		private Image banner;
		private Subtexture[] buttons;

		private bool[] players;
		private Wiggler bannerWiggle;

		public ReadyBanner()
			: base(tweenTo)
		{
			banner = new Image(TFGame.MenuAtlas["portraits/readyBanner"]);
			banner.CenterOrigin();
			Add(banner);
			bannerWiggle = Wiggler.Create(20, 5, Ease.CubeOut, delegate(float v)
			{
				banner.Scale.X = 1 + v * 0.1f;
				banner.Scale.Y = 1 - v * 0.2f;
			}, false, false);
			Add(bannerWiggle);
			// These are cached joined flags for four slots, compared each frame to notice joins
			// and leaves.
			players = new bool[4];
			GetButtons();
		}

		public override void Added()
		{
			base.Added();
			banner.Visible = GetReadyState();
		}

		public override void Update()
		{
			base.Update();

			// During team select, the icon list is kept as it was.
			if (MainMenu.State != MainMenu.MenuState.TeamSelect)
			{
				if (MInput.GamepadsChanged)
				{
					GetButtons();
				}
				else
				{
					bool changed = false;
					for (int i = 0; i < 4; i ++)
					{
						if (players[i] != TFGame.Players[i])
						{
							// Any change triggers a rebuild, but only a join starts the wiggle.
							// Breaking at the first join is harmless because GetButtons recopies
							// all four flags.
							changed = true;
							if (TFGame.Players[i])
							{
								bannerWiggle.Start();
								break;
							}
						}
					}
					if (changed)
						GetButtons();
				}
			}

			if (banner.Visible)
			{
				if (!GetReadyState())
				{
					Hide();
				}
				else if (MenuInput.ConfirmOrStart)
				{
					// Show restarts the wiggle, so confirming while ready gives visual feedback
					// and nothing else here.
					Show();
				}
			}
			else if (GetReadyState())
			{
				Show();
			}
		}
		
		public override void Render()
		{
			if (banner.Visible)
			{
				banner.DrawOutline();
			}
			base.Render();

			if (banner.Visible)
			{
				// The width is the icon widths plus 6 pixels after each, then 4 pixels and the
				// text. For example, two 10-pixel icons and 30-pixel text give 66, so drawing
				// starts at -33 and the text centre lands at 18.
				int textWidth = (int)TFGame.Font.MeasureString("FIGHT!").X;
				
				int totalWidth = buttons.Length * 6 + textWidth + 4;
				foreach (Subtexture button in buttons)
					totalWidth += button.Width;
				
				// Icons and text share this wiggle-driven scale, while the banner image is scaled
				// separately by the wiggler's callback.
				Vector2 scale = new Vector2(1 + 0.2f * bannerWiggle.Value, 1 + 0.1f * bannerWiggle.Value);

				int cx = -totalWidth / 2;
				foreach (Subtexture button in buttons)
				{
					cx += button.Width / 2;
					Draw.TextureCentered(button, Position + new Vector2(cx, -2), Color.White, scale, 0);
					cx += button.Width / 2 + 6;
				}
				cx += textWidth / 2 + 4;
				Draw.TextCentered(TFGame.Font, "FIGHT!", Position + new Vector2(cx, -2), Color.White, scale, 0);
			}
		}
		
		private void GetButtons()
		{
			List<Subtexture> buttonsList = new List<Subtexture>();
			for (int i = 0; i < 4; i++)
			{
				players[i] = TFGame.Players[i];
				// Slots with no input are left out. Players whose inputs share a confirm icon show
				// it once, since duplicates are skipped.
				if (TFGame.PlayerInputs[i] != null && TFGame.Players[i] && !buttonsList.Contains(TFGame.PlayerInputs[i].ConfirmIcon))
					buttonsList.Add(TFGame.PlayerInputs[i].ConfirmIcon);
			}
			buttons = buttonsList.ToArray();
		}

		public void Show()
		{
			banner.Visible = true;
			bannerWiggle.Start();
		}

		public void Hide()
		{
			banner.Visible = false;
		}

		private bool GetReadyState()
		{
			if (MainMenu.State == MainMenu.MenuState.TeamSelect)
			{
				return MainMenu.VersusMatchSettings.CanStartWithTeams;
			}
			else if (MainMenu.RollcallMode == MainMenu.RollcallModes.Quest)
			{
				return TFGame.PlayerAmount > 0;
			}
			else
			{
				return TFGame.PlayerAmount > 1;
			}
		}

		/// <summary>
		/// Left empty, so the banner reacts to neither confirm nor selection.
		/// </summary>
		protected override void OnConfirm()
		{
		}

		protected override void OnSelect()
		{
		}

		protected override void OnDeselect()
		{
		}

		public override void TweenIn()
		{
			Position = tweenFrom;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			// Tweening out always starts from the rest point, not from wherever a tween in left
			// the banner.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(tweenTo, tweenFrom, t.Eased);
			};
			Add(tween);
		}

	}
}
