/*
 * Base class for variant menu entries. It fades entries as they scroll near the top of the UI
 * camera, slides them in from and out to 320 px on the left, and on select scrolls the camera and
 * raises the item's depth.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public abstract class VariantItem : MenuItem
    {
        public static readonly Color ActiveSelection = Calc.HexToColor("D8F878");
        public static readonly Color NormalSelection = Calc.HexToColor("3CBCFC");
        public float Alpha { get; private set; }

        public VariantItem()
            : base(Vector2.Zero)
        {
        }

        public override void Update()
        {
            base.Update();

            // For example, an item 37 px below the camera top gives y = 3 and an Alpha of 0.5; at
            // 34 px Alpha reaches 0, and at 40 px or lower it stays 1.
            float y = MainMenu.UILayer.Camera.Y + 40f - Y;
            if (y < 0)
                Alpha = 1f;
            else
                Alpha = 1f - y / 6f;
        }

        public override void TweenIn()
        {
            // Starts 320 px to the left and eases back to where it was placed over 20 frames.
            Vector2 start = Position + new Vector2(-320f, 0);
            Vector2 end = Position;
            Position = start;

            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
            tween.OnUpdate = delegate (Tween t)
            {
                Position = Vector2.Lerp(start, end, t.Eased);
            };
            Add(tween);
        }

        public override void TweenOut()
        {
            Vector2 start = Position;
            Vector2 end = Position + new Vector2(-320f, 0);

            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
            tween.OnUpdate = delegate (Tween t)
            {
                Position = Vector2.Lerp(start, end, t.Eased);
            };
            Add(tween);
        }

        protected override void OnSelect()
        {
            // Scrolls the camera so the item sits 120 px below the camera top, never above 0.
            MainMenu.TweenUICameraToY(Math.Max(0, Y - 120), 10);
            // A lower depth draws the selected item above its neighbours; OnDeselect undoes this.
            Depth -= 1;
        }

        protected override void OnDeselect()
        {
            Depth += 1;
        }
    }
}
