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

		abstract public bool Attached { get; }
		abstract public string Name { get; }
		abstract public string ID { get; }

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
