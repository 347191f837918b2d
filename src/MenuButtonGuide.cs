/*
 * One button hint along the bottom of the menu screen: the icon of a menu button (taken from the
 * first connected input) followed by what it does. The four guides of the main menu sit side by
 * side by index. SetDetails shows a hint, Clear fades it out.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class MenuButtonGuide : Component
	{
		public enum ButtonModes
		{
			Confirm,
			Back,
			Alt,
			Alt2
		}

		private int index;
		private ButtonModes mode;
		private string text;
		private bool shown;
		private float alpha;

		public MenuButtonGuide(int index)
			: base(true, true)
		{
			this.index = index;
		}

		public void SetDetails(ButtonModes mode, string text)
		{
			this.mode = mode;
			this.text = text;
			shown = true;
		}

		public void Clear()
		{
			shown = false;
		}

		public override void Update()
		{
			alpha = Calc.Approach(alpha, shown ? 1f : 0f, 0.1f * Engine.TimeMult);
		}

		public override void Render()
		{
			Subtexture icon = GetIcon();
			if (alpha <= 0f || text == null || icon == null)
				return;

			Vector2 at = new Vector2(12 + index * 78, 230);
			Draw.TextureCentered(icon, at, Color.White * alpha);
			Draw.OutlineTextJustify(TFGame.Font, text, at + new Vector2(icon.Width / 2 + 4, 0), Color.White * alpha, Color.Black * alpha, new Vector2(0, 0.5f));
		}

		private Subtexture GetIcon()
		{
			if (TFGame.PlayerInputs != null)
				foreach (PlayerInput input in TFGame.PlayerInputs)
				{
					if (input == null)
						continue;
					switch (mode)
					{
						case ButtonModes.Confirm:
							return input.ConfirmIcon;
						case ButtonModes.Back:
							return input.BackIcon;
						case ButtonModes.Alt:
							return input.AltIcon;
						default:
							return input.Alt2Icon;
					}
				}
			return null;
		}
	}
}
