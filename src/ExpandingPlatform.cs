/*
 * A hidden 30 by 10 solid that pops into view with a scaling tween when asked to expand, but only
 * while no actor overlaps it. Expand activates it and tries at once; if that fails, a counter set
 * to 10 makes Update keep calling TryExpand each frame while the counter reads as set. A
 * successful try zeroes the counter, which ends the retries.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
    public class ExpandingPlatform : Solid
    {
        private Image image;
        private Counter tryExpandCounter;

        public ExpandingPlatform(Vector2 position)
            : base(position, 30, 10, false)
        {
            // Offsetting the collider by half its size centres the 30 by 10 box on the position,
            // matching the image's centred origin.
            this.Collider.Position = new Vector2(-15f, -5f);
            // Starts hidden and non-solid, so nothing touches it until TryExpand succeeds.
            this.Collidable = this.Visible = false;
            this.image = new Image(TFGame.Atlas["expandingPlatform"], new Rectangle?());
            this.image.CenterOrigin();
            this.Add((Component)this.image);
            this.tryExpandCounter = new Counter();
        }

        public override void Update()
        {
            base.Update();
            if (!(bool)this.tryExpandCounter)
                return;
            if (this.TryExpand())
                this.tryExpandCounter.Set(0);
            else
                this.tryExpandCounter.Update();
        }

        public void Expand()
        {
            this.Active = true;
            if (this.TryExpand())
                return;
            this.tryExpandCounter.Set(10);
        }

        public bool TryExpand()
        {
            // Refuses to appear while overlapping an actor, so no actor ends up embedded in the
            // new solid.
            if (this.CollideCheck(GameTags.Actor))
                return false;
            this.Visible = this.Collidable = true;
            // Collision switches on at full size immediately; only the image grows from zero to
            // full scale over 20 frames, and the back-out ease briefly overshoots 1.
            this.image.Scale = Vector2.Zero;
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 20, true);
            tween.OnUpdate = (Action<Tween>)(t => this.image.Scale = Vector2.One * t.Eased);
            this.Add((Component)tween);
            return true;
        }
    }
}
