/*
 * Wall torch that lights the area and emits flame particles while lit. A dodging or hyper player
 * can put it out, and a burning arrow or an explosion can light it again. Added works out a
 * wind-tilted resting flame angle from the theme, or swaps the torch for a crystal. Update then
 * eases the flame back toward that rest angle and bends it along anything passing through. While
 * unlit, Update shrinks the light radius instead.
 */
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class BGTorch : LevelEntity
	{
		/// <summary>
		/// Radius restored on every relight; while unlit, Update decays it toward zero from here.
		/// </summary>
		private const int LIGHT_RADIUS = 25;

		/// <summary>
		/// Angle in radians for emitted particles; -PiOver2 points straight up.
		/// </summary>
		private float partDir;
		private float defaultPartDir;

		public BGTorch(Vector2 position, bool lit)
			: base(position)
		{
			LayerIndex = -3;
			Collider = new Hitbox(10f, 12f, -5f, -5f);
			Tag(GameTags.LightSource);
			Tag(GameTags.ExplosionCollider);
			Tag(GameTags.BGTorch);
			LightVisible = lit;
			LightRadius = LIGHT_RADIUS;
			partDir = -MathHelper.PiOver2;
			ScreenWrap = true;
		}

		public BGTorch(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrBool(xml, "Lit", true))
		{
		}

		public override void Added()
		{
			base.Added();
			int w = Level.Session.MatchSettings.LevelSystem.Theme.Wind;
			// Each unit of theme wind tilts the rest angle 60 degrees, so wind 1 gives -90 + 60 =
			// -30 degrees.
			partDir = defaultPartDir = -MathHelper.PiOver2 + (w * 60) * Calc.DEG_TO_RAD;
			if (Level.Session.MatchSettings.LevelSystem.Theme.Lanterns == TowerTheme.LanternTypes.MoonstoneCrystal)
			{
				// The crystal goes 5 pixels lower and the torch removes itself, so only the
				// crystal remains.
				Scene.Add(new BGCrystal(Position + new Vector2(0, 5)));
				RemoveSelf();
			}
			else
			{
				var lantern = TFGame.SpriteData.GetSpriteInt(Level.Session.MatchSettings.LevelSystem.Theme.Lanterns.ToString());
				lantern.Play(0);
				Add(lantern);
			}
		}

		public override void Update()
		{
			base.Update();

			if (LightVisible)
			{
				// The step toward the rest angle is capped at 2 degrees per frame, so a 10 degree
				// gap closes in 5 frames at TimeMult 1. An angle of exactly -PiOver2, as set by
				// Light, is left alone until something bends it.
				if (partDir != -MathHelper.PiOver2)
					partDir += MathHelper.Clamp(Calc.AngleDiff(partDir, defaultPartDir), -Calc.DEG_TO_RAD * 2f, Calc.DEG_TO_RAD * 2f) * Engine.TimeMult;

				Entity e;
				e = CollideFirst(GameTags.Player);
				if (e != null)
				{
					// A player who is standing still leaves the flame as it is; a moving player
					// tilts it along their velocity.
					if ((e as Player).State == Player.PlayerStates.Dodging || (e as Player).IsHyper)
						Extinguish();
					else if ((e as Player).Speed != Vector2.Zero)
						partDir = Calc.Angle((e as Player).Speed);
				}

				e = CollideFirst(GameTags.Arrow);
				if (e != null)
				{
					// The flame bends along the arrow's flight whether or not the arrow is able to
					// catch fire.
					if ((e as Arrow).CanCatchFire)
						(e as Arrow).Fire.Start();
					partDir = Calc.Angle((e as Arrow).Speed);
				}

				e = CollideFirst(GameTags.PlayerGhost);
				if (e != null)
					partDir = Calc.Angle((e as PlayerGhost).Speed);

				// Each particle is spawned 2 pixels below the centre with a horizontal spread of
				// 3, aimed along partDir.
				if (Level.OnInterval(3))
					Level.ParticlesBG.Emit(Particles.BGTorch, 1, Position + Vector2.UnitY * 2, new Vector2(3, 0), partDir);
			}
			else
			{
				// At TimeMult 1 the glow fades from 25 to 0 in about 31 frames.
				LightRadius = MathHelper.Max(LightRadius - 0.8f * Engine.TimeMult, 0f);

				Entity e = CollideFirst(GameTags.Arrow);
				if (e != null)
				{
					// Only an arrow that is already burning relights the torch; it restores the
					// full radius and plays the burn sound.
					if ((e as Arrow).Fire.OnFire)
					{
						LightRadius = LIGHT_RADIUS;
						LightVisible = true;
						partDir = Calc.Angle((e as Arrow).Speed);
						Sounds.sfx_burn.Play(X);
					}
				}
			}
		}

		public override void OnExplodePush(Explosion explosion, Vector2 normal)
		{
			// Any explosion reaching an unlit torch relights it, but leaves the flame angle
			// unchanged.
			if (!LightVisible)
			{
				LightRadius = LIGHT_RADIUS;
				LightVisible = true;
			}
		}

		public void Light()
		{
			LightRadius = LIGHT_RADIUS;
			LightVisible = true;
			partDir = -MathHelper.PiOver2;
		}

		public void Extinguish()
		{
			// Only the light is hidden; the radius shrinks gradually in Update.
			LightVisible = false;
		}
	}
}
