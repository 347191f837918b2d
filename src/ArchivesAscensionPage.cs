/*
 * Drives an archive page that shows three unlock glows, a sealed box of slabs and a nine-arrow
 * directional cipher. All lasting state is read from and written to SaveData.Instance.Unlocks
 * through the private properties at the end. The constructor builds every image and picks a
 * starting state from the save flags. OnTweenIn starts OpenSequence once per instance; it lights
 * the glows for earned unlocks and, when all three are earned, shakes and scatters the slabs and
 * sets the box open. With the box open, Update starts AttemptCodeSequence on confirm; it collects
 * arrows through AddInput and then either clears them or runs UnlockSequence, while Update eases
 * every glow toward targets the coroutines set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    /// <summary>
    /// Uses CanLeave together with MainMenu.BackState to keep the player on the Archives menu while
    /// a sequence runs; every sequence that clears CanLeave sets it back and restores BackState to
    /// Main when it ends.
    /// </summary>
    public class ArchivesAscensionPage : ArchivesPage
    {
        /// <summary>
        /// Horizontal gap between the three arrows that share one input field; InputPositions
        /// places them at the field center minus, at and plus this gap, e.g. -114, -90 and -66 for
        /// the left field.
        /// </summary>
        private const int INPUT_SEP = 24;
        /// <summary>
        /// Vertical offset of the input fields and arrows; Render also places the confirm prompt 30
        /// and 42 below it.
        /// </summary>
        private const int INPUT_Y = 55;
        /// <summary>
        /// Vertical offset of the unlock blocks; the coroutines also yield this value as a pause
        /// length.
        /// </summary>
        private const int LEVEL_Y = 30;

        /// <summary>
        /// Tint that freshly typed arrows fade in to; WrongColor or CorrectColor replaces it when
        /// an attempt ends.
        /// </summary>
        private static readonly Color EnterColor = Calc.HexToColor("FFD677");
        private static readonly Color WrongColor = Calc.HexToColor("FF4C52");
        private static readonly Color CorrectColor = Calc.HexToColor("7FFFE7");
        /// <summary>
        /// Nine slots, three per input field, indexed by how many arrows are already on screen, so
        /// AddInput must not be called with nine arrows already in inputImages.
        /// </summary>
        private static readonly Vector2[] InputPositions = new Vector2[]
        {
            new Vector2(-90 - INPUT_SEP, INPUT_Y),
            new Vector2(-90, INPUT_Y),
            new Vector2(-90 + INPUT_SEP, INPUT_Y),
            new Vector2(-INPUT_SEP, INPUT_Y),
            new Vector2(0, INPUT_Y),
            new Vector2(INPUT_SEP, INPUT_Y),
            new Vector2(90 - INPUT_SEP, INPUT_Y),
            new Vector2(90, INPUT_Y),
            new Vector2(90 + INPUT_SEP, INPUT_Y)
        };
        /// <summary>
        /// Glow tints for the three unlock blocks, multiplied by each block's animated alpha in
        /// Update.
        /// </summary>
        private static readonly Color SunkenCityColor = Calc.HexToColor("49F8FF");
        private static readonly Color MoonstoneColor = Color.White;
        private static readonly Color TowerForgeColor = Calc.HexToColor("FF7749");
        private static readonly Color ThankYouColor = Calc.HexToColor("FFDB59");
        /// <summary>
        /// Resting spot of the thank-you title; UnlockSequence slides it up to here from 30 units
        /// lower.
        /// </summary>
        private static readonly Vector2 ThankYouPosition = new Vector2(0, 120);

        /// <summary>
        /// The direction sequence to enter, one letter per arrow, using the same L, R, U and D
        /// letters AddInput receives; its length of nine matches InputPositions and ends the input
        /// loop.
        /// </summary>
        private const string CODE = "RULRRDDUD";

        private Image leftInputField;
        private Image centerInputField;
        private Image rightInputField;

        /// <summary>
        /// Overlays for the input fields, transparent at creation and recolored every Update from
        /// inputGlowA, inputGlowB and inputGlowC.
        /// </summary>
        private Image leftInputFieldGlow;
        private Image centerInputFieldGlow;
        private Image rightInputFieldGlow;
        /// <summary>
        /// Shared oscillator whose Value makes both the input glows and the unlock glows pulse
        /// together.
        /// </summary>
        private SineWave glowSine;

        /// <summary>
        /// Set on a correct code so all three input fields stay lit, the same as when Ascension is
        /// already unlocked.
        /// </summary>
        private bool forceInputGlow;
        /// <summary>
        /// Current alphas of the three input-field glows, eased toward per-frame targets rather
        /// than set directly, so changes fade.
        /// </summary>
        private float inputGlowA, inputGlowB, inputGlowC;

        private Image sunkenCityGlow;
        private Image moonstoneGlow;
        private Image towerForgeGlow;
        /// <summary>
        /// Current alpha of each unlock glow; it chases its Target field below, which only
        /// StartOpen and OpenSequence raise from zero to one.
        /// </summary>
        private float sunkenCityGlowAlpha;
        private float moonstoneGlowAlpha;
        private float towerForgeGlowAlpha;
        private float sunkenCityGlowAlphaTarget;
        private float moonstoneGlowAlphaTarget;
        private float towerForgeGlowAlphaTarget;

        /// <summary>
        /// Arrow images on screen for the current attempt, in entry order; the count picks the next
        /// slot in InputPositions.
        /// </summary>
        private List<Image> inputImages;

        /// <summary>
        /// Slab sprites, created only while the box is closed; OpenSequence sets each entry to null
        /// as it flies away, and the shake loop skips null entries.
        /// </summary>
        private List<Sprite<int>> slabs;
        /// <summary>
        /// Rest positions captured at construction, so shaking offsets from a fixed point each
        /// frame instead of drifting.
        /// </summary>
        private Vector2[] slabPositions;
        private bool shakeSlabs;
        /// <summary>
        /// attemptingCode is true from the confirm press until the result is judged; canAttemptCode
        /// is false for the whole coroutine, result animation included. Both gate a new attempt.
        /// </summary>
        private bool attemptingCode;
        private bool canAttemptCode;
        /// <summary>
        /// Letters entered so far; null until the first attempt, which is why Update checks it
        /// before reading its length.
        /// </summary>
        private string input;

        /// <summary>
        /// Opacity of the full-screen black rectangle drawn in Render, driven by UnlockSequence's
        /// fade tweens.
        /// </summary>
        private float fadeAlpha;
        /// <summary>
        /// Keeps OpenSequence to at most one start per page instance, even if the page is tweened
        /// in again.
        /// </summary>
        private bool hasDoneOpenSequence;

        public ArchivesAscensionPage()
            : base("ASCENSION")
        {
            Depth = -10000;

            // Ready for an attempt from the start; Update also requires the box to be open and
            // Ascension not yet unlocked.
            canAttemptCode = true;

            leftInputField = new Image(TFGame.MenuAtlas["ascension/inputField"]);
            leftInputField.CenterOrigin();
            leftInputField.Position = new Vector2(-90, INPUT_Y);
            Add(leftInputField);

            // Each glow sits exactly over its field and starts transparent; Update sets its real
            // color from the first frame on.
            leftInputFieldGlow = new Image(TFGame.MenuAtlas["ascension/inputFieldGlow"]);
            leftInputFieldGlow.CenterOrigin();
            leftInputFieldGlow.Position = leftInputField.Position;
            leftInputFieldGlow.Color = Color.Transparent;
            Add(leftInputFieldGlow);

            centerInputField = new Image(TFGame.MenuAtlas["ascension/inputField"]);
            centerInputField.CenterOrigin();
            centerInputField.Position = new Vector2(0, INPUT_Y);
            Add(centerInputField);

            centerInputFieldGlow = new Image(TFGame.MenuAtlas["ascension/inputFieldGlow"]);
            centerInputFieldGlow.CenterOrigin();
            centerInputFieldGlow.Position = centerInputField.Position;
            centerInputFieldGlow.Color = Color.Transparent;
            Add(centerInputFieldGlow);

            rightInputField = new Image(TFGame.MenuAtlas["ascension/inputField"]);
            rightInputField.CenterOrigin();
            rightInputField.Position = new Vector2(90, INPUT_Y);
            Add(rightInputField);

            rightInputFieldGlow = new Image(TFGame.MenuAtlas["ascension/inputFieldGlow"]);
            rightInputFieldGlow.CenterOrigin();
            rightInputFieldGlow.Position = rightInputField.Position;
            rightInputFieldGlow.Color = Color.Transparent;
            Add(rightInputFieldGlow);

            // Added as a component so it advances with the page; Update reads its Value for the
            // pulsing glows.
            Add(glowSine = new SineWave(120));


            // Slabs exist only while the box is closed; when it is open at construction, slabs and
            // slabPositions stay null and shakeSlabs is never set, since OnTweenIn starts
            // OpenSequence only for a closed box.
            if (!AscensionBoxOpen)
            {
                // Slabs
                slabs = new List<Sprite<int>>();
                // Loads consecutive sprite entries AscensionSlab0, AscensionSlab1 and so on,
                // stopping at the first missing name, so the slab count follows the sprite data;
                // with no AscensionSlab0 the list is empty.
                for (int i = 0; TFGame.MenuSpriteData.Contains("AscensionSlab" + i); i++)
                {
                    Sprite<int> slab = TFGame.MenuSpriteData.GetSpriteInt("AscensionSlab" + i);
                    // Plays animation 0 only when the sprite defines any, so a slab without
                    // animations is still added.
                    if (slab.TotalAnimations > 0)
                        slab.Play(0);
                    Add(slab);
                    slabs.Add(slab);
                }
                slabPositions = new Vector2[slabs.Count];
                for (int i = 0; i < slabs.Count; i++)
                    slabPositions[i] = slabs[i].Position;
            }

            // Unlocks
            Image level = new Image(TFGame.MenuAtlas["ascension/levelBlock"]);
            level.CenterOrigin();
            // Each unlock column stacks a block, a tower icon and a transparent glow at one spot:
            // x -90, 0 and 90, lined up with the three input fields.
            level.Position = new Vector2(-90, LEVEL_Y);
            Add(level);

            level = new Image(TFGame.MenuAtlas["towerIcons/sunkenCity"]);
            level.CenterOrigin();
            level.Position = new Vector2(-90, LEVEL_Y);
            Add(level);

            // The glow copies the icon's position and starts transparent; Update tints it with
            // SunkenCityColor times sunkenCityGlowAlpha.
            sunkenCityGlow = new Image(TFGame.MenuAtlas["ascension/sunkenCity"]);
            sunkenCityGlow.CenterOrigin();
            sunkenCityGlow.Position = level.Position;
            sunkenCityGlow.Color = Color.Transparent;
            Add(sunkenCityGlow);

            level = new Image(TFGame.MenuAtlas["ascension/levelBlock"]);
            level.CenterOrigin();
            level.Position = new Vector2(0, LEVEL_Y);
            Add(level);

            level = new Image(TFGame.MenuAtlas["towerIcons/moonstone"]);
            level.CenterOrigin();
            level.Position = new Vector2(0, LEVEL_Y);
            Add(level);

            moonstoneGlow = new Image(TFGame.MenuAtlas["ascension/moonstone"]);
            moonstoneGlow.CenterOrigin();
            moonstoneGlow.Position = level.Position;
            moonstoneGlow.Color = Color.Transparent;
            Add(moonstoneGlow);

            level = new Image(TFGame.MenuAtlas["ascension/levelBlock"]);
            level.CenterOrigin();
            level.Position = new Vector2(90, LEVEL_Y);
            Add(level);

            level = new Image(TFGame.MenuAtlas["towerIcons/towerForge"]);
            level.CenterOrigin();
            level.Position = new Vector2(90, LEVEL_Y);
            Add(level);

            towerForgeGlow = new Image(TFGame.MenuAtlas["ascension/towerForge"]);
            towerForgeGlow.CenterOrigin();
            towerForgeGlow.Position = level.Position;
            towerForgeGlow.Color = Color.Transparent;
            Add(towerForgeGlow);

            // Input
            inputImages = new List<Image>();

            // An already-open box skips the reveal and sets all three glow targets directly, so
            // the glows fade in on their own in Update.
            if (AscensionBoxOpen)
                StartOpen();

            // Checked after StartOpen, so a finished save gets both the lit glows and the
            // completed code display with the thank-you title.
            if (Ascension)
                StartFinished();
        }

        public override void Update()
        {
            base.Update();

            // All six conditions must hold; setting attemptingCode at once stops a second
            // coroutine from being added on a later frame before the first clears canAttemptCode.
            if (IsFocused && canAttemptCode && !attemptingCode && AscensionBoxOpen && !Ascension && MenuInput.Confirm)
            {
                Sounds.ui_click.Play(160);
                Add(new Coroutine(AttemptCodeSequence()));
                attemptingCode = true;
                // Leaving is blocked and Back points at Archives until AttemptCodeSequence
                // restores both at its end.
                CanLeave = false;
                MainMenu.BackState = MainMenu.MenuState.Archives;
            }

            // Per-field base is -0.3 when unlit and 1 when lit; the target is base * 0.8 + 0.3 *
            // sine, so with the sine at 0 an unlit field aims at -0.24 and a lit one at 0.8.
            float unlightedAlpha = -0.3f;
            var glowA = unlightedAlpha;
            var glowB = unlightedAlpha;
            var glowC = unlightedAlpha;

            if (Ascension || forceInputGlow)
            {
                var val = 1f;
                glowA = val;
                glowB = val;
                glowC = val;
            }
            else if (attemptingCode && input != null)
            {
                // During an attempt exactly one field is lit: lengths 0 to 2 light the left, 3 to
                // 5 the center and 6 or more the right, matching the three arrows per field.
                if (input.Length < 3)
                    glowA = 1f;
                else if (input.Length < 6)
                    glowB = 1f;
                else
                    glowC = 1f;
            }

            // Approach moves each alpha by at most 0.05 times Engine.TimeMult per update; at
            // TimeMult 1, going from the unlit -0.24 to the lit 0.8 takes about 21 updates.
            inputGlowA = Calc.Approach(inputGlowA, (glowA * 0.8f + 0.3f * glowSine.Value), 0.05f * Engine.TimeMult);
            inputGlowB = Calc.Approach(inputGlowB, (glowB * 0.8f + 0.3f * glowSine.Value), 0.05f * Engine.TimeMult);
            inputGlowC = Calc.Approach(inputGlowC, (glowC * 0.8f + 0.3f * glowSine.Value), 0.05f * Engine.TimeMult);

            leftInputFieldGlow.Color = Color.White * inputGlowA;
            centerInputFieldGlow.Color = Color.White * inputGlowB;
            rightInputFieldGlow.Color = Color.White * inputGlowC;

            // Blow up unlocks
            var glowSineModify = 0.9f + 0.3f * glowSine.Value;
            // Unlock glows pulse by the factor 0.9 + 0.3 * sine and chase it at twice the input
            // glows' rate; a target of 0 keeps the alpha at 0 whatever the sine.
            sunkenCityGlowAlpha = Calc.Approach(sunkenCityGlowAlpha, (sunkenCityGlowAlphaTarget * glowSineModify), 0.1f * Engine.TimeMult);
            moonstoneGlowAlpha = Calc.Approach(moonstoneGlowAlpha, (moonstoneGlowAlphaTarget * glowSineModify), 0.1f * Engine.TimeMult);
            towerForgeGlowAlpha = Calc.Approach(towerForgeGlowAlpha, (towerForgeGlowAlphaTarget * glowSineModify), 0.1f * Engine.TimeMult);

            sunkenCityGlow.Color = SunkenCityColor * sunkenCityGlowAlpha;
            moonstoneGlow.Color = MoonstoneColor * moonstoneGlowAlpha;
            towerForgeGlow.Color = TowerForgeColor * towerForgeGlowAlpha;

            // Shake slabs
            if (shakeSlabs)
                for (int i = 0; i < slabs.Count; i++)
                    if (slabs[i] != null)
                        slabs[i].Position = slabPositions[i] + Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2);
        }

        public override void Render()
        {
            base.Render();

            // The prompt shows under the fields only when Update would accept a confirm press,
            // apart from focus.
            if (canAttemptCode && !attemptingCode && AscensionBoxOpen && !Ascension)
            {
                Draw.TextureCentered(MenuButtons.Confirm, new Vector2(X, Y + INPUT_Y + 30), Color.White);
                Draw.OutlineTextCentered(TFGame.Font, "SOLVE CIPHER", new Vector2(X, Y + INPUT_Y + 42), Color.White, Color.Black);
            }

            // Covers 320 by 240 from the origin in black at fadeAlpha, hiding the page during
            // UnlockSequence's transitions.
            if (fadeAlpha > 0)
                Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);
        }

        public override void OnTweenIn()
        {
            // Runs the reveal only for a closed box without Ascension; an open box gets its lit
            // state from StartOpen in the constructor instead.
            if (!Ascension && !AscensionBoxOpen && !hasDoneOpenSequence)
            {
                hasDoneOpenSequence = true;
                Add(new Coroutine(OpenSequence()));
            }
        }

        /// <summary>
        /// Rebuilds the solved state for a save that has Ascension: all nine arrows are added
        /// without wiggle, so input ends up equal to CODE and the arrows stay transparent until
        /// SetInputImageColor paints them CorrectColor, then the thank-you title is placed at rest.
        /// </summary>
        private void StartFinished()
        {
            // Create default
            foreach (char dir in CODE)
                AddInput(dir, false);
            SetInputImageColor(CorrectColor);

            // Create Thank You
            Image thankYou = new Image(TFGame.MenuAtlas["menuTitles/ThankYou"]);
            thankYou.CenterOrigin();
            thankYou.Position = ThankYouPosition;
            Add(thankYou);
        }

        /// <summary>
        /// Sets only the targets; the alphas rise from zero in Update, so even an already-open box
        /// shows a short fade-in.
        /// </summary>
        private void StartOpen()
        {
            // Blow up unlocks
            sunkenCityGlowAlphaTarget = 1f;
            moonstoneGlowAlphaTarget = 1f;
            towerForgeGlowAlphaTarget = 1f;
        }

        /// <summary>
        /// Does nothing unless at least one unlock is earned. Glows light one at a time in the
        /// fixed order SunkenCity, Moonstone, TowerForge, each with its sound and a pause, skipping
        /// unearned ones. Only with all three earned do the slabs shake and fly off and the box
        /// flag get saved; otherwise leaving is simply re-enabled and the box stays closed.
        /// </summary>
        private IEnumerator OpenSequence()
        {
            // Roll glows
            if (SunkenCity || Moonstone || TowerForge)
            {
                // Keeps the player on the page until the sequence finishes; both values are
                // restored at the end of this block.
                CanLeave = false;
                MainMenu.BackState = MainMenu.MenuState.Archives;

                yield return LEVEL_Y;
                if (SunkenCity)
                {
                    Sounds.sfx_runeLight1.Play(160);
                    sunkenCityGlowAlphaTarget = 1f;
                    yield return LEVEL_Y;
                }
                if (Moonstone)
                {
                    Sounds.sfx_runeLight2.Play(160);
                    moonstoneGlowAlphaTarget = 1f;
                    yield return LEVEL_Y;
                }
                if (TowerForge)
                {
                    Sounds.sfx_runeLight3.Play(160);
                    towerForgeGlowAlphaTarget = 1f;
                    yield return LEVEL_Y;
                }
                
                // Shake slabs
                if (SunkenCity && Moonstone && TowerForge)
                {
                    yield return 60;
                    Sounds.sfx_unlockBoxOpen.Play(160);
                    MenuInput.RumbleAll(0.5f, 180);
                
                    // From here Update jitters every non-null slab around its stored rest position
                    // each frame.
                    shakeSlabs = true;
                    yield return 120;

                    // Slabs fly off!
                    for (int i = 0; i < slabs.Count; i++)
                    {
                        var slab = slabs[i];
                        var start = slab.Position;
                        // Pushes the slab along the direction from (160,120) to its position plus
                        // the page Position, with SafeNormalize(40f) giving that direction at
                        // length 40, so slabs scatter outward from that point.
                        var end = start + (start + Position - new Vector2(160, 120)).SafeNormalize(40f);
                        // Over 60 with CubeOut easing, the slab both fades to transparent and
                        // slides to its end point.
                        var move = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
                        move.OnUpdate = (Tween t) =>
                        {
                            slab.Color = Color.White * (1f - t.Eased);
                            slab.Position = Vector2.Lerp(start, end, t.Eased);
                        };
                        Add(move);
                        // Clearing the slot stops the shake loop from overwriting the position the
                        // tween sets; the tween still reaches the slab through the captured
                        // variable.
                        slabs[i] = null;

                        // Each slab starts 20 after the previous one, so they leave in list order.
                        yield return 20;
                    }

                    // Unlock box
                    AscensionBoxOpen = true;
                }

                // Reached whether or not the box opened, so leaving is restored in both cases.
                CanLeave = true;
                MainMenu.BackState = MainMenu.MenuState.Main;
            }
        }

        /// <summary>
        /// Reads one direction per pass until nine letters are in or Back is pressed. Left is
        /// checked before Right, Up and Down, so a pass with several presses records only the first
        /// in that order; the pause of 5 after each letter keeps a held press from repeating every
        /// frame. Three outcomes follow: exact match, a full but wrong entry, or an early exit by
        /// Back, handled by the final else.
        /// </summary>
        private IEnumerator AttemptCodeSequence()
        {
            // Input locked so player can't spam confirm
            canAttemptCode = false;
            // Reset to empty so length checks start at zero; arrows from an earlier attempt were
            // already taken out of inputImages by ClearInput.
            input = "";
            while (input.Length < CODE.Length)
            {
                if (MenuInput.Back)
                    break;

                if (MenuInput.Left)
                {
                    Sounds.ui_dpadInputLeft.Play(160);
                    AddInput('L', true);
                    yield return 5;
                }
                else if (MenuInput.Right)
                {
                    Sounds.ui_dpadInputRight.Play(160);
                    AddInput('R', true);
                    yield return 5;
                }
                else if (MenuInput.Up)
                {
                    Sounds.ui_dpadInputUp.Play(160);
                    AddInput('U', true);
                    yield return 5;
                }
                else if (MenuInput.Down)
                {
                    Sounds.ui_dpadInputDown.Play(160);
                    AddInput('D', true);
                    yield return 5;
                }

                yield return 0;
            }

            // A match keeps the arrows on screen in CorrectColor and then hands over to
            // UnlockSequence.
            if (input == CODE)
            {
                yield return LEVEL_Y;
                MenuInput.RumbleAll(1f, 20);

                // Victory!
                Sounds.sfx_unlockSequenceCorrect.Play(160);
                attemptingCode = false;
                // Keeps all three fields lit, since attemptingCode is now false and Update would
                // otherwise treat every field as unlit.
                forceInputGlow = true;
                SetInputImageColor(CorrectColor);

                yield return UnlockSequence();
            }
            else if (input.Length >= CODE.Length)
            {
                // A full-length wrong entry flashes WrongColor, holds for 60, then fades the
                // arrows out.
                yield return LEVEL_Y;
                Sounds.sfx_unlockSequenceIncorrect.Play(160);
                attemptingCode = false;

                // Bad DUCK
                SetInputImageColor(WrongColor);
                yield return 60;
                ClearInput();
            }
            else
            {
                // Back pressed before nine letters: the same red flash but only a pause of 5
                // before clearing; input keeps the partial letters until the next attempt resets
                // it.
                Sounds.ui_clickBack.Play(160);
                attemptingCode = false;

                SetInputImageColor(WrongColor);
                yield return 5;
                ClearInput();
            }

            // Return input
            canAttemptCode = true;
            CanLeave = true;
            MainMenu.BackState = MainMenu.MenuState.Main;
        }

        /// <summary>
        /// Appends the letter to input and shows the arrow texture named after it at the slot given
        /// by the current arrow count. Typed arrows (wiggle true) pulse in scale and fade from
        /// transparent to EnterColor over 5; with wiggle false the arrow stays transparent until a
        /// caller colors it, as StartFinished does.
        /// </summary>
        private void AddInput(char dir, bool wiggle)
        {
            input += dir;

            Image arrow = new Image(TFGame.MenuAtlas["ascension/" + dir]);
            arrow.CenterOrigin();
            arrow.Color = Color.Transparent;
            arrow.Position = InputPositions[inputImages.Count];
            Add(arrow);

            if (wiggle)
            {
                // Scale is 1 + 0.1 * v, so a wiggler value of 1 draws the arrow at 110%.
                Wiggler w = Wiggler.Create(60, 2, null, (float v) =>
                {
                    arrow.Scale = Vector2.One * (1f + 0.1f * v);
                }, true, true);
                Add(w);
                Tween t = Tween.Create(Tween.TweenMode.Oneshot, null, 5, true);
                t.OnUpdate = (Tween t2) =>
                {
                    arrow.Color = EnterColor * t2.Eased;
                };
                Add(t);
            }

            // Added to the list only after positioning, so the next call takes the next slot.
            inputImages.Add(arrow);
        }

        /// <summary>
        /// Fades every arrow out from its current color, longer further along: the first over 15,
        /// the ninth over 15 + 5 * 8 = 55, removing each image when its tween completes. The list
        /// is emptied at once, so a new attempt starts at slot 0 while old arrows may still be
        /// fading.
        /// </summary>
        private void ClearInput()
        {
            for (int i = 0; i < inputImages.Count; i++)
            {
                Image image = inputImages[i];
                // Captured per image so each fade starts from that arrow's own tint at the moment
                // of clearing.
                Color color = image.Color;
                Tween move = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 15 + 5 * i, true);
                move.OnUpdate = (Tween t) =>
                {
                    image.Color = color * (1f - t.Eased);
                };
                move.OnComplete = (Tween t) =>
                {
                    Remove(image);
                };
                Add(move);
            }
            inputImages.Clear();
        }

        /// <summary>
        /// Recolors only arrows currently in inputImages; arrows already handed to ClearInput's
        /// fades are left alone.
        /// </summary>
        private void SetInputImageColor(Color color)
        {
            foreach (Image image in inputImages)
                image.Color = color;
        }


        /// <summary>
        /// Plays the unlock cutscene: black fade, the map panned between two tower themes, reveal
        /// and shake, the unlock icon, then a fade back to the menu with new music and the sliding
        /// thank-you title. Each fade is a 20-long tween on fadeAlpha, and the pause after it lets
        /// it finish before the next step.
        /// </summary>
        private IEnumerator UnlockSequence()
        {
            // Fade to black and wait for muuuusiiiiiccccc~~~~~
            {
                Music.Stop();
                yield return 180;

                // Fades to black; the map is added only once the screen is covered.
                var fade = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
                fade.OnUpdate = (Tween t) =>
                {
                    fadeAlpha = t.Eased;
                };
                Add(fade);

                yield return 20;

                // Play unlock sound
                Sounds.sfx_unlockAscension.Play(160);

                // Add map
                var map = new MapRenderer(false);
                map.Offset = Vector2.Zero;
                // Starts on the clamped map position of the first versus tower, the same point the
                // pan below starts from, so there is no jump.
                map.Origin = MapScene.ClampCamera(GameData.VersusTowers[0].Theme.MapPosition);
                Add(map);

                fade = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
                fade.OnUpdate = (Tween t) =>
                {
                    fadeAlpha = 1 - t.Eased;
                };
                Add(fade);

                yield return 20;

                // Pan out from Sunken City to overworld
                var panOut = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineInOut, 120, true);
                // The pan lasts 120 with SineInOut easing between the clamped positions of tower
                // entries 0 and 11; the pause of 180 after it leaves 60 once it ends.
                panOut.OnUpdate = (Tween t) =>
                {
                    map.Origin = Vector2.Lerp(
                        MapScene.ClampCamera(GameData.VersusTowers[0].Theme.MapPosition),
                        MapScene.ClampCamera(GameData.VersusTowers[11].Theme.MapPosition), t.Eased);
                };
                Add(panOut);
                yield return 180;

                // Reveal and then wait a lil
                map.RevealAscension();
                yield return 290;

                // Dramatic shake
                map.Shake(60);
                MenuInput.RumbleAll(1f, 90);
                yield return 110;

                // Unlock Ascension icon
                UnlockTowerIcon unlock = new UnlockTowerIcon(11, map, LayerIndex);
                unlock.Position = new Vector2(160, 100);
                Scene.Add(unlock);
                while (!unlock.Finished)
                    yield return 0;
                yield return 120;

                // Fade back to menu
                fade = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
                fade.OnUpdate = (Tween t) =>
                {
                    fadeAlpha = t.Eased;
                };
                Add(fade);

                yield return 20;

                // Removed while the screen is fully black, so the switch back to the menu is
                // hidden.
                Remove(map);
                fade = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
                fade.OnUpdate = (Tween t) =>
                {
                    fadeAlpha = 1 - t.Eased;
                };
                Add(fade);

                yield return LEVEL_Y;

                MainMenu.Background.AscensionTransition();

                Music.PlayImmediate("AltTitle");
                yield return LEVEL_Y;

                // Thank you for playing!
                Image thankYou = new Image(TFGame.MenuAtlas["menuTitles/ThankYou"]);
                thankYou.CenterOrigin();
                thankYou.Position = ThankYouPosition;
                thankYou.Color = Color.Transparent;
                Add(thankYou);

                Tween slide = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 90, true);
                // Slides the title up from 30 below its rest spot while its alpha rises from 0 to
                // 1, over 90 with CubeOut easing.
                slide.OnUpdate = delegate (Tween t)
                {
                    thankYou.Position = Vector2.Lerp(
                        ThankYouPosition + new Vector2(0, 30), ThankYouPosition, t.Eased);
                    thankYou.Color = Color.White * t.Eased;
                };
                Add(slide);

                yield return 180;

                // Only enable when thank you screen has shown.
                MainMenu.State = MainMenu.MenuState.Main;
            }
        }

        /// <summary>
        /// Unlock flags are read from the save on each access, not cached in the page.
        /// </summary>
        private bool SunkenCity
        {
            get { return SaveData.Instance.Unlocks.SunkenCity; }
        }

        private bool Moonstone
        {
            get { return SaveData.Instance.Unlocks.Moonstone; }
        }

        private bool TowerForge
        {
            get { return SaveData.Instance.Unlocks.TowerForge; }
        }

        /// <summary>
        /// Ascension and AscensionBoxOpen also write through to SaveData.Instance.Unlocks, so an
        /// assigned value lands in the shared save object rather than in this page.
        /// </summary>
        private bool Ascension
        {
            get { return SaveData.Instance.Unlocks.Ascension; }
            set { SaveData.Instance.Unlocks.Ascension = value; }
        }

        private bool AscensionBoxOpen
        {
            get { return SaveData.Instance.Unlocks.AscensionBoxOpen; }
            set { SaveData.Instance.Unlocks.AscensionBoxOpen = value; }
        }
    }
}
