/*
 * Builds and runs the dark-world variants screen: the VARIANTS title, a BEGIN! button and two
 * grids of three by two buttons, powerups on the left and curses on the right, all sliding in
 * together. Directional input moves Selection along neighbour links wired at construction. Every
 * toggle goes through UpdateButtons, which uses the count from GetCoOpPowerUps and the
 * difficulty's maxPositives to switch other variants and lock powerup buttons. Start or Begin
 * tweens everything out and zooms the map into the chosen area. Back tweens out, brings the level
 * select overlay back and returns to the difficulty step.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class DarkWorldVariantsSelect : Entity
    {
        /// <summary>
        /// Powerup limits per difficulty, copied into maxPositives.
        /// </summary>
        public const int NormalCoOpPositives = 3;
        public const int HardcoreCoOpPositives = 1;
        public const int LegendaryCoOpPositives = 0;
        
        private const int edgePad = 75;
        
        // titles
        private static readonly Vector2 titleFrom = new Vector2(480f, 12f);
        private static readonly Vector2 titleTo = new Vector2(160f, 12f);
        private static readonly Vector2 bonusTitleFrom = new Vector2(480f, 40f);
        private static readonly Vector2 bonusTitleTo = new Vector2(160f, 40f);
        private static readonly Vector2 bonusFrom = new Vector2(480f, 52f);
        private static readonly Vector2 bonusTo = new Vector2(160f, 52f);
        
        private static readonly Color PowerupsColor = Calc.HexToColor("8AFF47");
        private static readonly Color CursesColor = Calc.HexToColor("D589FF");
        
        public DarkWorldVariantButton[] PositiveButtons;
        public DarkWorldVariantButton[] NegativeButtons;
        
        public DarkWorldVariantsBeginButton BeginButton { get; private set; }
        
        public DarkWorldVariantsMenuItem Selection;
        
        private DarkWorldDifficultySelect difficulty;
        
        private bool canControl;
        
        private OutlineText title;
        /// <summary>
        /// Intro and outro progress from 0 to 1 that slides the two banners in and out.
        /// </summary>
        private float ease;
        
        /// <summary>
        /// The latest count from GetCoOpPowerUps; only UpdateButtons sets it.
        /// </summary>
        public int PowerUps;
        private int maxPositives;
        
        /// <summary>
        /// Frame units of banner shake left, counted down by TimeMult.
        /// </summary>
        private float powerupsShakeCounter;
        private Vector2 powerupsShake;
        
        private DarkWorldLevelSelectOverlay overlay;
        
        public DarkWorldVariantsSelect(DarkWorldDifficultySelect difficulty) : base(0)
        {
            Depth = 100;
            this.difficulty = difficulty;
            
            title = new OutlineText(TFGame.Font, "VARIANTS", titleFrom, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
            title.Scale = Vector2.One * 2f;
            Add(title);
            
            DarkWorldDifficulties dif = MainMenu.DarkWorldMatchSettings.DarkWorldDifficulty;
            // The switch has no default branch, so any other difficulty leaves maxPositives at 0.
            switch (dif)
            {
                case DarkWorldDifficulties.Normal: maxPositives = NormalCoOpPositives; break;
                case DarkWorldDifficulties.Hardcore: maxPositives = HardcoreCoOpPositives; break;
                case DarkWorldDifficulties.Legendary: maxPositives = LegendaryCoOpPositives; break;
            }
            
            BeginButton = new DarkWorldVariantsBeginButton(this, new Vector2(460f, 155f), new Vector2(160f, 155f), new Action(Confirm));
            Add(BeginButton);
            
            MatchVariants variants = MainMenu.DarkWorldMatchSettings.Variants;
            PositiveButtons = DefineVariantButtons(1, new Variant[]
            {
                variants.StartWithShields,
                variants.StartWithWings,
                variants.StartWithSpeedBoots,
                variants.SuperSeekingArrows,
                variants.DoubleJumping,
                variants.SuperDodging
            });
            
            // With one player the third curse is NoTreasure; with more players it is
            // ExplodingCorpses.
            if (TFGame.PlayerAmount == 1)
            {
                NegativeButtons = DefineVariantButtons(-1, new Variant[]
                {
                    variants.SmallQuivers,
                    variants.CursedBows,
                    variants.NoTreasure,
                    variants.AlwaysDark,
                    variants.Encumbrance,
                    variants.SlipperyFloors
                });
            }
            else
            {
                NegativeButtons = DefineVariantButtons(-1, new Variant[]
                {
                    variants.SmallQuivers,
                    variants.CursedBows,
                    variants.ExplodingCorpses,
                    variants.AlwaysDark,
                    variants.Encumbrance,
                    variants.SlipperyFloors
                });
            }
            
            foreach (DarkWorldVariantButton b in PositiveButtons)
                Add(b);
            foreach (DarkWorldVariantButton b in NegativeButtons)
                Add(b);
            
            LinkButtonArray(PositiveButtons);
            LinkButtonArray(NegativeButtons);
            
            // Joins the right end of each powerup row to the left end of the matching curse row:
            // with six buttons in each grid, index 2 links to 0 and index 5 links to 3.
            for (int i = 0; i < 2; i++)
            {
                DarkWorldVariantButton l = PositiveButtons[(i + 1) * (PositiveButtons.Length / 2) - 1];
                DarkWorldVariantButton r = NegativeButtons[i * (NegativeButtons.Length / 2)];
                l.RightItem = r;
                r.LeftItem = l;
            }
            
            // Up from Begin starts on the last powerup; each button's Select later repoints this
            // link.
            BeginButton.UpItem = PositiveButtons[PositiveButtons.Length - 1];
            
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, start: true);
            // The intro slides the title to x 160, raises ease from 0 to 1 and fades the overlay
            // out.
            tween.OnUpdate = delegate(Tween t) {
                ease = t.Eased;
                title.Position = Vector2.Lerp(titleFrom, titleTo, t.Eased);
                if (overlay != null)
                    overlay.DrawEase = 1f - t.Eased;
            };
            tween.OnComplete = delegate(Tween t) {
                // Input stays disabled until the intro finishes, then Begin receives the first
                // selection.
                canControl = true;
                BeginButton.Select();
            };
            Add(tween);
            
            // Passing null only sets the CanSelect flags; the enforcement loop does not run.
            UpdateButtons(null);
        }
        
        public override void Added()
        {
            base.Added();
            
            // This may find no overlay, so every overlay use checks for null.
            overlay = Scene.Layers[0].GetFirst<DarkWorldLevelSelectOverlay>();
        }
        
        public override void Update()
        {
            base.Update();
            
            if (powerupsShakeCounter > 0f)
            {
                powerupsShakeCounter -= Engine.TimeMult;
                // Picks a new random offset every frame while counting; on the last step the
                // offset becomes zero, after which the counter stays non-positive and the buttons
                // keep the zero offset.
                if (powerupsShakeCounter > 0f)
                    powerupsShake = Calc.Range(Calc.Random, Vector2.One * -2f, Vector2.One * 4f);
                else
                    powerupsShake = Vector2.Zero;
                
                foreach (DarkWorldVariantButton b in PositiveButtons)
                    b.DrawAdd = powerupsShake;
            }
            
            if (canControl)
            {
                // An else-if chain, so only one action happens per frame, in the order confirm,
                // start, back, then up, down, left and right.
                if (MenuInput.Confirm && Selection != null)
                    Selection.Confirm();
                else if (MenuInput.Start)
                    Confirm();
                else if (MenuInput.Back)
                    Cancel();
                else if (MenuInput.Up && Selection != null && Selection.UpItem != null)
                    { Sounds.ui_move1.Play(); Selection.UpItem.Select(); }
                else if (MenuInput.Down && Selection != null && Selection.DownItem != null)
                    { Sounds.ui_move1.Play(); Selection.DownItem.Select(); }
                else if (MenuInput.Left && Selection != null && Selection.LeftItem != null)
                    { Sounds.ui_move1.Play(); Selection.LeftItem.Select(); }
                else if (MenuInput.Right && Selection != null && Selection.RightItem != null)
                    { Sounds.ui_move1.Play(); Selection.RightItem.Select(); }
            }
        }
        
        public override void Render()
        {
            Vector2 powerupsPos = new Vector2(99f, 70f) + powerupsShake;
            // The banner slides in from 320 px to the left as ease goes from 0 to 1, and back out
            // on TweenOut.
            powerupsPos = Vector2.Lerp(powerupsPos - Vector2.UnitX * 320f, powerupsPos, ease);
            // Dimmed to 40 percent once the count reaches maxPositives, matching the locked
            // powerup buttons.
            Color powerupsBanner = PowerUps < maxPositives ? PowerupsColor : PowerupsColor * 0.4f;
            Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/variantBox"], powerupsPos + Vector2.UnitY * 24f * 0.5f, powerupsBanner);
            Draw.OutlineTextCentered(TFGame.Font, "POWERUPS", powerupsPos + Vector2.UnitY * 42f, PowerupsColor, Color.Black);
            
            Vector2 cursesPos = new Vector2(221f, 70f);
            cursesPos = Vector2.Lerp(cursesPos + Vector2.UnitX * 320f, cursesPos, ease);
            Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/variantBox"], cursesPos + Vector2.UnitY * 24f * 0.5f, CursesColor);
            Draw.OutlineTextCentered(TFGame.Font, "CURSES", cursesPos + Vector2.UnitY * 42f, CursesColor, Color.Black);
            
            // Drawn after the banners so the buttons and title appear on top.
            base.Render();
        }
        
        private void Confirm()
        {
            Sounds.ui_startQuest.Play();
            canControl = false;
            // Finish runs once the outro completes, and returnOverlay false keeps the overlay
            // hidden.
            TweenOut(new Action(Finish), false);
            difficulty.TweenOutFromVariants();
        }
        
        private void Cancel()
        {
            Sounds.ui_clickBack.Play();
            // Deselects the current item so its highlight and bubble drop while it slides out.
            if (Selection != null)
                Selection.OnDeselect();
            canControl = false;
            // returnOverlay true fades the level select overlay back in as the menu leaves.
            TweenOut(null, true);
            difficulty.BackFromVariants();
        }
        
        private void Finish()
        {
            MainMenu.DarkWorldMatchSettings.CleanSettingsDarkWorld();
            
            // Music stops, then the map zooms to the selected level system's theme position; Scene
            // must be a MapScene here.
            Music.Stop();
            (Scene as MapScene).DoEnterAreaZoom(MainMenu.DarkWorldMatchSettings.LevelSystem.Theme.MapPosition);
        }
        
        public void TweenOut(Action onComplete, bool returnOverlay)
        {
            BeginButton.TweenOut();
            foreach (DarkWorldVariantButton b in PositiveButtons)
                b.TweenOut();
            foreach (DarkWorldVariantButton b in NegativeButtons)
                b.TweenOut();
            
            // No easing function is passed; ease runs from 1 to 0 and the title returns to x 480.
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, start: true);
            tween.OnUpdate = delegate(Tween t) {
                ease = 1f - t.Eased;
                title.Position = Vector2.Lerp(titleTo, titleFrom, t.Eased);
                if (returnOverlay && overlay != null)
                    overlay.DrawEase = t.Eased;
            };
            tween.OnComplete = delegate(Tween t) {
                if (onComplete != null)
                    onComplete();
                // Removes the whole menu, buttons included, after the callback has run.
                RemoveSelf();
            };
            Add(tween);
        }
        
        private DarkWorldVariantButton[] DefineVariantButtons(int side, params Variant[] variants)
        {
            // Named rows, but it holds the count per row: six variants give 3 columns and 2 rows.
            int rows = variants.Length / 2;
            Vector2 hPos;
            Vector2 vPos;
            // Centres the grid: with 3 per row w is 48, so powerups end at x 75, 99 and 123 around
            // 99, curses at 197, 221 and 245 around 221, and rows sit at y 70 and 94.
            float w = (24f * (rows - 1));
            if (side == 1)
            {
                // Start points are 160 px farther out, to the left for side 1 and to the right
                // otherwise, so each button slides in horizontally.
                hPos = new Vector2(-61f - (w / 2), 70f);
                vPos =  new Vector2(99f - (w / 2), 70f);
            }
            else
            {
                hPos = new Vector2(381f - (w / 2), 70f);
                vPos =  new Vector2(221f - (w / 2), 70f);
            }
            
            DarkWorldVariantButton[] buttons = new DarkWorldVariantButton[variants.Length];
            for (int i = 0; i < variants.Length; i++)
            {
                // Index 4 with 3 per row gives column 1 and row 1, an offset of (24, 24).
                Vector2 add = new Vector2(24f * (i % rows), 24f * (i / rows));
                Vector2 from = hPos + add;
                Vector2 to = vPos + add;
                buttons[i] = new DarkWorldVariantButton(this, variants[i], from, to);
            }
            return buttons;
        }
        
        private void LinkButtonArray(DarkWorldVariantButton[] buttons)
        {
            // Handles exactly two rows: row 0 links down to the row below, and row 1 links up to
            // row 0 and down to BeginButton.
            int rows = buttons.Length / 2;
            int limit = rows - 1;
            for (int i = 0; i < buttons.Length; i++)
            {
                DarkWorldVariantButton b = buttons[i];
                // Left and right links stop at the row ends; the constructor joins the two grids
                // separately.
                if (i % rows > 0)
                    b.LeftItem = buttons[i - 1];
                if (i % rows < limit)
                    b.RightItem = buttons[i + 1];
                if (i / rows > 0)
                {
                    b.UpItem = buttons[i - rows];
                    b.DownItem = BeginButton;
                }
                // With six buttons, button 1 gets left 0, right 2 and down 4; button 4 gets left
                // 3, right 5, up 1 and down BeginButton.
                if (i / rows < 1)
                    b.DownItem = buttons[i + rows];
            }
        }
        
        public void UpdateButtons(DarkWorldVariantButton changed)
        {
            // Recounted from the settings rather than from the buttons, so toggles made below are
            // picked up.
            PowerUps = MainMenu.DarkWorldMatchSettings.Variants.GetCoOpPowerUps();
            
            if (changed != null)
            {
                Variant vChanged = changed.Variant;
                // Runs only after a toggle. Each pass switches one other variant and recounts,
                // until the count is within maxPositives or a pass finds nothing to switch.
                while (PowerUps > maxPositives)
                {
                    bool changes = false;

                    // A curse was toggled, so the first other active powerup in the settings list
                    // is turned off.
                    if (vChanged.CoOpValue < 0)
                    {
                        // A negative variant, turn off one active positive
                        foreach (Variant v in MainMenu.DarkWorldMatchSettings.Variants.Variants)
                        {
                            if (v.Value && v != vChanged && v.CoOpValue > 0)
                            {
                                v.Value = false;
                                changes = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A positive variant, turn on one possible negative
                        foreach (Variant v in MainMenu.DarkWorldMatchSettings.Variants.Variants)
                        {
                            // A powerup was toggled, so the first inactive curse is turned on,
                            // unless its Links contain an active powerup.
                            if (!v.Value && v != vChanged && v.CoOpValue < 0)
                            {
                                bool linked = false;
                                foreach (Variant vo in MainMenu.DarkWorldMatchSettings.Variants.Variants)
                                {
                                    if (vo.Value && vo.CoOpValue > 0 && v.Links.Contains(vo))
                                    {
                                        // Cannot toggle this one, it is linked
                                        linked = true;
                                        break;
                                    }
                                }
                                
                                if (!linked)
                                {
                                    // Can safely toggle this one
                                    v.Value = true;
                                    changes = true;
                                    break;
                                }
                            }
                        }
                    }
                    
                    PowerUps = MainMenu.DarkWorldMatchSettings.Variants.GetCoOpPowerUps();

                    // Stops when no candidate is left instead of looping again, even if the count
                    // is still above the limit.
                    if (!changes)
                        break;
                }
            }
            
            // At the limit, only already active powerups can be pressed, which lets them be
            // switched off; below the limit every powerup button is open.
            if (PowerUps >= maxPositives)
            {
                foreach (DarkWorldVariantButton b in PositiveButtons)
                    b.CanSelect = b.Variant.Value;
            }
            else
            {
                foreach (DarkWorldVariantButton b in PositiveButtons)
                    b.CanSelect = true;
            }
        }
        
        public void ShakePowerUps()
        {
            // Update counts this down and shakes the banner and the powerup buttons until it runs
            // out.
            powerupsShakeCounter = 30f;
        }
    }
}
