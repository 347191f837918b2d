/*
 * Maps one XInput gamepad, read through Monocle's MInput, onto the game's PlayerInput contract:
 * per-frame player actions, menu navigation, prompt icons, rumble and identity. GetState folds the
 * D-pad or left stick into one aim vector and derives digital move directions from it. Each menu
 * property has a Pressed form and a Check form over the same buttons. Replay save and skip reuse
 * the Alt2 and Start bindings and their icons, so changing one changes the other.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Input;

namespace TowerFall
{
	public class XGamepadInput : PlayerInput
	{
		/// <summary>
		/// Move thresholds apply per axis to the aim vector, and Y needs a firmer push (0.8) than X
		/// (0.5), so a diagonal tilt yields horizontal movement more readily than vertical.
		/// </summary>
		public const float MOVE_X_DEADZONE = 0.5f;
		public const float MOVE_Y_DEADZONE = 0.8f;
		/// <summary>
		/// Compared against squared length, so this is a radius of 0.3 with no square root needed.
		/// </summary>
		public const float AIM_DEADZONE_SQ = 0.09f;
		public const float TRIGGER_THRESHOLD = 0.1f;
		public const float MENU_DEADZONE = 0.5f;

		/// <summary>
		/// The gamepad slot is captured once here, so xGamepadID must be a valid index into
		/// MInput.XGamepads.
		/// </summary>
		public XGamepadInput(int xGamepadID)
		{
			XGamepadIndex = xGamepadID;
			XGamepad = MInput.XGamepads[xGamepadID];
		}

		/// <summary>
		/// Refreshes which pads are attached, so the first AssignInputs sees the pads present at
		/// start-up.
		/// </summary>
		public static void Init()
		{
			MInput.UpdateJoysticks();
		}

		public MInput.XGamepadData XGamepad;
		public int XGamepadIndex;

		override public InputState GetState()
		{
			var gamepad = this.XGamepad;

			// A non-zero D-pad wins outright, and the stick is ignored for that frame.
			Vector2 aim = gamepad.DPad;
			if (aim == Vector2.Zero)
				aim = gamepad.GetLeftStick();

			// Example: aim (0.6, -0.7) gives MoveX 1 (0.6 ≥ 0.5), MoveY 0 (0.7 < 0.8), and AimAxis
			// stays (0.6, -0.7) because 0.36 + 0.49 = 0.85 ≥ 0.09. Shoot shares X and B with
			// MenuBack.
			return new InputState() {
				MoveX = (Math.Abs(aim.X) < MOVE_X_DEADZONE) ? 0 : Math.Sign(aim.X),
				MoveY = (Math.Abs(aim.Y) < MOVE_Y_DEADZONE) ? 0 : Math.Sign(aim.Y),
				AimAxis = (aim.LengthSquared() < XGamepadInput.AIM_DEADZONE_SQ) ? Vector2.Zero : aim,
				JumpCheck = gamepad.Check(Buttons.A),
				JumpPressed = gamepad.Pressed(Buttons.A),
				ShootCheck = gamepad.Check(Buttons.X) || gamepad.Check(Buttons.B),
				ShootPressed = gamepad.Pressed(Buttons.X) || gamepad.Pressed(Buttons.B),
				DodgeCheck = gamepad.Check(Buttons.LeftShoulder) || gamepad.Check(Buttons.RightShoulder) || gamepad.LeftTriggerCheck(TRIGGER_THRESHOLD) || gamepad.RightTriggerCheck(TRIGGER_THRESHOLD),
				DodgePressed = gamepad.Pressed(Buttons.LeftShoulder) || gamepad.Pressed(Buttons.RightShoulder) || gamepad.LeftTriggerPressed(TRIGGER_THRESHOLD) || gamepad.RightTriggerPressed(TRIGGER_THRESHOLD),
				ArrowsPressed = gamepad.Pressed(Buttons.Y)
			};
		}

		override public bool MenuConfirm
		{
			get { return XGamepad.Pressed(Buttons.A); }
		}
		override public bool MenuConfirmCheck
		{
			get { return XGamepad.Check(Buttons.A); }
		}

		override public bool MenuBack
		{
			get { return XGamepad.Pressed(Buttons.X) || XGamepad.Pressed(Buttons.B); }
		}
		override public bool MenuBackCheck
		{
			get { return XGamepad.Check(Buttons.X) || XGamepad.Check(Buttons.B); }
		}

		override public bool MenuStart
		{
			get { return XGamepad.Pressed(Buttons.Start); }
		}
		override public bool MenuStartCheck
		{
			get { return XGamepad.Check(Buttons.Start); }
		}

		/// <summary>
		/// Alt uses the right shoulder and trigger, and Alt2 uses the left ones, so the two never
		/// share a button, while gameplay dodge accepts both sides.
		/// </summary>
		override public bool MenuAlt
		{
			get { return XGamepad.Pressed(Buttons.RightShoulder) || XGamepad.RightTriggerPressed(TRIGGER_THRESHOLD); }
		}
		override public bool MenuAltCheck
		{
			get { return XGamepad.Check(Buttons.RightShoulder) || XGamepad.RightTriggerCheck(TRIGGER_THRESHOLD); }
		}

		override public bool MenuAlt2
		{
			get { return XGamepad.Pressed(Buttons.LeftShoulder) || XGamepad.LeftTriggerPressed(TRIGGER_THRESHOLD); }
		}
		override public bool MenuAlt2Check
		{
			get { return XGamepad.Check(Buttons.LeftShoulder) || XGamepad.LeftTriggerCheck(TRIGGER_THRESHOLD); }
		}

		/// <summary>
		/// Has no button of its own: changing MenuAlt2 or MenuStart changes these as well.
		/// </summary>
		public override bool MenuSaveReplay
		{
			get { return MenuAlt2; }
		}
		public override bool MenuSkipReplay
		{
			get { return MenuStart; }
		}

		/// <summary>
		/// Each direction accepts either the D-pad or the left stick past MENU_DEADZONE.
		/// </summary>
		override public bool MenuDown
		{
			get { return XGamepad.DPadDownPressed || XGamepad.LeftStickDownPressed(MENU_DEADZONE); }
		}
		override public bool MenuDownCheck
		{
			get { return XGamepad.DPadDownCheck || XGamepad.LeftStickDownCheck(MENU_DEADZONE); }
		}

		override public bool MenuUp
		{
			get { return XGamepad.DPadUpPressed || XGamepad.LeftStickUpPressed(MENU_DEADZONE); }
		}
		override public bool MenuUpCheck
		{
			get { return XGamepad.DPadUpCheck || XGamepad.LeftStickUpCheck(MENU_DEADZONE); }
		}

		override public bool MenuLeft
		{
			get { return XGamepad.DPadLeftPressed || XGamepad.LeftStickLeftPressed(MENU_DEADZONE); }
		}
		override public bool MenuLeftCheck
		{
			get { return XGamepad.DPadLeftCheck || XGamepad.LeftStickLeftCheck(MENU_DEADZONE); }
		}

		override public bool MenuRight
		{
			get { return XGamepad.DPadRightPressed || XGamepad.LeftStickRightPressed(MENU_DEADZONE); }
		}
		override public bool MenuRightCheck
		{
			get { return XGamepad.DPadRightCheck || XGamepad.LeftStickRightCheck(MENU_DEADZONE); }
		}

		/// <summary>
		/// Slot 0 maps to the player1 image, so the atlas needs one entry per slot number plus one.
		/// </summary>
		override public Subtexture Icon
		{
			get { return TFGame.MenuAtlas["controls/xb360/player" + (this.XGamepadIndex + 1)]; }
		}
		override public Subtexture MoveIcon
		{
			get { return TFGame.MenuAtlas["controls/xb360/stick"]; }
		}
		override public Subtexture JumpIcon
		{
			get { return TFGame.MenuAtlas["controls/xb360/a"]; }
		}
		override public Subtexture ShootIcon
		{
			get { return TFGame.MenuAtlas["controls/xb360/x"]; }
		}
		/// <summary>
		/// Shows only the right trigger, although GetState also accepts the shoulders and the left
		/// trigger for dodge; ShootIcon likewise shows X while B also shoots.
		/// </summary>
		override public Subtexture DodgeIcon
		{
			get { return TFGame.MenuAtlas["controls/xb360/rt"]; }
		}
		public override Subtexture StartIcon
		{
			get { return TFGame.MenuAtlas["controls/xb360/start"]; }
		}
		override public Subtexture ConfirmIcon
		{
			get { return TFGame.MenuAtlas["controls/xb360/a"]; }
		}
		override public Subtexture BackIcon
		{
			get { return TFGame.MenuAtlas["controls/xb360/b"]; }
		}
		override public Subtexture AltIcon
		{
			get { return TFGame.MenuAtlas["controls/xb360/rt"]; }
		}
		override public Subtexture Alt2Icon
		{
			get { return TFGame.MenuAtlas["controls/xb360/lt"]; }
		}
		public override Subtexture SkipReplayIcon
		{
			get { return StartIcon; }
		}
		public override Subtexture SaveReplayIcon
		{
			get { return Alt2Icon; }
		}

		override public void Rumble(float strength, int frames)
		{
			XGamepad.Rumble(strength, frames);
		}

		override public bool Attached
		{
			get { return XGamepad.Attached; }
		}
		override public string Name
		{
			get { return "XINPUT"; }
		}
		/// <summary>
		/// Joins the Name text with the pad's PlayerIndex to give a per-pad identifier.
		/// </summary>
		override public string ID
		{
			get { return "XINPUT " + this.XGamepad.PlayerIndex; }
		}
	}
}
