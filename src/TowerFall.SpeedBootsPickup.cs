/*
 * Speed boots pickup. While it can be collected it pulses its scale, and a player who touches it
 * without boots gets the boots, a light fade, a particle burst and a stats record. The pickup then
 * removes itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class SpeedBootsPickup : Pickup
	{
		private Image image;

		public SpeedBootsPickup(Vector2 position, Vector2 targetPosition) : base(position, targetPosition)
		{
			// A 16x16 hitbox centred on the position, matching the centred image.
			Collider = new Hitbox(16f, 16f, -8f, -8f);
			Tag(GameTags.PlayerCollectible);
			image = new Image(TFGame.Atlas["pickups/speedBoots"]);
			image.CenterOrigin();
			Add(image);
		}

		public override void Update()
		{
			base.Update();
			// The pulse runs only while the pickup can be collected. TweenUpdate sets the scale
			// during its appearance tween.
			if (Collidable)
			{
				image.Scale.X = 1f + 0.05f * sine.ValueOverTwo;
				image.Scale.Y = 1f + 0.05f * sine.Value;
			}
			image.Position = DrawOffset;
		}

		public override void Render()
		{
			DrawGlow();
			image.DrawOutline(1);
			base.Render();
		}

		public override void OnPlayerCollide(Player player)
		{
			// A player who already has boots leaves the pickup in place for someone else.
			if (!player.HasSpeedBoots)
			{
				DoPlayerCollect(player);
				base.Level.Add(Cache.Create<LightFade>().Init(this, null));
				for (int i = 0; i < 30; i++)
				{
					// Thirty particles spaced evenly around a full circle, for example i = 15
					// gives an angle of pi, with a second scattered burst of 18 after them.
					base.Level.Particles.Emit(Particles.SpeedBootsPickup, 1, Position, Vector2.One * 3f, (float)Math.PI * 2f * ((float)i / 30f));
				}
				base.Level.Particles.Emit(Particles.SpeedBootsPickup2, 18, Position, Vector2.One * 4f);
				DoCollectStats(player.PlayerIndex);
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
			Sounds.pu_speedBoots.Play(X);
			player.HasSpeedBoots = true;
		}
	}
}
