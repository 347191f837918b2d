using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TowerFall
{
	abstract public class PlayerInput
	{
		abstract public InputState GetState();

		virtual public void Rumble(float strength, int frames)
		{

		}

		abstract public bool MenuConfirm { get; }
		abstract public bool MenuConfirmCheck { get; }
		abstract public bool MenuBack { get; }
		abstract public bool MenuStart { get; }
		abstract public bool MenuStartCheck { get; }
		abstract public bool MenuAlt { get; }
		abstract public bool MenuAlt2 { get; }
		abstract public bool MenuUp { get; }
        abstract public bool MenuDown { get; }
        abstract public bool MenuRight { get; }
        abstract public bool MenuLeft { get; }
		abstract public bool MenuUpCheck { get; }
        abstract public bool MenuDownCheck { get; }
        abstract public bool MenuLeftCheck { get; }
        abstract public bool MenuRightCheck { get; }
		abstract public bool MenuAltCheck { get; }
		abstract public bool MenuAlt2Check { get; }
		abstract public bool MenuBackCheck { get; }
		abstract public bool MenuSkipReplay { get; }
		abstract public bool MenuSaveReplay { get; }
		/// <summary>
		/// Saving a replay shares the Alt2 button, as MenuSaveReplay does on every input.
		/// </summary>
		virtual public bool MenuSaveReplayCheck { get { return MenuAlt2Check; } }

		public bool MenuConfirmOrStart { get { return MenuConfirm || MenuStart; } }

		abstract public Subtexture Icon { get; }
		abstract public Subtexture ConfirmIcon { get; }
		abstract public Subtexture BackIcon { get; }
		abstract public Subtexture AltIcon { get; }
		abstract public Subtexture Alt2Icon { get; }
		abstract public Subtexture StartIcon { get; }
		abstract public Subtexture SkipReplayIcon { get; }
		abstract public Subtexture SaveReplayIcon { get; }

		abstract public Subtexture MoveIcon { get; }
		abstract public Subtexture JumpIcon { get; }
		abstract public Subtexture ShootIcon { get; }
		abstract public Subtexture DodgeIcon { get; }

		/// <summary>
		/// Direction icons for inputs without a single MoveIcon, and the alt-shoot icon for inputs
		/// that have an alt-shoot button; null otherwise.
		/// </summary>
		virtual public Subtexture UpIcon { get { return null; } }
		virtual public Subtexture DownIcon { get { return null; } }
		virtual public Subtexture LeftIcon { get { return null; } }
		virtual public Subtexture RightIcon { get { return null; } }
		virtual public Subtexture AltShootIcon { get { return null; } }

		abstract public bool Attached { get; }
		abstract public string Name { get; }
		abstract public string ID { get; }

		/// <summary>
		/// Fills TFGame.PlayerInputs: an attached gamepad takes the slot of its own index (none
		/// with the nogamepads flag), then each configured keyboard (SaveData Keyboard 1-4, in
		/// order) takes the first free slot. Slots left over stay null.
		/// </summary>
		public static void AssignInputs()
		{
			PlayerInput[] inputs = new PlayerInput[4];
			if (!MainMenu.NoGamepads)
			{
				for (int i = 0; i < inputs.Length && i < MInput.XGamepads.Count; i++)
					if (MInput.XGamepads[i].Attached)
						inputs[i] = new XGamepadInput(i);
			}

			KeyboardConfig[] keyboards = SaveData.Instance.Keyboard;
			int slot = 0;
			for (int k = 0; k < keyboards.Length; k++)
			{
				if (keyboards[k] == null)
					continue;
				while (slot < inputs.Length && inputs[slot] != null)
					slot++;
				if (slot == inputs.Length)
					break;
				inputs[slot] = new KeyboardInput(keyboards[k], k);
			}

			TFGame.PlayerInputs = inputs;
			MenuButtons.Update();
		}

		public static float? GetAimDirection(Vector2 axis, bool snap)
		{
			if (axis == Vector2.Zero)
				return null;
			if (snap)
				return Calc.Snap(Calc.Angle(axis), Calc.HalfPI / 2);
			return Calc.Angle(axis);
		}
	}
}
