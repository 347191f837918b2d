/*
 * An icon button that runs a supplied action. The clickable delegate is checked on every Update,
 * hover and click. When it returns false, the icon is dimmed to 10 percent, its caption stays
 * hidden, hovering is silent and clicks do nothing. When it returns true, a click runs onClick and
 * plays a scale wiggle, and the caption below the icon shows while the button is hovered.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class OverlayLevelAction : EditorUI
    {
        private Image image;
        private Text textA;
        private Action onClick;
        private Func<bool> clickable;

        private Wiggler rotateWiggler;
        private Wiggler scaleWiggler;

        public OverlayLevelAction(Vector2 position, Subtexture icon, string nameA, Action onClick, Func<bool> clickable)
            : base(position, 40, 40, -20, -20)
        {
            this.onClick = onClick;
            this.clickable = clickable;

            image = new Image(icon);
            image.CenterOrigin();
            image.Scale = Vector2.One * 3;
            Add(image);

            // The caption sits 40 pixels below the center and is scaled 3, like the icon.
            textA = new Text(TFGame.Font, nameA, new Vector2(0, 40), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
            textA.Scale = Vector2.One * 3;
            Add(textA);

            // The wigglers set the rotation to 12 degrees times the wiggle value and the scale to
            // 3 plus 0.5 times that value.
            rotateWiggler = Wiggler.Create(20, 4, null, delegate(float v)
            {
                image.Rotation = 12 * v * Calc.DEG2RAD;
            });
            Add(rotateWiggler);

            scaleWiggler = Wiggler.Create(20, 4, null, delegate(float v)
            {
                image.Scale = Vector2.One * (3 + 0.5f * v);
            });
            Add(scaleWiggler);
        }

        public override void Update()
        {
            base.Update();

            bool isClickable = clickable();
            if (isClickable)
                image.Color = Color.White;
            else
                image.Color = Color.White * 0.1f;

            bool showText = isClickable && Hovered;
            textA.Visible = showText;
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);

            // The delegate is checked again at click time instead of relying on the state from the
            // last Update.
            if (clickable())
            {
                onClick();
                scaleWiggler.Start();
            }
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            if (clickable())
            {
                Sounds.ed_buttonMouse.Play(160, 1);
                rotateWiggler.Start();
            }
        }
    }
}
