/*
 * Draws wings on a Player or Enemy owner. Scale is stored without direction and is multiplied by
 * the owner's Facing only around each draw, then restored. Gain grows the wings from zero, and the
 * gaining flag stops Update from easing the scale back to 1 until that tween finishes. Outside the
 * grow-in, the owner calls Flap, Glide, Normal or FallFast to choose an animation or nudge the
 * scale, and Update eases the scale back toward 1. PlayerUpdate sets the vertical offset. Lose
 * hides the wings and emits feathers in the background particle layer.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TowerFall
{
    public class PlayerWings : CompositeComponent
    {
        private LevelEntity owner;
        private Sprite<string> sprite;
        /// <summary>
        /// True from Gain until its tween completes.
        /// </summary>
        private bool gaining;

        public PlayerWings(LevelEntity owner)
            : base(false, false)
        {
            this.owner = owner;
            sprite = TFGame.SpriteData.GetSpriteString("Wings");
            Add(sprite);
        }

        public void DrawOutline()
        {
            if (owner is Player)
            {
                Player player = owner as Player;
                // Multiplying by Facing before and after the draw restores the stored scale,
                // provided Facing is 1 or -1. Owners that are neither Player nor Enemy draw
                // nothing.
                sprite.Scale.X *= (int)player.Facing;
                sprite.DrawOutline();
                sprite.Scale.X *= (int)player.Facing;
            }
            else if (owner is Enemy)
            {
                Enemy enemy = owner as Enemy;
                sprite.Scale.X *= (int)enemy.Facing;
                sprite.DrawOutline();
                sprite.Scale.X *= (int)enemy.Facing;
            }
        }

        public override void Update()
        {
            base.Update();
            if (!gaining)
            {
                // Each frame moves the scale 0.02 toward 1, scaled by TimeMult; from 1.2 this
                // takes 10 frames at a TimeMult of 1.
                sprite.Scale.X = Calc.Approach(sprite.Scale.X, 1, 0.02f * Engine.TimeMult);
                sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1, 0.02f * Engine.TimeMult);
            }
        }

        public override void Render()
        {
            if (owner is Player)
            {
                Player player = owner as Player;
                sprite.Scale.X *= (int)player.Facing;
                // Player wings fade with invisibility; enemy wings keep their current colour.
                sprite.Color = Color.White * player.InvisOpacity;
                base.Render();
                sprite.Scale.X *= (int)player.Facing;
            }
            else if (owner is Enemy)
            {
                Enemy enemy = owner as Enemy;
                sprite.Scale.X *= (int)enemy.Facing;
                base.Render();
                sprite.Scale.X *= (int)enemy.Facing;
            }
        }

        public void RenderBlack()
        {
            // The colour is saved and put back, so the black pass leaves the colour used by Render
            // unchanged.
            Color tempColor = sprite.Color;
            if (owner is Player)
            {
                Player player = owner as Player;
                sprite.Scale.X *= (int)player.Facing;
                sprite.Color = Color.Black * player.InvisOpacity;
                base.Render();
                sprite.Scale.X *= (int)player.Facing;
            }
            else if (owner is Enemy)
            {
                Enemy enemy = owner as Enemy;
                sprite.Scale.X *= (int)enemy.Facing;
                sprite.Color = Color.Black;
                base.Render();
                sprite.Scale.X *= (int)enemy.Facing;
            }
            sprite.Color = tempColor;
        }


        public void PlayerUpdate(float yPos)
        {
            sprite.Y = yPos;
        }

        public void Gain()
        {
            Active = Visible = true;
            gaining = true;
            // BigBackOut overshoots past 1 before settling, so the wings pop in.
            sprite.Scale = Vector2.Zero;
            Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.BigBackOut, 40, true);
            t.OnUpdate = delegate(Tween t2) { sprite.Scale = Vector2.One * t2.Eased; };
            t.OnComplete = delegate(Tween t2) { gaining = false; };
            Add(t);
            Sounds.pu_wing.Play(owner.X);
        }

        public void Lose()
        {
            Active = Visible = false;
            owner.Level.ParticlesBG.Emit(Particles.WingsDie, 20, sprite.RenderPosition, Vector2.One * 10);
        }

        public bool Flapping
        {
            // True only while the flap animation is still running.
            get { return sprite.CurrentAnimID == "flap" && !sprite.Finished; }
        }

        public void Flap()
        {
            // Restarts the flap even if one is already playing.
            sprite.Play("flap", true);
        }

        public void Glide()
        {
            sprite.Play("glide");
            // It steps 0.05 per call, faster than Update's 0.02 pull back, so repeated calls build
            // up a wide, flat stretch.
            sprite.Scale.X = Calc.Approach(sprite.Scale.X, 1.2f, 0.05f * Engine.TimeMult); 
            sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 0.8f, 0.05f * Engine.TimeMult);
        }

        public void Normal()
        {
            // Switches to idle without cutting off a flap that is still playing.
            if (!sprite.Playing || sprite.CurrentAnimID != "flap")
                sprite.Play("idle");
        }

        public void FallFast()
        {
            // Stretches the wings tall and thin, toward 0.5 by 1.5.
            sprite.Scale.X = Calc.Approach(sprite.Scale.X, 0.5f, 0.05f * Engine.TimeMult);
            sprite.Scale.Y = Calc.Approach(sprite.Scale.Y, 1.5f, 0.05f * Engine.TimeMult);
        }
    }
}
