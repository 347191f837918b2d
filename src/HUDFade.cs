/*
 * Darkens the 320x240 screen by easing a black overlay from clear to 80% opacity along a 40-long
 * CubeOut tween.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class HUDFade : HUD
    {
        private const int FADE_INTERVAL = 10;

        private float fadeAlpha = 0f;

        public HUDFade()
        {
            Depth = 10000;

            Tween tween;
            Add(tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 40, true));
            tween.OnUpdate = (Tween t) =>
            {
                // The eased tween value maps 0 to 1 onto alpha 0 to 0.8, so the screen never goes
                // fully black.
                fadeAlpha = MathHelper.Lerp(0f, 0.8f, t.Eased);
            };
        }

        public override void Render()
        {
            Draw.Rect(0f, 0f, 320f, 240f, Color.Black * fadeAlpha);
        }
    }
}
