/*
 * Lit arrow whose normal and buried sprites both restart animation 0 on Init and switch to
 * animation 1 once any animation completes. Both sprites share the OnAnimComplete handler, so each
 * advances on its own, and burying only swaps which one is visible.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class PrismArrow : Arrow
    {
        private Sprite<int> normalSprite;

        private Sprite<int> buriedSprite;

        public override bool CanCatchFire
        {
            get
            {
                return false;
            }
        }

        public override ArrowTypes ArrowType
        {
            get
            {
                return ArrowTypes.Prism;
            }
        }

        public PrismArrow()
        {
            LightRadius = 30f;
        }

        protected override void Init(LevelEntity owner, Vector2 position, float direction)
        {
            base.Init(owner, position, direction);
            // Passing true restarts animation 0 even if it was already playing.
            normalSprite.Play(0, true);
            buriedSprite.Play(0, true);
            LightVisible = true;
        }

        protected override void CreateGraphics()
        {
            normalSprite = TFGame.SpriteData.GetSpriteInt("PrismArrow");
            buriedSprite = TFGame.SpriteData.GetSpriteInt("PrismArrowBuried");
            // Both sprites use the same handler; each passes itself in, so only the sprite that
            // finished changes animation.
            normalSprite.OnAnimationComplete = (buriedSprite.OnAnimationComplete = this.OnAnimComplete);
            Graphics = new Image[]
            {
                normalSprite,
                buriedSprite
            };
            Add(Graphics);
        }

        protected override void InitGraphics()
        {
            normalSprite.Visible = true;
            buriedSprite.Visible = false;
        }

        protected override void SwapToBuriedGraphics()
        {
            normalSprite.Visible = false;
            buriedSprite.Visible = true;
        }

        protected override void SwapToUnburiedGraphics()
        {
            normalSprite.Visible = true;
            buriedSprite.Visible = false;
        }

        private void OnAnimComplete(Sprite<int> s)
        {
            // Plays animation 1 after any animation finishes, including animation 1 itself.
            s.Play(1);
        }
    }
}
