/*
 * Animates archer index 5 in a short scene: it rises, stops, sinks until it lands, then after a
 * pause ducks with a faster head animation. Sequence only sets vSpeed and the final state. Update
 * moves the actor by vSpeed, and OnCollideV ends the Jump state on landing, so Sequence's wait
 * relies on a floor below. Every Update picks the body and head animations from state and keeps
 * the head origin matched to the body frame and stretch.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;

namespace TowerFall
{
    public class YellowArcherReveal : Actor
    {
        /// <summary>
        /// Starts as Jump, the enum's first value, because nothing sets it before landing.
        /// </summary>
        private YellowArcherReveal.States state;
        private const int CHAR_INDEX = 5;
        private Sprite<string> bodySprite;
        private Sprite<string> headSprite;
        private Sprite<string> bowSprite;
        private int[] headYOrigins;
        private int bowY;
        private Action<Platform> onCollideV;
        private float vSpeed;
        private int snoreIndex;
        private ArcherData archerData;

        public YellowArcherReveal(Vector2 position)
            : base(position)
        {
            this.Collider = new Hitbox(8f, 8f, -4f, 0.0f);
            this.archerData = ArcherData.Get(CHAR_INDEX, ArcherData.ArcherTypes.Normal);
            this.bodySprite = TFGame.SpriteData.GetSpriteString("PlayerBody5");
            this.bodySprite.Play("dodge", false);
            this.bodySprite.Rate = 0.3f;
            // Starts 1.4 tall, and Update eases it to 1 by 0.01 per TimeMult, which takes 40
            // updates at TimeMult 1.
            this.bodySprite.Scale.Y = 1.4f;
            this.bodySprite.Scale.X = -1f;
            this.Add(this.bodySprite);
            this.headYOrigins = Calc.ReadCSVInt(TFGame.SpriteData.GetXML("PlayerBody5")["HeadYOrigins"].InnerText);
            this.headSprite = TFGame.SpriteData.GetSpriteString("PlayerHeadNormal5");
            this.headSprite.Play("idle", 0, false);
            this.headSprite.Scale.X = -1f;
            this.Add(this.headSprite);
            this.bowSprite = TFGame.SpriteData.GetSpriteString("PlayerBow5");
            this.SetBowRotation(MathHelper.Pi);
            this.bowY = (int) this.bowSprite.Y;
            this.Add(this.bowSprite);
            this.onCollideV = new Action<Platform>(this.OnCollideV);
            this.Add(new Monocle.Coroutine(this.Sequence()));
        }

        public override void Update()
        {
            base.Update();
            // Positive vSpeed moves the actor down, as the landing check in OnCollideV shows.
            this.MoveV(this.vSpeed * Engine.TimeMult, this.onCollideV);
            if (this.state == YellowArcherReveal.States.Jump)
                this.Level.ParticlesBG.Emit(Particles.Dash[CHAR_INDEX], 2, this.Position, Vector2.One * 4f);
            // While the head shows frame 6, this fires once per 60 interval. snoreIndex cycles 0
            // to 3, so the sleep sound plays on every fourth firing, while particles are emitted
            // every time.
            if (this.headSprite.CurrentFrame == 6 && this.Scene.OnInterval(60))
            {
                if (this.snoreIndex == 0)
                    this.archerData.SFX.Sleep.Play(this.X, 1f);
                this.snoreIndex = (this.snoreIndex + 1) % 4;
                this.Level.ParticlesFG.Emit(Particles.YellowSleeping, this.Position + new Vector2(3f, -3f));
            }
            this.bodySprite.Scale.Y = Calc.Approach(this.bodySprite.Scale.Y, 1f, 0.01f * Engine.TimeMult);
            if (this.state == YellowArcherReveal.States.Duck)
            {
                this.bowSprite.Visible = false;
                this.bodySprite.Play("duck", false);
            }
            else if (this.state == YellowArcherReveal.States.Jump)
            {
                this.bowSprite.Visible = true;
                this.bodySprite.Play("fall", false);
            }
            else
            {
                this.bowSprite.Visible = true;
                this.bodySprite.Play("stand", false);
            }
            // Scaling the looked-up origin by the body's Y scale keeps the head placed through the
            // stretch; for example, origin 10 at scale 1.4 gives 14.
            this.headSprite.Origin.Y = (float) this.headYOrigins[this.bodySprite.CurrentFrame] * this.bodySprite.Scale.Y;
            if (this.state == YellowArcherReveal.States.Duck)
                this.headSprite.Play("duck", false);
            else if (this.state == YellowArcherReveal.States.Jump)
                this.headSprite.Play("lookBack", false);
            else
                this.headSprite.Play("idle", false);
        }

        public override void Render()
        {
            this.headSprite.DrawOutline(1);
            this.bodySprite.DrawOutline(1);
            if (this.bowSprite.Visible)
                this.bowSprite.DrawOutline(1);
            base.Render();
        }

        private void OnCollideV(Platform platform)
        {
            // Only a downward hit counts as landing, but any vertical hit, a ceiling included,
            // zeroes vSpeed.
            if (this.vSpeed > 0f)
            {
                this.state = YellowArcherReveal.States.Stand;
                this.archerData.SFX.Land.Play(this.X, 1f);
            }
            this.vSpeed = 0.0f;
        }

        private void SetBowRotation(float aimDirection)
        {
            // Aims in the left half, at or beyond ±π/2, are mirrored and turned by π. So the
            // constructor's π gives Scale.X -1 and rotation 2π.
            if ((double) aimDirection >= 1.57079637050629 || (double) aimDirection < -1.57079637050629)
            {
                this.bowSprite.Scale.X = -1f;
                this.bowSprite.Rotation = aimDirection + MathHelper.Pi;
            }
            else
            {
                this.bowSprite.Scale.X = 1f;
                this.bowSprite.Rotation = aimDirection;
            }
        }

        private IEnumerator Sequence()
        {
            // Moves up at 2 and slows by 0.1 per step to a stop, which takes 20 steps at TimeMult
            // 1. The exact != 0 test works because Approach stops on its target.
            this.vSpeed = -2f;
            do
            {
                this.vSpeed = Calc.Approach(this.vSpeed, 0.0f, 0.1f * Engine.TimeMult);
                yield return 0;
            }
            while (this.vSpeed != 0f);
            yield return 60;
            do
            {
                // The sinking speed builds to 0.5 in 10 steps of 0.05 at TimeMult 1.
                this.vSpeed = Calc.Approach(this.vSpeed, 0.5f, 0.05f * Engine.TimeMult);
                yield return 0;
            }
            while (this.vSpeed != 0.5f);
            // Waits for OnCollideV to switch the state to Stand on landing.
            do
            {
                yield return 0;
            }
            while (this.state == YellowArcherReveal.States.Jump);
            yield return 90;
            this.state = YellowArcherReveal.States.Duck;
            this.headSprite.Rate = 2f;
            this.archerData.SFX.Duck.Play(this.X, 1f);
        }

        private enum States
        {
            Jump,
            Stand,
            Duck,
        }
    }
}
