/*
 * Animates a chain that grows from nothing to its full height by redrawing an offscreen canvas of
 * repeated chain tiles. Update advances a counter by 0.03 per frame up to 1 and passes it through
 * a sine-in ease. Whenever the floored eased height is larger than the last drawn height,
 * UpdateImage resizes the hitbox and repaints the canvas.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class ArrowChain : Chain
    {
        private int targetHeight;
        private float counter;
        private int currentVisualHeight;
        private Canvas canvas;
        private Subtexture chainTex;
        private Image image;

        public ArrowChain(Vector2 position, int height)
            : base(position, height)
        {
            this.targetHeight = height;
            // The canvas is created once at full height and 10 pixels wide, so later redraws only
            // fill more of it; an origin X of 5 centres it on the entity.
            this.canvas = new Canvas(10, (int)this.Height);
            this.chainTex = TFGame.Atlas["arrowChain"];
            this.image = new Image(this.canvas);
            this.image.Origin.X = 5f;
            base.Add(this.image);
        }

        public override void Update()
        {
            base.Update();
            if (this.counter < 1f)
            {
                this.counter = Math.Min(this.counter + 0.03f, 1f);
                // The counter reaches 1 on the 34th update, because 33 steps give 0.99. The height
                // only ever grows, and frames where the floor doesn't change skip the redraw.
                int newHeight = (int)Math.Floor((double)(Ease.SineIn.Invoke(this.counter) * (float)this.targetHeight));
                if (newHeight > this.currentVisualHeight)
                {
                    this.UpdateImage(newHeight);
                }
            }
        }

        private void UpdateImage(int height)
        {
            this.currentVisualHeight = height;
            (this.Collider as Hitbox).Height = Math.Max(0f, (float)(this.currentVisualHeight - 5));
            if (height > 0)
            {
                int tileY;
                // The empty loop steps down from the height until tileY is zero or below, so tiles
                // line up with the bottom edge. For example, height 20 with 8-pixel tiles ends at
                // -4 and draws at -4, 4 and 12, clipping the top tile.
                for (tileY = height; tileY > 0; tileY -= this.chainTex.Height)
                {
                }
                // The canvas is cleared first because the whole tile stack is drawn again on every
                // call.
                Draw.SetTarget(this.canvas);
                Draw.Clear(Color.Transparent);
                Draw.SpriteBatch.Begin();
                while (tileY < height)
                {
                    Draw.Texture(this.chainTex, Vector2.UnitY * (float)tileY, Color.White);
                    tileY += this.chainTex.Height;
                }
                Draw.SpriteBatch.End();
                Draw.ResetTarget();
            }
        }
    }
}
