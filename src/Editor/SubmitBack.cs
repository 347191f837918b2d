/*
 * A back button for the submission overlay. Clicking it plays a sound and calls Submit.Exit, and
 * moving the mouse onto or off it starts a wiggle that rescales the icon.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SubmitBack : EditorUI
    {
        private Image image;
        private Wiggler wiggler;
        
        public SubmitBack(Vector2 position)
            : base(position, 80, 30, -40, -15)
        {
            image = new Image(TFGame.EditorAtlas["overlay/back"]);
            image.CenterOrigin();
            Add(image);

            // The scale is 1, plus 0.2 while hovered, plus 0.1 times the wiggler value. Hovered is
            // read on every callback, so the same wiggle settles the icon at 1.2 after entering
            // and back at 1 after leaving.
            wiggler = Wiggler.Create(30, 4, null, (float v) =>
            {
                image.Scale = Vector2.One * (1 + (Hovered ? 0.2f : 0) + 0.1f * v);
            });
            Add(wiggler);
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);
            Sounds.ed_overlayOff.Play(160, 1);
            Submit.Exit();
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            Sounds.ed_buttonMouse.Play(160, 1);
            wiggler.Start();
        }

        public override void OnMouseLeave()
        {
            base.OnMouseLeave();
            wiggler.Start();
        }
    }
}
