/*
 * A time-orb pickup with a bobbing, pulsing clock face whose hands turn while it can be collected.
 * Touching it triggers the level's time-orb effect, emits particles and removes the orb.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TimeOrbPickup : Pickup
	{
		private Sprite<int> sprite;
		private Image border;
		private Image longHand;
		private Image shortHand;
		private SineWave sine;
		
		public TimeOrbPickup(Vector2 position, Vector2 targetPosition)
			: base(position, targetPosition)
		{
			Collider = new Hitbox(12, 12, -6, -6);
			Tag(GameTags.PlayerCollider, GameTags.Crushable);
			// One SineWave drives both the bobbing offset and the scale pulse of every clock part.
			Add(sine = new SineWave(120));

			Add(border = new Image(Game.Atlas["pickups/clockBorder"]));
			border.CenterOrigin();

			Add(sprite = new Sprite<int>(Game.Atlas["pickups/clock"], 16, 16));
			sprite.CenterOrigin();
			sprite.Add(0, 0.1f, 0, 1, 2, 3, 4, 5, 6, 7, 8);
			sprite.Play(0);

			Add(longHand = new Image(Game.Atlas["pickups/clockLongHand"]));
			// Setting the origin at the bottom makes each hand rotate about its base.
			longHand.Origin.Y = longHand.Height;

			Add(shortHand = new Image(Game.Atlas["pickups/clockShortHand"]));
			shortHand.Origin.Y = shortHand.Height;
			shortHand.Rotation = (float)Math.PI / 2;
		}

		public override void Update()
		{
			base.Update();

			// While the orb is collidable, the face pulses by up to 5% and the hands turn. The
			// long hand completes a turn every 72 frames (π/36 per frame), which is five times
			// faster than the short hand.
			if (Collidable)
			{
				sprite.Scale.X = 1 + 0.05f * sine.ValueOverTwo;
				sprite.Scale.Y = 1 + 0.05f * sine.Value;
				longHand.Scale = shortHand.Scale = border.Scale = sprite.Scale;
				
				longHand.Rotation += (float)Math.PI / 36;
				shortHand.Rotation += (float)Math.PI / 180;
			}

			sprite.Position = new Vector2(3 * sine.Value, 3 * sine.ValueOverTwo);
			longHand.Position = shortHand.Position = border.Position = sprite.Position;
			// The border image blinks on and off every 3 frames.
			if (this.Level.OnInterval(3))
				border.Visible = !border.Visible;
		}

		public override void OnPlayerCollide(Player player)
		{
			Sounds.pu_timeOrb.Play(X);
			this.Level.DoTimeOrb();
			this.Level.Particles.Emit(Particles.ClockCollect, 12, Position, Vector2.One * 4);
			RemoveSelf();
		}

		/// <summary>
		/// The base Pickup tween calls this, and the same scale is copied to every layer so they
		/// grow together.
		/// </summary>
		protected override void TweenUpdate(float value)
		{
			sprite.Scale = Vector2.One * value;
			longHand.Scale = shortHand.Scale = border.Scale = sprite.Scale;
		}
	}
}
