/*
 * Button bound to one Variant. Confirming flips the variant's Value. If the game isn't bought, it
 * first opens a purchase screen whose callbacks toggle or cancel. Alt opens a per-player menu in
 * the same way, and Alt2 toggles the explanation bubble. A static field keeps the last toggle's
 * result so holding confirm while moving across toggles applies that same on/off to each.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System;

namespace TowerFall
{
	public class VariantToggle : VariantButton
	{
		/// <summary>
		/// Shared by all toggles: the Value the most recent toggle left its variant in.
		/// </summary>
		private static bool lastSelect;
		public Variant Variant;
		private Subtexture altIcon;
		private bool taggedNew;
		private SineWave newSine;

		public VariantToggle(Variant variant)
			: base(variant.Icon, variant.Title, variant.Description)
		{
			Variant = variant;

			// Per-player variants take the alternate icon of the first connected input.
			if (variant.PerPlayer)
			{
				foreach (PlayerInput input in TFGame.PlayerInputs)
				{
					if (input != null)
					{
						this.altIcon = input.AltIcon;
						break;
					}
				}
			}

			// Whether to draw the small "new" tag; newSine exists only in this case, and Render
			// reads it only then.
			taggedNew = SaveData.Instance.Unlocks.NewVariants.Contains(variant.Title);
			if (taggedNew)
				Add(newSine = new SineWave(60));
		}

		public override void Update()
		{
			base.Update();

			if (Variant != null && Selected)
			{
				if (MenuInput.Alt && Variant.PerPlayer)
				{
					Sounds.ui_click.Play(160);
					if (OuyaPurchaseData.HasBoughtGame) // Enter PerPlayer menu
						ShowPerPlayer();
					else // Enter buy screen
					{
						// The menu stays locked and the item deselected while the purchase screen
						// is open, until ShowPerPlayer or CancelPerPlayer runs.
						MainMenu.CanAct = false;
						Selected = false;
						Scene.Add(new BuyScreen(false, 0, BuyScreen.BuyModes.Variants, ShowPerPlayer, CancelPerPlayer));
					}
				}
				else if (MenuInput.Alt2 && Variant.Description != "")
				{
					Sounds.ui_click.Play(160);
					this.explain = !explain;
				}
			}
		}

		public override void Render()
		{
			base.Render();
			// The selection frame's color shows whether the variant is on.
			DrawSelection(Variant.Value ? ActiveSelection : NormalSelection);

			if (Variant.Value && Alpha >= 0.8f)
			{
				if (!Selected)
					Draw.HollowRect(X - 10, Y - 10, 20, 20, ActiveSelection * Alpha);
				
				if (Variant.PerPlayer)
				{
					// One banner per present player who has the variant on, spaced 5 pixels apart:
					// player 0 at X-8 through player 3 at X+7.
					for (int i = 0; i < 4; i ++)
					{
						if (TFGame.Players[i] && Variant[i])
							Draw.TextureCentered(TFGame.MenuAtlas["variants/playerBanner"], new Vector2(X - 8 + (5 * i), Y + 9), Player.Colors[TFGame.Characters[i]]);
					}
				}
			}
			if (taggedNew)
				Draw.TextureCentered(TFGame.MenuAtlas["variants/newVariantsTagSmall"], new Vector2(X + 6, Y - 6), Color.White, Math.Max(1, 1 + (0.5f * newSine.Value)), 0);
			DrawBubble();
			DrawExplain();
		}

		/// <summary>
		/// Runs directly or as the purchase screen's success callback, so it also unlocks the menu.
		/// </summary>
		private void ShowPerPlayer()
		{
			this.Selected = false;
			this.MainMenu.CanAct = true;
			var menu = new VariantPerPlayer(this, new Vector2(160, Y));
			menu.TweenIn();
			this.MainMenu.Add(menu);
		}

		private void CancelPerPlayer()
		{
			this.MainMenu.CanAct = true;
			this.Selected = true;
		}

		protected override void OnConfirm()
		{
			base.OnConfirm();
			if (OuyaPurchaseData.HasBoughtGame)
				ToggleVariant();
			else
			{
				this.Selected = false;
				this.MainMenu.CanAct = false;
				this.MainMenu.Add(new BuyScreen(false, 0, BuyScreen.BuyModes.Variants, ToggleVariant, CancelToggleVariant));
			}
		}

		/// <summary>
		/// Runs directly or as the purchase screen's success callback, so it restores selection and
		/// input before flipping the value.
		/// </summary>
		private void ToggleVariant()
		{
			this.Selected = true;
			this.MainMenu.CanAct = true;
			if (Variant.Value)
			{
				this.Variant.Value = false;
				Sounds.ui_subclickOff.Play(160);
			}
			else
			{
				this.Variant.Value = true;
				Sounds.ui_subclickOn.Play(160);
			}
			lastSelect = this.Variant.Value;
		}

		private void CancelToggleVariant()
		{
			this.Selected = true;
			this.MainMenu.CanAct = true;
		}

		protected override void OnSelect()
		{
			base.OnSelect();

			// Hold-confirm painting. After turning a variant on (lastSelect true), moving onto a
			// toggle that is not on for everyone turns it on too. After turning one off, moving
			// onto any toggle that is on turns it off. Toggles already in the wanted state are
			// left alone.
			if (MenuInput.ConfirmCheck && ((lastSelect & !Variant.AllTrue) || (!lastSelect & Variant.Value)))
				OnConfirm();

			if (taggedNew)
			{
				taggedNew = false;
				SaveData.Instance.Unlocks.NewVariants.Remove(Variant.Title);
			}

			// Per-player variants use guide C for the player menu and guide D for the explanation;
			// other variants put the explanation on guide C.
			if (Variant.PerPlayer)
			{
				MainMenu.ButtonGuideC.SetDetails(MenuButtonGuide.ButtonModes.Alt, "PLAYERS");
				if (Variant.Description != "")
					MainMenu.ButtonGuideD.SetDetails(MenuButtonGuide.ButtonModes.Alt2, "EXPLAIN");
				else
					MainMenu.ButtonGuideD.Clear();
			}
			else
			{
				if (Variant.Description != "")
				{
					MainMenu.ButtonGuideC.SetDetails(MenuButtonGuide.ButtonModes.Alt2, "EXPLAIN");
					MainMenu.ButtonGuideD.Clear();
				}
				else
				{
					MainMenu.ButtonGuideC.Clear();
					MainMenu.ButtonGuideD.Clear();
				}
			}
		}
	}
}
