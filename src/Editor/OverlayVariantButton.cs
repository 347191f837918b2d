/*
 * A toggle icon for one Variant, showing its icon and flipping its Value on click. Render dims the
 * icon to half alpha when the value is off and adds a lime frame when it is on. It also shows a
 * tooltip with the variant title, sized by the title's drawn width. Hovering starts a rotate
 * wiggle and clicking starts a scale wiggle.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall.Editor
{
    public class OverlayVariantButton : EditorUI
    {
        /// <summary>
        /// Render reads this variant's Value every frame and OnMouseClick writes it, so the button
        /// always mirrors the current value.
        /// </summary>
        Variant variant;
        private Image image;
        private Wiggler rotateWiggler;
        private Wiggler scaleWiggler;

        public OverlayVariantButton(Vector2 position, Variant variant) : base(position, 30, 30, -15, -15)
        {
            this.variant = variant;
            image = new Image(variant.Icon);
            image.CenterOrigin();
            image.Scale = Vector2.One * 2f;
            Add(image);

            // Tilts the icon up to 10 degrees times the wiggle value.
            rotateWiggler = Wiggler.Create(20, 4, null, (float v) =>
            {
                image.Rotation = (float)(System.Math.PI / 180) * 10 * v;
            });
            Add(rotateWiggler);

            // Scale pulse around the base scale of 2.
            scaleWiggler = Wiggler.Create(20, 4, null, (float v) =>
            {
                image.Scale = Vector2.One * (2f + 0.4f * v);
            });
            Add(scaleWiggler);
        }
        
        public override void Render()
        {
            if (variant.Value)
                image.Color = Color.White;
            else
                image.Color = Color.White * 0.5f;

            base.Render();
            
            if (variant.Value)
                Draw.HollowRect(X - 18, Y - 18, 36, 36, Color.Lime);
            
            if (Hovered)
            {
                Vector2 tooltipPosition = Position + new Vector2(0, -30);
                // Width at scale 2 picks the tooltip: 188 or more uses reallyBigTooltip with its
                // centre X capped at 800; 128 to 187 uses bigTooltip capped at 850; anything
                // smaller uses bigTooltip capped at 880.
                float titleSize = TFGame.Font.MeasureString(variant.Title).X * 2;
                if (titleSize >= 188)
                {
                    tooltipPosition.X = Math.Min(tooltipPosition.X, 800);
                    Draw.OutlineTextureCentered(TFGame.EditorAtlas["actors/reallyBigTooltip"], tooltipPosition, Color.White);
                }
                else if (titleSize >= 128)
                {
                    tooltipPosition.X = Math.Min(tooltipPosition.X, 850);
                    Draw.OutlineTextureCentered(TFGame.EditorAtlas["actors/bigTooltip"], tooltipPosition, Color.White);
                }
                else
                {
                    tooltipPosition.X = Math.Min(tooltipPosition.X, 880);
                    Draw.OutlineTextureCentered(TFGame.EditorAtlas["actors/bigTooltip"], tooltipPosition, Color.White);
                }
                Draw.TextCentered(TFGame.Font, variant.Title, tooltipPosition + new Vector2(0, 0f), Color.Black, 2f);
            }
        }
        
        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            Sounds.ed_buttonMouse.Play();
            rotateWiggler.Start();
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);

            scaleWiggler.Start();

            // The value is flipped first, so the sound chosen below matches the new state.
            variant.Value = !variant.Value;
            if (variant.Value)
                Sounds.ui_subclickOn.Play();
            else
                Sounds.ui_subclickOff.Play();
        }
    }
}
