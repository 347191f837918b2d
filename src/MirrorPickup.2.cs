/*
 * A collectible mirror bobs around its spawn point on a sine wave. On contact it turns the
 * touching player invisible, plays a sound and removes itself. Its sprite scale follows the base
 * class tween.
 */
namespace TowerFall
{
    public class MirrorPickup : Pickup
    {
        private Monocle.Sprite<int> mirror;
        private Monocle.SineWave sine;

        public MirrorPickup(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 targetPosition)
            : base(position, targetPosition)
        {
            Collider = new Monocle.Hitbox(16f, 16f, -8f, -8f);
            Tag(Monocle.GameTags.PlayerCollectible, Monocle.GameTags.LightSource);
            mirror = TFGame.SpriteData.GetSpriteInt("Mirror");
            mirror.Play(0, false);
            Add(mirror);
            Add(sine = new Monocle.SineWave(120));
        }

        public override void Update()
        {
            base.Update();
            mirror.Position = new Microsoft.Xna.Framework.Vector2(3f * sine.Value, 3f * sine.ValueOverTwo);
        }

        public override void OnPlayerCollide(Player player)
        {
            // A player who is already invisible leaves the mirror where it is, so it stays
            // available to someone else.
            if (player.Invisible) return;
            player.Invisible = true;
            Sounds.pu_invisible.Play(X);
            RemoveSelf();
        }

        protected override void TweenUpdate(Monocle.Tween tween)
        {
            mirror.Scale = Microsoft.Xna.Framework.Vector2.One * tween.Eased;
        }
    }
}
