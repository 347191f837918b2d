/*
 * Input state for the frame, read once per frame by Update: the keyboard and mouse (each with the
 * previous frame kept, so Pressed and Released are edges), four XInput-style gamepad slots and the
 * generic joysticks. Which pads and joysticks are attached is only re-checked by UpdateJoysticks,
 * which sets GamepadsChanged for the rest of that frame when anything came or went. Rumble counts
 * down in frames and is ignored while GamepadVibration is off. Gamepad and stick Y point down, as
 * on screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Monocle
{
	public static class MInput
	{
		public static KeyboardData Keyboard { get; private set; }
		public static MouseData Mouse { get; private set; }
		public static List<XGamepadData> XGamepads { get; private set; }
		public static List<JoystickData> Joysticks { get; private set; }
		public static bool GamepadsChanged { get; private set; }

		private static bool gamepadVibration = true;

		static MInput()
		{
			Keyboard = new KeyboardData();
			Mouse = new MouseData();
			XGamepads = new List<XGamepadData>();
			for (int i = 0; i < 4; i++)
				XGamepads.Add(new XGamepadData((PlayerIndex)i));
			Joysticks = new List<JoystickData>();
			UpdateJoysticks();
			GamepadsChanged = false;
		}

		public static bool GamepadVibration
		{
			get { return gamepadVibration; }
			set
			{
				gamepadVibration = value;
				if (!value)
					foreach (XGamepadData gamepad in XGamepads)
						gamepad.StopRumble();
			}
		}

		public static void Update()
		{
			GamepadsChanged = false;
			Keyboard.Update();
			Mouse.Update();
			foreach (XGamepadData gamepad in XGamepads)
				gamepad.Update();
			foreach (JoystickData joystick in Joysticks)
				joystick.Update();
		}

		/// <summary>
		/// Re-checks which gamepads and joysticks are attached. Joysticks keep their list position
		/// while detached; newly found ones are appended.
		/// </summary>
		public static void UpdateJoysticks()
		{
			bool changed = false;
			foreach (XGamepadData gamepad in XGamepads)
			{
				bool attached = GamePad.GetCapabilities(gamepad.PlayerIndex).IsConnected;
				changed |= attached != gamepad.Attached;
				gamepad.Attached = attached;
			}

			foreach (JoystickData joystick in Joysticks)
				changed |= joystick.Refresh();
			for (int i = 0; i <= Joystick.LastConnectedIndex; i++)
			{
				if (Joysticks.Exists(j => j.InstanceID == i) || !Joystick.GetCapabilities(i).IsConnected)
					continue;
				JoystickData joystick = new JoystickData(i);
				joystick.Refresh();
				Joysticks.Add(joystick);
				changed = true;
			}
			GamepadsChanged = changed;
		}

		public class KeyboardData
		{
			public KeyboardState PreviousState;
			public KeyboardState CurrentState;

			internal void Update()
			{
				PreviousState = CurrentState;
				CurrentState = Microsoft.Xna.Framework.Input.Keyboard.GetState();
			}

			public bool Check(Keys key)
			{
				return CurrentState.IsKeyDown(key);
			}

			public bool Pressed(Keys key)
			{
				return CurrentState.IsKeyDown(key) && PreviousState.IsKeyUp(key);
			}

			public bool Released(Keys key)
			{
				return CurrentState.IsKeyUp(key) && PreviousState.IsKeyDown(key);
			}

			/// <summary>
			/// True if any of the keys is held.
			/// </summary>
			public bool Check(params Keys[] keys)
			{
				foreach (Keys key in keys)
					if (Check(key))
						return true;
				return false;
			}

			public bool Pressed(params Keys[] keys)
			{
				foreach (Keys key in keys)
					if (Pressed(key))
						return true;
				return false;
			}

			/// <summary>
			/// True if any key of any of the bindings is held.
			/// </summary>
			public bool Check(params Keys[][] bindings)
			{
				foreach (Keys[] keys in bindings)
					if (Check(keys))
						return true;
				return false;
			}

			public bool Pressed(params Keys[][] bindings)
			{
				foreach (Keys[] keys in bindings)
					if (Pressed(keys))
						return true;
				return false;
			}

			public bool GetFirstPressed(out Keys key)
			{
				foreach (Keys down in CurrentState.GetPressedKeys())
				{
					if (PreviousState.IsKeyUp(down))
					{
						key = down;
						return true;
					}
				}
				key = Keys.None;
				return false;
			}
		}

		public class MouseData
		{
			public MouseState PreviousState;
			public MouseState CurrentState;

			internal void Update()
			{
				PreviousState = CurrentState;
				CurrentState = Microsoft.Xna.Framework.Input.Mouse.GetState();
			}

			/// <summary>
			/// In screen pixels: the window position divided by the screen's scale.
			/// </summary>
			public Vector2 Position
			{
				get { return new Vector2(CurrentState.X, CurrentState.Y) / Engine.Instance.Screen.Scale; }
			}

			public float X
			{
				get { return Position.X; }
			}

			public bool LeftPressed
			{
				get { return CurrentState.LeftButton == ButtonState.Pressed && PreviousState.LeftButton == ButtonState.Released; }
			}

			public bool LeftReleased
			{
				get { return CurrentState.LeftButton == ButtonState.Released && PreviousState.LeftButton == ButtonState.Pressed; }
			}

			public bool RightPressed
			{
				get { return CurrentState.RightButton == ButtonState.Pressed && PreviousState.RightButton == ButtonState.Released; }
			}

			public bool RightReleased
			{
				get { return CurrentState.RightButton == ButtonState.Released && PreviousState.RightButton == ButtonState.Pressed; }
			}
		}

		public class XGamepadData
		{
			public PlayerIndex PlayerIndex { get; private set; }
			public bool Attached { get; internal set; }
			public GamePadState PreviousState;
			public GamePadState CurrentState;
			private int rumbleTimer;

			public XGamepadData(PlayerIndex playerIndex)
			{
				PlayerIndex = playerIndex;
			}

			internal void Update()
			{
				PreviousState = CurrentState;
				CurrentState = GamePad.GetState(PlayerIndex);
				if (rumbleTimer > 0 && --rumbleTimer == 0)
					StopRumble();
			}

			public bool Check(Buttons button)
			{
				return CurrentState.IsButtonDown(button);
			}

			public bool Pressed(Buttons button)
			{
				return CurrentState.IsButtonDown(button) && PreviousState.IsButtonUp(button);
			}

			public Vector2 DPad
			{
				get { return DPadOf(CurrentState); }
			}

			public bool DPadLeftCheck { get { return DPad.X < 0; } }
			public bool DPadRightCheck { get { return DPad.X > 0; } }
			public bool DPadUpCheck { get { return DPad.Y < 0; } }
			public bool DPadDownCheck { get { return DPad.Y > 0; } }
			public bool DPadLeftPressed { get { return DPadLeftCheck && DPadOf(PreviousState).X >= 0; } }
			public bool DPadRightPressed { get { return DPadRightCheck && DPadOf(PreviousState).X <= 0; } }
			public bool DPadUpPressed { get { return DPadUpCheck && DPadOf(PreviousState).Y >= 0; } }
			public bool DPadDownPressed { get { return DPadDownCheck && DPadOf(PreviousState).Y <= 0; } }

			public Vector2 GetLeftStick()
			{
				return StickOf(CurrentState);
			}

			public bool LeftStickLeftCheck(float deadzone) { return GetLeftStick().X <= -deadzone; }
			public bool LeftStickRightCheck(float deadzone) { return GetLeftStick().X >= deadzone; }
			public bool LeftStickUpCheck(float deadzone) { return GetLeftStick().Y <= -deadzone; }
			public bool LeftStickDownCheck(float deadzone) { return GetLeftStick().Y >= deadzone; }
			public bool LeftStickLeftPressed(float deadzone) { return LeftStickLeftCheck(deadzone) && StickOf(PreviousState).X > -deadzone; }
			public bool LeftStickRightPressed(float deadzone) { return LeftStickRightCheck(deadzone) && StickOf(PreviousState).X < deadzone; }
			public bool LeftStickUpPressed(float deadzone) { return LeftStickUpCheck(deadzone) && StickOf(PreviousState).Y > -deadzone; }
			public bool LeftStickDownPressed(float deadzone) { return LeftStickDownCheck(deadzone) && StickOf(PreviousState).Y < deadzone; }

			public bool LeftTriggerCheck(float threshold) { return CurrentState.Triggers.Left >= threshold; }
			public bool RightTriggerCheck(float threshold) { return CurrentState.Triggers.Right >= threshold; }
			public bool LeftTriggerPressed(float threshold) { return LeftTriggerCheck(threshold) && PreviousState.Triggers.Left < threshold; }
			public bool RightTriggerPressed(float threshold) { return RightTriggerCheck(threshold) && PreviousState.Triggers.Right < threshold; }

			/// <summary>
			/// Vibrates both motors at strength (0 to 1) for the given number of frames.
			/// </summary>
			public void Rumble(float strength, int frames)
			{
				if (!GamepadVibration)
					return;
				GamePad.SetVibration(PlayerIndex, strength, strength);
				rumbleTimer = frames;
			}

			internal void StopRumble()
			{
				rumbleTimer = 0;
				GamePad.SetVibration(PlayerIndex, 0, 0);
			}

			private static Vector2 DPadOf(GamePadState state)
			{
				return new Vector2(
					(state.DPad.Right == ButtonState.Pressed ? 1 : 0) - (state.DPad.Left == ButtonState.Pressed ? 1 : 0),
					(state.DPad.Down == ButtonState.Pressed ? 1 : 0) - (state.DPad.Up == ButtonState.Pressed ? 1 : 0));
			}

			private static Vector2 StickOf(GamePadState state)
			{
				return new Vector2(state.ThumbSticks.Left.X, -state.ThumbSticks.Left.Y);
			}
		}

		/// <summary>
		/// A generic joystick: numbered buttons, axes (-1 to 1) and hats (POVs). InstanceID is its
		/// device index and Product its device identifier, used to look up a button mapping.
		/// </summary>
		public class JoystickData
		{
			public int InstanceID { get; private set; }
			public string Product { get; private set; }
			public string Name { get; private set; }
			public bool Attached { get; private set; }
			public int Buttons { get; private set; }
			public int Axes { get; private set; }
			public int POVs { get; private set; }
			public JoystickState PreviousState;
			public JoystickState CurrentState;

			public JoystickData(int instanceID)
			{
				InstanceID = instanceID;
			}

			/// <summary>
			/// Reads the device's description again; returns whether its attachment changed.
			/// </summary>
			internal bool Refresh()
			{
				JoystickCapabilities caps = Joystick.GetCapabilities(InstanceID);
				bool changed = caps.IsConnected != Attached;
				Attached = caps.IsConnected;
				if (Attached)
				{
					Product = caps.Identifier;
					Name = caps.DisplayName;
					Buttons = caps.ButtonCount;
					Axes = caps.AxisCount;
					POVs = caps.HatCount;
					CurrentState = PreviousState = Joystick.GetState(InstanceID);
				}
				return changed;
			}

			internal void Update()
			{
				PreviousState = CurrentState;
				CurrentState = Joystick.GetState(InstanceID);
			}

			public bool Check(int button)
			{
				return ButtonOf(CurrentState, button);
			}

			public bool Pressed(int button)
			{
				return ButtonOf(CurrentState, button) && !ButtonOf(PreviousState, button);
			}

			public float AxisCheck(int axis)
			{
				return AxisOf(CurrentState, axis);
			}

			public float AxisPrevCheck(int axis)
			{
				return AxisOf(PreviousState, axis);
			}

			/// <summary>
			/// Two axes as a vector, zero while it is shorter than threshold.
			/// </summary>
			public Vector2 AxesCheck(int xAxis, int yAxis, float threshold)
			{
				Vector2 value = new Vector2(AxisCheck(xAxis), AxisCheck(yAxis));
				return value.Length() < threshold ? Vector2.Zero : value;
			}

			public Vector2 POVCheck(int pov)
			{
				return HatOf(CurrentState, pov);
			}

			public bool POVLeftCheck(int pov) { return POVCheck(pov).X < 0; }
			public bool POVRightCheck(int pov) { return POVCheck(pov).X > 0; }
			public bool POVUpCheck(int pov) { return POVCheck(pov).Y < 0; }
			public bool POVDownCheck(int pov) { return POVCheck(pov).Y > 0; }
			public bool POVLeftPressed(int pov) { return POVLeftCheck(pov) && HatOf(PreviousState, pov).X >= 0; }
			public bool POVRightPressed(int pov) { return POVRightCheck(pov) && HatOf(PreviousState, pov).X <= 0; }
			public bool POVUpPressed(int pov) { return POVUpCheck(pov) && HatOf(PreviousState, pov).Y >= 0; }
			public bool POVDownPressed(int pov) { return POVDownCheck(pov) && HatOf(PreviousState, pov).Y <= 0; }

			// A detached device reads as empty arrays, so indexes past the end read as released.
			private static bool ButtonOf(JoystickState state, int button)
			{
				return state.Buttons != null && button < state.Buttons.Length && state.Buttons[button] == ButtonState.Pressed;
			}

			private static float AxisOf(JoystickState state, int axis)
			{
				if (state.Axes == null || axis >= state.Axes.Length)
					return 0;
				return MathHelper.Clamp(state.Axes[axis] / 32767f, -1f, 1f);
			}

			private static Vector2 HatOf(JoystickState state, int pov)
			{
				if (state.Hats == null || pov >= state.Hats.Length)
					return Vector2.Zero;
				JoystickHat hat = state.Hats[pov];
				return new Vector2(
					(hat.Right == ButtonState.Pressed ? 1 : 0) - (hat.Left == ButtonState.Pressed ? 1 : 0),
					(hat.Down == ButtonState.Pressed ? 1 : 0) - (hat.Up == ButtonState.Pressed ? 1 : 0));
			}
		}
	}
}
