/*
 * Copies the prompt icons from the first non-null player input in slots 0 to 3 on each call. When
 * every slot is empty all five icons stay null, so anything drawing them must allow for null.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public static class MenuButtons
	{
		public static Subtexture Confirm;
		public static Subtexture Back;
		public static Subtexture Alt;
		public static Subtexture SkipReplay;
		public static Subtexture StartGame;

		public static void Update()
		{
			SkipReplay = null;
			StartGame = null;
			Alt = null;
			Back = null;
			Confirm = null;
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.PlayerInputs[i] != null)
				{
					Confirm = TFGame.PlayerInputs[i].ConfirmIcon;
					Back = TFGame.PlayerInputs[i].BackIcon;
					Alt = TFGame.PlayerInputs[i].AltIcon;
					SkipReplay = TFGame.PlayerInputs[i].SkipReplayIcon;
					StartGame = TFGame.PlayerInputs[i].StartIcon;
					break;
				}
			}
		}
	}
}
