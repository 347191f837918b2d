/*
 * Draws an enemy as stacked sprites: an optional rear head layer, a body, a head and a bow, whose
 * art comes from named sprite data and body XML. SwapSprites builds or rebuilds the sprites and
 * reads per-frame tables from the body XML; the head and bow follow the body's current frame
 * through these tables. Play picks the body animation, Update sets the bow angle, head pose and
 * per-frame positions, then eases Scale, and Render mirrors everything by facing before drawing
 * outlines. SwapSprites must run before Update or Render, which the constructors ensure.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Xml;

namespace TowerFall
{
    public class HumanoidEnemyRenderer : CompositeComponent
    {
        public Enemy Enemy { get; private set; }
        /// <summary>
        /// Squash-and-stretch factor; other code may set it, and Update steps each axis back toward
        /// 1 every frame.
        /// </summary>
        public Vector2 Scale;
        /// <summary>
        /// External switch; Render also hides the bow while dodging, or while not aiming when the
        /// body XML sets HideBow.
        /// </summary>
        public bool BowVisible;

        private Sprite<string> bodySprite;
        private Sprite<string> headSprite;
        private Sprite<string> headBackSprite;
        private Sprite<string> bowSprite;
        /// <summary>
        /// The bow's position as read from sprite data, used as the base that per-frame offsets are
        /// added to in Update.
        /// </summary>
        private Vector2 bowPosition;
        private int bowDownY;
        private bool hideBow;
        /// <summary>
        /// Per-body-frame head origins, indexed by bodySprite.CurrentFrame; X is optional, Y is
        /// always read from the body XML.
        /// </summary>
        private int[] headXOrigins;
        private int[] headYOrigins;
        private int[] bowXOffsets;
        private int[] bowYOffsets;
        /// <summary>
        /// The rear head layer's own starting origin, added on top of the per-frame head origins so
        /// the layer keeps its offset from the head.
        /// </summary>
        private Vector2 headBackOriginOffset;
        
        public HumanoidEnemyRenderer(Enemy enemy, string headBack, string body, string head, string bow, bool redTeam)
            : base(true, true)
        {
            Enemy = enemy;
            Scale = Vector2.One;
            BowVisible = true;
            
            SwapSprites(headBack, body, head, bow, redTeam);
        }

        public HumanoidEnemyRenderer(Enemy enemy, ArcherData archerData, bool redTeam)
            : this(enemy, archerData.Sprites.HeadBack, archerData.Sprites.Body, archerData.Sprites.HeadNormal, archerData.Sprites.Bow, redTeam)
        {
        }

        public void SwapSprites(ArcherData archerData, bool redTeam)
        {
            SwapSprites(archerData.Sprites.HeadBack, archerData.Sprites.Body, archerData.Sprites.HeadNormal, archerData.Sprites.Bow, redTeam);
        }

        public void SwapSprites(string headBack, string body, string head, string bow, bool redTeam)
        {
            string bodyAnim, headAnim, bowAnim;
            // The rear layer is dropped on every swap and only rebuilt when a new headBack name is
            // given.
            if (headBackSprite != null)
            {
                Remove(headBackSprite);
                headBackSprite = null;
            }
            if (bodySprite != null)
            {
                Remove(bodySprite, headSprite, bowSprite);
                // Current animation IDs are carried over so a swap keeps the pose; on the first
                // call the defaults below are used.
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

            XmlElement bodyXML = TFGame.SpriteData.GetXML(body);
            XmlElement headXML = TFGame.SpriteData.GetXML(head);
            XmlElement bowXML = TFGame.SpriteData.GetXML(bow);

            // An empty headBack name means this look has no rear head layer.
            if (headBack != "")
            {
                headBackSprite = TFGame.SpriteData.GetSpriteString(headBack);
                headBackSprite.Play(headAnim, false);
                Add(headBackSprite);
                headBackOriginOffset = headBackSprite.Origin;
            }

            bodySprite = TFGame.SpriteData.GetSpriteString(body);
            bodySprite.Play(bodyAnim, false);
            Add(bodySprite);
            
            headSprite = TFGame.SpriteData.GetSpriteString(head);
            headSprite.Play(headAnim, false);
            Add(headSprite);
            headXOrigins = Calc.HasChild(bodyXML, "HeadXOrigins") ? Calc.ReadCSVInt(bodyXML["HeadXOrigins"].InnerText) : null;
            // HeadYOrigins is read without a HasChild check, so the body XML is expected to
            // contain it.
            headYOrigins = Calc.ReadCSVInt(bodyXML["HeadYOrigins"].InnerText);

            bowSprite = TFGame.SpriteData.GetSpriteString(bow);
            bowSprite.Play(bowAnim, false);
            // Rotation is set from the facing before the bow is added, so the first drawn frame
            // points the right way.
            SetBowRotation(Enemy.Facing);
            bowPosition = bowSprite.Position;
            Add(bowSprite);
            hideBow = Calc.ChildBool(bodyXML, "HideBow", false);
            // DownY replaces the bow's Y when aiming straight down, per Update.
            bowDownY = Calc.ChildInt(bowXML, "DownY");
            bowXOffsets = Calc.HasChild(bodyXML, "BowXOffsets") ? Calc.ReadCSVInt(Calc.ChildText(bodyXML, "BowXOffsets")) : null;
            bowYOffsets = Calc.HasChild(bodyXML, "BowYOffsets") ? Calc.ReadCSVInt(Calc.ChildText(bodyXML, "BowYOffsets")) : null;

            // Red team reuses the same animations but swaps each sprite's texture for the
            // RedTexture atlas entry named in its XML.
            if (redTeam)
            {
                bodySprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(bodyXML, "RedTexture")]);
                headSprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(headXML, "RedTexture")]);
                bowSprite.SwapSubtexture(TFGame.Atlas[Calc.ChildText(bowXML, "RedTexture")]);
            }
        }

        /// <summary>
        /// Angles in the left half-plane mirror the bow and rotate it by a further Pi so the art
        /// stays upright; e.g. 3Pi/4 gives Scale.X -1 and rotation 7Pi/4, a mirrored bow tilted
        /// up-left. Exactly PiOver2 takes the mirrored branch, exactly -PiOver2 does not.
        /// </summary>
        private void SetBowRotation(float angle)
        {
            if (angle >= MathHelper.PiOver2 || angle < -MathHelper.PiOver2)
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
            // Left maps to Pi, which the angle overload turns into a mirrored bow at rotation 2Pi,
            // i.e. level.
            SetBowRotation(facing == Facing.Left ? MathHelper.Pi : 0f);
        }

        /// <summary>
        /// While aiming, the five movement animations use an "_aim" variant when the body sprite
        /// has one and fall back to the plain name; any other animation plays as given.
        /// </summary>
        public void Play(string anim)
        {
            if (Enemy.Aiming)
            {
                switch (anim)
                {
                    case "stand":
                        if (bodySprite.ContainsAnimation("stand_aim"))
                            bodySprite.Play("stand_aim", false);
                        else
                            bodySprite.Play("stand", false);
                        break;
                    case "run":
                        if (bodySprite.ContainsAnimation("run_aim"))
                            bodySprite.Play("run_aim", false);
                        else
                            bodySprite.Play("run", false);
                        break;
                    case "jump":
                        if (bodySprite.ContainsAnimation("jump_aim"))
                            bodySprite.Play("jump_aim", false);
                        else
                            bodySprite.Play("jump", false);
                        break;
                    case "fall":
                        if (bodySprite.ContainsAnimation("fall_aim"))
                            bodySprite.Play("fall_aim", false);
                        else
                            bodySprite.Play("fall", false);
                        break;
                    case "glide":
                        if (bodySprite.ContainsAnimation("glide_aim"))
                            bodySprite.Play("glide_aim", false);
                        else
                            bodySprite.Play("glide", false);
                        break;
                    default:
                        bodySprite.Play(anim, false);
                        break;
                }
            }
            else
                bodySprite.Play(anim, false);
        }

        public override void Update()
        {
            base.Update();

            if (Enemy.Aiming)
            {
                // AimingAngle is in radians with negative values pointing up.
                SetBowRotation(Enemy.AimingAngle);

                if (Enemy.Arrows.Empty)
                    bowSprite.Play("drawnEmpty", false);
                else
                    bowSprite.Play("drawn", false);

                // Pi/8 is 22.5 degrees; e.g. an angle of -Pi/4 (up-right) makes the head look up,
                // while anything within 22.5 degrees of level keeps it idle.
                if (Enemy.AimingAngle < -MathHelper.Pi/8)
                    headSprite.Play("lookUp", false);
                else if (Enemy.AimingAngle > MathHelper.Pi/8)
                    headSprite.Play("lookDown", false);
                else
                    headSprite.Play("idle", false);
            }
            else
            {
                SetBowRotation(Enemy.Facing);
                bowSprite.Play("idle", false);

                // Without aiming, the head follows vertical speed instead, with a dead zone of 0.2
                // either side so small drift keeps it idle.
                if (Enemy.Speed.Y < -0.2f)
                    headSprite.Play("lookUp", false);
                else if (Enemy.Speed.Y > 0.2f)
                    headSprite.Play("lookDown", false);
                else
                    headSprite.Play("idle", false);
            }

            // Straight down is an exact comparison with PiOver2; any other angle uses the stored
            // base Y.
            if (Enemy.AimingAngle == MathHelper.PiOver2)
                bowSprite.Y = bowDownY;
            else
                bowSprite.Y = bowPosition.Y;
            // X and Y are reset to the base every frame so the per-frame offsets below do not pile
            // up.
            bowSprite.X = bowPosition.X;
            // Offsets are skipped when the body frame is beyond the table; the X offset is
            // multiplied by the facing's integer value so it flips with the facing.
            if (bowXOffsets != null && bodySprite.CurrentFrame < bowXOffsets.Length)
                bowSprite.X += bowXOffsets[bodySprite.CurrentFrame] * (int)Enemy.Facing;
            if (bowYOffsets != null && bodySprite.CurrentFrame < bowYOffsets.Length)
                bowSprite.Y += bowYOffsets[bodySprite.CurrentFrame];
            if (headXOrigins != null && bodySprite.CurrentFrame < headXOrigins.Length)
                headSprite.Origin.X = headXOrigins[bodySprite.CurrentFrame];
            headSprite.Origin.Y = headYOrigins[bodySprite.CurrentFrame];
            if (headBackSprite != null)
            {
                // Rear-layer origin is the head origin plus its stored offset; e.g. a head Y
                // origin of 10 with offset Y 2 gives 12.
                if (headXOrigins != null && bodySprite.CurrentFrame < headXOrigins.Length)
                    headBackSprite.Origin.X = headXOrigins[bodySprite.CurrentFrame] + headBackOriginOffset.X;
                else
                    headBackSprite.Origin.X = headBackOriginOffset.X;
                headBackSprite.Origin.Y = headYOrigins[bodySprite.CurrentFrame] + headBackOriginOffset.Y;
            }

            // Scale moves toward 1 by at most 0.04 per frame, scaled by Engine.TimeMult, without
            // overshooting.
            Scale.X = Calc.Approach(Scale.X, 1, 0.04f * Engine.TimeMult);
            Scale.Y = Calc.Approach(Scale.Y, 1, 0.04f * Engine.TimeMult);
        }

        public override void Render()
        {
            bodySprite.Scale = Scale;
            // Facing's integer value mirrors the body; head and rear layer copy this scale so all
            // parts squash and flip together.
            bodySprite.Scale.X *= (int)Enemy.Facing;
            headSprite.Scale = bodySprite.Scale;
            if (headBackSprite != null)
                headBackSprite.Scale = headSprite.Scale;
            bowSprite.Visible = BowVisible && bodySprite.CurrentAnimID != "dodge" && (Enemy.Aiming || !hideBow);

            // Outlines are drawn back to front, rear head layer first and bow last, before
            // base.Render.
            if (headBackSprite != null)
                headBackSprite.DrawOutline(1);
            bodySprite.DrawOutline(1);
            headSprite.DrawOutline(1);
            if (bowSprite.Visible)
                bowSprite.DrawOutline(1);
            
            base.Render();
        }
    }
}
