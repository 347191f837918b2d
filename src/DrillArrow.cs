/*
 * Arrow that starts drilling instead of stopping on its first hit on a non-granite platform in
 * flight; granite always stops it with a collide sound. Both collision callbacks apply the same
 * rule. The sprite's animation is frozen whenever a hit is passed on to the base handling. Until
 * drilling has finished, only granite blocks its line of sight to seek targets.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class DrillArrow : Arrow
    {
        private Sprite<int> normalSprite;

        private Image buriedImage;

        protected override void OnCollideH(Platform platform)
        {
            // State < OnGround relies on the order of ArrowStates: only states ordered before
            // OnGround may start a drill. Returning skips the base collision response.
            if (!HasDrilled && State < ArrowStates.OnGround && !(platform is GraniteBlock))
            {
                StartDrilling();
                return;
            }
            if (platform is GraniteBlock)
            {
                Sounds.sfx_drillCollide.Play(base.X);
            }
            // Rate 0 freezes the drill animation once the hit is handed to the base collision.
            normalSprite.Rate = 0f;
            base.OnCollideH(platform);
        }

        protected override void OnCollideV(Platform platform)
        {
            // Same rule as the horizontal case, applied to vertical hits.
            if (!HasDrilled && State < ArrowStates.OnGround && !(platform is GraniteBlock))
            {
                StartDrilling();
                return;
            }
            if (platform is GraniteBlock)
            {
                Sounds.sfx_drillCollide.Play(base.X);
            }
            normalSprite.Rate = 0f;
            base.OnCollideV(platform);
        }

        protected override void CreateGraphics()
        {
            normalSprite = TFGame.SpriteData.GetSpriteInt("drillArrow");
            normalSprite.Play(0);
            buriedImage = new Image(TFGame.Atlas["arrows/drillArrowBuried"]);
            buriedImage.Origin = new Microsoft.Xna.Framework.Vector2(11f, 3f);
            Graphics = new Image[2]
            {
                normalSprite,
                buriedImage
            };
            Add(Graphics);
        }

        protected override void InitGraphics()
        {
            normalSprite.Visible = true;
            // Restores the animation rate that a collision may have set to 0.
            normalSprite.Rate = 1f;
            buriedImage.Visible = false;
        }

        protected override void SwapToBuriedGraphics()
        {
            normalSprite.Visible = false;
            buriedImage.Visible = true;
        }

        protected override void SwapToUnburiedGraphics()
        {
            normalSprite.Visible = true;
            buriedImage.Visible = false;
        }

        protected override bool SightCheckTarget(Vector2 seekTo)
        {
            // After drilling has finished the normal check applies; before or during drilling, the
            // sight line is tested only against granite.
            if (HasDrilled && State != ArrowStates.Drilling)
            {
                return base.SightCheckTarget(seekTo);
            }
            return !WrapMath.WrapLineHit(base.Level, GameTags.Granite, Position, seekTo);
        }

        public override ArrowTypes ArrowType
        {
            get
            {
                return ArrowTypes.Drill;
            }
        }

        public override bool CanCatchFire
        {
            get
            {
                return false;
            }
        }
    }
}
