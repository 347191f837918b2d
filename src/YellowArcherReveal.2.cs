/*
 * Animates the yellow archer's entrance: it is launched upward, slows to a hover, falls, lands,
 * then ducks and sleeps. The Sequence coroutine drives only vSpeed and the final Duck state.
 * Update moves the actor by vSpeed and OnCollideV turns a downward hit into Stand. Every frame
 * Update picks the body, head and bow animations from state and plays snore sounds and particles.
 * The body starts stretched to 1.4 in Y and eases back to 1, and the body, head and bow are all
 * mirrored to face left.
 */
using System;
using System.Xml;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class YellowArcherReveal : Actor
    {
        /// <summary>
        /// Picks this character's sprites, dash particles and landing and duck sounds.
        /// </summary>
        private const int CHAR_INDEX = 5;

        /// <summary>
        /// Jump is the first value, so a new instance starts in Jump.
        /// </summary>
        private enum States
        {
            Jump,
            Stand,
            Duck
        }

        private States state;

        private Sprite<string> bodySprite;
        private Sprite<string> headSprite;
        private Sprite<string> bowSprite;
        /// <summary>
        /// Head Y origin for each body animation frame, read from the body sprite's XML as CSV.
        /// </summary>
        private int[] headYOrigins;

        private int bowY;

        private Action<Solid> onCollideV;
        private float vSpeed;
        private int snoreIndex;

        public YellowArcherReveal(Vector2 position) : base(position)
        {
            // 8 by 8 box centred horizontally, with its top at Position.
            Collider = new Hitbox(8f, 8f, -4f, 0f);

            bodySprite = TFGame.SpriteData.GetSpriteString("PlayerBody" + CHAR_INDEX);
            bodySprite.Play("dodge", false);
            bodySprite.Rate = 0.3f;
            // At 0.01 per frame, Update brings 1.4 back to 1 in 40 frames when TimeMult is 1.
            bodySprite.Scale.Y = 1.4f;
            bodySprite.Scale.X = -1f;
            Add(bodySprite);

            XmlElement xml = TFGame.SpriteData.GetXML("PlayerBody" + CHAR_INDEX);
            headYOrigins = Calc.ReadCSVInt(xml["HeadYOrigins"].InnerText);

            headSprite = TFGame.SpriteData.GetSpriteString("PlayerHeadNormal" + CHAR_INDEX);
            headSprite.Play("idle", 0, false);
            headSprite.Scale.X = -1f;
            Add(headSprite);

            bowSprite = TFGame.SpriteData.GetSpriteString("PlayerBow" + CHAR_INDEX);
            // PI is at least HalfPI, so the bow gets Scale.X -1 and rotation 2PI (same as 0),
            // facing left like the body.
            SetBowRotation(Calc.PI);
            bowY = (int)bowSprite.Y;
            Add(bowSprite);

            // Cached so Update passes one delegate each frame instead of converting the method
            // group anew.
            onCollideV = OnCollideV;

            Add(new Coroutine(Sequence()));
        }

        public override void Update()
        {
            base.Update();

            MoveV(vSpeed * Engine.TimeMult, onCollideV);

            if (state == States.Jump)
                Level.ParticlesBG.Emit(Particles.Dash[CHAR_INDEX], 2, Position, Vector2.One * 4f);

            // Runs once per 60-frame interval while the head shows frame 6. snoreIndex cycles 0 to
            // 3, so the sound plays every fourth time and the particles every time.
            if (headSprite.CurrentFrame == 6 && Scene.OnInterval(60))
            {
                if (snoreIndex == 0)
                    Sounds.char_eSleepLoop.Play(X, 1f);
                snoreIndex = (snoreIndex + 1) % 4;
                Level.ParticlesFG.Emit(Particles.YellowSleeping, Position + new Vector2(3f, -3f));
            }

            bodySprite.Scale.Y = Calc.Approach(bodySprite.Scale.Y, 1f, 0.01f * Engine.TimeMult);

            if (state == States.Duck)
            {
                bowSprite.Visible = false;
                bodySprite.Play("duck", false);
            }
            else if (state == States.Jump)
            {
                bowSprite.Visible = true;
                bodySprite.Play("fall", false);
            }
            else
            {
                bowSprite.Visible = true;
                bodySprite.Play("stand", false);
            }

            // Indexed by body frame, so headYOrigins needs an entry for every frame. Multiplying
            // by the body's Y scale keeps the head on the stretched body.
            headSprite.Origin.Y = headYOrigins[bodySprite.CurrentFrame] * bodySprite.Scale.Y;
            if (state == States.Duck)
                headSprite.Play("duck", false);
            else if (state == States.Jump)
                headSprite.Play("lookBack", false);
            else
                headSprite.Play("idle", false);
        }

        public override void Render()
        {
            // Outlines are drawn before base.Render so the sprites cover them; a hidden bow gets
            // no outline.
            headSprite.DrawOutline(1);
            bodySprite.DrawOutline(1);
            if (bowSprite.Visible)
                bowSprite.DrawOutline(1);

            base.Render();
        }

        private void OnCollideV(Solid solid)
        {
            // Only a downward hit counts as a landing; a hit while rising just stops the motion.
            if (vSpeed > 0f)
            {
                state = States.Stand;
                Sounds.char_land[CHAR_INDEX].Play(X, 1f);
            }
            vSpeed = 0f;
        }

        private void SetBowRotation(float aimDirection)
        {
            // Angles from HalfPI to PI, or below -HalfPI, point left: the sprite is flipped and PI
            // added so it is not drawn upside down.
            if (aimDirection >= Calc.HalfPI || aimDirection < -Calc.HalfPI)
            {
                bowSprite.Scale.X = -1f;
                bowSprite.Rotation = aimDirection + Calc.PI;
            }
            else
            {
                bowSprite.Scale.X = 1f;
                bowSprite.Rotation = aimDirection;
            }
        }

        private IEnumerator Sequence()
        {
            // Starting at -2 and slowing by 0.1, vSpeed reaches exactly 0 after 20 frames at
            // TimeMult 1, since Approach clamps at the target. A ceiling hit also ends the loop,
            // because OnCollideV zeroes vSpeed.
            vSpeed = -2f;
            while (vSpeed != 0f)
            {
                vSpeed = Calc.Approach(vSpeed, 0f, 0.1f * Engine.TimeMult);
                yield return 0;
            }

            yield return 60;

            // Fall speed builds by 0.05 to 0.5, which takes 10 frames at TimeMult 1.
            while (vSpeed != 0.5f)
            {
                vSpeed = Calc.Approach(vSpeed, 0.5f, 0.05f * Engine.TimeMult);
                yield return 0;
            }

            // Only OnCollideV leaves Jump, so this waits for the landing.
            while (state == States.Jump)
                yield return 0;

            yield return 90;
            state = States.Duck;
            // Faster head animation once ducking.
            headSprite.Rate = 2f;
            Sounds.char_duck[CHAR_INDEX].Play(X, 1f);
        }
    }
}
