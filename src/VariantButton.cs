/*
 * A menu button showing an icon, plus a title bubble while selected and an optional description
 * bubble. HandleGraphicsReset pre-renders both bubbles onto canvases sized from the measured text
 * in 10-pixel tiles. Update fades bubbleShow and explainShow toward their targets. Subclasses call
 * DrawSelection, DrawBubble and DrawExplain from their Render. Selecting or deselecting starts the
 * rotation wiggle, and confirming starts the scale wiggle. Subclasses set explain, and OnDeselect
 * clears it.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class VariantButton : VariantItem
    {
        public string Title;
        public string Description;
        public Image Image;

        private Wiggler scaleWiggler;
        private Wiggler rotateWiggler;
        private SineWave selectionSine;

        private float bubbleShow;
        private Canvas bubbleCanvas;
        private SineWave bubbleSine;

        protected bool explain;
        private float explainShow;
        private Canvas explainCanvas;

        public VariantButton(Subtexture subtexture, string title, string description)
        {
            Title = title;
            Description = description;

            Image = new Image(subtexture);
            Image.CenterOrigin();
            Add(Image);
            scaleWiggler = Wiggler.Create(20, 3f);
            Add(scaleWiggler);
            // The callback writes the icon's rotation directly, up to 20 degrees times the wiggler
            // value.
            rotateWiggler = Wiggler.Create(20, 3f, null, (f) => Image.Rotation = 20f * Calc.DEG2RAD * f);
            Add(rotateWiggler);
            selectionSine = new SineWave(60);
            Add(selectionSine);
            bubbleSine = new SineWave(60);
            Add(bubbleSine);

            // Builds the canvases at construction; graphics resets call the override again to
            // rebuild them.
            HandleGraphicsReset();
        }

        public override void HandleGraphicsReset()
        {
            base.HandleGraphicsReset();

            float w = TFGame.Font.MeasureString(Title).X;
            // One extra tile over the rounded-up text width leaves room for the edges; for
            // example, a 43 px title gives 5+1=6 tiles and a 60 px canvas.
            int tiles = (int)Math.Ceiling(w / 10f) + 1;

            // Disposes the old render target before replacing it.
            if (bubbleCanvas != null)
                bubbleCanvas.RenderTarget2D.Dispose();
            bubbleCanvas = new Canvas(tiles * 10, 14);
            Draw.BeginCanvas(bubbleCanvas);
            int i;
            // Left edge tile, middle tiles 1 to tiles-2, then a mirrored edge at width-10; the
            // text is centred at y 7 of the 14 px height.
            Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], Vector2.Zero, Color.White, Vector2.Zero, Vector2.One);
            for (i = 1; i < tiles - 1; i++)
                Draw.Texture(TFGame.MenuAtlas["variants/bubbleMiddle"], new Vector2(i * 10, 0), Color.White, Vector2.Zero, Vector2.One);
            Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], new Vector2(bubbleCanvas.Width - 10, 0), Color.White, Vector2.Zero, 1f, 0f, SpriteEffects.FlipHorizontally);
            Draw.TextCentered(TFGame.Font, Title, new Vector2(bubbleCanvas.Width / 2, 7), Color.Black);
            // Closes the batch that BeginCanvas opened.
            Draw.SpriteBatch.End();

            // An empty description skips the explain canvas entirely.
            if (!string.IsNullOrEmpty(Description))
            {
                float d = TFGame.Font.MeasureString(Description).X;
                tiles = (int)Math.Ceiling(d / 10f) + 1;

                // Created once; later resets redraw into the existing canvas.
                if (explainCanvas == null)
                    explainCanvas = new Canvas(tiles * 10, 14);

                Draw.BeginCanvas(explainCanvas);
                Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], Vector2.Zero, Color.White, Vector2.Zero, Vector2.One);
                for (i = 1; i < tiles - 1; i++)
                    Draw.Texture(TFGame.MenuAtlas["variants/bubbleMiddle"], new Vector2(i * 10, 0), Color.White, Vector2.Zero, Vector2.One);
                Draw.Texture(TFGame.MenuAtlas["variants/bubbleEdge"], new Vector2(explainCanvas.Width - 10, 0), Color.White, Vector2.Zero, 1f, 0f, SpriteEffects.FlipHorizontally);
                Draw.TextCentered(TFGame.Font, Description, new Vector2(explainCanvas.Width / 2, 7), Color.Black);
                Draw.SpriteBatch.End();
            }

            // Restores the default render target after drawing to the canvases.
            Draw.ResetTarget();
        }

        public override void Update()
        {
            base.Update();
            // Fades 0.2 per frame scaled by TimeMult, so a bubble fully appears or disappears in
            // about 5 frames.
            if (Selected)
                bubbleShow = Math.Min(bubbleShow + 0.2f * Engine.TimeMult, 1f);
            else
                bubbleShow = Math.Max(bubbleShow - 0.2f * Engine.TimeMult, 0f);

            if (explain)
                explainShow = Math.Min(explainShow + 0.2f * Engine.TimeMult, 1f);
            else
                explainShow = Math.Max(explainShow - 0.2f * Engine.TimeMult, 0f);
        }

        public override void Render()
        {
            Image.Color = Color.White * Alpha;
            // For example, when selected with a wiggler value of 0.5 this gives 1.1 × 1.2 = 1.32.
            Image.Scale = Vector2.One * (1f + scaleWiggler.Value * 0.2f) * (Selected ? 1.2f : 1f);
            // The outline is drawn only when fully opaque, so fading items show no outline.
            if (Alpha >= 1f)
                Image.DrawOutline(1);
            base.Render();
        }

        protected void DrawSelection(Color color)
        {
            if (Selected)
            {
                // A sine value of 0 gives s = 10, a 20-pixel square centred on the item that
                // pulses as the sine moves.
                float s = (float)Math.Ceiling((20f + selectionSine.Value * 2f) / 2f);
                Draw.HollowRect(X - s, Y - s, s * 2f, s * 2f, color * Alpha);
            }
        }

        protected void DrawBubble()
        {
            if (bubbleShow > 0f)
            {
                // Anchored 14 px above the item and justified bottom-centre; the scale moves from
                // (1.1, 0.5) to (1, 1) as bubbleShow rises.
                Vector2 at = Position + new Vector2(0f, -14f);
                Draw.TextureJustify(bubbleCanvas, at, Color.White * bubbleShow, new Vector2(MathHelper.Lerp(1.1f, 1f, bubbleShow), MathHelper.Lerp(0.5f, 1f, bubbleShow)), 0, new Vector2(0.5f, 1f));

                // The bob is capped at 2, so the hook never sits less than 2 px below the bubble's
                // anchor.
                Vector2 hookAt = at + new Vector2(0, 4f - Math.Min(bubbleSine.Value * 2f + scaleWiggler.Value * 2f, 2f));
                Draw.TextureCentered(TFGame.MenuAtlas["variants/bubbleHook"], hookAt, Color.White);
            }
        }

        protected void DrawExplain()
        {
            // Multiplying by bubbleShow also hides the explanation whenever the title bubble
            // fades.
            float e = explainShow * bubbleShow;
            if (e > 0f)
            {
                // Horizontally centred at 160; vertically 30 px below the item, but no lower than
                // the camera's Y plus 180.
                Vector2 at = new Vector2(160, Math.Min(Y + 30f, ((MainMenu)Scene).UILayer.Camera.Y + 180f));
                // If this lands within 10 px of the title bubble's anchor, it is moved up 20 px to
                // clear it.
                if (Math.Abs(at.Y - (Y - 14f)) <= 10f)
                    at.Y -= 20;

                Draw.TextureJustify(explainCanvas, at, Color.White * bubbleShow * explainShow, new Vector2(MathHelper.Lerp(1.1f, 1f, bubbleShow), MathHelper.Lerp(0.5f, 1f, bubbleShow)), 0, new Vector2(0.5f, 1f));
            }
        }

        protected override void OnSelect()
        {
            base.OnSelect();
            bubbleSine.StartUp();
            rotateWiggler.Start();
            // Toggles skip this clear because their own OnSelect sets the D guide slot.
            if (!(this is VariantToggle))
                MainMenu.ButtonGuideD.Clear();
        }

        protected override void OnDeselect()
        {
            base.OnDeselect();
            rotateWiggler.Start();
            explain = false;
        }

        protected override void OnConfirm()
        {
            scaleWiggler.Start();
        }
    }
}
