/*
 * Shows one dark-world variant as an icon that can be toggled, with its image, outline, selection
 * square and name bubble drawn at its tweened position. Confirm flips the variant's value and then
 * calls the owning menu's UpdateButtons, which may switch other variants and reset CanSelect. When
 * CanSelect is false, Confirm only plays rejection feedback. Update compares the variant's value
 * with lastValue so the icon wiggles when the menu changes it from outside. Selecting the button
 * also repoints the menu's begin button, so that moving up from Begin lands on this button's side.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class DarkWorldVariantButton : DarkWorldVariantsMenuItem
    {
        /// <summary>
        /// Set by the menu's UpdateButtons; false dims the icon, drops its outline and makes
        /// Confirm reject the toggle.
        /// </summary>
        public bool CanSelect = true;
        
        /// <summary>
        /// Render-only offset written by the menu while the powerups banner shakes; Position itself
        /// is never changed by it.
        /// </summary>
        public Vector2 DrawAdd;
        public Variant Variant;
        
        private Image image;
        private SineWave sine;
        private Wiggler scaleWiggler;
        private Wiggler rotateWiggler;
        /// <summary>
        /// The value last seen while unselected; a mismatch means something else toggled the
        /// variant.
        /// </summary>
        private bool lastValue;
        
        /// <summary>
        /// Bubble visibility from 0 to 1; it drives the bubble's alpha and its squash.
        /// </summary>
        private float bubbleShow;
        private Canvas bubbleCanvas;
        
        public DarkWorldVariantButton(DarkWorldVariantsSelect menu, Variant variant, Vector2 tweenFrom, Vector2 tweenTo) : base(menu, tweenFrom, tweenTo)
        {
            Variant = variant;
            image = new Image(variant.Icon);
            image.CenterOrigin();
            Add(image);
            scaleWiggler = Wiggler.Create(20, 3f);
            Add(scaleWiggler);
            // Rotation is 20 degrees, converted to radians, scaled by the wiggle value.
            rotateWiggler = Wiggler.Create(20, 3f, null, delegate(float f) {
                image.Rotation = (float)(Math.PI / 180) * 20f * f;
            });
            Add(rotateWiggler);
            Add(sine = new SineWave(60));
            
            // Builds the name bubble now; the same method rebuilds it after a graphics reset.
            HandleGraphicsReset();
        }
        
        public override void HandleGraphicsReset()
        {
            base.HandleGraphicsReset();
            
            float w = TFGame.Font.MeasureString(Variant.Title).X;
            // Tiles are 10 px wide: a 37 px title gives ceil(3.7)+1 = 5 tiles, a 50 px canvas with
            // edges at 0 and 40 and middle tiles at 10, 20 and 30.
            int widthTiles = (int)Math.Ceiling((double)(w / 10f)) + 1;
            
            // The previous render target is disposed before it is replaced, so a rebuild does not
            // leave one behind.
            if (bubbleCanvas != null)
                bubbleCanvas.RenderTarget2D.Dispose();
            bubbleCanvas = new Canvas(widthTiles * 10, 14);
            
            Draw.BeginCanvas(bubbleCanvas);
            Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], Vector2.Zero, Color.White, Vector2.Zero, Vector2.One);
            for (int i = 1; i < widthTiles - 1; i++)
                Draw.Texture(TFGame.MenuAtlas["variants/bubbleMiddle"], new Vector2(i * 10, 0f), Color.White, Vector2.Zero, Vector2.One);
            Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], new Vector2(bubbleCanvas.Width - 10, 0f), Color.White, Vector2.Zero, 1f, 0f, SpriteEffects.FlipHorizontally);
            Draw.TextCentered(TFGame.Font, Variant.Title, new Vector2((float)(bubbleCanvas.Width / 2), 7f), Color.Black);
            Draw.SpriteBatch.End();
        }
        
        public override void Update()
        {
            base.Update();
            
            image.Position = Position;
            // Grows by 0.2 per frame unit up to 1 while selected, but the Min with 0 drops it to 0
            // as soon as the button is deselected.
            bubbleShow = Math.Min(bubbleShow + 0.2f * Engine.TimeMult, Selected ? 1 : 0);
            
            bool val = Variant.Value;
            // lastValue only syncs while unselected, so a toggle made while selected also triggers
            // the wiggle on the first frame after leaving.
            if (!Selected && val != lastValue)
            {
                lastValue = val;
                rotateWiggler.Start();
            }
        }
        
        public override void Select()
        {
            base.Select();
            
            // A CoOpValue of 1 marks a powerup button, so up from Begin leads to the last powerup;
            // otherwise it leads to NegativeButtons[3], the first curse of the second row when
            // there are six.
            if (Variant.CoOpValue == 1)
            {
                Menu.BeginButton.UpItem = Menu.PositiveButtons[Menu.PositiveButtons.Length - 1];
            }
            else
            {
                Menu.BeginButton.UpItem = Menu.NegativeButtons[Menu.NegativeButtons.Length / 2];
            }
            
            rotateWiggler.Start();
            // If the confirm input is held, moving onto a button toggles it too.
            if (MenuInput.ConfirmCheck)
                Confirm();
        }
        
        public override void OnDeselect()
        {
            base.OnDeselect();
            rotateWiggler.Start();
        }
        
        public override void Render()
        {
            Vector2 p = Position;
            // DrawAdd is applied only for this draw, and Position is restored at the end, so shake
            // offsets never accumulate.
            Position += DrawAdd;
            
            image.Color = CanSelect ? Color.White : Color.White * 0.4f;
            
            // A confirm pops the scale by 0.2 times the wiggle value, and selection enlarges it by
            // a further factor of 1.2.
            image.Scale = Vector2.One * (1f + scaleWiggler.Value * 0.2f) * (Selected ? 1.2f : 1f);
            image.Position = Position;
            if (CanSelect)
                image.DrawOutline();
            
            base.Render();
            
            if (Selected)
            {
                Color c = Variant.Value ? VariantItem.ActiveSelection : VariantItem.NormalSelection;
                // The half-side pulses with the sine: a sine value of 1 gives ceil(11) = 11, a 22
                // px square, and 0 gives 10, a 20 px square.
                float r = (float)Math.Ceiling((double)((20f + sine.Value * 2f) / 2f));
                Draw.HollowRect(Position.X - r, Position.Y - r, r * 2f, r * 2f, c);
            }
            else if (Variant.Value)
            {
                // An active variant that is not selected keeps a fixed 20 px square.
                Draw.HollowRect(Position.X - 10f, Position.Y - 10f, 20f, 20f, VariantItem.ActiveSelection);
            }
            
            if (bubbleShow > 0f)
            {
                Vector2 v = Position + new Vector2(0f, -14f);
                Vector2 justify = v;
                // Clamps the bubble centre so it stays 5 px inside the 320 px screen; for a 50 px
                // bubble, x stays between 30 and 290.
                justify.X = Math.Max((float)(bubbleCanvas.Width / 2 + 5), justify.X);
                justify.X = Math.Min((float)(320 - (bubbleCanvas.Width / 2 + 5)), justify.X);
                
                // The bubble is bottom-centre justified, and its scale goes from 1.1 by 0.5 to 1
                // by 1 as bubbleShow reaches 1, so it stretches upward as it appears.
                Draw.TextureJustify(bubbleCanvas, justify, Color.White * bubbleShow,
                    new Vector2(MathHelper.Lerp(1.1f, 1f, bubbleShow), MathHelper.Lerp(0.5f, 1f, bubbleShow)), 0f, new Vector2(0.5f, 1f));
                // The hook uses the unclamped position, so it still points at the icon when the
                // bubble is shifted sideways.
                Vector2 hookPos = v + new Vector2(0f, 4f - Math.Min(2f * sine.Value + scaleWiggler.Value * 2f, 2f));
                Draw.TextureCentered(TFGame.MenuAtlas["variants/bubbleHook"], hookPos, Color.White);
            }
            
            Position = p;
        }
        
        public override void Confirm()
        {
            if (CanSelect)
            {
                scaleWiggler.Start();
                Variant.Value = !Variant.Value;
                if (Variant.Value)
                    Sounds.ui_subclickOn.Play();
                else
                    Sounds.ui_subclickOff.Play();
                // Lets the menu enforce the powerup limit, which may switch other variants on or
                // off and change CanSelect.
                Menu.UpdateButtons(this);
            }
            else
            {
                // For a rejected toggle, the sound, wiggle, rumble and a banner shake of 30 frame
                // units together signal the limit.
                Sounds.ui_invalid.Play();
                rotateWiggler.Start();
                MenuInput.RumblePlayers(0.5f, 20);
                Menu.ShakePowerUps();
            }
        }
    }
}
