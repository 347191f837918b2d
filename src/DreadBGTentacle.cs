/*
 * Draws a background tentacle that sways and rises from below the screen (Y 240) to a target
 * height, then drifts around that point until it is sent back down. EnterBG tweens it up over 60
 * ticks. When that tween finishes, it sets moving, and from then on Update pins Position to the
 * sine-driven targetPosition every frame. LeaveBG clears moving first so Update stops overriding
 * Position, then tweens back to Y 240 and hides the tentacle. Rate scales both the wobble speed
 * and the drift sine.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class DreadBGTentacle : Entity
    {
        /// <summary>
        /// Base frame count for moveSine; the Rate setter rescales from this same base.
        /// </summary>
        private const int MOVE_SINE_TIME = 300;
        
        private Subtexture subtexture;

        /// <summary>
        /// Phase of the sway drawn by Render; it starts at a random angle so several tentacles do
        /// not move in step, and Update wraps it to [0, 2π).
        /// </summary>
        private float sineCounter;
        private bool moving;

        private float startX;
        private float targetY;

        private SineWave moveSine;
        private float rate = 1.0f;

        public DreadBGTentacle(float x, float targetY)
            : base(new Vector2(x, 240), -3)
        {
            Depth = 10100;
            startX = x;
            this.targetY = targetY;
            subtexture = TFGame.BossAtlas["dreadwood/tentacleBg"];
            sineCounter = Calc.NextAngle(Calc.Random);
            // Starts hidden and not following the target; EnterBG makes it visible.
            Visible = moving = false;
            this.Add(moveSine = new SineWave(MOVE_SINE_TIME));
        }

        public override void Update()
        {
            base.Update();
            if (Visible)
            {
                // At rate 1 and TimeMult 1 this adds 1/8 rad per frame, so a full sway takes about
                // 50 frames.
                sineCounter += Engine.TimeMult * rate / 8f;
                sineCounter %= MathHelper.TwoPi;
            }
            if (moving)
                Position = targetPosition;
        }

        public override void Render()
        {
            base.Render();
            Draw.SineTextureV(subtexture, Position, new Vector2(subtexture.Width / 2, 0), Color.White, sineCounter, 1, 4, (float)Math.PI / 16f);
        }

        public float Rate
        {
            get { return rate; }
            set
            {
                rate = value;
                // Keeps the drift sine's speed in proportion to the same rate that speeds up the
                // sway.
                moveSine.SetFrames(MOVE_SINE_TIME, value);
            }
        }

        private Vector2 targetPosition
        {
            // Drifts up to 10 px sideways around startX and 5 px vertically around targetY.
            get { return new Vector2(startX + 10 * moveSine.Value, targetY + 5 * moveSine.ValueOverTwo); }
        }

        public void EnterBG()
        {
            Visible = true;
            Vector2 start = Position;
            // Drops any leave tween still running so two tweens never write Position at once.
            Remove<Tween>();
            moveSine.Randomize();
            Tween enterTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 60, start: true);
            enterTween.OnUpdate = (t) =>
            {
                // The target is re-read every tick, so the lerp ends exactly on the live drift
                // position and the hand-off to moving does not jump.
                Position = Vector2.Lerp(start, targetPosition, t.Eased);
            };
            enterTween.OnComplete = (t) =>
            {
                moving = true;
            };
            Add(enterTween);
        }

        public void LeaveBG()
        {
            moving = false;
            Remove<Tween>();
            Tween leaveTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 60, start: true);
            leaveTween.OnUpdate = (t) =>
            {
                // Starts from the live drift position, which moving no longer enforces, and eases
                // down to the off-screen start.
                Position = Vector2.Lerp(targetPosition, new Vector2(startX, 240), t.Eased);
            };
            leaveTween.OnComplete = (t) =>
            {
                Visible = false;
            };
            Add(leaveTween);
        }
    }
}
