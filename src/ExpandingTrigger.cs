/*
 * A small shootable switch that creates an ExpandingPlatform at its own position when added to the
 * level. An arrow hit drops the arrow, disables the switch and flashes it, and the flash callback
 * hides the switch and expands the platform.
 */
using System;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class ExpandingTrigger : LevelEntity
    {
        private Image image;
        private ExpandingPlatform platform;

        public ExpandingTrigger(Vector2 position)
            : base(position)
        {
            this.EnableTarget(true, 0, Allegiance.Neutral);
            this.Tag(GameTags.LightSource);
            this.Collider = (Collider)new Hitbox(6f, 6f, -3f, -3f);
            this.image = new Image(TFGame.Atlas["expandingTrigger"], new Rectangle?());
            this.image.CenterOrigin();
            this.Add((Component)this.image);
        }

        public ExpandingTrigger(XmlElement xml)
            : this(Calc.Position(xml))
        {
        }

        public override void Added()
        {
            base.Added();
            // The platform is built here rather than in the constructor because it is added
            // through Level.
            this.platform = new ExpandingPlatform(this.Position);
            this.Level.Add<ExpandingPlatform>(this.platform);
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            arrow.EnterFallMode(true, true, true);
            // Turning off collision and seeking stops a second arrow from triggering it again
            // during the 10-unit flash that ends in Expand.
            this.Collidable = this.Seek = false;
            this.Flash(10, new Action(this.Expand));
            return true;
        }

        private void Expand()
        {
            // The trigger stays in the level but stops drawing and updating once its platform
            // takes over.
            this.Visible = false;
            this.Active = false;
            this.platform.Expand();
        }
    }
}
