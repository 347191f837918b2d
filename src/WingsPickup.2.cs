/*
 * A wings pickup that wobbles via a SineWave and, on contact, grants wings to a player without
 * them and removes itself.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class WingsPickup : Pickup
    {
        private Image image;
        private SineWave sine;

        public WingsPickup(Vector2 position, Vector2 targetPosition)
            : base(position, targetPosition)
        {
            Collider = new Hitbox(16, 16, -8, -8);
            Tag(GameTags.PlayerCollectible, GameTags.LightSource);

            Add(sine = new SineWave(120));

            image = new Image(TFGame.Atlas["pickups/wings"]);
            image.CenterOrigin();
            Add(image);
        }

        public override void Update()
        {
            base.Update();
            if (Collidable)
            {
                // Wobbles around a base scale of 1 only while Collidable, while the position
                // offset below applies on every update.
                image.Scale.X = 1f + 0.05f * sine.ValueOverTwo;
                image.Scale.Y = 1f + 0.05f * sine.Value;
            }
            image.Position = new Vector2(3 * sine.Value, 3 * sine.ValueOverTwo);
        }

        public override void Render()
        {
            // Drawing the outline before base.Render places it beneath the image.
            image.DrawOutline(1);
            base.Render();
        }

        public override void OnPlayerCollide(Player player)
        {
            if (!player.HasWings)
            {
                DoCollectStats(player.PlayerIndex);
                player.HasWings = true;
                RemoveSelf();
            }
        }

        protected override void TweenUpdate(Tween tween)
        {
            // Reaches scale 1 at full ease, the base that Update wobbles around.
            image.Scale = Vector2.One * tween.Eased;
        }
    }
}
