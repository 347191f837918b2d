/*
 * Menu input merged over every player input: a flag is set when any attached device reports it.
 * Clear() blocks all flags until every menu button has been let go, so a press that closed one
 * screen is not read again by the next; Update() lifts that block once the buttons are up (the
 * flags check it too, for scenes that never call Update). Rumble goes to every input or only to
 * the inputs of players in the game.
 */
using Monocle;

namespace TowerFall
{
	public static class MenuInput
	{
		private delegate bool InputCheck(PlayerInput input);

		private static bool blocked;

		public static bool Confirm { get { return Any(i => i.MenuConfirm); } }
		public static bool ConfirmCheck { get { return Any(i => i.MenuConfirmCheck); } }
		public static bool Back { get { return Any(i => i.MenuBack); } }
		public static bool BackCheck { get { return Any(i => i.MenuBackCheck); } }
		public static bool Start { get { return Any(i => i.MenuStart); } }
		public static bool Alt { get { return Any(i => i.MenuAlt); } }
		public static bool AltCheck { get { return Any(i => i.MenuAltCheck); } }
		public static bool Alt2 { get { return Any(i => i.MenuAlt2); } }
		public static bool ConfirmOrStart { get { return Any(i => i.MenuConfirmOrStart); } }
		public static bool Up { get { return Any(i => i.MenuUp); } }
		public static bool UpCheck { get { return Any(i => i.MenuUpCheck); } }
		public static bool Down { get { return Any(i => i.MenuDown); } }
		public static bool DownCheck { get { return Any(i => i.MenuDownCheck); } }
		public static bool Left { get { return Any(i => i.MenuLeft); } }
		public static bool LeftCheck { get { return Any(i => i.MenuLeftCheck); } }
		public static bool Right { get { return Any(i => i.MenuRight); } }
		public static bool RightCheck { get { return Any(i => i.MenuRightCheck); } }
		public static bool ReplaySkip { get { return Any(i => i.MenuSkipReplay); } }

		public static void Update()
		{
			if (blocked && !ButtonsHeld())
				blocked = false;
		}

		public static void Clear()
		{
			blocked = true;
		}

		public static void RumbleAll(float strength = 1f, int frames = 30)
		{
			if (TFGame.PlayerInputs == null)
				return;
			foreach (PlayerInput input in TFGame.PlayerInputs)
				if (input != null)
					input.Rumble(strength, frames);
		}

		public static void RumblePlayers(float strength, int frames)
		{
			if (TFGame.PlayerInputs == null)
				return;
			for (int i = 0; i < TFGame.PlayerInputs.Length; i++)
				if (TFGame.Players[i] && TFGame.PlayerInputs[i] != null)
					TFGame.PlayerInputs[i].Rumble(strength, frames);
		}

		private static bool Any(InputCheck check)
		{
			Update();
			if (blocked || TFGame.PlayerInputs == null)
				return false;
			foreach (PlayerInput input in TFGame.PlayerInputs)
				if (input != null && check(input))
					return true;
			return false;
		}

		private static bool ButtonsHeld()
		{
			if (TFGame.PlayerInputs == null)
				return false;
			foreach (PlayerInput input in TFGame.PlayerInputs)
				if (input != null && (input.MenuConfirmCheck || input.MenuBackCheck || input.MenuStartCheck || input.MenuAltCheck || input.MenuAlt2Check))
					return true;
			return false;
		}
	}
}
