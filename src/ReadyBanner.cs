/*
 * Shows the joined players' confirm icons and a "FIGHT!" label on a banner at the bottom of the
 * menu while enough players are ready. Update keeps a copy of which players joined so that joins,
 * leaves and gamepad changes rebuild the icon list. Show and Hide flip the banner's visibility,
 * and Show restarts a squash wiggle. Readiness depends on the menu state and rollcall mode.
 */
using System;
using Monocle;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class ReadyBanner : MenuItem
	{
		/// <summary>
		/// The banner rests at (160, 225) and tweens from or to (160, 280), 55 pixels lower.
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
				// As v moves, the banner widens by 0.1·v and shortens by 0.2·v, giving a squash.
				banner.Scale.X = 1 + v * 0.1f;
				banner.Scale.Y = 1 - v * 0.2f;
			}, false, false);
			Add(bannerWiggle);

			players = new bool[4];
			GetButtons();
		}

		public override void Added()
		{
			base.Added();
			// Setting visibility directly means a banner that is already ready appears without a
			// wiggle.
			banner.Visible = GetReadyState();
		}

		public override void Update()
		{
			base.Update();

			if (MainMenu.State != MainMenu.MenuState.TeamSelect)
			{
				if (MInput.GamepadsChanged)
					GetButtons();
				else
				{
					bool change = false;
					for (int i = 0; i < 4; i++)
					{
						// A join starts the wiggle and breaks early, and a leave only marks a
						// change. Either way, GetButtons resyncs all four slots.
						if (players[i] != TFGame.Players[i])
						{
							change = true;
							if (TFGame.Players[i])
							{
								bannerWiggle.Start();
								break;
							}
						}
					}
					if (change)
						GetButtons();
				}
			}

			if (banner.Visible)
			{
				// Pressing confirm or start while the banner shows restarts the wiggle.
				if (!GetReadyState())
					Hide();
				else if (MenuInput.ConfirmOrStart)
					Show();
			}
			else
			{
				if (GetReadyState())
					Show();
			}
		}

		public override void Render()
		{
			if (banner.Visible)
				banner.DrawOutline();

			base.Render();

			if (banner.Visible)
			{
				int fight = (int)TFGame.Font.MeasureString("FIGHT!").X;
				// Each icon gets a 6-pixel gap, and there are 4 more pixels before the text. With
				// two 10-wide icons and a 30-wide "FIGHT!", the width is 12+30+4+20 = 66. Icons
				// are centred at -28 and -12, and the text at 18, spanning -33 to 33.
				int width = buttons.Length * 6 + fight + 4;
				foreach (Subtexture button in buttons)
					width += button.Width;

				Vector2 scale = new Vector2(1 + 0.2f * bannerWiggle.Value, 1 + 0.1f * bannerWiggle.Value);
				int buttonPos = -width / 2;
				foreach (Subtexture button in buttons)
				{
					buttonPos += button.Width / 2;
					Draw.TextureCentered(button, Position + new Vector2(buttonPos, -2), Color.White, scale, 0);
					buttonPos += button.Width / 2 + 6;
				}

				buttonPos += fight / 2 + 4;
				Draw.TextCentered(TFGame.Font, "FIGHT!", Position + new Vector2(buttonPos, -2), Color.White, scale, 0);
			}
		}

		private void GetButtons()
		{
			List<Subtexture> subs = new List<Subtexture>();
			for (int i = 0; i < 4; i++)
			{
				players[i] = TFGame.Players[i];
				// Players with no input are skipped, and an icon already in the list is not added
				// again, so inputs sharing one icon show it once.
				if (TFGame.PlayerInputs[i] != null && TFGame.Players[i] && !subs.Contains(TFGame.PlayerInputs[i].ConfirmIcon))
					subs.Add(TFGame.PlayerInputs[i].ConfirmIcon);
			}
			buttons = subs.ToArray();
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
			// Team select asks the versus settings. Quest and DarkWorld need one player, and any
			// other mode needs two.
			if (MainMenu.State == MainMenu.MenuState.TeamSelect)
				return MainMenu.VersusMatchSettings.CanStartWithTeams;
			else if (MainMenu.RollcallMode == MainMenu.RollcallModes.Quest || MainMenu.RollcallMode == MainMenu.RollcallModes.DarkWorld)
				return TFGame.PlayerAmount > 0;
			else
				return TFGame.PlayerAmount > 1;
		}

		/// <summary>
		/// These hooks are empty, so the banner never reacts to selection or confirm.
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
			this.Position = tweenFrom;

			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			// Unlike TweenIn, this always starts from the resting point rather than the current
			// position.
			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(tweenTo, tweenFrom, t.Eased);
			};
			Add(tween);
		}
	}
}
