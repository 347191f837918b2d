/*
 * A pickup that bobs and pulses on a 120-frame sine wave. When a player touches it, it triggers
 * the level's dark orb effect, emits particles, removes itself and plays a sound. TweenUpdate sets
 * one uniform scale on the sprite and the border. Update copies the sprite's scale and offset onto
 * the border each frame, so the two stay together.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class DarkOrbPickup : Pickup
    {
        private Sprite<int> sprite;
        private Image border;
        private SineWave sine;

        public DarkOrbPickup(Vector2 position, Vector2 targetPosition)
            : base(position, targetPosition)
        {
            LightColor = Calc.Invert(Calc.HexToColor("F8B8F8"));

            // A 12 by 12 hitbox, centred on the position by the -6 offsets.
            this.Collider = new Hitbox(12f, 12f, -6f, -6f);
            base.Tag(Tags.Pickup, Tags.DarkOrb);

            base.Add(this.sine = new SineWave(120));

            border = new Image(Game.Atlas["pickups/darkOrbBorder"]);
            border.CenterOrigin();
            base.Add(border);

            sprite = new Sprite<int>(Game.Atlas["pickups/darkOrb"], 16, 16, 0);
            sprite.CenterOrigin();
            sprite.Add(0, 0.1f, 0, 1, 2, 3, 4, 5, 6, 7, 8);
            sprite.Play(0);
            base.Add(sprite);
        }

        public override void Update()
        {
            base.Update();
            // The wobble runs only while the pickup is collidable. X uses ValueOverTwo and Y uses
            // Value, so the two axes pulse out of step, each by 0.05 times the wave.
            if (Collidable)
            {
                this.sprite.Scale.X = 1 + 0.05f * sine.ValueOverTwo;
                this.sprite.Scale.Y = 1 + 0.05f * sine.Value;
            }
            this.sprite.Position = new Vector2(3 * sine.Value, 3 * sine.ValueOverTwo);
            // The animation speed follows the wave as 1 + 0.3 × Value, so the frames speed up and
            // slow down with the bob.
            this.sprite.Rate = 1 + sine.Value * 0.3f;

            this.border.Scale = sprite.Scale;
            this.border.Position = sprite.Position;

            // The border visibility flips each time the level's 3-interval fires, which makes it
            // blink.
            if (this.Level.OnInterval(3))
                this.border.Visible = !border.Visible;
        }

        public override void OnPlayerCollide(Player player)
        {
            Level.DoDarkOrb();
            // Twelve collect particles are spread within 4 pixels of the pickup on each axis.
            Level.Particles.Emit(Particles.DarkOrbCollect, 12, Position, Vector2.One * 4f);
            base.RemoveSelf();
            Sounds.pu_darkOrbCollect.Play(X);
        }

        protected override void TweenUpdate(float value)
        {
            // The chained assignment gives the sprite and the border the same uniform scale.
            border.Scale = sprite.Scale = Vector2.One * value;
        }
    }
}
