/*
 * Runs a three-step keyboard binding screen inside the main menu. Update polls MenuInput each
 * frame to pick one of four keyboard player slots, then to choose between configuring and clearing
 * that slot, then to capture eleven keys in a fixed order. The step, chosen action, slot index and
 * the config being built are shared fields that Render reads to draw titles, prompts and the
 * current bindings around a gamepad picture. A finished or cleared config is written into
 * SaveData.Instance.Keyboard and PlayerInput.AssignInputs is called right away. Leaving a step
 * raises setBack so the menu's back target is restored on the next Update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace TowerFall
{
    public class KeyboardConfigMenu : MenuItem
    {
        /// <summary>
        /// Choices offered in the Action step; Clear resets slot 0 to KeyboardConfig.GetDefault()
        /// and sets any other slot to null.
        /// </summary>
        private enum Actions
        {
            Configure,
            Clear
        }

        /// <summary>
        /// Order matters: Render compares steps with &gt;= and &lt;=, which relies on Player &lt;
        /// Action &lt; Config.
        /// </summary>
        private enum Steps
        {
            Player,
            Action,
            Config
        }

        /// <summary>
        /// Gamepad picture centred on Position; DrawKey places its lines and key icons as offsets
        /// from the same Position.
        /// </summary>
        private Image image;
        private float ease;
        private static readonly Color FlashA = Color.Yellow;
        private static readonly Color FlashB = Color.Orange;
        /// <summary>
        /// Flipped every 4 frames in Update so highlighted text alternates between FlashA and
        /// FlashB.
        /// </summary>
        private bool flash;

        /// <summary>
        /// Restarted on every accepted input; its value feeds the Wiggle factor used by the
        /// highlighted text.
        /// </summary>
        private Wiggler wiggler;
        /// <summary>
        /// Raised when a step returns to Player; consumed on the next Update, which points
        /// MainMenu.BackState back to ControlOptions.
        /// </summary>
        private bool setBack;

        private Actions action;
        private Steps step;

        /// <summary>
        /// Index into SaveData.Instance.Keyboard, kept within 0..3 by the Left/Right checks in
        /// Update.
        /// </summary>
        private int playerID;
        /// <summary>
        /// Either the saved config of the selected slot, which may be null, or a fresh one being
        /// filled during the Config step; Render draws its keys only when it is non-null.
        /// </summary>
        private KeyboardConfig config;
        /// <summary>
        /// Which of the eleven bindings is being captured, 0 to 10; Update and Render use the same
        /// numbering, from 0 for Jump to 10 for Arrows.
        /// </summary>
        private int configAt;

        public KeyboardConfigMenu()
            : base(new Vector2(480f, 120f))
        {
            this.image = new Image(TFGame.MenuAtlas["controls/gamepad"]);
            this.image.CenterOrigin();
            base.Add(this.image);

            this.wiggler = Wiggler.Create(20, 4f);
            base.Add(this.wiggler);

            // Shows slot 0's saved keys before any other slot is chosen.
            this.config = SaveData.Instance.Keyboard[0];
        }

        /// <summary>
        /// A non-null saved slot counts as clearable; an empty slot has nothing to clear, so
        /// Confirm skips the Action step for it.
        /// </summary>
        private bool CanClear()
        {
            return SaveData.Instance.Keyboard[playerID] != null;
        }

        public override void Update()
        {
            base.Update();

            if (base.Scene.OnInterval(4))
                this.flash = !this.flash;

            // The back target changes one frame after the step does: the flag is raised in the
            // Update that leaves a step and is handled at the start of the following one.
            if (this.setBack)
            {
                this.setBack = false;
                this.MainMenu.BackState = MainMenu.MenuState.ControlOptions;
            }

            switch (this.step)
            {
            case Steps.Player:
                if (MenuInput.Confirm)
                {
                    // Configure is preselected each time the Action step opens.
                    this.action = Actions.Configure;

                    // An empty slot goes straight to key capture with a blank config.
                    if (!CanClear())
                    {
                        this.step = Steps.Config;
                        this.config = new KeyboardConfig
                        {
                            //Empty to start with
                        };

                        this.configAt = 0;
                    }
                    else
                        this.step = Steps.Action;

                    // The menu's back target points at this screen while a slot is being edited;
                    // setBack later puts it back to ControlOptions.
                    this.MainMenu.BackState = MainMenu.MenuState.KeyboardConfig;
                    Sounds.ui_click.Play(160f);
                    this.wiggler.Start();
                }
                else if (MenuInput.Left && this.playerID > 0)
                {
                    this.playerID--;
                    // The slot may be null, in which case Render draws no bindings.
                    this.config = SaveData.Instance.Keyboard[this.playerID];
                    Sounds.ui_move1.Play(160f);
                    this.wiggler.Start();
                }
                else if (MenuInput.Right && this.playerID < 3)
                {
                    this.playerID++;
                    this.config = SaveData.Instance.Keyboard[this.playerID];
                    Sounds.ui_move1.Play(160f);
                    this.wiggler.Start();
                }
                break;
            case Steps.Action:
                if (MenuInput.Confirm)
                {
                    if (this.action == Actions.Configure)
                    {
                        this.step = Steps.Config;
                        this.config = new KeyboardConfig
                        {
                            //Empty to start with
                        };
                        this.configAt = 0;
                    }
                    else
                    {
                        // Clear path: returns to slot selection and raises setBack so the back
                        // target is reset.
                        this.setBack = true;
                        this.step = Steps.Player;

                        // Slot 0 is never left empty; it falls back to the default bindings, while
                        // any other slot is emptied.
                        if (this.playerID == 0)
                            SaveData.Instance.Keyboard[0] = KeyboardConfig.GetDefault();
                        else
                            SaveData.Instance.Keyboard[this.playerID] = null;

                        // PlayerInput.AssignInputs runs right after the save data changes, and
                        // config is reloaded so Render shows the new state, which is nothing for a
                        // cleared slot.
                        PlayerInput.AssignInputs();
                        this.config = SaveData.Instance.Keyboard[this.playerID];
                    }
                    Sounds.ui_click.Play(160f);
                    this.wiggler.Start();
                }
                else if (MenuInput.Back)
                {
                    // Back here returns to slot selection without changing anything. The Config
                    // step has no Back handling, so once capture starts it runs to the last
                    // binding.
                    this.setBack = true;
                    this.step = Steps.Player;
                    Sounds.ui_clickBack.Play(160f);
                    this.wiggler.Start();
                }
                else if (MenuInput.Right && this.action == Actions.Configure)
                {
                    this.action = Actions.Clear;
                    Sounds.ui_move1.Play(160f);
                    this.wiggler.Start();
                }
                else if (MenuInput.Left && this.action == Actions.Clear)
                {
                    this.action = Actions.Configure;
                    Sounds.ui_move1.Play(160f);
                    this.wiggler.Start();
                }
                break;
            case Steps.Config:
                Keys key;
                // Reads the first key pressed; on frames with no new press nothing happens.
                if (MInput.Keyboard.GetFirstPressed(out key))
                {
                    // Keys rejected by IsValidKey are ignored without any sound, and configAt
                    // stays where it is.
                    if (KeyboardConfig.IsValidKey(key))
                    {
                        // Cleared when IsKeyEssential rejects the key, which keeps configAt
                        // unchanged so the same binding is asked for again.
                        var set = true;

                        switch (this.configAt)
                        {
                        case 0:
                            // Bindings 0 to 8 ask IsKeyEssential of the partly filled config;
                            // AltShoot and Arrows at 9 and 10 skip this check.
                            if (this.config.IsKeyEssential(key))
                                set = false;
                            else
                                this.config.Jump = new Keys[] { key };
                            break;
                        case 1:
                            if (this.config.IsKeyEssential(key))
                                set = false;
                            else
                                this.config.Shoot = new Keys[] { key };
                            break;
                        case 2:
                            if (this.config.IsKeyEssential(key))
                                set = false;
                            else
                                this.config.Dodge = new Keys[] { key };
                            break;
                        case 3:
                            if (this.config.IsKeyEssential(key))
                                set = false;
                            else
                                this.config.Left = new Keys[] { key };
                            break;
                        case 4:
                            if (this.config.IsKeyEssential(key))
                                set = false;
                            else
                                this.config.Right = new Keys[] { key };
                            break;
                        case 5:
                            if (this.config.IsKeyEssential(key))
                                set = false;
                            else
                                this.config.Up = new Keys[] { key };
                            break;
                        case 6:
                            if (this.config.IsKeyEssential(key))
                                set = false;
                            else
                                this.config.Down = new Keys[] { key };
                            break;
                        case 7:
                            if (this.config.IsKeyEssential(key))
                                set = false;
                            else
                                this.config.Start = new Keys[] { key };
                            break;
                        case 8:
                            if (this.config.IsKeyEssential(key))
                                set = false;
                            else
                                this.config.MenuAlt = new Keys[] { key };
                            break;
                        case 9:
                            this.config.AltShoot = new Keys[] { key };
                            break;
                        case 10:
                            this.config.Arrows = new Keys[] { key };
                            break;
                        }

                        // Only an IsKeyEssential rejection plays the invalid sound.
                        if (set)
                        {
                            Sounds.ui_click.Play(160f);

                            // After the eleventh key (index 10) the config replaces the saved slot
                            // and inputs are reassigned; before that configAt advances by one. For
                            // example, accepting a key at 3 (Left) moves on to 4 (Right).
                            if (this.configAt >= 10)
                            {
                                this.step = Steps.Player;
                                this.setBack = true;
                                SaveData.Instance.Keyboard[this.playerID] = this.config;
                                PlayerInput.AssignInputs();
                            }
                            else
                                this.configAt++;
                        }
                        else
                            Sounds.ui_invalid.Play(160f);
                    }
                }
                break;
            }
        }

        public override void Render()
        {
            base.Render();

            // Text rows stacked 10 units apart above Position.
            var l1 = this.Position + new Vector2(0f, -100f);
            var l2 = this.Position + new Vector2(0f, -90f);
            var l3 = this.Position + new Vector2(0f, -80f);

            string str;

            // Once past slot selection the chosen slot appears as a static white title on the top
            // row; during the Player step that row holds the flashing selector instead.
            if (this.step >= Steps.Action)
            {
                switch (this.playerID)
                {
                default:
                case 0:
                    str = "KEYBOARD PLAYER 1";
                    break;
                case 1:
                    str = "KEYBOARD PLAYER 2";
                    break;
                case 2:
                    str = "KEYBOARD PLAYER 3";
                    break;
                case 3:
                    str = "KEYBOARD PLAYER 4";
                    break;
                }

                Draw.OutlineTextCentered(TFGame.Font, str, l1, Color.White, Color.Black);
            }

            if (this.step == Steps.Config)
                Draw.OutlineTextCentered(TFGame.Font, "CONFIGURE", l2, Color.White, Color.Black);

            switch (this.step)
            {
            case Steps.Player:
                {
                    // Arrows appear only on the sides the slot can move to: slot 0 has no left
                    // arrow and slot 3 no right arrow, matching the 0..3 bounds in Update.
                    switch (this.playerID)
                    {
                    default:
                    case 0:
                        str = "KEYBOARD PLAYER 1 >";
                        break;
                    case 1:
                        str = "< KEYBOARD PLAYER 2 >";
                        break;
                    case 2:
                        str = "< KEYBOARD PLAYER 3 >";
                        break;
                    case 3:
                        str = "< KEYBOARD PLAYER 4";
                        break;
                    }

                    // Passes the Wiggle value where other calls pass an outline colour, tying this
                    // text to the wiggler that restarts on each input.
                    Draw.OutlineTextCentered(TFGame.Font, str, l1, this.flash ? FlashA : FlashB, this.Wiggle);
                }
                break;
            case Steps.Action:
                {
                    switch (this.action)
                    {
                    default:
                    case Actions.Configure:
                        str = "CONFIGURE >";
                        break;
                    case Actions.Clear:
                        // Slot 0 can't be emptied, so its label reads as a reset instead.
                        if (this.playerID == 0)
                            str = "< RESET TO DEFAULT";
                        else
                            str = "< CLEAR";
                        break;
                    }

                    Draw.OutlineTextCentered(TFGame.Font, str, l2, this.flash ? FlashA : FlashB, this.Wiggle);
                }
                break;
            case Steps.Config:
                {
                    // Prompt rows below the picture: l4 sits 70 below Position and l5 a further 12
                    // below.
                    var l4 = this.Position + new Vector2(0f, 70f);
                    var l5 = l4 + new Vector2(0f, 12f);

                    Subtexture icon;

                    // Labels and icons follow the same 0..10 order as the capture switch in
                    // Update; the default branch shows Jump's prompt.
                    switch (this.configAt)
                    {
                    default:
                    case 0:
                        icon = TFGame.MenuAtlas["controls/xb360/a"];
                        str = "JUMP + MENU CONFIRM";
                        break;
                    case 1:
                        icon = TFGame.MenuAtlas["controls/xb360/x"];
                        str = "SHOOT + MENU CANCEL";
                        break;
                    case 2:
                        icon = TFGame.MenuAtlas["controls/xb360/rt"];
                        str = "DODGE";
                        break;
                    case 3:
                        icon = TFGame.MenuAtlas["controls/keyboard/Left"];
                        str = "LEFT";
                        break;
                    case 4:
                        icon = TFGame.MenuAtlas["controls/keyboard/Right"];
                        str = "RIGHT";
                        break;
                    case 5:
                        icon = TFGame.MenuAtlas["controls/keyboard/Up"];
                        str = "UP";
                        break;
                    case 6:
                        icon = TFGame.MenuAtlas["controls/keyboard/Down"];
                        str = "DOWN";
                        break;
                    case 7:
                        icon = TFGame.MenuAtlas["controls/xb360/start"];
                        str = "START";
                        break;
                    case 8:
                        icon = TFGame.MenuAtlas["controls/xb360/lt"];
                        str = "DODGE + MENU ALT FUNCTIONS";
                        break;
                    case 9:
                        icon = TFGame.MenuAtlas["controls/xb360/b"];
                        str = "ALT SHOOT";
                        break;
                    case 10:
                        icon = TFGame.MenuAtlas["controls/xb360/y"];
                        str = "ARROW TOGGLE";
                        break;
                    }

                    Draw.OutlineTextCentered(TFGame.Font, "PRESS KEY FOR:", l4, this.flash ? FlashA : FlashB, Color.Black);

                    // Centres the icon and label as one group with a 6-unit gap. For example, icon
                    // width 10 and text width 40 give a group of 56. The text centre then sits at
                    // +8 (spanning -12 to 28) and the icon centre at -23 (spanning -28 to -18),
                    // leaving the 6-unit gap.
                    var textWidth = TFGame.Font.MeasureString(str).X;
                    var iconWidth = icon.Width + 6f + textWidth;

                    Draw.OutlineTextCentered(TFGame.Font, str, l5 + Vector2.UnitX * ((iconWidth / 2f) - (textWidth / 2f)), Color.White, Color.Black);
                    Draw.TextureCentered(icon, l5 + Vector2.UnitX * (-iconWidth / 2f + icon.Width / 2), Color.White);
                }
                break;
            }

            // Bindings are drawn for whichever config is current, including the one being
            // captured; DrawKey skips any binding that is null or empty.
            if (this.config != null)
            {
                this.DrawKey(this.config.Jump, new Vector2(172f, 74f), new Vector2(210f, 78f), new Vector2(0f, 0.5f));
                this.DrawKey(this.config.Shoot, new Vector2(148f, 62f), new Vector2(138f, 72f), new Vector2(1f, 0f));
                this.DrawKey(this.config.AltShoot, new Vector2(190f, 58f), new Vector2(210f, 58f), new Vector2(0f, 0.5f));
                this.DrawKey(this.config.Arrows, new Vector2(172f, 44f), new Vector2(210f, 40f), new Vector2(0f, 0.5f));
                this.DrawKey(this.config.Left, new Vector2(20f, 66f), new Vector2(5f, 66f), new Vector2(1f, 0.5f));
                this.DrawKey(this.config.Right, new Vector2(40f, 66f), new Vector2(55f, 66f), new Vector2(0f, 0.5f));
                this.DrawKey(this.config.Up, new Vector2(30f, 56f), new Vector2(30f, 41f), new Vector2(0.5f, 1f));
                this.DrawKey(this.config.Down, new Vector2(30f, 76f), new Vector2(30f, 91f), new Vector2(0.5f, 0f));
                this.DrawKey(this.config.Dodge, new Vector2(154f, 8f), new Vector2(169f, 0f), new Vector2(0f, 1f));
                this.DrawKey(this.config.MenuAlt, new Vector2(42f, 8f), new Vector2(27f, 0f), new Vector2(1f, 1f));
                this.DrawKey(this.config.Start, new Vector2(118f, 58f), new Vector2(98f, 48f), new Vector2(1f, 1f));
            }

            // The warning shows while picking a slot or action for playerID 1 to 3, never for slot
            // 0 and never during capture.
            if (this.step <= Steps.Action && this.playerID > 0)
            {
                Draw.OutlineTextCentered(TFGame.Font, "WARNING!", new Vector2(160f, 190f), this.flash ? FlashA : FlashB, Color.Black);
                Draw.OutlineTextCentered(TFGame.Font, "MOST KEYBOARDS WILL NOT WORK CORRECTLY", new Vector2(160f, 200f), Color.White, Color.Black);
                Draw.OutlineTextCentered(TFGame.Font, "WITH MORE THAN ONE PLAYER!", new Vector2(160f, 208f), Color.White, Color.Black);
            }
        }

        /// <summary>
        /// Draws a leader line from a point on the gamepad picture to a label position, then the
        /// icon of the binding's first key at the line's end, with justify choosing which point of
        /// the icon sits there. Coordinates are in picture space, where (99, 64) maps to Position.
        /// Keys after the first are not drawn, and a null or empty binding draws nothing.
        /// </summary>
        private void DrawKey(Keys[] keys, Vector2 from, Vector2 to, Vector2 justify)
        {
            var origin = new Vector2(99f, 64f);

            from += this.Position - origin;
            to += this.Position - origin;

            if (keys != null && keys.Length > 0)
            {
                Draw.Line(from, to, Color.White);
                var icon = KeyboardConfig.GetIcon(keys[0]);
                Draw.TextureJustify(icon, to, Color.White, Vector2.One, 0f, justify);
            }
        }

        /// <summary>
        /// Equals 1 when the wiggler value is 0; a value of 0.5 gives 0.95.
        /// </summary>
        private float Wiggle
        {
            get
            {
                return 1f - this.wiggler.Value * 0.1f;
            }
        }

        /// <summary>
        /// Slides in from x 480 to 160 over duration 20 with a cube-out ease while ease rises to 1.
        /// TweenOut continues the slide to -160 over 12 with ease falling back to 0.
        /// </summary>
        public override void TweenIn()
        {
            var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            tween.OnUpdate = t =>
            {
                this.ease = t.Eased;
                this.Position = Vector2.Lerp(new Vector2(480f, 120f), new Vector2(160f, 120f), t.Eased);
            };
            base.Add(tween);
        }

        public override void TweenOut()
        {
            var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 12, true);
            tween.OnUpdate = t =>
            {
                this.ease = 1f - t.Eased;
                this.Position = Vector2.Lerp(new Vector2(160f, 120f), new Vector2(-160f, 120f), t.Eased);
            };
            base.Add(tween);
        }

        /// <summary>
        /// Empty: this screen reads all of its input by polling MenuInput in Update.
        /// </summary>
        protected override void OnConfirm()
        {
        }

        protected override void OnDeselect()
        {
        }

        protected override void OnSelect()
        {
        }
    }
}
