/*
 * An orb pickup whose type decides its sprite, border colour and what touching it does to the
 * level through OrbLogic. Chaos starts with the Dark colour, cycles its border through all four
 * colours, applies the Dark, Time and Lava effects plus a delayed Space effect, and bursts
 * particles of the type whose colour is showing.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall {
	public class OrbPickup : Pickup {

		/// <summary>
		/// Holds one colour for each of Dark, Time, Lava and Space, in enum order; Chaos has no
		/// entry of its own.
		/// </summary>
		private static readonly Color[] BorderColors = new Color[] {
			Calc.HexToColor("F8B8F8"),
			Color.White,
			Calc.HexToColor("F8B800"),
			Color.White
		};

		public enum OrbTypes {
			Dark,
			Time,
			Lava,
			Space,
			Chaos
		}

		private OrbTypes orbType;
		private Sprite<int> sprite;
		private Image border;
		/// <summary>
		/// Position of Chaos in the colour cycle, from 0 to 3. It also picks the particle burst
		/// when the orb is collected.
		/// </summary>
		private int chaosIndex;

		public OrbPickup(Vector2 position, Vector2 targetPosition, OrbTypes orbType)
		: base(position, targetPosition) {
			this.orbType = orbType;
			Collider = new Hitbox(16f, 16f, -8f, -8f);
			Tag(GameTags.PlayerCollectible);

			border = new Image(TFGame.Atlas["pickups/orbBorder"]);
			border.CenterOrigin();
			Add(border);
			// Chaos is mapped to Dark's index, since BorderColors has only four entries and
			// Chaos's value (4) would fall outside it.
			int index = (int)(orbType == OrbTypes.Chaos ? OrbTypes.Dark : orbType);
			switch(orbType) {
				case OrbTypes.Dark:
					sprite = TFGame.SpriteData.GetSpriteInt("DarkOrb");
					break;
				case OrbTypes.Time:
					sprite = TFGame.SpriteData.GetSpriteInt("TimeOrb");
					break;
				case OrbTypes.Lava:
					sprite = TFGame.SpriteData.GetSpriteInt("FireOrb");
					break;
				case OrbTypes.Space:
					sprite = TFGame.SpriteData.GetSpriteInt("SpaceOrb");
					break;
				case OrbTypes.Chaos:
					sprite = TFGame.SpriteData.GetSpriteInt("ChaosOrb");
					break;
			}
			sprite.Play(0, false);
			Add(sprite);
			// The glow uses the inverse of the border colour.
			LightColor = Calc.Invert(BorderColors[index]);
			border.Color = BorderColors[index];
		}

		public override void Update() {
			base.Update();
			// The wobble runs only while collidable, and its X and Y axes use different sine
			// values.
			if(Collidable) {
				sprite.Scale.X = 1 + 0.05f * sine.ValueOverTwo;
				sprite.Scale.Y = 1 + 0.05f * sine.Value;
			}
			sprite.Position = DrawOffset;
			border.Scale = sprite.Scale;
			border.Position = sprite.Position;
			// The border blinks on and off every 5 intervals.
			if(Level.OnInterval(5))
				border.Visible = !border.Visible;
			if(orbType == OrbTypes.Chaos && Scene.OnInterval(6)) {
				// Every 6 intervals Chaos moves to the next colour, wrapping from 3 back to 0.
				chaosIndex = (chaosIndex + 1) % BorderColors.Length;
				border.Color = BorderColors[chaosIndex];
			}
		}

		public override void Render() {
			DrawGlow();
			// Only one outline is drawn: the border's while it is visible, otherwise the sprite's.
			if(border.Visible) border.DrawOutline(1);
			else sprite.DrawOutline();
			base.Render();
		}

		public override void OnPlayerCollide(Player player) {
		    Level.Add(Cache.Create<LightFade>().Init(this));
			DoCollectStats(player.PlayerIndex);
			switch(orbType) {
				case OrbTypes.Dark:
					Sounds.pu_darkOrbCollect.Play(X);
					Level.OrbLogic.DoDarkOrb();
					Level.Particles.Emit(Particles.DarkOrbCollect, 12, Position, Vector2.One * 4);
					break;
				case OrbTypes.Time:
					Sounds.pu_darkOrbCollect.Play(X);
					Level.OrbLogic.DoTimeOrb(false);
					Level.Particles.Emit(Particles.TimeOrbCollect, 12, Position, Vector2.One * 4);
					break;
				case OrbTypes.Lava:
					Sounds.pu_lava.Play(X);
					Level.OrbLogic.DoLavaOrb(player.PlayerIndex);
					Level.Particles.Emit(Particles.LavaOrbCollect, 12, Position, Vector2.One * 4);
					break;
				case OrbTypes.Space:
					// The space sound is stopped first so it restarts, and it plays at x 160
					// rather than at the orb's X.
					Sounds.pu_spaceOrb.Stop(true);
					Sounds.pu_spaceOrb.Play(160);
					Level.OrbLogic.DoSpaceOrb();
					Level.Particles.Emit(Particles.SpaceOrbCollect, 12, Position, Vector2.One * 4);
					break;
				case OrbTypes.Chaos:
					Sounds.pu_darkOrbCollect.Play(X);
					Level.OrbLogic.DoDarkOrb();
					Level.OrbLogic.DoTimeOrb(true);
					Level.OrbLogic.DoLavaOrb(player.PlayerIndex);
					// The scrolling part of Chaos is skipped when the player has turned scroll
					// effects off.
					if(!SaveData.Instance.Options.RemoveScrollEffects)
						Level.OrbLogic.DoSpaceOrbDelayed();
					ParticleType burst = Calc.GiveMe(chaosIndex,
						Particles.DarkOrbCollect, Particles.TimeOrbCollect, Particles.LavaOrbCollect, Particles.SpaceOrbCollect
					);
					Level.Particles.Emit(burst, 12, Position, Vector2.One * 4);
					break;
			}
			RemoveSelf();
		}

		public override void TweenUpdate(float t) {
			base.TweenUpdate(t);
			sprite.Scale = border.Scale = Vector2.One * t;
		}

	}
}
