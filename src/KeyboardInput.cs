/*
 * Maps keyboard bindings onto the game's player input. GetState polls the bound keys on each call
 * to build movement, aim and button states, while the menu properties read single actions as held
 * or newly pressed. Each binding is an array of keys, and any key in it counts. Button icons are
 * looked up once in the constructors from the first key of each binding, and the icon properties
 * return them.
 */
using Monocle;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class KeyboardInput : PlayerInput
	{
		public KeyboardConfig Config;
		
		private int id;
		private Subtexture iconStart;
		private Subtexture iconJump;
		private Subtexture iconShoot;
		private Subtexture iconAltShoot;
		private Subtexture iconDodge;
		private Subtexture iconMenuAlt;
		private Subtexture iconLeft;
		private Subtexture iconRight;
		private Subtexture iconUp;
		private Subtexture iconDown;
		
		public KeyboardInput()
		{
			Config = new KeyboardConfig();
			InitIcons();
			// An id of -1 marks the single unnumbered keyboard; see Name.
			id = -1;
		}
		
		public KeyboardInput(KeyboardConfig config, int id)
		{
			Config = config;
			InitIcons();
			this.id = id;
		}
		
		public override InputState GetState()
		{
			// Movement is digital, so MoveX and MoveY are always -1, 0 or 1, and the AimAxis built
			// from them points in only eight directions, with unnormalized diagonals such as (1,
			// 1).
			var moveX = MoveAxis(Config.Right, Config.Left);
			var moveY = MoveAxis(Config.Down, Config.Up);
			
			// Gameplay dodge reacts to either the Dodge or the MenuAlt keys, while the menu
			// actions below keep those two bindings apart.
			return new InputState
			{
				MoveX = moveX,
				MoveY = moveY,
				AimAxis = new Vector2((float)moveX, (float)moveY),
				JumpCheck = MInput.Keyboard.Check(Config.Jump),
				JumpPressed = MInput.Keyboard.Pressed(Config.Jump),
				ShootCheck = MInput.Keyboard.Check(Config.Shoot),
				ShootPressed = MInput.Keyboard.Pressed(Config.Shoot),
				AltShootCheck = MInput.Keyboard.Check(Config.AltShoot),
				AltShootPressed = MInput.Keyboard.Pressed(Config.AltShoot),
				DodgeCheck = MInput.Keyboard.Check(Config.Dodge, Config.MenuAlt),
				DodgePressed = MInput.Keyboard.Pressed(Config.Dodge, Config.MenuAlt),
				ArrowsPressed = MInput.Keyboard.Pressed(Config.Arrows)
			};
		}
		
		private int MoveAxis(Keys[] positive, Keys[] negative)
		{
			// Positive wins when keys for both directions are held, so holding Right and Left
			// gives 1, not 0.
			if (MInput.Keyboard.Check(positive)) return 1;
			else if (MInput.Keyboard.Check(negative)) return -1;
			else return 0;
		}
		
		public override bool Attached { get { return true; } }
		/// <summary>
		/// For example, id 0 gives "KEYBOARD 1" and the default constructor's -1 gives plain
		/// "KEYBOARD"; ID reuses this text.
		/// </summary>
		public override string Name { get { return id < 0 ? "KEYBOARD" : "KEYBOARD " + (id + 1).ToString(); } }
		public override string ID { get { return Name; } }
		/// <summary>
		/// Jump confirms and Shoot goes back in menus, so the confirm and back icons below are the
		/// jump and shoot key icons.
		/// </summary>
		public override bool MenuConfirm { get { return MInput.Keyboard.Pressed(Config.Jump); } }
		public override bool MenuConfirmCheck { get { return MInput.Keyboard.Check(Config.Jump); } }
		public override bool MenuBack { get { return MInput.Keyboard.Pressed(Config.Shoot); } }
		public override bool MenuBackCheck { get { return MInput.Keyboard.Check(Config.Shoot); } }
		public override bool MenuStart { get { return MInput.Keyboard.Pressed(Config.Start); } }
		/// <summary>
		/// Skipping a replay shares the Start key with MenuStart.
		/// </summary>
		public override bool MenuSkipReplay { get { return MInput.Keyboard.Pressed(Config.Start); } }
		public override bool MenuStartCheck { get { return MInput.Keyboard.Check(Config.Start); } }
		public override bool MenuAlt { get { return MInput.Keyboard.Pressed(Config.Dodge); } }
		public override bool MenuAlt2 { get { return MInput.Keyboard.Pressed(Config.MenuAlt); } }
		public override bool MenuDown { get { return MInput.Keyboard.Pressed(Config.Down); } }
		public override bool MenuUp { get { return MInput.Keyboard.Pressed(Config.Up); } }
		public override bool MenuRight { get { return MInput.Keyboard.Pressed(Config.Right); } }
		public override bool MenuLeft { get { return MInput.Keyboard.Pressed(Config.Left); } }
		public override bool MenuUpCheck { get { return MInput.Keyboard.Check(Config.Up); } }
		public override bool MenuDownCheck { get { return MInput.Keyboard.Check(Config.Down); } }
		public override bool MenuLeftCheck { get { return MInput.Keyboard.Check(Config.Left); } }
		public override bool MenuRightCheck { get { return MInput.Keyboard.Check(Config.Right); } }
		public override bool MenuAltCheck { get { return MInput.Keyboard.Check(Config.Dodge); } }
		public override bool MenuAlt2Check { get { return MInput.Keyboard.Check(Config.MenuAlt); } }
		/// <summary>
		/// Saving a replay uses the MenuAlt binding, read through MenuAlt2.
		/// </summary>
		public override bool MenuSaveReplay { get { return MenuAlt2; } }
		public override bool MenuSaveReplayCheck { get { return MenuAlt2Check; } }
		
		/// <summary>
		/// Icons are captured once from whatever Config holds at construction, because only the
		/// constructors call this, so rebinding keys later does not refresh them.
		/// </summary>
		private void InitIcons()
		{
			iconStart = GetIcon(Config.Start);
			iconJump = GetIcon(Config.Jump);
			iconShoot = GetIcon(Config.Shoot);
			iconAltShoot = GetIcon(Config.AltShoot);
			iconDodge = GetIcon(Config.Dodge);
			iconMenuAlt = GetIcon(Config.MenuAlt);
			iconLeft = GetIcon(Config.Left);
			iconRight = GetIcon(Config.Right);
			iconUp = GetIcon(Config.Up);
			iconDown = GetIcon(Config.Down);
		}
		
		private Subtexture GetIcon(Keys[] keys)
		{
			// An empty binding shows the undefined icon; otherwise only the first key in the array
			// is pictured.
			if (keys.Length == 0)
				return TFGame.MenuAtlas["controls/keyboard/undefined"];
			return KeyboardConfig.GetIcon(keys[0]);
		}
		
		public override Subtexture Icon { get { return TFGame.MenuAtlas["controls/keyboard/icon"]; } }
		public override Subtexture ConfirmIcon { get { return iconJump; } }
		public override Subtexture BackIcon { get { return iconShoot; } }
		public override Subtexture AltIcon { get { return iconDodge; } }
		public override Subtexture Alt2Icon { get { return iconMenuAlt; } }
		public override Subtexture StartIcon { get { return iconStart; } }
		public override Subtexture SkipReplayIcon { get { return StartIcon; } }
		/// <summary>
		/// There is no single movement icon; the four direction icons cover movement.
		/// </summary>
		public override Subtexture MoveIcon { get { return null; } }
		public override Subtexture LeftIcon { get { return iconLeft; } }
		public override Subtexture RightIcon { get { return iconRight; } }
		public override Subtexture UpIcon { get { return iconUp; } }
		public override Subtexture DownIcon { get { return iconDown; } }
		public override Subtexture JumpIcon { get { return iconJump; } }
		public override Subtexture ShootIcon { get { return iconShoot; } }
		public override Subtexture AltShootIcon { get { return iconAltShoot; } }
		public override Subtexture DodgeIcon { get { return iconDodge; } }
		public override Subtexture SaveReplayIcon { get { return Alt2Icon; } }
	}
}
