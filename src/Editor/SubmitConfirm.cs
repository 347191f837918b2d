/*
 * A 300×40 publish button that stays gray and ignores clicks until Enable is called. Once enabled
 * it turns the selection color on hover, and a click wiggles it, plays a sound and calls
 * Submit.Submit().
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SubmitConfirm : EditorUI
    {
        private bool enabled;
        private Image button;
        private Wiggler scaleWiggler;

        public SubmitConfirm(Vector2 position)
            : base(position, 300, 40, -150, -20)
        {
            this.button = new Image(TFGame.EditorAtlas["bigButton"]);
            this.button.CenterOrigin();
            this.button.Scale = Vector2.One * 2f;
            this.Add(this.button);
            // The wiggle value moves the scale around its base of 2 in steps of 0.1 per unit, so v
            // = 1 gives 2.1 and v = -1 gives 1.9.
            this.Add(this.scaleWiggler = Wiggler.Create(20, 4f, null, delegate(float v)
            {
                this.button.Scale = Vector2.One * (2f + 0.1f * v);
            }));
        }

        public void Enable()
        {
            this.enabled = true;
        }

        public override void Render()
        {
            // The tint is chosen every frame before base.Render draws the image, so a change to
            // enabled or hover shows on the next frame.
            if (!this.enabled)
                this.button.Color = Color.Gray;
            else if (this.Hovered)
                this.button.Color = EditorScene.SelectedColor;
            else
                this.button.Color = Color.White;
            base.Render();
            // The label is drawn after base.Render so it sits on top of the button image.
            Draw.TextCentered(TFGame.Font, "PUBLISH!", this.Position, Color.Black, 3f);
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            if (this.enabled)
            {
                this.scaleWiggler.Start();
                Sounds.ed_buttonPlay.Play();
                this.Submit.Submit();
            }
        }
    }
}
