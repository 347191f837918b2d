/*
 * Drives one player's slot on the roll-call screen, where a player joins with an archer and the
 * game starts once enough players are ready. The slot runs a three-state machine: NotJoined
 * (browse archers and costumes, then confirm), Joined (back out, or start the game) and None
 * (inert once a start has begun). All slots share state through the static TFGame arrays
 * Characters, Players, AltSelect and PlayerInputs, indexed by playerIndex. When one slot joins, it
 * tells the other slots on layer -1 to move off its archer. A controller change re-reads the input
 * and re-derives the state through HandleControlChange.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using System;
using System.Linq;
using TowerFall;

namespace TowerFall
{
    public class RollcallElement : MenuItem
    {
        /// <summary>
        /// Where the controller icon sits relative to the slot. Update adds shakeOffset to it, and
        /// Render draws the input name 15 pixels below it.
        /// </summary>
        private static readonly Vector2 ControlIconPos = new Vector2(0f, 90f);

        private static readonly Color AltFlashColor = Calc.HexToColor("70FF6B") * 0.8f;

        private const int SEP_X = 2;

        private const int WIDTH = 70;

        private const int HEIGHT = 160;

        private ArcherPortrait portrait;

        private Subtexture confirmButton;

        private Subtexture altButton;

        private Image controlIcon;

        private Image rightArrow;

        private Image leftArrow;

        private bool finishedJoined;

        private ArcherData.ArcherTypes archerType;

        private bool altFlash;

        private float altEase;

        private Bezier altBezier;

        /// <summary>
        /// Index into the shared TFGame per-player arrays. It also becomes the PlayerIndex for the
        /// light-bar colour.
        /// </summary>
        private int playerIndex;

        private PlayerInput input;

        private StateMachine state;

        /// <summary>
        /// The resting position (GetPosition). TweenIn moves from tweenFrom to it, and TweenOut
        /// moves back.
        /// </summary>
        private Vector2 tweenTo;

        private Vector2 tweenFrom;

        /// <summary>
        /// Shared by both arrows. rightArrowWiggle picks which arrow receives the wiggle, so only
        /// the arrow the player pressed kicks outward.
        /// </summary>
        private Wiggler arrowWiggle;

        private SineWave arrowSine;

        private bool rightArrowWiggle;

        private Wiggler altWiggle;

        private Vector2 shakeOffset;

        /// <summary>
        /// Frames of jitter still left. While it is positive, Update picks a random offset of -1, 0
        /// or 1 on each axis every frame, then resets to zero when it runs out.
        /// </summary>
        private float shakeTimer;

        /// <summary>
        /// Set when confirming an archer that needs the expansion the player does not own.
        /// darkWorldLockEase eases toward it and scales the REQUIRES/EXPANSION overlay.
        /// </summary>
        private bool drawDarkWorldLock;

        private float darkWorldLockEase;

        private SineWave darkWorldAlphaSine;

        /// <summary>
        /// Reads and writes this player's entry in TFGame.Characters. The setter wraps by one lap,
        /// so -1 becomes Amount - 1 and Amount becomes 0, which lets the selection loops step past
        /// either end.
        /// </summary>
        public int CharacterIndex
        {
            get
            {
                return TFGame.Characters[this.playerIndex];
            }
            set
            {
                value = (value + ArcherData.Amount) % ArcherData.Amount;
                TFGame.Characters[this.playerIndex] = value;
            }
        }

        /// <summary>
        /// Browsing is allowed only when more archers are unlocked than joined players plus one.
        /// For example, 4 unlocked with 2 joined gives 4 &gt; 3, so browsing is allowed; with 3
        /// joined, 4 &gt; 4 is false.
        /// </summary>
        private bool CanChangeSelection
        {
            get
            {
                return SaveData.Instance.Unlocks.TotalUnlockedArchers > TFGame.PlayerAmount + 1;
            }
        }

        public RollcallElement(int playerIndex) : base(RollcallElement.GetPosition(playerIndex))
        {
            this.playerIndex = playerIndex;
            this.input = TFGame.PlayerInputs[playerIndex];
            this.tweenTo = this.Position;
            this.tweenFrom = RollcallElement.GetTweenSource(playerIndex);

            // An unjoined slot never keeps the Secret variant; it falls back to Normal before the
            // portrait is built.
            if (!TFGame.Players[playerIndex] && TFGame.AltSelect[playerIndex] == ArcherData.ArcherTypes.Secret)
                TFGame.AltSelect[playerIndex] = ArcherData.ArcherTypes.Normal;

            this.archerType = TFGame.AltSelect[playerIndex];
            this.portrait = new ArcherPortrait(Vector2.Zero, TFGame.Characters[playerIndex], this.archerType, true);
            this.Add(this.portrait);
            this.rightArrow = new Image(TFGame.MenuAtlas["portraits/arrow"], null);
            this.rightArrow.CenterOrigin();
            this.rightArrow.Visible = false;
            this.Add(this.rightArrow);
            this.leftArrow = new Image(TFGame.MenuAtlas["portraits/arrow"], null);
            this.leftArrow.CenterOrigin();
            this.leftArrow.FlipX = true;
            this.leftArrow.Visible = false;
            this.Add(this.leftArrow);
            // Both arrows sit at y 60. Render sets their x every frame while they are visible.
            this.leftArrow.Y = this.rightArrow.Y = 60f;
            this.arrowWiggle = Wiggler.Create(20, 6f, Ease.CubeIn, null, false, false);
            this.Add(this.arrowWiggle);
            this.Add(this.arrowSine = new SineWave(120, 0f));
            this.altWiggle = Wiggler.Create(30, 4f, null, null, false, false);
            this.Add(this.altWiggle);
            // States 0, 1 and 2 match the State enum (NotJoined, Joined, None). State 2 has no
            // callbacks, so a slot placed there does nothing until it is reset.
            this.state = new StateMachine(2);
            this.state.SetCallbacks(0, new Func<int>(this.NotJoinedUpdate), new Action(this.EnterNotJoined), new Action(this.LeaveNotJoined));
            this.state.SetCallbacks(1, new Func<int>(this.JoinedUpdate), new Action(this.EnterJoined), new Action(this.LeaveJoined));
            this.state.SetCallbacks(2, null, null, null);
            this.Add(this.state);
            // Icons come first so controlIcon exists before Update moves it during a shake.
            // HandleState then picks Joined or NotJoined from the shared arrays.
            this.HandleControlIcons();
            this.HandleState();

            if (TFGame.Players[playerIndex])
                this.portrait.StartJoined();
            if (this.archerType == ArcherData.ArcherTypes.Alt)
                this.altEase = 1f;
            FNAExtensions.SetLightBarEXT((PlayerIndex)playerIndex, this.portrait.ArcherData.LightbarColor);
            this.rightArrow.Color = this.leftArrow.Color = Color.Lerp(ArcherData.Archers[this.CharacterIndex].ColorB, Color.White, 0.5f);
            this.darkWorldAlphaSine = new SineWave(120, 0f);
            this.Add(this.darkWorldAlphaSine);
        }

        /// <summary>
        /// Steps left, skipping archers that another player took or that are locked. Portrait,
        /// light bar and arrow colour change only when the index actually moved.
        /// </summary>
        private void ChangeSelectionLeft()
        {
            int characterIndex = this.CharacterIndex;
            this.CharacterIndex--;
            while (TFGame.CharacterTaken(this.CharacterIndex) || !SaveData.Instance.Unlocks.GetArcherUnlocked(this.CharacterIndex))
                this.CharacterIndex--;
            if (characterIndex != this.CharacterIndex)
            {
                this.portrait.SetCharacter(this.CharacterIndex, this.archerType, -1);
                FNAExtensions.SetLightBarEXT((PlayerIndex)this.playerIndex, this.portrait.ArcherData.LightbarColor);
                this.rightArrow.Color = this.leftArrow.Color = Color.Lerp(ArcherData.Archers[this.CharacterIndex].ColorB, Color.White, 0.5f);
            }
        }

        /// <summary>
        /// Mirror of ChangeSelectionLeft. It steps right, and the portrait slide direction is 1
        /// instead of -1.
        /// </summary>
        private void ChangeSelectionRight()
        {
            int characterIndex = this.CharacterIndex;
            this.CharacterIndex++;
            while (TFGame.CharacterTaken(this.CharacterIndex) || !SaveData.Instance.Unlocks.GetArcherUnlocked(this.CharacterIndex))
                this.CharacterIndex++;
            if (characterIndex != this.CharacterIndex)
            {
                this.portrait.SetCharacter(this.CharacterIndex, this.archerType, 1);
                FNAExtensions.SetLightBarEXT((PlayerIndex)this.playerIndex, this.portrait.ArcherData.LightbarColor);
                this.rightArrow.Color = this.leftArrow.Color = Color.Lerp(ArcherData.Archers[this.CharacterIndex].ColorB, Color.White, 0.5f);
            }
        }

        /// <summary>
        /// Called on every slot after one joins. A slot that is not joined and is sitting on the
        /// newly taken archer steps right to the next free one. Joined slots keep their choice.
        /// </summary>
        private void EnforceCharacterLock(int takenIndex)
        {
            if (this.state.State == 1 || !TFGame.CharacterTaken(this.CharacterIndex))
                return;
            if (this.CharacterIndex == takenIndex)
                this.ChangeSelectionRight();
        }

        /// <summary>
        /// Fewest joined players needed before a joined player's confirm starts the game: 2 for
        /// Versus and by default, 1 for Quest, DarkWorld and Trials.
        /// </summary>
        private int MinPlayers
        {
            get
            {
                switch (MainMenu.RollcallMode)
                {
                    case MainMenu.RollcallModes.Versus:
                        return 2;

                    case MainMenu.RollcallModes.Quest:
                    case MainMenu.RollcallModes.DarkWorld:
                    case MainMenu.RollcallModes.Trials:
                        return 1;

                    default:
                        return 2;
                }
            }
        }

        /// <summary>
        /// Joining is refused at this count, and the join that reaches it starts the game at once
        /// through ForceStart.
        /// </summary>
        private int MaxPlayers
        {
            get
            {
                switch (MainMenu.RollcallMode)
                {
                    case MainMenu.RollcallModes.Versus:
                        return 4;

                    case MainMenu.RollcallModes.Quest:
                        return 2;

                    case MainMenu.RollcallModes.DarkWorld:
                        return 4;

                    case MainMenu.RollcallModes.Trials:
                        return 1;

                    default:
                        return 4;
                }
            }
        }

        public override void Update()
        {
            if (MInput.GamepadsChanged)
                this.HandleControlChange();
            if (this.shakeTimer > 0f)
            {
                // The timer counts frames scaled by Engine.TimeMult, so a shakeTimer of 30 lasts
                // about 30 frames at normal speed.
                this.shakeTimer -= Engine.TimeMult;
                if (this.shakeTimer <= 0f)
                    this.shakeOffset = Vector2.Zero;
                else
                    this.shakeOffset = new Vector2((float)Calc.Choose<int>(Calc.Random, new int[] { -1, 0, 1 }), (float)Calc.Choose<int>(Calc.Random, new int[] { -1, 0, 1 }));
                this.controlIcon.Position = RollcallElement.ControlIconPos + this.shakeOffset;
            }
            base.Update();
            // Toggles every 12 frames. Render draws the highlight box behind the alt button only
            // on alternate intervals.
            if (this.Scene.OnInterval(12))
                this.altFlash = !this.altFlash;
            // darkWorldLockEase moves 0.2 per frame and so opens or closes fully in 5 frames.
            // altEase below moves 0.1 per frame and takes 10.
            this.darkWorldLockEase = Calc.Approach(this.darkWorldLockEase, (float)(this.drawDarkWorldLock ? 1 : 0), 0.2f * Engine.TimeMult);
            if (this.archerType == ArcherData.ArcherTypes.Alt)
                this.altEase = Calc.Approach(this.altEase, 1f, 0.1f * Engine.TimeMult);
            else
                this.altEase = Calc.Approach(this.altEase, 0f, 0.1f * Engine.TimeMult);
        }

        public override void Render()
        {
            if (this.rightArrow.Visible)
            {
                // The arrows bob outward by up to 3 pixels on the sine wave. The one last pressed
                // also kicks up to 6 pixels further with the wiggle.
                this.rightArrow.X = 20f + this.arrowSine.Value * 3f + 6f * (this.rightArrowWiggle ? this.arrowWiggle.Value : 0f);
                this.leftArrow.X = -19f - this.arrowSine.Value * 3f - 6f * (!this.rightArrowWiggle ? this.arrowWiggle.Value : 0f);
            }
            if (this.input != null)
            {
                // The name uses the archer's ColorB once joined and ColorA otherwise. It shares
                // shakeOffset with the icon so they jitter together.
                Color color = ((State)this.state.State == State.Joined) ? ArcherData.Archers[this.CharacterIndex].ColorB : ArcherData.Archers[this.CharacterIndex].ColorA;
                Vector2 value = RollcallElement.ControlIconPos + Vector2.UnitY * 15f;
                Draw.OutlineTextCentered(TFGame.Font, this.input.Name, this.Position + value + this.shakeOffset, color, Color.Black);
            }
            if ((State)this.state.State == State.None)
                base.Render();
            else
            {
                if ((State)this.state.State == State.NotJoined || (State)this.state.State == State.Joined)
                {
                    // When browsing is not possible, the arrows are hidden only for this draw and
                    // then made visible again. Visible stays true, so the arrow-positioning block
                    // above keeps running.
                    if (!this.CanChangeSelection && (State)this.state.State == State.NotJoined)
                    {
                        this.rightArrow.Visible = (this.leftArrow.Visible = false);
                        base.Render();
                        this.leftArrow.Visible = (this.rightArrow.Visible = true);
                    }
                    else
                        base.Render();
                }
                if (this.confirmButton != null && (State)this.state.State != State.Joined)
                {
                    Draw.TextureCentered(this.confirmButton, this.Position + new Vector2(30f, 40f + this.arrowSine.Value * 2f), Color.White);
                }
                if (this.altButton != null && (State)this.state.State != State.Joined && GameData.DarkWorldDLC)
                {
                    // The alt button rides a curve between two points at y 80, about 30 pixels
                    // either side of centre, bent through (0, 120). The eased altEase picks the
                    // point, so switching costume slides it across. altWiggle scales it up by as
                    // much as 20%.
                    Vector2 vector = this.Position + this.altBezier.GetPoint(Ease.CubeInOut(this.altEase));
                    float num = 1f + 0.2f * this.altWiggle.Value;
                    if (this.altFlash)
                    {
                        // The flash box is the scaled button size rounded up, plus a 1-pixel
                        // margin on every side.
                        float width = (float)Math.Ceiling((double)(this.altButton.Width * num));
                        float height = (float)Math.Ceiling((double)(this.altButton.Height * num));
                        Draw.Rect(vector.X - width / 2f - 1f, vector.Y - height / 2f - 1f, width + 2f, height + 2f, portrait.ArcherData.ColorB * 0.8f);
                    }
                    Draw.TextureCentered(this.altButton, vector, Color.White, num, 0f);
                }
            }
            if (this.darkWorldLockEase > 0f)
            {
                Vector2 vector = this.Position + new Vector2(0f, -20f);
                Draw.OutlineTextCentered(TFGame.Font, "REQUIRES", vector + new Vector2(0f, -26f), Color.White, this.darkWorldLockEase);
                Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/smallVerticalGlow"], vector, Color.White * (0.7f + 0.3f * this.darkWorldAlphaSine.Value), new Vector2(this.darkWorldLockEase, 1f), 0f);
                Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/smallVertical"], vector, Color.White, new Vector2(this.darkWorldLockEase, 1f), 0f);
                Draw.OutlineTextCentered(TFGame.Font, "EXPANSION", vector + new Vector2(0f, 26f), QuestDifficultySelect.LegendaryColor, this.darkWorldLockEase);
            }
        }

        private void EnterNotJoined()
        {
            this.rightArrow.Visible = (this.leftArrow.Visible = true);
            this.portrait.ShowTitle = true;
        }

        private void LeaveNotJoined()
        {
        }

        /// <summary>
        /// Returns the next state: 0 stays NotJoined, 1 joins. The checks form an else-if chain, so
        /// only the first matching input counts each frame.
        /// </summary>
        private int NotJoinedUpdate()
        {
            if (this.input == null)
                return 0;
            if (this.input.MenuBack && !this.MainMenu.Transitioning)
            {
                // Backing out of an unjoined slot clears all four join flags, not just this one.
                // It returns to Main for Versus and Trials and to CoOp otherwise.
                for (int i = 0; i < 4; i++)
                    TFGame.Players[i] = false;
                Sounds.ui_clickBack.Play(160f, 1f);
                if (MainMenu.RollcallMode == MainMenu.RollcallModes.Versus || MainMenu.RollcallMode == MainMenu.RollcallModes.Trials)
                    this.MainMenu.State = MainMenu.MenuState.Main;
                else
                    this.MainMenu.State = MainMenu.MenuState.CoOp;
            }
            else if (this.input.MenuLeft && this.CanChangeSelection)
            {
                this.drawDarkWorldLock = false;
                this.ChangeSelectionLeft();
                Sounds.ui_move2.Play(160f, 1f);
                this.arrowWiggle.Start();
                this.rightArrowWiggle = false;
            }
            else if (this.input.MenuRight && this.CanChangeSelection)
            {
                this.drawDarkWorldLock = false;
                this.ChangeSelectionRight();
                Sounds.ui_move2.Play(160f, 1f);
                this.arrowWiggle.Start();
                this.rightArrowWiggle = true;
            }
            else if (this.input.MenuAlt && GameData.DarkWorldDLC)
            {
                this.drawDarkWorldLock = false;
                this.altWiggle.Start();
                Sounds.ui_altCostumeShift.Play(this.X, 1f);
                // Alt toggles Normal to Alt and anything else back to Normal, so a Secret choice
                // also drops to Normal here.
                if (this.archerType == ArcherData.ArcherTypes.Normal)
                    this.archerType = ArcherData.ArcherTypes.Alt;
                else
                    this.archerType = ArcherData.ArcherTypes.Normal;
                this.portrait.SetCharacter(this.CharacterIndex, this.archerType, 1);
                FNAExtensions.SetLightBarEXT((PlayerIndex)this.playerIndex, this.portrait.ArcherData.LightbarColor);
            }
            else if (this.input.MenuConfirmOrStart && !TFGame.CharacterTaken(this.CharacterIndex) && TFGame.PlayerAmount < this.MaxPlayers)
            {
                if (ArcherData.Get(this.CharacterIndex, this.archerType).RequiresDarkWorldDLC && !GameData.DarkWorldDLC)
                {
                    this.drawDarkWorldLock = true;
                    // The first refused confirm only opens the lock overlay and shakes. The store
                    // is tried only once darkWorldLockEase has reached 1, and if it cannot open,
                    // the slot shakes again. Either way the slot stays unjoined.
                    if (this.darkWorldLockEase < 1f || !TFGame.OpenStoreDarkWorldDLC())
                    {
                        this.portrait.Shake();
                        this.shakeTimer = 30f;
                        Sounds.ui_invalid.Play(this.X, 1f);
                        if (TFGame.PlayerInputs[this.playerIndex] != null)
                            TFGame.PlayerInputs[this.playerIndex].Rumble(1f, 20);
                    }
                    return 0;
                }
                // Holding the second alt input while confirming picks the Secret variant, but only
                // from Normal and only for archers that have one.
                if (this.input.MenuAlt2Check && this.archerType == ArcherData.ArcherTypes.Normal && ArcherData.SecretArchers[this.CharacterIndex] != null)
                {
                    this.archerType = ArcherData.ArcherTypes.Secret;
                    this.portrait.SetCharacter(this.CharacterIndex, this.archerType, 1);
                    FNAExtensions.SetLightBarEXT((PlayerIndex)this.playerIndex, this.portrait.ArcherData.LightbarColor);
                }
                this.portrait.Join(false);
                TFGame.Players[this.playerIndex] = true;
                // Storing the costume in AltSelect lets a rebuilt slot restore it through the
                // constructor.
                TFGame.AltSelect[this.playerIndex] = this.archerType;
                if (TFGame.PlayerInputs[this.playerIndex] != null)
                    TFGame.PlayerInputs[this.playerIndex].Rumble(1f, 20);
                this.shakeTimer = 20f;
                if (TFGame.PlayerAmount == this.MaxPlayers)
                    this.ForceStart();
                return 1;
            }
            return 0;
        }

        private void EnterJoined()
        {
            // Only a real join from NotJoined locks the archer for the others. Entering Joined by
            // any other path skips this loop.
            if (this.state.PreviousState == 0)
                foreach (RollcallElement rollcallElement in this.Scene.Layers[-1].GetList<RollcallElement>())
                    rollcallElement.EnforceCharacterLock(this.CharacterIndex);
            this.rightArrow.Visible = (this.leftArrow.Visible = false);
            this.portrait.ShowTitle = false;
        }

        private void LeaveJoined()
        {
        }

        private int JoinedUpdate()
        {
            // After ForceStart the slot ignores input and holds Joined until the scheduled menu
            // change.
            if (this.finishedJoined)
                return 1;
            if (this.input.MenuBack)
            {
                this.portrait.Leave();
                // Leaving also drops a Secret variant back to Normal, both in the slot and in
                // TFGame.AltSelect.
                if (this.archerType == ArcherData.ArcherTypes.Secret)
                {
                    TFGame.AltSelect[this.playerIndex] = (this.archerType = ArcherData.ArcherTypes.Normal);
                    this.portrait.SetCharacter(TFGame.Characters[this.playerIndex], this.archerType, 1);
                    FNAExtensions.SetLightBarEXT((PlayerIndex)this.playerIndex, this.portrait.ArcherData.LightbarColor);
                }
                TFGame.Players[this.playerIndex] = false;
                if (TFGame.PlayerInputs[this.playerIndex] != null)
                    TFGame.PlayerInputs[this.playerIndex].Rumble(0.5f, 10);
                this.shakeTimer = 10f;
                return 0;
            }
            // Confirm starts the game once enough players have joined. Versus switches to its
            // options at once through StartVersus; other modes go through ForceStart's 20-frame
            // delay and a fade into MapScene. The result 2 parks this slot in the inert state.
            if (this.input.MenuConfirmOrStart && TFGame.PlayerAmount >= this.MinPlayers)
            {
                Sounds.ui_startGameType.Play(160f, 1f);
                if (MainMenu.RollcallMode != MainMenu.RollcallModes.Versus)
                    this.ForceStart();
                else
                    this.StartVersus();
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// Marks this slot finished and makes every slot on layer -1 inert. After 20 frames it
        /// moves the menu to Versus options, or fades into a MapScene for the current roll-call
        /// mode.
        /// </summary>
        private void ForceStart()
        {
            this.finishedJoined = true;
            foreach (RollcallElement rollcallElement in this.Scene.Layers[-1].GetList<RollcallElement>())
                rollcallElement.state.State = 2;
            Alarm.Set(this, 20, delegate
            {
                if (MainMenu.RollcallMode == MainMenu.RollcallModes.Versus)
                {
                    this.MainMenu.State = MainMenu.MenuState.VersusOptions;
                }
                else
                {
                    this.MainMenu.FadeAction = delegate
                    {
                        Engine.Instance.Scene = new MapScene(MainMenu.RollcallMode);
                    };
                    this.MainMenu.State = MainMenu.MenuState.Fade;
                }
            }, Alarm.AlarmMode.Oneshot);
        }

        /// <summary>
        /// Makes every slot inert and slides it out, then switches the menu to Versus options
        /// straight away.
        /// </summary>
        private void StartVersus()
        {
            foreach (RollcallElement rollcallElement in this.Scene.Layers[-1].GetList<RollcallElement>())
            {
                rollcallElement.state.State = 2;
                rollcallElement.TweenOut();
            }
            (this.Scene as MainMenu).State = MainMenu.MenuState.VersusOptions;
        }

        public void HandleControlChange()
        {
            // A joined slot is unjoined when its controller disappeared or was replaced by one
            // with a different ID. The input field still holds the old controller at this point,
            // which is why the comparison works.
            if (TFGame.Players[this.playerIndex] && (TFGame.PlayerInputs[this.playerIndex] == null || this.input == null || this.input.ID != TFGame.PlayerInputs[this.playerIndex].ID))
            {
                this.state.State = 0;
                TFGame.Players[this.playerIndex] = false;
                this.portrait.Leave();
            }
            this.input = TFGame.PlayerInputs[this.playerIndex];
            this.HandleControlIcons();
            this.HandleState();
        }

        private void HandleState()
        {
            // Joined requires both a controller and the player's join flag. Anything else falls
            // back to NotJoined.
            if (TFGame.PlayerInputs[this.playerIndex] != null && TFGame.Players[this.playerIndex])
                this.state.State = 1;
            else
                this.state.State = 0;
        }

        private void HandleControlIcons()
        {
            Subtexture subtexture;
            if (this.input != null)
            {
                subtexture = this.input.Icon;
                this.confirmButton = this.input.ConfirmIcon;
                this.altButton = this.input.AltIcon;
                // The curve's end points are pulled in by half the button width so the button
                // stays inside the slot at both ends.
                this.altBezier = new Bezier(new Vector2((float)(30 - this.altButton.Width / 2), 80f), new Vector2((float)(-30 + this.altButton.Width / 2), 80f), new Vector2(0f, 120f));
            }
            else
            {
                // With no controller, the confirm and alt buttons are cleared so Render skips
                // drawing them.
                subtexture = TFGame.MenuAtlas["controls/none"];
                this.confirmButton = null;
                this.altButton = null;
            }
            // The icon image is created once and re-textured on later calls, so repeated
            // controller changes do not stack images.
            if (this.controlIcon == null)
            {
                this.controlIcon = new Image(subtexture, null);
                this.controlIcon.Position = RollcallElement.ControlIconPos;
                this.controlIcon.CenterOrigin();
                this.Add(this.controlIcon);
            }
            else
            {
                this.controlIcon.SwapSubtexture(subtexture, new Rectangle?());
                this.controlIcon.CenterOrigin();
            }
        }

        public override void TweenIn()
        {
            this.Position = this.tweenFrom;
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            tween.OnUpdate = delegate
            {
                this.Position = Vector2.Lerp(this.tweenFrom, this.tweenTo, tween.Eased);
            };
            this.Add(tween);
        }

        public override void TweenOut()
        {
            this.drawDarkWorldLock = false;
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
            tween.OnUpdate = delegate
            {
                this.Position = Vector2.Lerp(this.tweenTo, this.tweenFrom, tween.Eased);
            };
            this.Add(tween);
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

        /// <summary>
        /// Slots sit in a row at y 100, 72 pixels apart: x is 52, 124, 196 and 268 for players 0 to
        /// 3.
        /// </summary>
        public static Vector2 GetPosition(int playerIndex)
        {
            return new Vector2((float)(52 + 72 * playerIndex), 100f);
        }

        /// <summary>
        /// The outer slots slide in from beyond the left (-45) and right (365) edges. The two
        /// middle slots rise from y 330, shifted 17 pixels outward. Any index other than 0, 1 or 2
        /// uses the right-edge source.
        /// </summary>
        public static Vector2 GetTweenSource(int playerIndex)
        {
            Vector2 position = RollcallElement.GetPosition(playerIndex);
            if (playerIndex == 0)
                return new Vector2(-45f, position.Y);
            if (playerIndex == 1)
                return new Vector2(position.X - 17f, 330f);
            if (playerIndex == 2)
                return new Vector2(position.X + 17f, 330f);
            return new Vector2(365f, position.Y);
        }

        private enum State
        {
            NotJoined,
            Joined,
            None
        }
    }
}
