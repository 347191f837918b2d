/*
 * Builds a player's controls from joystick bindings described in XML. Init reads every file in the
 * Gamepad_Config folder once and keys each file's gamepad element by the text of its id elements.
 * The constructor uses GamepadMap, so Init must run first. The constructor picks the entry
 * matching the joystick's product, falls back to "default", and otherwise uses an empty element,
 * which leaves every binding empty. Each action then holds an array of small binding objects that
 * poll MInput.Joysticks live. GetState and the Menu properties combine those arrays each time they
 * are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SharpDX.DirectInput;

namespace TowerFall
{
	public class NewGamepadInput : PlayerInput
	{
		/// <summary>
		/// Replaces GamepadMap on every call. When two files claim the same id, the file enumerated
		/// first keeps it.
		/// </summary>
		public static void Init()
		{
			GamepadMap = new Dictionary<string, XmlElement>();

			if (Directory.Exists("Gamepad_Config"))
			{
				foreach (string file in Directory.EnumerateFiles("Gamepad_Config"))
				{
					// Ids are gathered before any are registered, so a file that fails partway
					// through adds none of its ids.
					List<string> ids = new List<string>();
					XmlElement xml;

					try
					{
						// A file that fails to load or parse, or has no gamepad root, throws
						// inside this block. For a missing root, xml is null and
						// GetElementsByTagName throws. The catch then nulls both values, so the
						// file is skipped.
						XmlDocument doc = Calc.LoadXML(file);
						xml = doc["gamepad"];
						// GetElementsByTagName searches all descendants, not only direct children,
						// so an id element nested anywhere in the file counts.
						foreach (XmlElement driver in xml.GetElementsByTagName("id"))
							ids.Add(driver.InnerText);
					}
					catch
					{
						ids = null;
						xml = null;
					}

					if (ids != null && xml != null)
					{
						foreach (string id in ids)
						{
							if (!GamepadMap.ContainsKey(id))
								GamepadMap.Add(id, xml);
						}
					}
				}
			}
		}

		public NewGamepadInput(int gamepadID)
		{
			GamepadID = gamepadID;
			// The joystick's instance id becomes the ID string. The product, read next, selects
			// the config.
			id = MInput.Joysticks[gamepadID].InstanceID.ToString();

			string productName = MInput.Joysticks[gamepadID].Product.ToString();
			XmlElement config;
			// Lookup order is exact product key, then a "default" entry, then a bare gamepad
			// element. With the bare element, every config[...] below is null, each binding list
			// is empty and all inputs read as idle.
			if (GamepadMap.ContainsKey(productName))
				config = GamepadMap[productName];
			else if (GamepadMap.ContainsKey("default"))
				config = GamepadMap["default"];
			else
				config = new XmlDocument().CreateElement("gamepad");

			// When the config has no name child, the fallback "???" is used.
			name = Calc.ChildText(config, "name", "???").ToUpper();
			// config["jump"] is the first child element named jump, or null. A null gives an empty
			// array, and Check and Pressed then return false.
			jump = LoadBinaryInputs(config["jump"]);
			shoot = LoadBinaryInputs(config["shoot"]);
			dodge = LoadBinaryInputs(config["dodge"]);
			arrows = LoadBinaryInputs(config["arrows"]);
			left = LoadBinaryInputs(config["left"]);
			right = LoadBinaryInputs(config["right"]);
			up = LoadBinaryInputs(config["up"]);
			down = LoadBinaryInputs(config["down"]);
			aim = LoadAxesInputs(config["aim"]);
			start = LoadBinaryInputs(config["start"]);
			confirm = LoadBinaryInputs(config["confirm"]);
			back = LoadBinaryInputs(config["back"]);
			alt = LoadBinaryInputs(config["alt"]);
			alt2 = LoadBinaryInputs(config["alt2"]);
			skipReplay = LoadBinaryInputs(config["skip_replay"]);

			// The player icon uses the pad index plus one, so pad 0 looks up player1.
			icon = ReadPlayerIcon(config, GamepadID);
			iconMove = ReadButtonIcon(config, "move");
			iconJump = ReadButtonIcon(config, "jump");
			iconShoot = ReadButtonIcon(config, "shoot");
			iconDodge = ReadButtonIcon(config, "dodge");
			iconStart = ReadButtonIcon(config, "start");
			iconConfirm = ReadButtonIcon(config, "confirm");
			iconBack = ReadButtonIcon(config, "back");
			iconAlt = ReadButtonIcon(config, "alt");
			iconAlt2 = ReadButtonIcon(config, "alt2");
			iconSkipReplay = ReadButtonIcon(config, "skip_replay");
		}

		public override InputState GetState()
		{
			InputState state = new InputState();
			// BoolToAxis gives the negative side priority, so holding left and right together
			// yields -1, not 0.
			state.MoveX = BoolToAxis(Check(left), Check(right));
			state.MoveY = BoolToAxis(Check(up), Check(down));

			// Aim takes the first binding whose vector is non-zero. It does not sum the bindings.
			state.AimAxis = Check(aim);
			state.JumpCheck = Check(jump);
			state.JumpPressed = Pressed(jump);
			state.ShootCheck = Check(shoot);
			state.ShootPressed = Pressed(shoot);
			state.DodgeCheck = Check(dodge);
			state.DodgePressed = Pressed(dodge);

			state.ArrowsPressed = Pressed(arrows);
			return state;
		}

		/// <summary>
		/// With icons player="xbox/player" and id 0, this tries "controls/xbox/player1". If the
		/// atlas lacks that name, or there is no icons element, it returns
		/// "controls/generic/player1".
		/// </summary>
		private static Subtexture ReadPlayerIcon(XmlElement config, int id)
		{
			string playerString = (id + 1).ToString();
			if (config == null || config["icons"] == null)
				return TFGame.MenuAtlas["controls/generic/player" + playerString];
			string iconPre = "controls/" + Calc.ChildText(config["icons"], "player", "generic/player");
			string fullPath = iconPre + playerString;
			if (!TFGame.MenuAtlas.Contains(fullPath))
				return TFGame.MenuAtlas["controls/generic/player" + playerString];
			return TFGame.MenuAtlas[fullPath];
		}

		/// <summary>
		/// Looks up the icons child named after the action, such as icons/jump, as a path under
		/// "controls/". A missing element, missing child or unknown atlas name all give
		/// "controls/unknownButton".
		/// </summary>
		private static Subtexture ReadButtonIcon(XmlElement config, string name)
		{
			if (config == null || config["icons"] == null)
				return TFGame.MenuAtlas["controls/unknownButton"];
			string fullPath = "controls/" + Calc.ChildText(config["icons"], name, "unknownButton");
			if (!TFGame.MenuAtlas.Contains(fullPath))
				return TFGame.MenuAtlas["controls/unknownButton"];
			return TFGame.MenuAtlas[fullPath];
		}

		/// <summary>
		/// Returns def only when the names element itself is absent. Otherwise the named child's
		/// text is read and upper-cased.
		/// </summary>
		private static string ReadButtonName(XmlElement config, string name, string def)
		{
			if (config == null || config["names"] == null)
				return def;
			return Calc.ChildText(config["names"], name).ToUpper();
		}


		/// <summary>
		/// Maps a pair of opposing held states to -1, 0 or 1, checking negative first. For example,
		/// (true, true) gives -1, (false, true) gives 1 and (false, false) gives 0.
		/// </summary>
		private static int BoolToAxis(bool negative, bool positive)
		{
			if (negative)
				return -1;
			else if (positive)
				return 1;
			return 0;
		}

		/// <summary>
		/// The count test runs before the index, so a pad index beyond the current joystick list
		/// reports false instead of indexing out of range.
		/// </summary>
		override public bool Attached { get { return MInput.Joysticks.Count > GamepadID && MInput.Joysticks[GamepadID].Attached; } }
		override public string Name { get { return name; } }
		override public string ID { get { return id; } }


		override public bool MenuConfirm { get { return Pressed(confirm); } }
		override public bool MenuConfirmCheck { get { return Check(confirm); } }
		override public bool MenuSkipReplay { get { return Pressed(skipReplay); } }
        override public bool MenuBack { get { return Pressed(back); } }
		override public bool MenuBackCheck { get { return Check(back); } }
		override public bool MenuStart { get { return Pressed(start); } }
		override public bool MenuStartCheck { get { return Check(start); } }
		override public bool MenuAlt { get { return Pressed(alt); } }
		override public bool MenuAlt2 { get { return Pressed(alt2); } }
        override public bool MenuDown { get { return Pressed(down); } }
        override public bool MenuUp { get { return Pressed(up); } }
        override public bool MenuRight { get { return Pressed(right); } }
        override public bool MenuLeft { get { return Pressed(left); } }
		override public bool MenuUpCheck { get { return Check(up); } }
        override public bool MenuDownCheck { get { return Check(down); } }
        override public bool MenuLeftCheck { get { return Check(left); } }
        override public bool MenuRightCheck { get { return Check(right); } }
		override public bool MenuAltCheck { get { return Check(alt); } }
		override public bool MenuAlt2Check { get { return Check(alt2); } }
		override public bool MenuSaveReplay { get { return this.MenuAlt2; } }

		override public Subtexture Icon { get { return icon; } }
		override public Subtexture ConfirmIcon { get { return iconConfirm; } }
		override public Subtexture BackIcon { get { return iconBack; } }
		override public Subtexture AltIcon { get { return iconAlt; } }
		override public Subtexture Alt2Icon { get { return iconAlt2; } }
		override public Subtexture StartIcon { get { return iconStart; } }
		override public Subtexture SkipReplayIcon { get { return iconSkipReplay; } }
		override public Subtexture MoveIcon { get { return iconMove; } }
		override public Subtexture JumpIcon { get { return iconJump; } }
		override public Subtexture DodgeIcon { get { return iconDodge; } }
		override public Subtexture ShootIcon { get { return iconShoot; } }
		override public Subtexture SaveReplayIcon { get { return this.Alt2Icon; } }

		/// <summary>
		/// The index into MInput.Joysticks. It is handed to every binding so each one polls the
		/// same device.
		/// </summary>
		public int GamepadID { get; private set; }

		/// <summary>
		/// Shared by all instances and filled by Init. It maps an id string to that config's
		/// gamepad element, and several ids may share one element.
		/// </summary>
		private static Dictionary<string, XmlElement> GamepadMap;

		private string name;
		private string id;
		private BinaryInput[] jump;
		private BinaryInput[] shoot;
		private BinaryInput[] dodge;
		private BinaryInput[] arrows;
		private BinaryInput[] left;
		private BinaryInput[] right;
		private BinaryInput[] up;
		private BinaryInput[] down;
		private AxesInput[] aim;
		private BinaryInput[] start;
		private BinaryInput[] confirm;
		private BinaryInput[] back;
		private BinaryInput[] alt;
		private BinaryInput[] alt2;
		private BinaryInput[] skipReplay;

		private Subtexture icon;
		private Subtexture iconMove;
		private Subtexture iconJump;
		private Subtexture iconShoot;
		private Subtexture iconDodge;
		private Subtexture iconStart;
		private Subtexture iconSkipReplay;
		private Subtexture iconConfirm;
		private Subtexture iconBack;
		private Subtexture iconAlt;
		private Subtexture iconAlt2;
		
		/// <summary>
		/// Builds one binding per child element and skips text and comment nodes. Tags
		/// LoadBinaryInput does not know are dropped, so a typo in the XML leaves that binding out
		/// without an error.
		/// </summary>
		private BinaryInput[] LoadBinaryInputs(XmlElement xml)
		{
			if (xml == null)
				return new BinaryInput[0];
			List<BinaryInput> list = new List<BinaryInput>();
			foreach (object node in xml)
			{
				if (node is XmlElement)
				{
					BinaryInput input = LoadBinaryInput(node as XmlElement);
					if (input != null)
						list.Add(input);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// The child tag name picks the binding kind. Each kind reads its own attributes from the
		/// same element.
		/// </summary>
		private BinaryInput LoadBinaryInput(XmlElement xml)
		{
			switch (xml.Name)
			{
				case "button": return new ButtonBinaryInput(GamepadID, xml);
				case "axis_above": return new AxisAboveBinaryInput(GamepadID, xml);
				case "axis_below": return new AxisBelowBinaryInput(GamepadID, xml);
				case "pov_left": return new POVLeftBinaryInput(GamepadID, xml);
				case "pov_right": return new POVRightBinaryInput(GamepadID, xml);
				case "pov_up": return new POVUpBinaryInput(GamepadID, xml);
				case "pov_down": return new POVDownBinaryInput(GamepadID, xml);
				default: return null;
			}
		}

		/// <summary>
		/// Logical OR over all bindings for an action, so any one held binding makes the action
		/// held. An empty array returns false.
		/// </summary>
		private bool Check(BinaryInput[] inputs)
		{
			for (int i = 0; i < inputs.Length; i ++)
				if (inputs[i].Check)
					return true;
			return false;
		}

		/// <summary>
		/// The same OR over the bindings' Pressed values. The action fires when any one binding
		/// registers a press.
		/// </summary>
		private bool Pressed(BinaryInput[] inputs)
		{
			for (int i = 0; i < inputs.Length; i ++)
				if (inputs[i].Pressed)
					return true;
			return false;
		}

		/// <summary>
		/// Same structure as LoadBinaryInputs, but the tags produce two-axis bindings for aiming.
		/// </summary>
		private AxesInput[] LoadAxesInputs(XmlElement xml)
		{
			if (xml == null)
				return new AxesInput[0];
			List<AxesInput> list = new List<AxesInput>();
			foreach (object node in xml)
			{
				if (node is XmlElement)
				{
					AxesInput input = LoadAxesInput(node as XmlElement);
					if (input != null)
						list.Add(input);
				}
			}
			return list.ToArray();
		}

		private AxesInput LoadAxesInput(XmlElement xml)
		{
			switch (xml.Name)
			{
				case "axes": return new AxesAxesInput(GamepadID, xml);
				case "buttons": return new ButtonsAxesInput(GamepadID, xml);
				case "pov": return new POVAxesInput(GamepadID, xml);
				default: return null;
			}
		}

		/// <summary>
		/// Scans bindings in XML order and returns the first non-zero vector. An earlier binding
		/// that is active hides later ones, and with none active the result is Vector2.Zero.
		/// </summary>
		private Vector2 Check(AxesInput[] inputs)
		{
			Vector2 value;
			for (int i = 0; i < inputs.Length; i ++)
			{
				value = inputs[i].Value;
				if (value != Vector2.Zero)
					return value;
			}
			return Vector2.Zero;
		}

		/// <summary>
		/// One on/off source. GetState uses Check for held states such as JumpCheck and Pressed for
		/// the matching press states such as JumpPressed.
		/// </summary>
		abstract private class BinaryInput
		{
			abstract public bool Check { get; }
			abstract public bool Pressed { get; }
		}

		private class ButtonBinaryInput : BinaryInput
		{
			private int gamepadID;
			private int buttonID;

			public ButtonBinaryInput(int gamepadID, int buttonID)
			{
				this.gamepadID = gamepadID;
				this.buttonID = buttonID;
			}

			/// <summary>
			/// A missing id attribute defaults to button 0.
			/// </summary>
			public ButtonBinaryInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "id", 0))
			{
			}

			public override bool Check
			{
				get { return MInput.Joysticks[gamepadID].Check(buttonID); }
			}

			public override bool Pressed
			{
				get { return MInput.Joysticks[gamepadID].Pressed(buttonID); }
			}
		}

		private class AxisAboveBinaryInput : BinaryInput
		{
			private int gamepadID;
			private int axisID;
			private float threshold;

			public AxisAboveBinaryInput(int gamepadID, int axisID, float threshold)
			{
				this.gamepadID = gamepadID;
				this.axisID = axisID;
				this.threshold = threshold;
			}

			/// <summary>
			/// The threshold defaults to 0.1, so a half-tilt of 0.5 counts as held.
			/// </summary>
			public AxisAboveBinaryInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "id", 0), Calc.AttrFloat(xml, "threshold", 0.1f))
			{
			}

			public override bool Check
			{
				get { return MInput.Joysticks[gamepadID].AxisCheck(axisID) >= threshold; }
			}

			public override bool Pressed
			{
				// True only on the frame the axis crosses upward. For example, with threshold 0.1,
				// previous 0.05 and current 0.3 give true. On the next frame the previous value is
				// 0.3, so it gives false while the axis stays held.
				get { return MInput.Joysticks[gamepadID].AxisCheck(axisID) >= threshold && MInput.Joysticks[gamepadID].AxisPrevCheck(axisID) < threshold; }
			}
		}

		private class AxisBelowBinaryInput : BinaryInput
		{
			private int gamepadID;
			private int axisID;
			private float threshold;

			public AxisBelowBinaryInput(int gamepadID, int axisID, float threshold)
			{
				this.gamepadID = gamepadID;
				this.axisID = axisID;
				this.threshold = threshold;
			}

			/// <summary>
			/// The threshold defaults to -0.1, mirroring AxisAboveBinaryInput for the negative
			/// direction of an axis.
			/// </summary>
			public AxisBelowBinaryInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "id", 0), Calc.AttrFloat(xml, "threshold", -0.1f))
			{
			}

			public override bool Check
			{
				get { return MInput.Joysticks[gamepadID].AxisCheck(axisID) <= threshold; }
			}

			public override bool Pressed
			{
				// Mirrors the upward crossing: the current value is at or below the threshold and
				// the previous value was above it. For example, with threshold -0.1, previous 0
				// and current -0.4 give true.
				get { return MInput.Joysticks[gamepadID].AxisCheck(axisID) <= threshold && MInput.Joysticks[gamepadID].AxisPrevCheck(axisID) > threshold; }
			}
		}

		/// <summary>
		/// POV bindings pass both Check and Pressed straight to the joystick's POV queries for one
		/// direction, taken from the id attribute (default 0).
		/// </summary>
		private class POVLeftBinaryInput : BinaryInput
		{
			private int gamepadID;
			private int povID;

			public POVLeftBinaryInput(int gamepadID, int povID)
			{
				this.gamepadID = gamepadID;
				this.povID = povID;
			}

			public POVLeftBinaryInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "id", 0))
			{
			}

			public override bool Check
			{
				get { return MInput.Joysticks[gamepadID].POVLeftCheck(povID); }
			}

			public override bool Pressed
			{
				get { return MInput.Joysticks[gamepadID].POVLeftPressed(povID); }
			}
		}

		private class POVRightBinaryInput : BinaryInput
		{
			private int gamepadID;
			private int povID;

			public POVRightBinaryInput(int gamepadID, int povID)
			{
				this.gamepadID = gamepadID;
				this.povID = povID;
			}

			public POVRightBinaryInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "id", 0))
			{
			}

			public override bool Check
			{
				get { return MInput.Joysticks[gamepadID].POVRightCheck(povID); }
			}

			public override bool Pressed
			{
				get { return MInput.Joysticks[gamepadID].POVRightPressed(povID); }
			}
		}

		private class POVUpBinaryInput : BinaryInput
		{
			private int gamepadID;
			private int povID;

			public POVUpBinaryInput(int gamepadID, int povID)
			{
				this.gamepadID = gamepadID;
				this.povID = povID;
			}

			public POVUpBinaryInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "id", 0))
			{
			}

			public override bool Check
			{
				get { return MInput.Joysticks[gamepadID].POVUpCheck(povID); }
			}

			public override bool Pressed
			{
				get { return MInput.Joysticks[gamepadID].POVUpPressed(povID); }
			}
		}

		private class POVDownBinaryInput : BinaryInput
		{
			private int gamepadID;
			private int povID;

			public POVDownBinaryInput(int gamepadID, int povID)
			{
				this.gamepadID = gamepadID;
				this.povID = povID;
			}

			public POVDownBinaryInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "id", 0))
			{
			}

			public override bool Check
			{
				get { return MInput.Joysticks[gamepadID].POVDownCheck(povID); }
			}

			public override bool Pressed
			{
				get { return MInput.Joysticks[gamepadID].POVDownPressed(povID); }
			}
		}

		/// <summary>
		/// A two-dimensional source for aiming. A zero vector means no input, which is how
		/// Check(AxesInput[]) moves on to the next binding.
		/// </summary>
		abstract private class AxesInput
		{
			abstract public Vector2 Value { get; }
		}

		private class AxesAxesInput : AxesInput
		{
			private int gamepadID;
			private int xID;
			private int yID;
			private float threshold;

			public AxesAxesInput(int gamepadID, int xID, int yID, float threshold)
			{
				this.gamepadID = gamepadID;
				this.xID = xID;
				this.yID = yID;
				this.threshold = threshold;
			}

			/// <summary>
			/// The x and y axes default to 0 and 1. The threshold comes from the threshold
			/// attribute and is passed to AxesCheck.
			/// </summary>
			public AxesAxesInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "x", 0), Calc.AttrInt(xml, "y", 1), Calc.AttrFloat(xml, "threshold"))
			{
			}

			public override Vector2 Value
			{
				get { return MInput.Joysticks[gamepadID].AxesCheck(xID, yID, threshold); }
			}
		}

		private class ButtonsAxesInput : AxesInput
		{
			private int gamepadID;
			private int leftButton;
			private int rightButton;
			private int upButton;
			private int downButton;

			public ButtonsAxesInput(int gamepadID, int leftButton, int rightButton, int upButton, int downButton)
			{
				this.gamepadID = gamepadID;
				this.leftButton = leftButton;
				this.rightButton = rightButton;
				this.upButton = upButton;
				this.downButton = downButton;
			}

			/// <summary>
			/// The button indices default to left 0, right 1, up 2 and down 3 when the attributes
			/// are absent.
			/// </summary>
			public ButtonsAxesInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "left", 0), Calc.AttrInt(xml, "right", 1), Calc.AttrInt(xml, "up", 2), Calc.AttrInt(xml, "down", 3))
			{
			}

			public override Vector2 Value
			{
				get
				{
					// Each component goes through BoolToAxis. So left wins over right, up wins
					// over down, and up gives y = -1. Holding right and down gives (1, 1).
					return new Vector2(
						BoolToAxis(MInput.Joysticks[gamepadID].Check(leftButton), MInput.Joysticks[gamepadID].Check(rightButton)),
						BoolToAxis(MInput.Joysticks[gamepadID].Check(upButton), MInput.Joysticks[gamepadID].Check(downButton))
					);
				}
			}
		}

		private class POVAxesInput : AxesInput
		{
			private int gamepadID;
			private int povID;

			public POVAxesInput(int gamepadID, int povID)
			{
				this.gamepadID = gamepadID;
				this.povID = povID;
			}

			public POVAxesInput(int gamepadID, XmlElement xml)
				: this(gamepadID, Calc.AttrInt(xml, "id", 0))
			{
			}

			public override Vector2 Value
			{
				// The hat's direction vector comes straight from the joystick for the POV given by
				// id.
				get { return MInput.Joysticks[gamepadID].POVCheck(povID); }
			}
		}
	}
}
