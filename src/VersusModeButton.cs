/*
 * Lets the player step the versus mode left and right between MinMode and MaxMode by changing the
 * enum's integer value. It renders the mode's icon, its name and, when the mode is not playable, a
 * red warning. Names and icons come from static lookups that throw for any non-versus mode.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall
{
	public class VersusModeButton : BorderButton
	{
		/// <summary>
		/// The two ends of the range the arrows can step through. Stepping adds or subtracts one
		/// from the enum value, so every value between them is reachable.
		/// </summary>
		const Modes MinMode = Modes.LastManStanding;
		const Modes MaxMode = Modes.TeamDeathmatch;
	
		public static string GetModeName(Modes mode)
		{
			switch (mode)
			{
				case Modes.LastManStanding: return "LAST MAN STANDING";
				case Modes.HeadHunters: return "HEADHUNTERS";
				case Modes.TeamDeathmatch: return "TEAM DEATHMATCH";
				case Modes.Warlord: return "WARLORD";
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
				case Modes.Warlord: return TFGame.MenuAtlas["gameModes/warlord"];
				default:
					throw new Exception("Cannot get icon for mode! This should only be used for Versus modes");
			}
		}

		public VersusModeButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, 200, 30)
		{
			UpdateSides();
			iconWiggler = Wiggler.Create(15, 6f);
			Add(iconWiggler);
		}

		Wiggler iconWiggler;

		public override void Update()
		{
			base.Update();

			if (Selected)
			{
				if (MenuInput.Right)
				{
					int index = (int)MainMenu.VersusMatchSettings.Mode;
					// At either end the input is ignored: no sound plays, no wiggle starts and the
					// arrows stay as they are.
					if (index == (int)MaxMode)
						return;
					index++;
					MainMenu.VersusMatchSettings.Mode = (Modes)index;

					Sounds.ui_move2.Play(160f);
					iconWiggler.Start();
					// Calls the base confirm directly, because this class overrides OnConfirm to
					// do nothing.
					base.OnConfirm();
					// Refreshes the arrows after each step so they match the new mode.
					UpdateSides();
				}
				else if (MenuInput.Left)
				{
					int index = (int)MainMenu.VersusMatchSettings.Mode;
					if (index == (int)MinMode)
						return;
					index--;
					MainMenu.VersusMatchSettings.Mode = (Modes)index;

					Sounds.ui_move2.Play(160f);
					iconWiggler.Start();
					base.OnConfirm();
					UpdateSides();
				}
			}
		}

		public override void Render()
		{
			base.Render();
			
			// Wiggler value v squashes the icon to (1 + 0.1v, 1 - 0.1v). For example, v = 1 gives
			// a scale of 1.1 wide by 0.9 tall.
			Draw.OutlineTextureCentered(
				GetModeIcon(MainMenu.VersusMatchSettings.Mode),
				Position + new Vector2(0, -20),
				Color.White,
				new Vector2(
					1 + iconWiggler.Value * 0.1f,
					1 - iconWiggler.Value * 0.1f
				)
			);

			Draw.OutlineTextCentered(TFGame.Font,
				"GAME MODE:",
				Position + new Vector2(0, -5),
				DrawColor);

			Draw.OutlineTextCentered(TFGame.Font,
				GetModeName(MainMenu.VersusMatchSettings.Mode),
				Position + new Vector2(0, 4),
				DrawColor, 2f);

			// The warning is drawn 35 units below the button. Its second line appears only for
			// team modes.
			if (!MainMenu.VersusMatchSettings.CanPlayThisMode)
			{
				Vector2 messagePosition = Position + new Vector2(0, 35);
				Draw.OutlineTextCentered(TFGame.Font,
					GetModeName(MainMenu.VersusMatchSettings.Mode) + " MODE",
					messagePosition + new Vector2(0, -4),
					Color.Red);
				
				if (MainMenu.VersusMatchSettings.TeamMode)
				Draw.OutlineTextCentered(TFGame.Font,
					"REQUIRES 3 OR 4 ARCHERS",
					messagePosition + new Vector2(0, 4),
					Color.Red);
			}
		}

		/// <summary>
		/// An arrow is drawn only on a side where a further step is possible. At LastManStanding,
		/// for example, DrawLeft is false.
		/// </summary>
		void UpdateSides()
		{
			DrawRight = (int)MainMenu.VersusMatchSettings.Mode < (int)MaxMode;
			DrawLeft = (int)MainMenu.VersusMatchSettings.Mode > (int)MinMode;
		}

		/// <summary>
		/// Left empty so that confirming this button does nothing; the mode changes only through
		/// left and right input.
		/// </summary>
		protected override void OnConfirm()
		{
			
		}
	}
}
