/*
 * A button bound to one Variant. Confirm flips the variant's value, or opens the store when
 * canActivate is false. For per-player variants, Alt opens a VariantPerPlayer panel; Alt2 toggles
 * the description. The static lastSelect records the last value set by a toggle, so holding
 * confirm while moving across toggles applies that value to each. A "new" tag shows until the
 * first selection removes the title from the save data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class VariantToggle : VariantButton
    {
        /// <summary>
        /// Shared by all toggles: the value the most recent toggle set.
        /// </summary>
        private static bool lastSelect;
        public Variant Variant;
        /// <summary>
        /// When false, confirming tries to open the store instead of toggling.
        /// </summary>
        private bool canActivate;
        private Subtexture altIcon;

        // "New Variant!" bonus tag stuff
        private bool taggedNew;
        private SineWave newSine;

        public VariantToggle(Variant variant, bool canActivate)
            : base(variant.Icon, variant.Title, variant.Description)
        {
            Variant = variant;
            this.canActivate = canActivate;

            if (variant.PerPlayer)
            {
                foreach (var playerInput in TFGame.PlayerInputs)
                {
                    if (playerInput != null)
                    {
                        altIcon = playerInput.AltIcon;
                        break;
                    }
                }
            }

            taggedNew = SaveData.Instance.Unlocks.NewVariants.Contains(variant.Title);
            if (taggedNew)
                Add(newSine = new SineWave(60));
        }

        public override void Update()
        {
            base.Update();

            // Input is read only while this toggle is selected.
            if (this.Variant == null || !this.Selected)
                return;

            if (MenuInput.Alt && this.Variant.PerPlayer)
            {
                // Without access, the store is tried and the invalid sound plays if it does not
                // open; base.OnConfirm still gives the scale wiggle.
                if (!canActivate)
                {
                    if (!TFGame.OpenStoreDarkWorldDLC())
                        Sounds.ui_invalid.Play(160f, 1f);
                    base.OnConfirm();
                }
                else
                {
                    ShowPerPlayer();
                }
            }
            else if (MenuInput.Alt2 && this.Variant.Description != "")
            {
                Sounds.ui_click.Play(160f, 1f);
                explain = !explain;
            }
        }

        public override void Render()
        {
            base.Render();
            // Selection is drawn in the active color while the variant is on.
            DrawSelection(Variant.Value ? ActiveSelection : NormalSelection);
            if (Variant.Value && Alpha >= 0.8f)
            {
                // Variants that are on but not selected still get a 20 px box.
                if (!this.Selected)
                    Draw.HollowRect(X - 10, Y - 10, 20, 20, ActiveSelection * Alpha);
                if (this.Variant.PerPlayer)
                {
                    // One banner per present player whose per-player flag is set, 5 px apart:
                    // player 0 at X-8 and player 3 at X+7.
                    for (int i = 0; i < 4; i++)
                        if (TFGame.Players[i] && this.Variant[i])
                            Draw.TextureCentered(TFGame.MenuAtlas["variants/playerBanner"], new Vector2(X - 8 + 5 * i, Y + 9), ArcherData.GetColorA(i, Allegiance.Neutral));
                }
            }
            // The scale never drops below 1, so the tag pulses only upward.
            if (taggedNew)
                Draw.TextureCentered(TFGame.MenuAtlas["variants/newVariantsTagSmall"], new Vector2(X + 6, Y - 6), Color.White * Alpha, Math.Max(1f, 1f + newSine.Value * 0.5f), 0f);
            DrawBubble();
            DrawExplain();
        }

        private void ShowPerPlayer()
        {
            Sounds.ui_click.Play(160f, 1f);
            // Clearing Selected makes Update stop reading input while the panel, placed at x 160
            // on this row, takes over.
            Selected = false;

            VariantPerPlayer perPlayer = new VariantPerPlayer(this, new Vector2(160f, Y));
            perPlayer.TweenIn();
            MainMenu.Add(perPlayer);
        }

        protected override void OnConfirm()
        {
            base.OnConfirm();

            if (!canActivate)
            {
                if (!TFGame.OpenStoreDarkWorldDLC())
                    Sounds.ui_invalid.Play(160f, 1f);
            }
            else
            {
                ToggleVariant();
            }
        }

        private void ToggleVariant()
        {
            // Keeps the item selected after toggling.
            Selected = true;
            if (Variant.Value)
            {
                Variant.Value = false;
                Sounds.ui_subclickOff.Play(160f, 1f);
            }
            else
            {
                Variant.Value = true;
                Sounds.ui_subclickOn.Play(160f, 1f);
            }
            lastSelect = Variant.Value;
        }

        protected override void OnSelect()
        {
            base.OnSelect();
            // When confirm is held as selection arrives: if the last toggle turned a variant on
            // and this one is not AllTrue, or the last turned one off and this one is on, it is
            // toggled. For example, after switching one on, sliding onto an off toggle turns it
            // on.
            if (MenuInput.ConfirmCheck && ((lastSelect && !Variant.AllTrue) || (!lastSelect && Variant.Value)))
                OnConfirm();

            if (taggedNew)
            {
                taggedNew = false;
                // Loops so every duplicate entry of the title is removed.
                while (SaveData.Instance.Unlocks.NewVariants.Contains(Variant.Title))
                    SaveData.Instance.Unlocks.NewVariants.Remove(Variant.Title);
            }

            // Per-player variants use slot C for PLAYERS and slot D for EXPLAIN; otherwise EXPLAIN
            // moves to slot C.
            if (Variant.PerPlayer)
            {
                MainMenu.ButtonGuideC.SetDetails(MenuButtonGuide.ButtonModes.Alt, "PLAYERS");
                if (Variant.Description != "")
                    MainMenu.ButtonGuideD.SetDetails(MenuButtonGuide.ButtonModes.Alt2, "EXPLAIN");
                else
                    MainMenu.ButtonGuideD.Clear();
            }
            else if (Variant.Description != "")
            {
                MainMenu.ButtonGuideC.SetDetails(MenuButtonGuide.ButtonModes.Alt2, "EXPLAIN");
                MainMenu.ButtonGuideD.Clear();
            }
            else
            {
                MainMenu.ButtonGuideC.Clear();
                MainMenu.ButtonGuideD.Clear();
            }
        }
    }
}
