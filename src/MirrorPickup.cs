/*
 * A pickup that makes the touching player invisible. Touching it only consumes it if the player is
 * not already invisible, in which case it plays a light fade and a sound. DoPlayerCollect grants
 * the same effect without those.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall {
	public class MirrorPickup : Pickup {
		
		private Sprite<int> mirror;

		public MirrorPickup(Vector2 position, Vector2 targetPosition) : base(position, targetPosition) {
			Collider = new Hitbox(16f, 16f, -8f, -8f);
			Tag(GameTags.PlayerCollectible);
			mirror = TFGame.SpriteData.GetSpriteInt("Mirror");
			mirror.Play(0, false);
			Add(mirror);
		}

		public override void Update() {
			base.Update();
			// Keeps the sprite at the base class's draw offset.
			mirror.Position = DrawOffset;
		}

		public override void Render() {
			DrawGlow();
			mirror.DrawOutline();
			base.Render();
		}

		public override void OnPlayerCollide(Player player) {
			if(!player.Invisible) {
				Level.Add(Cache.Create<LightFade>().Init(this));
				player.Invisible = true;
				Sounds.pu_invisible.Play(X);
				RemoveSelf();
			}
		}

		public override void TweenUpdate(float t) {
			base.TweenUpdate(t);
			// The sprite grows with the appear tween, from nothing at t 0 to full size at t 1.
			mirror.Scale = Vector2.One * t;
		}

		public override void DoPlayerCollect(Player player) {
			player.Invisible = true;
		}

    }
}
