/*
 * A collectible that grants wings: tagged as player-collectible, it pulses its sprite while
 * collidable, and touching a wingless player plays a light fade, records collect stats and removes
 * it.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class WingsPickup : Pickup
	{
		private Image image;
		
		public WingsPickup(Vector2 position, Vector2 targetPosition) : base(position, targetPosition)
		{
			Collider = new Hitbox(16f, 16f, -8f, -8f);
			Tag(GameTags.PlayerCollectible);
			image = new Image(TFGame.Atlas["pickups/wings"]);
			image.CenterOrigin();
			Add(image);
		}
		
		public override void Update()
		{
			base.Update();
			if (Collidable)
			{
				// Each axis is 1 plus 0.05 times a different sine reading, so the sprite pulses
				// unevenly around its normal size.
				image.Scale.X = 1f + 0.05f * sine.ValueOverTwo;
				image.Scale.Y = 1f + 0.05f * sine.Value;
			}
			image.Position = DrawOffset;
		}
		
		public override void Render()
		{
			DrawGlow();
			image.DrawOutline();
			base.Render();
		}
		
		public override void OnPlayerCollide(Player player)
		{
			// A player who already has wings leaves the pickup in place.
			if (!player.HasWings)
			{
				Level.Add(Cache.Create<LightFade>().Init(this, null));
				DoCollectStats(player.PlayerIndex);
				player.HasWings = true;
				RemoveSelf();
			}
		}
		
		public override void TweenUpdate(float t)
		{
			base.TweenUpdate(t);
			image.Scale = Vector2.One * t;
		}
		
		public override void DoPlayerCollect(Player player)
		{
			player.HasWings = true;
		}
	}
}
