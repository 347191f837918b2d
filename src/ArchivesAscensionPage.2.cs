/*
 * Runs the Ascension archives page: three tower icons glow for the towers the save marks as
 * unlocked, a box of slab sprites opens once all three are lit, and after that a nine-direction
 * cipher can be entered. OnTweenIn starts OpenSequence at most once per page instance; it lights
 * each unlocked icon in turn and, when all three are unlocked, shakes and lifts the slabs and
 * stores AscensionBoxOpen. Confirm in Update starts AttemptCodeSequence, which feeds d-pad presses
 * through AddInput into the shared input string and inputImages list, then compares them with CODE
 * and either runs UnlockSequence or fades the entries out with ClearInput. Each Update eases glow
 * alphas from the shared flags and targets, and Render draws the prompt and a black fade on top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class ArchivesAscensionPage : ArchivesPage
    {

        /// <summary>
        /// Spacing between the three slots inside each input group; InputPositions puts slots at a
        /// group's centre minus this, at the centre, and at the centre plus this.
        /// </summary>
        private const int INPUT_SEP = 24;
        private const int INPUT_Y = 55;
        private const int LEVEL_Y = 30;

        private readonly static Color EnterColor = Calc.HexToColor("FFD677");
        private readonly static Color WrongColor = Calc.HexToColor("FF4C52");
        private readonly static Color CorrectColor = Calc.HexToColor("7FFFE7");
        /// <summary>
        /// Nine slots, indexed by how many entries exist, in three groups of three centred at x =
        /// -90, 0 and 90 under the three input fields. For example, the fifth entry (index 4) lands
        /// at (0, 55). More than nine entries would index past the end, so input never grows beyond
        /// CODE's length.
        /// </summary>
        private readonly static Vector2[] InputPositions = new Vector2[]
        {
            new Vector2(-90f - INPUT_SEP, INPUT_Y),
            new Vector2(-90f, INPUT_Y),
            new Vector2(-90f + INPUT_SEP, INPUT_Y),
            new Vector2(-INPUT_SEP, INPUT_Y),
            new Vector2(0f, INPUT_Y),
            new Vector2(INPUT_SEP, INPUT_Y),
            new Vector2(90f - INPUT_SEP, INPUT_Y),
            new Vector2(90f, INPUT_Y),
            new Vector2(90f + INPUT_SEP, INPUT_Y)
        };

        private readonly static Color SunkenCityColor = Calc.HexToColor("49F8FF");
        private readonly static Color MoonstoneColor = Color.White;
        private readonly static Color TowerForgeColor = Calc.HexToColor("FF7749");
        private readonly static Color ThankYouColor = Calc.HexToColor("FFDB59");
        private readonly static Vector2 ThankYouPosition = new Vector2(0, 120);

        private Image leftInputField;
        private Image centerInputField;
        private Image rightInputField;
        private Image leftInputFieldGlow;
        private Image centerInputFieldGlow;
        private Image rightInputFieldGlow;
        /// <summary>
        /// One pulse shared by the input-field glows and the tower-icon glows, so both breathe
        /// together.
        /// </summary>
        private SineWave glowSine;
        /// <summary>
        /// Keeps all three fields lit after a correct code. The per-group glow only applies while
        /// attemptingCode is set, and that flag is cleared once the result is known.
        /// </summary>
        private bool forceInputGlow;
        /// <summary>
        /// Current eased alphas of the left, centre and right field glows, written to the glow
        /// images each Update.
        /// </summary>
        private float inputGlowA;
        private float inputGlowB;
        private float inputGlowC;

        private Image sunkenCityGlow;
        private Image moonstoneGlow;
        private Image towerForgeGlow;
        private float sunkenCityGlowAlpha;
        private float moonstoneGlowAlpha;
        private float towerForgeGlowAlpha;
        /// <summary>
        /// Targets of 0 or 1, set by StartOpen or OpenSequence; Update eases each alpha toward its
        /// target times the pulse.
        /// </summary>
        private float sunkenCityGlowAlphaTarget;
        private float moonstoneGlowAlphaTarget;
        private float towerForgeGlowAlphaTarget;

        private List<Image> inputImages;
        /// <summary>
        /// Built only when the box was closed at construction. Each entry is set to null as its
        /// slab is lifted away, which is why the shake loop checks for null.
        /// </summary>
        private List<Sprite<int>> slabs;
        /// <summary>
        /// Home positions captured at load, so each shake frame jitters from a fixed spot instead
        /// of drifting.
        /// </summary>
        private Vector2[] slabPositions;
        private bool shakeSlabs;
        /// <summary>
        /// True from the Confirm press until the result is known; it selects which input field
        /// glows.
        /// </summary>
        private bool attemptingCode;
        /// <summary>
        /// False for the whole attempt, including the result display, so the prompt and Confirm
        /// stay blocked even after attemptingCode is cleared.
        /// </summary>
        private bool canAttemptCode;
        private float fadeAlpha;
        private bool hasDoneOpenSequence;
        /// <summary>
        /// Directions entered so far as the letters L, R, U and D. It is null until the first
        /// attempt or AddInput, and C# concatenation treats null as empty, so StartFinished can
        /// append to it directly.
        /// </summary>
        private string input;

        /// <summary>
        /// Compared whole against input. Its letters double as the image names AddInput loads from
        /// "ascension/" + letter.
        /// </summary>
        private const string CODE = "RULRRDDUD";

        public ArchivesAscensionPage()
            : base("ASCENSION")
        {
            Depth = -10000;
            canAttemptCode = true;

            //Inputs
            Add(leftInputField = new Image(TFGame.MenuAtlas["ascension/inputField"]));
            leftInputField.CenterOrigin();
            leftInputField.Position = new Vector2(-90f, INPUT_Y);
            Add(leftInputFieldGlow = new Image(TFGame.MenuAtlas["ascension/inputFieldGlow"]));
            leftInputFieldGlow.CenterOrigin();
            leftInputFieldGlow.Position = leftInputField.Position;
            // Glows start invisible; Update takes over their colour from the first frame.
            leftInputFieldGlow.Color = Color.Transparent;
            Add(centerInputField = new Image(TFGame.MenuAtlas["ascension/inputField"]));
            centerInputField.CenterOrigin();
            centerInputField.Position = new Vector2(0f, INPUT_Y);
            Add(centerInputFieldGlow = new Image(TFGame.MenuAtlas["ascension/inputFieldGlow"]));
            centerInputFieldGlow.CenterOrigin();
            centerInputFieldGlow.Position = centerInputField.Position;
            centerInputFieldGlow.Color = Color.Transparent;
            Add(rightInputField = new Image(TFGame.MenuAtlas["ascension/inputField"]));
            rightInputField.CenterOrigin();
            rightInputField.Position = new Vector2(90f, INPUT_Y);
            Add(rightInputFieldGlow = new Image(TFGame.MenuAtlas["ascension/inputFieldGlow"]));
            rightInputFieldGlow.CenterOrigin();
            rightInputFieldGlow.Position = rightInputField.Position;
            rightInputFieldGlow.Color = Color.Transparent;
            Add(glowSine = new SineWave(120));

            //Box
            if (!AscensionBoxOpen)
            {
                slabs = new List<Sprite<int>>();
                // The slab count comes from the sprite data: keys AscensionSlab0, 1, 2 and so on
                // are loaded until the first missing index.
                for (int i = 0; TFGame.MenuSpriteData.Contains("AscensionSlab" + i); i++)
                {
                    Sprite<int> slab = TFGame.MenuSpriteData.GetSpriteInt("AscensionSlab" + i);
                    if (slab.TotalAnimations > 0)
                    {
                        slab.Play(0, false);
                    }
                    Add(slab);
                    slabs.Add(slab);
                }
                // Record where each slab starts so shaking and lifting work from the original
                // layout.
                slabPositions = new Vector2[slabs.Count];
                for (int i = 0; i < slabs.Count; i++)
                {
                    slabPositions[i] = slabs[i].Position;
                }
            }

            //Tower Icons
            Image levelBlock = new Image(TFGame.MenuAtlas["ascension/levelBlock"]);
            levelBlock.CenterOrigin();
            levelBlock.Position = new Vector2(-90f, LEVEL_Y);
            Add(levelBlock);

            Image towerIcon = new Image(TFGame.MenuAtlas["towerIcons/sunkenCity"]);
            towerIcon.CenterOrigin();
            towerIcon.Position = new Vector2(-90f, LEVEL_Y);
            Add(towerIcon);
            sunkenCityGlow = new Image(TFGame.MenuAtlas["ascension/sunkenCity"]);
            sunkenCityGlow.CenterOrigin();
            sunkenCityGlow.Position = towerIcon.Position;
            sunkenCityGlow.Color = Color.Transparent;
            Add(sunkenCityGlow);

            levelBlock = new Image(TFGame.MenuAtlas["ascension/levelBlock"]);
            levelBlock.CenterOrigin();
            levelBlock.Position = new Vector2(0, LEVEL_Y);
            Add(levelBlock);

            towerIcon = new Image(TFGame.MenuAtlas["towerIcons/moonstone"]);
            towerIcon.CenterOrigin();
            towerIcon.Position = new Vector2(0, LEVEL_Y);
            Add(towerIcon);
            moonstoneGlow = new Image(TFGame.MenuAtlas["ascension/moonstone"]);
            moonstoneGlow.CenterOrigin();
            moonstoneGlow.Position = towerIcon.Position;
            moonstoneGlow.Color = Color.Transparent;
            Add(moonstoneGlow);

            levelBlock = new Image(TFGame.MenuAtlas["ascension/levelBlock"]);
            levelBlock.CenterOrigin();
            levelBlock.Position = new Vector2(90f, LEVEL_Y);
            Add(levelBlock);

            towerIcon = new Image(TFGame.MenuAtlas["towerIcons/towerForge"]);
            towerIcon.CenterOrigin();
            towerIcon.Position = new Vector2(90f, LEVEL_Y);
            Add(towerIcon);
            towerForgeGlow = new Image(TFGame.MenuAtlas["ascension/towerForge"]);
            towerForgeGlow.CenterOrigin();
            towerForgeGlow.Position = towerIcon.Position;
            towerForgeGlow.Color = Color.Transparent;
            Add(towerForgeGlow);

            //Inputs
            inputImages = new List<Image>();

            //Opening sequence start
            if (AscensionBoxOpen)
            {
                // A box opened earlier skips the staged lighting; all three icons just ease up to
                // full glow.
                StartOpen();
            }
            //Ascension sequence start
            if (Ascension)
            {
                // Already ascended: show the solved code and the thank-you image immediately, with
                // no sequence.
                StartFinished();
            }
        }

        public override void Update()
        {
            base.Update();

            // Only one attempt at a time: attemptingCode is set in the same pass, and the
            // coroutine clears canAttemptCode when it starts.
            if (IsFocused && canAttemptCode && !attemptingCode && AscensionBoxOpen && !Ascension && MenuInput.Confirm)
            {
                Sounds.ui_click.Play();
                Add(new Coroutine(AttemptCodeSequence()));
                attemptingCode = true;
                // Leaving is locked during input because the sequence itself reads Back to cancel
                // the attempt.
                CanLeave = false;
                MainMenu.BackState = MainMenu.MenuState.Archives;
            }

            //Update input glow
            float glowMin = -0.3f;
            float glowTargetA, glowTargetB, glowTargetC;
            // Unlit fields aim at -0.3 × 0.8 = -0.24 plus the pulse, so they sit dark while a lit
            // field aims near 0.8.
            glowTargetC = glowTargetB = glowTargetA = glowMin;
            if (Ascension || forceInputGlow)
            {
                float g = 1f;
                glowTargetC = glowTargetB = glowTargetA = g;
            } 
            else if (attemptingCode && input != null)
            {
                // The lit field is the group the next entry goes into. Lengths 0–2 light the left
                // field, 3–5 the centre and 6 or more the right; after four entries the centre
                // glows and the fifth lands in slot 4.
                if (input.Length < 3)
                {
                    glowTargetA = 1f;
                }
                else if (input.Length < 6)
                {
                    glowTargetB = 1f;
                }
                else
                {
                    glowTargetC = 1f;
                }
            }
            // Each alpha moves at most 0.05 per unit of TimeMult, so going from 0 to 0.8 takes 16
            // steps at TimeMult 1.
            inputGlowA = Calc.Approach(inputGlowA, glowTargetA * 0.8f + 0.3f * glowSine.Value, 0.05f * Engine.TimeMult);
            inputGlowB = Calc.Approach(inputGlowB, glowTargetB * 0.8f + 0.3f * glowSine.Value, 0.05f * Engine.TimeMult);
            inputGlowC = Calc.Approach(inputGlowC, glowTargetC * 0.8f + 0.3f * glowSine.Value, 0.05f * Engine.TimeMult);
            leftInputFieldGlow.Color = Color.White * inputGlowA;
            centerInputFieldGlow.Color = Color.White * inputGlowB;
            rightInputFieldGlow.Color = Color.White * inputGlowC;

            //Update tower glow
            float towerGlowPulse = 0.9f + 0.3f * glowSine.Value;
            // Targets of 0 keep an icon dark whatever the pulse. A target of 1 swings around 0.9,
            // approached at twice the input-glow rate.
            sunkenCityGlowAlpha = Calc.Approach(sunkenCityGlowAlpha, sunkenCityGlowAlphaTarget * towerGlowPulse, 0.1f * Engine.TimeMult);
            moonstoneGlowAlpha = Calc.Approach(moonstoneGlowAlpha, moonstoneGlowAlphaTarget * towerGlowPulse, 0.1f * Engine.TimeMult);
            towerForgeGlowAlpha = Calc.Approach(towerForgeGlowAlpha, towerForgeGlowAlphaTarget * towerGlowPulse, 0.1f * Engine.TimeMult);
            sunkenCityGlow.Color = SunkenCityColor * sunkenCityGlowAlpha;
            moonstoneGlow.Color = MoonstoneColor * moonstoneGlowAlpha;
            towerForgeGlow.Color = TowerForgeColor * towerForgeGlowAlpha;

            //Shake slabs
            if (shakeSlabs)
            {
                // shakeSlabs is never reset, so this loop keeps running after lift-out; the null
                // check skips slabs now owned by their lift tweens.
                for (int i = 0; i < slabs.Count; i++)
                {
                    if (slabs[i] != null)
                    {
                        // The offset is recomputed from the home position every Update, so the
                        // jitter never accumulates.
                        slabs[i].Position = slabPositions[i] + Calc.Range(Calc.Random, -Vector2.One, Vector2.One * 2);
                    }
                }
            }
        }

        public override void Render()
        {
            base.Render();

            //Attempt code button
            if (canAttemptCode && !attemptingCode && AscensionBoxOpen && !Ascension)
            {
                // Same conditions as starting an attempt in Update, minus focus, so the prompt
                // appears whenever Confirm would be accepted on a focused page.
                Draw.TextureCentered(MenuButtons.Confirm, new Vector2(X, Y + INPUT_Y + 30f), Color.White);
                Draw.OutlineTextCentered(TFGame.Font, "SOLVE CIPHER", new Vector2(X, Y + INPUT_Y + 42f), Color.White, Color.Black);
            }

            //Fade
            if (fadeAlpha > 0)
            {
                // Drawn from the origin rather than from the page position, so it covers the whole
                // 320×240 area over the page and the map.
                Draw.Rect(0, 0, 320, 240, Color.Black * fadeAlpha);
            }
        }

        public override void OnTweenIn()
        {
            //Opening sequence start
            if (!Ascension && !AscensionBoxOpen && !hasDoneOpenSequence)
            {
                // The flag prevents the sequence from replaying each time this page instance
                // tweens back in.
                hasDoneOpenSequence = true;
                Add(new Coroutine(OpenSequence()));
            }
        }

        private void StartFinished()
        {
            //Fill inputs
            foreach (char c in CODE)
            {
                // No wiggle, so each image stays transparent until SetInputImageColor below paints
                // the whole code as correct.
                AddInput(c, false);
            }
            SetInputImageColor(CorrectColor);

            //Thank you image
            Image image = new Image(TFGame.MenuAtlas["menuTitles/ThankYou"]);
            image.CenterOrigin();
            image.Position = ThankYouPosition;
            Add(image);
        }

        private void StartOpen()
        {
            sunkenCityGlowAlphaTarget = 1f;
            moonstoneGlowAlphaTarget = 1f;
            towerForgeGlowAlphaTarget = 1f;
        }

        private IEnumerator OpenSequence()
        {
            // With nothing unlocked there is nothing to light, and leaving stays allowed.
            if (SunkenCity || Moonstone || TowerForge)
            {
                CanLeave = false;
                MainMenu.BackState = MainMenu.MenuState.Archives;

                // Reuses LEVEL_Y (30) as a pause length, here and after each icon lights.
                yield return LEVEL_Y;

                if (SunkenCity)
                {
                    Sounds.sfx_runeLight1.Play();
                    sunkenCityGlowAlphaTarget = 1f;
                    yield return LEVEL_Y;
                }

                if (Moonstone)
                {
                    Sounds.sfx_runeLight2.Play();
                    moonstoneGlowAlphaTarget = 1f;
                    yield return LEVEL_Y;
                }

                if (TowerForge)
                {
                    Sounds.sfx_runeLight3.Play();
                    towerForgeGlowAlphaTarget = 1f;
                    yield return LEVEL_Y;
                }

                // Only a full set opens the box; a partial set just leaves its icons glowing and
                // unlocks leaving again.
                if (SunkenCity && Moonstone && TowerForge)
                {
                    yield return 60;

                    //Shake and unhinge box!
                    Sounds.sfx_unlockBoxOpen.Play();
                    MenuInput.RumbleAll(0.5f, 180);
                    shakeSlabs = true;
                    // The slabs jitter through this wait before lift-out begins.
                    yield return 120;

                    //Lift out the slabs
                    for (int i = 0; i < slabs.Count; i++)
                    {
                        Sprite<int> slab = slabs[i];
                        Vector2 start = slab.Position;
                        // Each slab moves 40 units away from the point (160, 120) along the line
                        // from it to the slab's absolute position. For example, a slab at absolute
                        // (200, 120) ends 40 units further right.
                        Vector2 end = start + Calc.SafeNormalize(start + Position - new Vector2(160, 120), 40);
                        Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, true);
                        tween.OnUpdate = delegate(Tween t)
                        {
                            slab.Color = Color.White * (1f - t.Eased);
                            slab.Position = Vector2.Lerp(start, end, t.Eased);
                        };
                        Add(tween);
                        // The tween now owns this slab, and the null entry stops the shake loop
                        // from moving it. Lifts start 20 apart while each lasts 60, so they
                        // overlap.
                        slabs[i] = null;
                        yield return 20;
                    }

                    // Written to the save data, so later constructions skip the box and go
                    // straight to StartOpen.
                    AscensionBoxOpen = true;
                }

                // Restores normal leaving whether or not the box opened.
                CanLeave = true;
                MainMenu.BackState = MainMenu.MenuState.Main;
            }
        }

        private IEnumerator AttemptCodeSequence()
        {

            // A fresh empty string each attempt, so letters left from the previous try never
            // count.
            canAttemptCode = false;
            input = "";

            while (input.Length < CODE.Length)
            {
                // One input per pass, with priority Back, Left, Right, Up, Down; Back cancels with
                // whatever has been entered.
                if (MenuInput.Back)
                {
                    break;
                }
                else if (MenuInput.Left)
                {
                    Sounds.ui_dpadInputLeft.Play();
                    AddInput('L', true);
                    // Short pause after an accepted press so one press isn't read on consecutive
                    // frames.
                    yield return 5;
                }
                else if (MenuInput.Right)
                {
                    Sounds.ui_dpadInputRight.Play();
                    AddInput('R', true);
                    yield return 5;
                }
                else if (MenuInput.Up)
                {
                    Sounds.ui_dpadInputUp.Play();
                    AddInput('U', true);
                    yield return 5;
                }
                else if (MenuInput.Down)
                {
                    Sounds.ui_dpadInputDown.Play();
                    AddInput('D', true);
                    yield return 5;
                }
                // Yields every pass so the loop waits for input across frames instead of spinning.
                yield return 0;
            }

            // Three outcomes: an exact match, a full but wrong code, or a cancel with fewer than
            // nine entries.
            if (input == CODE)
            {
                yield return LEVEL_Y;
                MenuInput.RumbleAll(1f, 20);
                Sounds.sfx_unlockSequenceCorrect.Play();
                // Cleared before the nested UnlockSequence runs; forceInputGlow keeps all fields
                // lit in its place.
                attemptingCode = false;
                forceInputGlow = true;
                SetInputImageColor(CorrectColor);
                yield return UnlockSequence();
            }
            else if (input.Length >= CODE.Length)
            {
                yield return LEVEL_Y;
                Sounds.sfx_unlockSequenceIncorrect.Play();
                attemptingCode = false;
                SetInputImageColor(WrongColor);
                yield return 60;
                ClearInput();
            }
            else
            {
                // Cancelled by Back. The red flash and clear are quicker than the full-length
                // failure, and with no entries both are no-ops.
                Sounds.ui_clickBack.Play();
                attemptingCode = false;
                SetInputImageColor(WrongColor);
                yield return 5;
                ClearInput();
            }

            // Reached only after UnlockSequence has fully finished, or after the entries are
            // cleared.
            canAttemptCode = true;
            CanLeave = true;
            MainMenu.BackState = MainMenu.MenuState.Main;
        }

        private void AddInput(char dir, bool wiggle)
        {
            input = input + dir;
            Image image = new Image(TFGame.MenuAtlas["ascension/" + dir]);
            image.CenterOrigin();
            // Starts invisible. With wiggle it fades to EnterColor; without it the caller must set
            // a colour.
            image.Color = Color.Transparent;
            // The slot is the current image count, so after ClearInput new entries restart at the
            // left even while old images are still fading.
            image.Position = InputPositions[inputImages.Count];
            Add(image);
            if (wiggle)
            {
                // Scale bounces around 1 by up to 10% of the wiggle value, while a 5-long tween
                // fades the arrow in.
                Wiggler wiggler = Wiggler.Create(60, 2f, null, delegate(float v)
                {
                    image.Scale = Vector2.One * (1f + 0.1f * v);
                }, true, true);
                Add(wiggler);
                Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 5, true);
                tween.OnUpdate = delegate(Tween t)
                {
                    image.Color = EnterColor * t.Eased;
                };
                Add(tween);
            }
            inputImages.Add(image);
        }

        private void ClearInput()
        {
            for (int i = 0; i < inputImages.Count; i++)
            {
                Image image = inputImages[i];
                Color color = image.Color;
                // Durations grow along the row, from 15 for the first image to 55 for the ninth,
                // so the entries vanish left to right. Each closure captures its own image and
                // starting colour.
                Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 15 + 5 * i, true);
                tween.OnUpdate = delegate(Tween t)
                {
                    image.Color = color * (1f - t.Eased);
                };
                tween.OnComplete = delegate(Tween t)
                {
                    Remove(image);
                };
                Add(tween);
            }
            // Emptied at once; the tweens still hold their images and remove them when done.
            inputImages.Clear();
        }

        private void SetInputImageColor(Color color)
        {
            foreach (Image image in inputImages)
            {
                image.Color = color;
            }
        }

        private IEnumerator UnlockSequence()
        {
            // The 180 wait lets the correct-colour flash and rumble play in silence before fading
            // to black.
            Music.Stop();
            yield return 180;

            //Fade out
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            tween.OnUpdate = delegate (Tween t)
            {
                fadeAlpha = t.Eased;
            };
            Add(tween);
            yield return 20;

            //Reveal ascension
            Sounds.sfx_unlockAscension.Play();
            MapRenderer map = new MapRenderer(false);
            map.Offset = Vector2.Zero;
            // The map starts at the clamped position of tower index 0 and pans to index 11.
            map.Origin = MapScene.ClampCamera(GameData.VersusTowers[0].Theme.MapPosition);
            Add(map);

            //Fade in
            tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            tween.OnUpdate = delegate (Tween t)
            {
                fadeAlpha = 1f - t.Eased;
            };
            Add(tween);
            yield return 20;

            //Pan to ascension
            tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.SineInOut, 120, true);
            tween.OnUpdate = delegate (Tween t)
            {
                map.Origin = Vector2.Lerp(MapScene.ClampCamera(GameData.VersusTowers[0].Theme.MapPosition),
                        MapScene.ClampCamera(GameData.VersusTowers[11].Theme.MapPosition),
                        t.Eased);
            };
            Add(tween);
            // The pan takes 120 of this 180 wait, leaving a hold on the target before the reveal.
            yield return 180;

            map.RevealAscension();
            yield return 290;

            map.Shake(60);
            MenuInput.RumbleAll(1f, 90);
            yield return 110;

            // Uses the same index 11 as the pan target and is given the map to work with.
            UnlockTowerIcon icon = new UnlockTowerIcon(11, map, this.LayerIndex);
            icon.Position = new Vector2(160f, 100f);
            // Added to the scene rather than this page; the loop below waits on its Finished flag.
            Scene.Add<UnlockTowerIcon>(icon);

            while (!icon.Finished)
            {
                yield return 0;
            }
            yield return 120;

            //Fade back to titlescreen
            tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            tween.OnUpdate = delegate (Tween t)
            {
                fadeAlpha = t.Eased;
            };
            Add(tween);
            yield return 20;
            // Removed while the screen is fully black, so the switch back to the menu isn't
            // visible.
            Remove(map);
            tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
            tween.OnUpdate = delegate (Tween t)
            {
                fadeAlpha = 1f - t.Eased;
            };
            Add(tween);
            // Waits 30 against a 20-long fade-in, leaving a short beat before the background
            // transition.
            yield return 30;

            MainMenu.Background.AscensionTransition();
            Music.PlayImmediate("AltTitle");
            yield return 30;

            //Show the thank you image
            Image image = new Image(TFGame.MenuAtlas["menuTitles/ThankYou"]);
            image.CenterOrigin();
            image.Position = ThankYouPosition;
            image.Color = Color.Transparent;
            Add(image);
            tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 90, true);
            tween.OnUpdate = delegate (Tween t)
            {
                // Rises 30 units into place while fading from transparent to white over 90.
                image.Position = Vector2.Lerp(ThankYouPosition + new Vector2(0f, 30f), ThankYouPosition, t.Eased);
                image.Color = Color.White * t.Eased;
            };
            Add(tween);
            yield return 180;

            // Returns the menu to its main state once the thank-you image has been shown.
            MainMenu.State = MainMenu.MenuState.Main;
        }

        private bool SunkenCity
        {
            // The unlock properties read straight from SaveData.Instance each time, so they
            // reflect any change made elsewhere during the sequences.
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

        private bool Ascension
        {
            get { return SaveData.Instance.Unlocks.Ascension; }
            // Writes go into the shared save object, so other code reading Unlocks sees them.
            set { SaveData.Instance.Unlocks.Ascension = value; }
        }

        private bool AscensionBoxOpen
        {
            get { return SaveData.Instance.Unlocks.AscensionBoxOpen; }
            set { SaveData.Instance.Unlocks.AscensionBoxOpen = value; }
        }
    }
}
