/*
 * Lets the player step the shared versus mode left or right between LastManStanding and
 * TeamDeathmatch, and draws that mode's icon and name with arrows only on the sides that can still
 * move. Each step writes straight into MainMenu.VersusMatchSettings.Mode, plays a sound, wiggles
 * the icon and refreshes the arrows. Stepping onto TeamDeathmatch without a purchase deselects the
 * button, freezes the menu and opens a buy screen. That screen's callbacks hand control back, and
 * a cancel falls back to HeadHunters.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;


namespace TowerFall
{
	public class VersusModeButton : BorderButton
	{
		/// <summary>
		/// Stepping treats the mode enum as consecutive integers between these two bounds, since
		/// index++ and index-- are cast back to Modes.
		/// </summary>
		private const Modes MinMode = Modes.LastManStanding;
		private const Modes MaxMode = Modes.TeamDeathmatch;
		private Wiggler iconWiggler;

		public static string GetModeName(Modes mode)
		{
			switch (mode)
			{
				case Modes.LastManStanding: return "LAST MAN STANDING";
				case Modes.HeadHunters: return "HEADHUNTERS";
				case Modes.TeamDeathmatch: return "TEAM DEATHMATCH";
				default:
					throw new Exception("Cannot get name for mode! This should only be used for Versus modes");
			}
		}
		public static Subtexture GetModeIcon(Modes mode)
		{
			switch (mode)
			{
				case Modes.LastManStanding: return TFGame.MenuAtlas["gameModes/lastManStanding"];
				case Modes.HeadHunters: return TFGame.MenuAtlas["gameModes/headhunters"];
				case Modes.TeamDeathmatch: return TFGame.MenuAtlas["gameModes/teamDeathmatch"];
				default:
					throw new Exception("Cannot get icon for mode! This should only be used for Versus modes");
			}
		}

		public VersusModeButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, 200, 30)
		{
			UpdateSides();

			iconWiggler = Wiggler.Create(15, 6, null, null, false, false);
			Add(iconWiggler);
		}

		public override void Update()
		{
			base.Update();

			if (Selected)
			{
				if (MenuInput.Right)
				{
					// Pressing right at MaxMode returns early, so no sound, wiggle or arrow
					// refresh happens at the edge.
					int index = (int)MainMenu.VersusMatchSettings.Mode;
					if (index == (int)MaxMode)
						return;
					index++;
					MainMenu.VersusMatchSettings.Mode = (Modes)index;

					// The mode is already written before the buy screen opens, so TeamDeathmatch
					// stays set behind it until OnCancel resets it.
					if (!OuyaPurchaseData.HasBoughtGame && MainMenu.VersusMatchSettings.Mode == Modes.TeamDeathmatch)
					{
						Selected = false;
						MainMenu.CanAct = false;
						Scene.Add(new BuyScreen(false, 30, BuyScreen.BuyModes.VersusOptions, OnBuy, OnCancel, 0));
					}

					Sounds.ui_move2.Play(160);
					iconWiggler.Start();
					// Calls BorderButton's confirm behaviour on every mode change, while this
					// class's own override leaves plain confirm input without effect.
					base.OnConfirm();
					UpdateSides();
				}
				else if (MenuInput.Left)
				{
					int index = (int)MainMenu.VersusMatchSettings.Mode;
					if (index == (int)MinMode)
						return;
					index--;
					MainMenu.VersusMatchSettings.Mode = (Modes)index;

					Sounds.ui_move2.Play(160);
					iconWiggler.Start();
					base.OnConfirm();
					UpdateSides();
				}
			}
		}

		private void OnBuy()
		{
			Selected = true;
			MainMenu.CanAct = true;
		}
		
		private void OnCancel()
		{
			Selected = true;
			MainMenu.CanAct = true;
			// Declining puts the mode back to HeadHunters, one step below TeamDeathmatch, and the
			// arrows are recomputed to match.
			MainMenu.VersusMatchSettings.Mode = Modes.HeadHunters;
			UpdateSides();
		}

		public override void Render()
		{
			base.Render();

			Draw.OutlineTextureCentered(GetModeIcon(MainMenu.VersusMatchSettings.Mode), Position + new Vector2(0, -20), Color.White, new Vector2(1 + iconWiggler.Value * 0.1f, 1 - iconWiggler.Value * 0.1f));
			
			Draw.OutlineTextCentered(TFGame.Font, "GAME MODE:", Position + new Vector2(0, -5), DrawColor);
			Draw.OutlineTextCentered(TFGame.Font, GetModeName(MainMenu.VersusMatchSettings.Mode), Position + new Vector2(0, 4), DrawColor, 2);
			
			// A red warning appears under the button when the settings report the mode can't be
			// played; the archer-count line shows only for team modes.
			if (!MainMenu.VersusMatchSettings.CanPlayThisMode)
			{
				Vector2 draw = Position + new Vector2(0, 35);
				Draw.OutlineTextCentered(TFGame.Font, GetModeName(MainMenu.VersusMatchSettings.Mode) + " MODE", draw + new Vector2(0, -4), Color.Red);
				if (MainMenu.VersusMatchSettings.TeamMode)
					Draw.OutlineTextCentered(TFGame.Font, "REQUIRES 3 OR 4 ARCHERS", draw + new Vector2(0, 4), Color.Red);
			}
		}

		private void UpdateSides()
		{
			// For example, at HeadHunters both arrows show, while at TeamDeathmatch only the left
			// one does.
			DrawRight = (int)MainMenu.VersusMatchSettings.Mode < (int)MaxMode;
			DrawLeft = (int)MainMenu.VersusMatchSettings.Mode > (int)MinMode;
		}
		

		/// <summary>
		/// Left empty so confirm input does nothing here; mode changes come only from left and
		/// right.
		/// </summary>
		protected override void OnConfirm()
		{

		}

	}
}
