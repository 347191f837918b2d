/*
 * Holds the button icons that menus show, refreshed from player input slots.
 */
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public static class MenuButtons
	{
		public static Subtexture Confirm;
		public static Subtexture Back;
		public static Subtexture Alt;
		public static Subtexture SkipReplay;
		public static Subtexture StartGame;
		public static Subtexture AltShoot;

		/// <summary>
		/// Grabs the buttons from the first input.
		/// </summary>
		public static void Update()
		{
			// All six icons are cleared first, so if no slot is connected they all stay null.
			MenuButtons.SkipReplay = null;
			MenuButtons.StartGame = null;
			MenuButtons.AltShoot = null;
			MenuButtons.Alt = null;
			MenuButtons.Back = null;
			MenuButtons.Confirm = null;
			// Checks slots 0 to 3 and stops at the first non-null one, so a single player's icons
			// set all six fields.
			for (int i = 0; i < 4; i += 1)
			{
				if (TFGame.PlayerInputs[i] != null)
				{
					Confirm = TFGame.PlayerInputs[i].ConfirmIcon;
					Back = TFGame.PlayerInputs[i].BackIcon;
					Alt = TFGame.PlayerInputs[i].AltIcon;
					SkipReplay = TFGame.PlayerInputs[i].SkipReplayIcon;
					StartGame = TFGame.PlayerInputs[i].StartIcon;
					AltShoot = TFGame.PlayerInputs[i].AltShootIcon;
					break;
				}
			}
		}

	}
}
