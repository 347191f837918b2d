/*
 * A pickup that gives a shield to a player who has none, drawn as a tinted shield sprite at 0.6
 * scale with an icon on top. Its tint cycles through the two team colours in team mode, or through
 * the colours of active players otherwise.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall {
	public class ShieldPickup : Pickup {

		private Sprite<int> sprite;
		private Image icon;
		private int colorIndex = 0;

		public ShieldPickup(Vector2 position, Vector2 targetPosition)
		: base(position, targetPosition) {
			Collider = new Hitbox(16f, 16f, -8f, -8f);
			Tag(GameTags.PlayerCollectible);
			sprite = TFGame.SpriteData.GetSpriteInt("Shield");
			sprite.CenterOrigin();
			sprite.Play(0, false);
			Add(sprite);
			icon = new Image(TFGame.Atlas["pickups/shieldIcon"]);
			icon.CenterOrigin();
			icon.Visible = false;
			Add(icon);
		}

		public override void Added() {
			base.Added();
			// Starting at -1 makes the first ChangeColor land on index 0. The colour only keeps
			// cycling when more than one player is in the game.
			colorIndex = -1;
			ChangeColor();
			if(TFGame.PlayerAmount > 1)
				Alarm.Set(this, 12, ChangeColor, Alarm.AlarmMode.Looping);
		}

		private void ChangeColor() {
			if(Level.Session.MatchSettings.TeamMode) {
				colorIndex = (colorIndex + 1) % 2;
				sprite.Color = ArcherData.Teams[colorIndex].ColorB;
			} else {
				colorIndex = (colorIndex + 1) % 4;
				// Skips player slots that are not active. With players 0 and 2 active, the order
				// is 0, 2, 0.
				while(!TFGame.Players[colorIndex])
					colorIndex = (colorIndex + 1) % 4;
				sprite.Color = ArcherData.GetColorB(colorIndex, Allegiance.Neutral);
			}
		}

		public override void Update() {
			base.Update();
			if(Collidable) {
				sprite.Scale.X = 0.6f + 0.1f * sine.ValueOverTwo;
				sprite.Scale.Y = 0.6f + 0.1f * sine.Value;
				icon.Scale.X = 1 + 0.05f * sine.ValueOverTwo;
				icon.Scale.Y = 1 + 0.05f * sine.Value;
			}
			// Both parts follow the draw offset; the sprite's scale stays near 0.6 so the icon
			// shows over it.
			icon.Position = sprite.Position = DrawOffset;
		}

		public override void Render() {
			DrawGlow();
			base.Render();
			icon.DrawOutline();
			// The icon is hidden from the base render and drawn here, after the shield and its
			// outline, so it stays on top.
			icon.Render();
		}

		public override void OnPlayerCollide(Player player) {
			if(!player.HasShield) {
				Level.Add(Cache.Create<LightFade>().Init(this));
				DoCollectStats(player.PlayerIndex);
				player.HasShield = true;
				RemoveSelf();
			}
		}

		public override void TweenUpdate(float t) {
			base.TweenUpdate(t);
			sprite.Scale = Vector2.One * t * 0.6f;
			icon.Scale = Vector2.One * t;
		}

		public override void DoPlayerCollect(Player player) {
			player.HasShield = true;
		}

	}
}
