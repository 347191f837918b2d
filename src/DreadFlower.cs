/*
 * Runs a flower that falls while swaying and spinning, then removes itself once it passes Y 260.
 * An arrow or player contact breaks it once. Breaking emits eight petals, swaps in the bare center
 * image and damps the sway to zero, so it falls straight and faster.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class DreadFlower : LevelEntity
    {
        private Image image;
        private SineWave sine;
        private bool broken;
        /// <summary>
        /// Sway strength: 1 while whole, and after breaking it drops to 0 at 0.1 per frame, about
        /// 10 frames.
        /// </summary>
        private float sineMult = 1;

        public DreadFlower(Vector2 position)
            : base(position)
        {
            Depth = -260;
            EnableTarget(allegiance: Allegiance.Neutral);
            Tag(GameTags.PlayerCollider);
            Collider = new Hitbox(16, 16, -8, -8);
            image = new Image(TFGame.BossAtlas["dreadwood/flower"]);
            image.CenterOrigin();
            Add(image);
            Add(sine = new SineWave(3 * 60));
        }

        public override void Update()
        {
            base.Update();
            if (broken)
                sineMult = Calc.Approach(sineMult, 0, .1f * Engine.TimeMult);
            float value = sine.Value * sineMult;
            // Spins 4° per frame at zero sway and 2° per frame at full sway.
            image.Rotation += (4 - 2 * Math.Abs(value)) * MathHelper.Pi / 180 * Engine.TimeMult;
            // Unbroken at zero sway this falls 0.6 px per frame. Once broken, sineMult 0 gives (0,
            // 0.6) here plus 0.6 below, so 1.2 px straight down.
            Vector2 speed = new Vector2(value * 0.4f, 0.6f - Math.Abs(value * 0.5f));
            speed.Y += MathHelper.Lerp(0, 0.6f, 1 - sineMult);
            Position += speed * Engine.TimeMult;
            if (Y >= 260)
                RemoveSelf();
        }

        public override bool OnArrowHit(Arrow arrow)
        {
            Break();
            return false;
        }

        public override void OnPlayerCollide(Player player)
        {
            Break();
        }

        void Break()
        {
            if (!broken)
            {
                Sounds.en_flowerbossFlowerHit.Play(X);
                broken = true;
                for (int i = 0; i < 8; i++)
                    Level.Particles.Emit(Particles.EnFlowerPetal, Position, -MathHelper.PiOver4 * i);
                image.SwapSubtexture(TFGame.BossAtlas["dreadwood/flowerCenter"]);
            }
        }
    }
}
