/*
 * Draws an intro screen in layers: a scrolling grid of 32-pixel background tiles at partial
 * opacity, a glow texture over it, the scene's entities, and last a black overlay whose opacity
 * comes from fadeAlpha. Begin adds a coroutine entity running Sequence, and FadeInUpdate and
 * FadeOutUpdate are tween callbacks that drive the overlay. The letter helpers map a letter index
 * to a column and row in a layout of 4, 5 and 5 letters and fetch each letter's subtexture by its
 * number.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public partial class IntroScene : Scene
    {
        private Vector2 bgOffset;
        private float fadeAlpha;
        private float bgAlpha;
        private float targetBgAlpha = 0.2f;

        public IntroScene()
        {
            Engine.Instance.Screen.PadOffset = -60f;
            this.SetLayer(0, new Layer());
            // The background starts at its target opacity, and fadeAlpha 1 means the first frames
            // are fully black.
            this.bgAlpha = this.targetBgAlpha;
            this.fadeAlpha = 1f;
        }

        public override void Begin()
        {
            base.Begin();
            this.Add(new CoroutineEntity(this.Sequence()));
        }

        public override void Update()
        {
            base.Update();
            // Moves at most 0.01 per frame, scaled by TimeMult, toward targetBgAlpha.
            this.bgAlpha = Calc.Approach(this.bgAlpha, this.targetBgAlpha, 0.01f * Engine.TimeMult);
            // Both axes move by the same amount, so wrapping on X alone keeps Y in step. The
            // offset stays in (-32, 0], so tiles drawn from it always cover the top-left edge;
            // from 0, a step of 0.5 gives 0.5, which wraps to -31.5.
            this.bgOffset += Vector2.One * 0.5f * Engine.TimeMult;
            while (this.bgOffset.X > 0f)
            {
                this.bgOffset -= 32f * Vector2.One;
            }
        }

        public override void Render()
        {
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            int num = (int)this.bgOffset.X;
            // Tiles the 320 by 240 screen, starting at the negative offset so partial tiles fill
            // the edges.
            while ((float)num < 320f)
            {
                int num2 = (int)this.bgOffset.Y;
                while ((float)num2 < 240f)
                {
                    Draw.Texture(TFGame.MenuAtlas["norvotec/bg"], new Vector2((float)num, (float)num2), Color.White * this.bgAlpha);
                    num2 += 32;
                }
                num += 32;
            }
            Draw.Texture(TFGame.MenuAtlas["norvotec/bgGlow"], Vector2.Zero, Color.White);
            Draw.SpriteBatch.End();
            base.Render();
            // The overlay is skipped once it is fully transparent.
            if (this.fadeAlpha > 0f)
            {
                Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                Draw.Rect(0f, 0f, 320f, 240f, Color.Black * this.fadeAlpha);
                Draw.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Letters 0 to 3 are in row 0, 4 to 8 in row 1, and 9 and on in row 2; index 6 gives
        /// column 2 and row 1.
        /// </summary>
        private int GetLetterXIndex(int letterIndex)
        {
            if (letterIndex < 4)
            {
                return letterIndex;
            }
            if (letterIndex < 9)
            {
                return letterIndex - 4;
            }
            return letterIndex - 9;
        }

        private int GetLetterYIndex(int letterIndex)
        {
            if (letterIndex < 4)
            {
                return 0;
            }
            if (letterIndex < 9)
            {
                return 1;
            }
            return 2;
        }

        private int GetLettersOnRow(int yIndex)
        {
            if (yIndex == 0)
            {
                return 4;
            }
            return 5;
        }

        private Subtexture GetLetterSub(int letterIndex)
        {
            return TFGame.MenuAtlas["norvotec/" + letterIndex];
        }

        /// <summary>
        /// As the eased value rises from 0 to 1, fading in takes fadeAlpha from 1 to 0, and fading
        /// out takes it from 0 to 1.
        /// </summary>
        private void FadeInUpdate(Tween t)
        {
            this.fadeAlpha = 1f - t.Eased;
        }

        private void FadeOutUpdate(Tween t)
        {
            this.fadeAlpha = t.Eased;
        }
    }
}
