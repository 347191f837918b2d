/*
 * Maps a fixed keyboard layout onto the PlayerInput contract, reading key state through
 * MInput.Keyboard on every call and keeping no fields. GetState packs the arrow, jump, shoot,
 * dodge and Tab keys into one InputState, and MoveAxis turns each arrow pair into -1, 0 or 1. The
 * menu properties reuse the gameplay keys, so jump doubles as confirm, shoot as back, dodge as alt
 * and Tab as alt2. The icon properties pick atlas images that follow those same pairings.
 */
using SharpDX.DirectInput;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class KeyboardInput : PlayerInput
    {
        public override InputState GetState()
        {
            // MoveX/MoveY and AimAxis come from the same arrow keys, so aim always matches the
            // move direction. AimAxis is not normalized: holding Right and Down gives (1, 1), not
            // a unit vector.
            return new InputState()
            {
                MoveX = MoveAxis(Key.Right, Key.Left),
                MoveY = MoveAxis(Key.Down, Key.Up),
                AimAxis = new Vector2(MoveAxis(Key.Right, Key.Left), MoveAxis(Key.Down, Key.Up)),
                JumpCheck = MInput.Keyboard.Check(Key.D, Key.C, Key.Space),
                JumpPressed = MInput.Keyboard.Pressed(Key.D, Key.C, Key.Space),
                ShootCheck = MInput.Keyboard.Check(Key.S, Key.X),
                ShootPressed = MInput.Keyboard.Pressed(Key.S, Key.X),
                DodgeCheck = MInput.Keyboard.Check(Key.LeftShift, Key.RightShift),
                DodgePressed = MInput.Keyboard.Pressed(Key.LeftShift, Key.RightShift),
                ArrowsPressed = MInput.Keyboard.Pressed(Key.Tab),
            };
        }

        /// <summary>
        /// Returns 1 when the positive key is held, -1 for the negative key and 0 for neither. The
        /// positive key is tested first, so holding Right and Left together yields 1 instead of
        /// cancelling to 0.
        /// </summary>
        private int MoveAxis(Key positive, Key negative)
        {
            if (MInput.Keyboard.Check(positive))
                return 1;
            if (MInput.Keyboard.Check(negative))
                return -1;
            return 0;
        }

        #region Interface

        /// <summary>
        /// The keyboard always reports itself as attached.
        /// </summary>
        public override bool Attached
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "KEYBOARD"; }
        }

        /// <summary>
        /// Name and ID return the same fixed string, so any two KeyboardInput instances share one
        /// ID.
        /// </summary>
        public override string ID
        {
            get { return "KEYBOARD"; }
        }

        /// <summary>
        /// Uses the jump keys D, C and Space; MenuConfirmCheck tests the same keys with Check
        /// instead of Pressed.
        /// </summary>
        public override bool MenuConfirm
        {
            get { return MInput.Keyboard.Pressed(Key.D) || MInput.Keyboard.Pressed(Key.C) || MInput.Keyboard.Pressed(Key.Space); }
        }

        public override bool MenuConfirmCheck
        {
            get { return MInput.Keyboard.Check(Key.D) || MInput.Keyboard.Check(Key.C) || MInput.Keyboard.Check(Key.Space); }
        }

        /// <summary>
        /// Back adds Escape to the shoot keys S and X, so Escape leaves menus without being a fire
        /// key in play.
        /// </summary>
        public override bool MenuBack
        {
            get { return MInput.Keyboard.Pressed(Key.S) || MInput.Keyboard.Pressed(Key.X) || MInput.Keyboard.Pressed(Key.Escape); }
        }

        public override bool MenuBackCheck
        {
            get { return MInput.Keyboard.Check(Key.S) || MInput.Keyboard.Check(Key.X) || MInput.Keyboard.Check(Key.Escape); }
        }

        public override bool MenuStart
        {
            get { return MInput.Keyboard.Pressed(Key.Return); }
        }

        /// <summary>
        /// Skipping a replay and starting both read Return, so a single press satisfies both.
        /// </summary>
        public override bool MenuSkipReplay
        {
            get { return MInput.Keyboard.Pressed(Key.Return); }
        }

        public override bool MenuStartCheck
        {
            get { return MInput.Keyboard.Check(Key.Return); }
        }

        public override bool MenuAlt
        {
            get { return MInput.Keyboard.Pressed(Key.LeftShift, Key.RightShift); }
        }

        public override bool MenuAlt2
        {
            get { return MInput.Keyboard.Pressed(Key.Tab); }
        }

        public override bool MenuDown
        {
            get { return MInput.Keyboard.Pressed(Key.Down); }
        }

        public override bool MenuUp
        {
            get { return MInput.Keyboard.Pressed(Key.Up); }
        }

        public override bool MenuRight
        {
            get { return MInput.Keyboard.Pressed(Key.Right); }
        }

        public override bool MenuLeft
        {
            get { return MInput.Keyboard.Pressed(Key.Left); }
        }

        public override bool MenuUpCheck
        {
            get { return MInput.Keyboard.Check(Key.Up); }
        }

        public override bool MenuDownCheck
        {
            get { return MInput.Keyboard.Check(Key.Down); }
        }

        public override bool MenuLeftCheck
        {
            get { return MInput.Keyboard.Check(Key.Left); }
        }

        public override bool MenuRightCheck
        {
            get { return MInput.Keyboard.Check(Key.Right); }
        }

        public override bool MenuAltCheck
        {
            get { return MInput.Keyboard.Check(Key.LeftShift, Key.RightShift); }
        }

        public override bool MenuAlt2Check
        {
            get { return MInput.Keyboard.Check(Key.Tab); }
        }

        /// <summary>
        /// Saving a replay follows MenuAlt2 and therefore the Tab key; SaveReplayIcon mirrors this
        /// by returning Alt2Icon.
        /// </summary>
        public override bool MenuSaveReplay
        {
            get { return MenuAlt2; }
        }

        #endregion

        #region Iconography

        public override Subtexture Icon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/icon"]; }
        }

        public override Subtexture ConfirmIcon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/confirm"]; }
        }

        public override Subtexture BackIcon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/back"]; }
        }

        public override Subtexture AltIcon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/alt"]; }
        }

        public override Subtexture Alt2Icon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/alt2"]; }
        }

        public override Subtexture StartIcon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/start"]; }
        }

        /// <summary>
        /// Reuses the start image because MenuSkipReplay reads the same Return key as MenuStart.
        /// </summary>
        public override Subtexture SkipReplayIcon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/start"]; }
        }

        public override Subtexture MoveIcon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/move"]; }
        }

        /// <summary>
        /// The jump, shoot and dodge icons reuse the confirm, back and alt images because each
        /// action shares its keys with that menu action.
        /// </summary>
        public override Subtexture JumpIcon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/confirm"]; }
        }

        public override Subtexture ShootIcon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/back"]; }
        }

        public override Subtexture DodgeIcon
        {
            get { return TFGame.MenuAtlas["controls/keyboard/alt"]; }
        }

        public override Subtexture SaveReplayIcon
        {
            get { return Alt2Icon; }
        }

        #endregion
    }
}
