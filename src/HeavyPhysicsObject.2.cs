/*
 * Spawns a small tumbling debris piece showing one texture, optionally cropped to a rectangle. It
 * falls under gravity, spins in the air, bounces off solids with an optional sound and then fades
 * away. The constructor picks a random spin and launch speed, then sets an alarm: after 180 frames
 * a 120-frame tween fades the image out, and its completion removes the entity. Each Update treats
 * the piece as grounded or airborne, adjusts Speed and rotation, and moves horizontally before
 * vertically. Solid contacts go to CollideH and CollideV.
 */
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class HeavyPhysicsObject : Actor
    {
        private const float GRAVITY = 0.3f;
        private const float MAX_FALL = 3f;
        private const float FRICTION = 0.2f;

        public Vector2 Speed;

        private Image image;
        private SFX sound;
        private float spin;

        private Action<Solid> onCollideH;
        private Action<Solid> onCollideV;

        public HeavyPhysicsObject(Vector2 position, Subtexture subtexture, SFX sound)
            : base(position)
        {
            // A 2x2 box offset by -1,-1 is centred on Position, which matches the centred image
            // origin.
            Collider = new Hitbox(2, 2, -1, -1);
            ScreenWrap = true;

            this.sound = sound;

            image = new Image(subtexture);
            image.CenterOrigin();
            Add(image);

            // Spin is a random number of degrees per frame in either direction, converted to
            // radians by Calc.DEG.
            spin = Calc.Range(Calc.Random, 4f, 12f) * Calc.Choose(Calc.Random, 1, -1) * Calc.DEG;
            Speed = new Vector2(Calc.Range(Calc.Random, -1, 2), Calc.Range(Calc.Random, -4, 2));

            // The delegates are cached once so that each frame's MoveH and MoveV calls reuse them
            // instead of converting the method groups again.
            onCollideH = CollideH;
            onCollideV = CollideV;

            Alarm.Set(this, 180, () =>
            {
                //Fade out
                Tween.Set(this, 120, null, t =>
                {
                    image.Color = Color.White * (1 - t.Eased);
                }, Tween.TweenMode.Oneshot)
                .OnComplete = t =>
                {
                    RemoveSelf();
                };
            });
        }

        /// <summary>
        /// Crops the texture to clip before handing it to the main constructor.
        /// </summary>
        public HeavyPhysicsObject(Vector2 position, Subtexture subtexture, Rectangle clip, SFX sound)
            : this(position, new Subtexture(subtexture, clip.X, clip.Y, clip.Width, clip.Height), sound)
        {
        }

        public override void Added()
        {
            base.Added();

            // If the piece spawns inside a solid but the spot 5 pixels lower is free, it is moved
            // down 5 pixels so it does not start stuck.
            if (CollideCheck(GameTags.Solid) && !CollideCheck(GameTags.Solid, Position + Vector2.UnitY * 5))
            {
                Y += 5;
            }
        }

        public override void Update()
        {
            // The piece counts as grounded when a solid lies one pixel below it.
            bool onGround = CollideCheck(GameTags.Solid, Position + Vector2.UnitY);

            if (onGround)
            {
                Speed.X = Calc.Approach(Speed.X, 0, FRICTION * Engine.TimeMult);

                // Turns the image toward the resting angle that Calc.ShorterAngleDifference picks
                // with a half-turn step, by at most 6 degrees per frame scaled by TimeMult.
                float dest = Calc.ShorterAngleDifference(image.Rotation, 0, MathHelper.Pi);
                image.Rotation += MathHelper.Clamp(Calc.AngleDiff(image.Rotation, dest), -6 * Calc.DEG, 6 * Calc.DEG) * Engine.TimeMult;
            }
            else
            {
                // Gravity is halved near the apex of a throw. While |Speed.Y| <= 0.5 it adds 0.15
                // instead of 0.3, and the fall caps at 3. For example, Speed.Y 0.4 becomes 0.55,
                // then 0.85.
                Speed.Y = Math.Min(Speed.Y + GRAVITY * (Math.Abs(Speed.Y) <= .5f ? .5f : 1) * Engine.TimeMult, MAX_FALL);
                image.Rotation += spin * Engine.TimeMult;
            }

            MoveH(Speed.X * Engine.TimeMult, onCollideH);
            MoveV(Speed.Y * Engine.TimeMult, onCollideV);

            base.Update();
        }

        private void ResetSpin()
        {
            // The new spin magnitude takes the opposite sign of the current spin, so every bounce
            // reverses the tumble.
            spin = Calc.Range(Calc.Random, 4, 12) * -Math.Sign(spin) * Calc.DEG;
        }

        private void CollideH(Solid solid)
        {
            // A side hit reverses and halves the horizontal speed, so 2 becomes -1.
            Speed.X *= -.5f;
            ResetSpin();
            // When sound is null, collisions are silent.
            if (sound != null)
                sound.Play(X);
        }

        private void CollideV(Solid solid)
        {
            ResetSpin();

            // A fast landing (Speed.Y >= 2) rebounds at half speed with a random sideways kick.
            // Slower landings, and hits while rising because Speed.Y is negative then, stop
            // vertical motion.
            if (Speed.Y >= 2)
            {
                Speed.X += Calc.Range(Calc.Random, -1, 1);
                Speed.Y *= -.5f;
            }
            else
            {
                Speed.Y = 0;
            }
            if (sound != null)
                sound.Play(X);
        }
    }
}
