/*
 * The blinking "PRESS START" prompt of the title screen. Confirm or start from any input, once
 * the menu can act, moves the menu on to the main menu.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class PressStartText : Entity
	{
		private SineWave sine;
		private float alpha;

		public PressStartText(Vector2 position)
			: base(position, 0)
		{
			Add(sine = new SineWave(90));
		}

		public override void Update()
		{
			base.Update();
			alpha = System.Math.Min(1f, alpha + 0.05f * Engine.TimeMult);

			MainMenu menu = Scene as MainMenu;
			if (menu != null && menu.State == MainMenu.MenuState.PressStart && menu.CanAct && !menu.Transitioning && MenuInput.ConfirmOrStart)
			{
				Sounds.ui_startGame.Play(160f, 1f);
				menu.State = MainMenu.MenuState.Main;
			}
		}

		public override void Render()
		{
			float a = alpha * (0.6f + 0.4f * sine.Value);
			Subtexture icon = MenuButtons.StartGame;
			Draw.OutlineTextCentered(TFGame.Font, "PRESS START", Position, Color.White * a, 2f);
			if (icon != null)
				Draw.TextureCentered(icon, Position + new Vector2(0, 16), Color.White * alpha);
		}
	}
}
