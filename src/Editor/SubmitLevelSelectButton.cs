/*
 * A button on the submit screen that moves the preview to the next level. Like the scale button,
 * it shows a "None" texture in light gray and ignores hover and clicks until Enable. A click calls
 * NextLevel on the submit screen's preview builder, plays a sound and shows the pressed texture
 * until pressedCounter runs out.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
    public class SubmitLevelSelectButton : EditorUI
    {
        bool enabled;

        Subtexture subA;
        Subtexture subB;

        Image image;
        Wiggler rotateWiggler;
        Wiggler scaleWiggler;
        /// <summary>
        /// Decreases by Engine.TimeMult each Update. When it reaches zero, the normal texture is
        /// restored.
        /// </summary>
        float pressedCounter;

        public SubmitLevelSelectButton(Vector2 position) : base(position, 30, 30, -15, -15)
        {
            subA = TFGame.EditorAtlas["levels/right"];
            subB = TFGame.EditorAtlas["levels/rightP"];
            image = new Image(TFGame.EditorAtlas["levels/rightNone"]);
            image.CenterOrigin();
            image.Color = Color.LightGray;
            image.Scale = Vector2.One * 2f;
            Add(image);

            rotateWiggler = Wiggler.Create(30, 5, null, (float v) =>
            {
                // The tilt is twice as large while hovered as after the mouse leaves.
                if (Hovered)
                    image.Rotation = v * -6 * (float)(System.Math.PI / 180);
                else
                    image.Rotation = v * -3 * (float)(System.Math.PI / 180);
            });
            Add(rotateWiggler);

            scaleWiggler = Wiggler.Create(20, 6, null, (float v) =>
            {
                image.Scale = Vector2.One * (2f + v * 0.25f);
            });
            Add(scaleWiggler);
        }

        public void Enable()
        {
            enabled = true;

            // Replaces the "None" placeholder with the active texture.
            image.SwapSubtexture(subA);
        }
        
        public override void OnMouseEnter()
        {
            base.OnMouseEnter();
            if (enabled)
            {
                Sounds.ed_buttonMouse.Play();
                rotateWiggler.Start();
                image.Color = Color.White;
            }
        }

        public override void OnMouseLeave()
        {
            if (enabled)
            {
                rotateWiggler.Start();
                image.Color = Color.LightGray;
            }
        }

        public override void Update()
        {
            base.Update();

            if (pressedCounter > 0f)
            {
                pressedCounter -= Engine.TimeMult;
                if (pressedCounter <= 0f)
                    image.SwapSubtexture(subA);
            }
        }

        public override void OnMouseClick(Vector2 localPosition)
        {
            base.OnMouseClick(localPosition);

            if (enabled)
            {
                Sounds.ed_arrowBrowse.Play();

                // Advances the preview builder to its next level.
                Submit.Preview.NextLevel();

                pressedCounter = 6f;
                // Shows the pressed texture. Update restores subA after 6 units of TimeMult.
                image.SwapSubtexture(subB);
            }
        }
    }
}
