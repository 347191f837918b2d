/*
 * Runs one player's slot on the rollcall menu as a three-state machine: NotJoined lets the player
 * cycle through free, unlocked archers and join, Joined lets them leave or start the game, and
 * None freezes the slot once a start is under way. Each slot reads and writes shared TFGame arrays
 * (Players, Characters, PlayerInputs, StartNoHat) indexed by its playerIndex. Joining makes the
 * other slots skip the archer just taken. Starting sets every slot to None and moves the MainMenu
 * on to versus options or a fade into a MapScene. Gamepad changes rebind the slot's input and can
 * drop a joined player.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
namespace TowerFall
{
    public class RollcallElement : MenuItem
    {
        public RollcallElement(int playerIndex)
            : base(GetPosition(playerIndex))
        {
            this.playerIndex = playerIndex;
            this.input = TFGame.PlayerInputs[playerIndex];

            // The slot's layout position is kept as the tween target before TweenIn moves it
            // off-screen.
            this.tweenTo = this.Position;
            this.tweenFrom = GetTweenSource(playerIndex);

            this.portrait = new ArcherPortrait(Vector2.Zero, TFGame.Characters[playerIndex], true);
            this.Add(this.portrait);
            rightArrow = new Image(TFGame.MenuAtlas["portraits/arrow"]);
            rightArrow.CenterOrigin();
            rightArrow.Visible = false;
            Add(rightArrow);
            leftArrow = new Image(TFGame.MenuAtlas["portraits/arrow"]);
            leftArrow.CenterOrigin();
            leftArrow.FlipX = true;
            leftArrow.Visible = false;
            Add(leftArrow);
            // Both arrows share a height; their X positions are set every frame in Render.
            leftArrow.Y = rightArrow.Y = 60f;

            arrowWiggle = Wiggler.Create(20, 6f, Ease.CubeIn);
            Add(arrowWiggle);
            Add(arrowSine = new SineWave(120));

            // Starts in None so the first state set by HandleState runs its enter callback;
            // EnterJoined only enforces character locks when coming from NotJoined, so a slot that
            // is already joined at construction takes no archer from the others.
            this.state = new StateMachine((int)State.None);
            this.state.SetCallbacks((int)State.NotJoined, this.NotJoinedUpdate, this.EnterNotJoined, this.LeaveNotJoined);
            this.state.SetCallbacks((int)State.Joined, this.JoinedUpdate, this.EnterJoined, this.LeaveJoined);
            this.state.SetCallbacks((int)State.None, null, null, null);
            Add(state);

            // The arrows and state machine must exist before this, since the enter callbacks
            // toggle arrow visibility.
            HandleControlIcons();
            HandleState();

            if (TFGame.Players[playerIndex])
            {
                portrait.StartJoined();
            }
        }

        public int CharacterIndex
        {
            get
            {
                return TFGame.Characters[playerIndex];
            }
            set
            {
                // Wraps the index into 0 to 7 for inputs down to -8: -1 becomes 7 and 8 becomes 0.
                value = ((value + 8) % 8);
                TFGame.Characters[playerIndex] = value;
            }
        }

        public override void Update()
        {
            if (MInput.GamepadsChanged)
            {
                HandleControlChange();
            }
            base.Update();
        }

        public override void Render()
        {
            if (rightArrow.Visible)
            {
                // Each arrow bobs 3 pixels on the sine wave, and only the arrow on the side last
                // pressed adds up to 6 pixels of wiggle, pushed outward.
                rightArrow.X = 20f + arrowSine.Value * 3f + 6f * (rightArrowWiggle ? arrowWiggle.Value : 0f);
                leftArrow.X = -19f - arrowSine.Value * 3f - 6f * (!rightArrowWiggle ? arrowWiggle.Value : 0f);
            }
            if (this.input != null)
            {
                // Joined slots use the light variant of the archer's color; the input name is
                // drawn 15 pixels below the control icon.
                Color color = (state.State == (int)State.Joined) ? Player.LightColors[CharacterIndex] : Player.Colors[CharacterIndex];
                var iconOffset = ControlIconPos + Vector2.UnitY * 15f;
                Draw.TextCentered(TFGame.Font, this.input.Name, Position + iconOffset, color);
            }
            if (this.state.State == (int)State.None)
            {
                base.Render();
                return;
            }
            else if (this.state.State == (int)State.NotJoined || this.state.State == (int)State.Joined)
            {
                // When the archer can't be changed, the arrows are hidden only while drawing and
                // shown again, so Visible stays true for the arrow placement above on the next
                // frame.
                if (!this.CanChangeSelection && this.state.State == (int)State.NotJoined)
                {
                    leftArrow.Visible = rightArrow.Visible = false;
                    base.Render();
                    leftArrow.Visible = rightArrow.Visible = true;
                }
                else
                {
                    base.Render();
                }
            }
            // The confirm prompt bobs at twice the sine amplitude and appears only while the slot
            // is not joined.
            if(confirmButton != null && state.State != (int)State.Joined)
                Draw.TextureCentered(confirmButton, Position + new Vector2(30f, 40f + arrowSine.Value * 2f), Color.White);
        }

        private const int SEP_X = 2;
        private const int WIDTH = 70;
        private const int HEIGHT = 160;
        private static readonly Vector2 ControlIconPos = new Vector2(0f, 90f);
        private enum State
        {
            NotJoined,
            Joined,
            None
        }

        private bool CanChangeSelection
        {
            get
            {
                // Cycling is only allowed when more archers are unlocked than the player count
                // plus one; with 2 players, at least 4 must be unlocked.
                return SaveData.Instance.Unlocks.TotalUnlockedArchers > TFGame.PlayerAmount + 1;
            }
        }

        private void ChangeSelectionLeft()
        {
            int characterIndex = this.CharacterIndex;
            this.CharacterIndex--;
            // Steps down through the wrapped indices, skipping archers that are taken or locked,
            // until it reaches a free one.
            while (TFGame.CharacterTaken(this.CharacterIndex) || !SaveData.Instance.Unlocks.GetArcherUnlocked(this.CharacterIndex))
            {
                this.CharacterIndex--;
            }
            // The portrait and arrow colors change only if the selection actually moved; -1 tells
            // the portrait which direction it moved.
            if (characterIndex != this.CharacterIndex)
            {
                this.portrait.SetCharacter(this.CharacterIndex, -1);
                rightArrow.Color = leftArrow.Color = Player.LightColors[this.CharacterIndex];
            }
        }

        private void ChangeSelectionRight()
        {
            int characterIndex = this.CharacterIndex;
            this.CharacterIndex++;
            while (TFGame.CharacterTaken(this.CharacterIndex) || !SaveData.Instance.Unlocks.GetArcherUnlocked(this.CharacterIndex))
            {
                this.CharacterIndex++;
            }
            if (characterIndex != this.CharacterIndex)
            {
                this.portrait.SetCharacter(this.CharacterIndex, 1);
                rightArrow.Color = leftArrow.Color = Player.LightColors[this.CharacterIndex];
            }
        }

        private void EnforceCharacterLock(int takenIndex)
        {
            // Called on every slot when another slot joins; joined slots and slots whose archer
            // isn't taken keep their choice.
            if (this.state.State == (int)State.Joined || !TFGame.CharacterTaken(this.CharacterIndex))
            {
                return;
            }
            if (this.CharacterIndex == takenIndex)
            {
                // A slot showing the archer just taken moves right to the next free, unlocked one.
                this.ChangeSelectionRight();
            }
        }

        private int MinPlayers
        {
            get
            {
                // Trials allows exactly 1 player, Quest 1 or 2, and any other mode 2 to 4 (see
                // MaxPlayers).
                if (MainMenu.RollcallMode == MainMenu.RollcallModes.Trials)
                {
                    return 1;
                }
                if (MainMenu.RollcallMode == MainMenu.RollcallModes.Quest)
                {
                    return 1;
                }
                return 2;
            }
        }

        private int MaxPlayers
        {
            get
            {
                if (MainMenu.RollcallMode == MainMenu.RollcallModes.Trials)
                {
                    return 1;
                }
                if (MainMenu.RollcallMode == MainMenu.RollcallModes.Quest)
                {
                    return 2;
                }
                return 4;
            }
        }

        private void EnterNotJoined()
        {
            this.rightArrow.Visible = this.leftArrow.Visible = true;
        }

        private void LeaveNotJoined()
        {
        }

        private int NotJoinedUpdate()
        {
            // A slot with no controller stays waiting and reads no input.
            if (input == null) return (int)State.NotJoined;
            if (this.input.MenuBack && !this.MainMenu.Transitioning)
            {
                // Backing out from an unjoined slot clears all four joined flags, not just this
                // one, before returning to the main menu.
                for (int i = 0; i < 4; i++)
                {
                    TFGame.Players[i] = false;
                }
                Sounds.ui_clickBack.Play(160f, 1f);
                ((MainMenu)Scene).State = MainMenu.MenuState.Main;
                return (int)State.NotJoined;
            }
            else if (this.input.MenuLeft && this.CanChangeSelection)
            {
                this.ChangeSelectionLeft();
                Sounds.ui_move2.Play(160f, 1f);
                this.arrowWiggle.Start();
                // Records which arrow wiggles so Render pushes the left or right arrow.
                this.rightArrowWiggle = false;
                return (int)State.NotJoined;
            }
            else if (this.input.MenuRight && this.CanChangeSelection)
            {
                this.ChangeSelectionRight();
                Sounds.ui_move2.Play(160f, 1f);
                this.arrowWiggle.Start();
                this.rightArrowWiggle = true;
                return (int)State.NotJoined;
            }
            else if (this.input.MenuConfirmOrStart && !TFGame.CharacterTaken(this.CharacterIndex) && TFGame.PlayerAmount < this.MaxPlayers)
            {
                this.portrait.Join(false);
                TFGame.Players[playerIndex] = true;
                // StartNoHat is set only when the alt button is held and archer 4 is chosen.
                TFGame.StartNoHat[playerIndex] = (this.input.MenuAlt2Check && this.CharacterIndex == 4);
                if (TFGame.PlayerInputs[playerIndex] != null)
                {
                    TFGame.PlayerInputs[playerIndex].Rumble(1f, 20);
                }
                // The flag is set before this comparison, so the player who fills the last place
                // starts the game at once.
                if (TFGame.PlayerAmount == this.MaxPlayers)
                {
                    this.ForceStart();
                }

                return (int)State.Joined;
            }
            else
            {
                return (int)State.NotJoined;
            }
        }

        private void EnterJoined()
        {
            if (this.state.PreviousState == (int)State.NotJoined)
            {
                foreach (RollcallElement current in this.Scene.Layers[-1].GetList<RollcallElement>())
                {
                    current.EnforceCharacterLock(this.CharacterIndex);
                }
            }
            this.rightArrow.Visible = (this.leftArrow.Visible = false);
        }

        private void LeaveJoined()
        {
        }

        private int JoinedUpdate()
        {
            // After ForceStart the slot ignores input.
            if (this.finishedJoined)
            {
                return (int)State.Joined;
            }
            if (this.input.MenuBack)
            {
                this.portrait.Leave();
                TFGame.Players[playerIndex] = false;
                if (TFGame.PlayerInputs[playerIndex] != null)
                {
                    // Leaving rumbles at half the strength and duration of joining.
                    TFGame.PlayerInputs[playerIndex].Rumble(0.5f, 10);
                }
                return (int)State.NotJoined;
            }
            else
            {
                if (this.input.MenuConfirmOrStart && TFGame.PlayerAmount >= this.MinPlayers)
                {
                    Sounds.ui_startGameType.Play(160f, 1f);
                    // Versus slides the slots out and opens options at once, while other modes go
                    // through ForceStart's delay.
                    if (MainMenu.RollcallMode != MainMenu.RollcallModes.Versus)
                    {
                        this.ForceStart();
                    }
                    else
                    {
                        this.StartVersus();
                    }
                    // Returning None freezes this slot as the menu moves on.
                    return (int)State.None;
                }
                return (int)State.Joined;
            }
        }

        private void ForceStart()
        {
            // Blocks JoinedUpdate from acting again while the alarm is pending.
            this.finishedJoined = true;
            foreach (RollcallElement current in this.Scene.Layers[-1].GetList<RollcallElement>())
            {
                current.state.State = (int)State.None;
            }
            // After a 20-step one-shot alarm, Versus opens versus options; other modes set a
            // FadeAction that loads a MapScene for the current mode and then switch the menu to
            // its fade state.
            Alarm.Set(this, 20, delegate
            {
                if (MainMenu.RollcallMode == MainMenu.RollcallModes.Versus)
                {
                    this.MainMenu.State = MainMenu.MenuState.VersusOptions;
                    return;
                }
                this.MainMenu.FadeAction = delegate
                {
                    Engine.Instance.Scene = new MapScene(MainMenu.RollcallMode);
                };
                this.MainMenu.State = MainMenu.MenuState.Fade;
            }, Alarm.AlarmMode.Oneshot);
        }

        private void StartVersus()
        {
            foreach (RollcallElement current in this.Scene.Layers[-1].GetList<RollcallElement>())
            {
                current.state.State = (int)State.None;
                current.TweenOut();
            }
            ((MainMenu)Scene).State = MainMenu.MenuState.VersusOptions;
        }

        public void HandleControlChange()
        {
            if (TFGame.Players[playerIndex])
            {
                // A joined player is dropped when their controller slot is now empty, this slot
                // had no input, or a different device now fills the slot.
                if (TFGame.PlayerInputs[playerIndex] == null || this.input == null || this.input.ID != TFGame.PlayerInputs[playerIndex].ID)
                {
                    this.state.State = (int)State.NotJoined;
                    TFGame.Players[playerIndex] = false;
                    portrait.Leave();
                }
            }
            // The input is rebound in every case, and then the icons and state are set from it.
            this.input = TFGame.PlayerInputs[playerIndex];
            HandleControlIcons();
            HandleState();
        }

        private void HandleState()
        {
            // Joined only when a controller is present and the player's joined flag is set;
            // otherwise NotJoined.
            if (TFGame.PlayerInputs[playerIndex] != null)
            {
                if (TFGame.Players[playerIndex])
                {
                    this.state.State = (int)State.Joined;
                }
                else
                {
                    this.state.State = (int)State.NotJoined;
                }
            }
            else
            {
                this.state.State = (int)State.NotJoined;
            }
        }

        private void HandleControlIcons()
        {
            
            Subtexture iconSubtexture;
            // With no controller, a placeholder icon is shown and confirmButton is null, so Render
            // skips the confirm prompt.
            if (input != null)
            {
                iconSubtexture = input.Icon;
                confirmButton = input.ConfirmIcon;
            }
            else
            {
                iconSubtexture = TFGame.MenuAtlas["controls/none"];
                confirmButton = null;
            }
            // The icon image is created once and only swapped after that, so repeated control
            // changes don't add duplicate components.
            if (controlIcon == null)
            {
                controlIcon = new Image(iconSubtexture)
                {
                    Position = ControlIconPos
                };
                controlIcon.CenterOrigin();
                Add(controlIcon);
            }
            else
            {
                controlIcon.SwapSubtexture(iconSubtexture, null);
                controlIcon.CenterOrigin();
            }
        }

        public override void TweenIn()
        {
            this.Position = this.tweenFrom;
            // Slides in over 20 steps with ease-out; TweenOut slides back over 12 steps with
            // ease-in.
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            tween.OnUpdate = delegate(Tween t)
            {
                this.Position = Vector2.Lerp(this.tweenFrom, this.tweenTo, t.Eased);
            };
            Add(tween);
        }

        public override void TweenOut()
        {
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
            tween.OnUpdate = delegate(Tween t)
            {
                this.Position = Vector2.Lerp(this.tweenTo, this.tweenFrom, t.Eased);
            };
            Add(tween);
        }

        protected override void OnSelect()
        {
        }

        protected override void OnDeselect()
        {
        }

        protected override void OnConfirm()
        {
        }

        public static Vector2 GetPosition(int playerIndex)
        {
            // Slots are 72 pixels apart from x 52: 52, 124, 196, 268, all at y 100.
            return new Vector2(52 + 72 * playerIndex, 100f);
        }

        /// <summary>
        /// Outer slots enter from the sides, 0 from x -45 and 3 from x 365; slots 1 and 2 rise from
        /// y 330, shifted 17 pixels outward, so slot 1 starts at x 107.
        /// </summary>
        public static Vector2 GetTweenSource(int playerIndex)
        {
            Vector2 position = GetPosition(playerIndex);
            if (playerIndex == 0)
            {
                return new Vector2(-45f, position.Y);
            }
            if (playerIndex == 1)
            {
                return new Vector2(position.X - 17, 330f);
            }
            if (playerIndex == 2)
            {
                return new Vector2((position.X + 17), 330f);
            }
            return new Vector2(365f, position.Y);
        }

        private ArcherPortrait portrait;
        private Subtexture confirmButton;
        private Image controlIcon;
        private Image rightArrow;
        private Image leftArrow;
        private bool finishedJoined;
        private int playerIndex;
        private PlayerInput input;
        private StateMachine state;
        private Vector2 tweenTo;
        private Vector2 tweenFrom;
        private Wiggler arrowWiggle;
        private SineWave arrowSine;
        /// <summary>
        /// True when the right arrow was the last pressed; it picks which arrow Render wiggles.
        /// </summary>
        private bool rightArrowWiggle;
    }
}
