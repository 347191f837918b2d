/*
 * Draws a humanoid enemy from three stacked sprites (body, head and bow), optionally retextured
 * for the red team. SwapSprites loads the sprites from sprite data. Update picks head and bow
 * animations from the enemy's aiming angle or vertical speed and eases a shared squash scale back
 * to one. Update also lines the head up with per-frame origins read from the body's data. Render
 * mirrors body and head by facing, hides the bow while dodging, and draws outlines before the
 * sprites themselves.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class HumanoidEnemyRenderer : CompositeComponent
    {
        /// <summary>
        /// Public so other code can squash or stretch the enemy. Update eases each axis back to 1
        /// by 0.04 per frame at TimeMult 1, so 1.2 returns in five frames.
        /// </summary>
        public Vector2 Scale;
        public bool BowVisible;
        private Sprite<string> bodySprite, headSprite, bowSprite;
        private int bowY, bowDownY;
        private int[] headYOrigins;

        public Enemy Enemy { get; private set; }

        public HumanoidEnemyRenderer(Enemy enemy, string body, string head, string bow, bool redTeam) : base(true, true)
        {
            Enemy = enemy;
            Scale = Vector2.One;
            BowVisible = true;
            SwapSprites(body, head, bow, redTeam);
        }

        public void SwapSprites(string body, string head, string bow, bool redTeam)
        {
            string bodyAnim, headAnim, bowAnim;
            // On a re-swap, the animation IDs are read from the old sprites so the new set resumes
            // the same animations. The first call falls back to stand and idle.
            if (bodySprite != null)
            {
                Remove(bodySprite, headSprite, bowSprite);
                bodyAnim = bodySprite.CurrentAnimID;
                headAnim = headSprite.CurrentAnimID;
                bowAnim = bowSprite.CurrentAnimID;
            }
            else
            {
                bodyAnim = "stand";
                headAnim = "idle";
                bowAnim = "idle";
            }

            var bodySpriteData = TFGame.SpriteData.GetXML(body);
            var headSpriteData = TFGame.SpriteData.GetXML(head);
            var bowSpriteData = TFGame.SpriteData.GetXML(bow);

            bodySprite = TFGame.SpriteData.GetSpriteString(body);
            bodySprite.Play(bodyAnim);
            Add(bodySprite);

            headSprite = TFGame.SpriteData.GetSpriteString(head);
            headSprite.Play(headAnim);
            Add(headSprite);
            // The body's HeadYOrigins CSV is indexed by the body's current frame in Update, so it
            // needs one entry for every body frame.
            headYOrigins = Calc.ReadCSVInt(bodySpriteData["HeadYOrigins"].InnerText);

            bowSprite = TFGame.SpriteData.GetSpriteString(bow);
            bowSprite.Play(bowAnim);
            // The bow starts pointing along the enemy's facing.
            SetBowRotation(Enemy.Facing);
            bowY = (int)bowSprite.Y;
            bowDownY = Calc.ChildInt(bowSpriteData, "DownY");
            Add(bowSprite);

            if (redTeam)
            {
                bodySprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(bodySpriteData, "RedTexture")]);
                headSprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(headSpriteData, "RedTexture")]);
                bowSprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(bowSpriteData, "RedTexture")]);
            }
        }

        /// <summary>
        /// Angles in the left half-circle flip the bow horizontally and add Pi so the sprite is
        /// never drawn upside down. Example: facing left passes Pi, which is at least PiOver2, so
        /// Scale.X becomes -1 and Rotation becomes 2Pi.
        /// </summary>
        private void SetBowRotation(float angle)
        {
            if (angle >= 0 + MathHelper.PiOver2 || angle < 0 - MathHelper.PiOver2)
            {
                bowSprite.Scale.X = -1;
                bowSprite.Rotation = angle + MathHelper.Pi;
            }
            else
            {
                bowSprite.Scale.X = 1;
                bowSprite.Rotation = angle;
            }
        }

        private void SetBowRotation(Facing facing)
        {
            SetBowRotation(facing == Facing.Left ? MathHelper.Pi : 0f);
        }

        public void Play(string anim)
        {
            bodySprite.Play(anim);
        }

        public override void Update()
        {
            base.Update();
            if (Enemy.Aiming)
            {
                SetBowRotation(Enemy.AimingAngle);

                if (Enemy.Arrows.Empty)
                    bowSprite.Play("drawnEmpty");
                else
                    bowSprite.Play("drawn");

                // The thresholds are Pi/8 either side of level. A negative angle makes the head
                // look up, matching how the else branch treats negative Speed.Y.
                if (Enemy.AimingAngle < (-MathHelper.Pi / 8))
                    headSprite.Play("lookUp");
                else if (Enemy.AimingAngle > (MathHelper.Pi / 8))
                    headSprite.Play("lookDown");
                else
                    headSprite.Play("idle");
            }
            else
            {
                SetBowRotation(Enemy.Facing);
                bowSprite.Play("idle");

                // The 0.2 dead zone keeps the head idle on small vertical drift.
                if (Enemy.Speed.Y < -0.2f)
                    headSprite.Play("lookUp");
                else if (Enemy.Speed.Y > 0.2f)
                    headSprite.Play("lookDown");
                else
                    headSprite.Play("idle");
            }
            Scale.X = Calc.Approach(Scale.X, 1, 0.04f * Engine.TimeMult);
            Scale.Y = Calc.Approach(Scale.Y, 1, 0.04f * Engine.TimeMult);

            headSprite.Origin.Y = headYOrigins[bodySprite.CurrentFrame];
        }

        public override void Render()
        {
            bodySprite.Scale = Scale;
            // Body and head share one scale, so they always mirror together.
            bodySprite.Scale.X *= (int)Enemy.Facing;
            headSprite.Scale = bodySprite.Scale;
            bowSprite.Visible = BowVisible && bodySprite.CurrentAnimID != "dodge";

            // Outlines are drawn first so that base.Render paints the sprites over them.
            bodySprite.DrawOutline();
            headSprite.DrawOutline();
            if (bowSprite.Visible)
                bowSprite.DrawOutline();

            base.Render();
        }
    }
}
