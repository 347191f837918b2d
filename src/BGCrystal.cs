/*
 * A background crystal that gives off light and spins when a dodging player or a horizontally
 * moving arrow touches it. A spin sets the animation rate to 5 in the hit direction and blocks
 * further spins for a short counter. It also runs an eased tween that brings the light radius,
 * light colour and animation rate back from their peaks to their defaults.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Xml;

namespace TowerFall
{
	public class BGCrystal : LevelEntity
	{
		/// <summary>
		/// Like BGMushroom's light colour, both colours are stored inverted from their hex values.
		/// </summary>
		private static readonly Color DefaultColor = Calc.Invert(Calc.HexToColor("47C0D1"));
		private static readonly Color MaxColor = Calc.Invert(Calc.HexToColor("CCF8FF"));
		private const float DEFAULT_RADIUS = 40f;
		private const float MAX_RADIUS = 80f;
		private Sprite<string> sprite;
		private Tween tween;
		private Counter canSpinCounter;
		/// <summary>
		/// Drives the lerp in Update, where 0 targets MAX_RADIUS (80) and 1 targets DEFAULT_RADIUS
		/// (40). It starts at 1, so the crystal rests at the default radius.
		/// </summary>
		private float lightRadiusTarget;

		public BGCrystal(Vector2 position)
			: base(position)
		{
			LayerIndex = -3;
			Tag(GameTags.LightSource, GameTags.ExplosionCollider);
			Collider = new Hitbox(8f, 12f, -4f, -8f);

			sprite = TFGame.SpriteData.GetSpriteString("BGCrystal");
			sprite.Play("on");
			Add(sprite);

			LightRadius = DEFAULT_RADIUS;
			LightColor = DefaultColor;
			lightRadiusTarget = 1;

			canSpinCounter = new Counter();
		}

		public BGCrystal(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public override void Update()
		{
			base.Update();

			// Adjust light radius
			LightRadius = Calc.Approach(LightRadius, MathHelper.Lerp(MAX_RADIUS, DEFAULT_RADIUS, lightRadiusTarget), 2f * Engine.TimeMult);

			// Ticking down or look for spinning objects (if cannot tick)
			if (canSpinCounter)
			{
				canSpinCounter.Update();
			}
			else
			{
				// This runs only once the spin counter has expired. A dodging player with nonzero
				// horizontal speed spins the crystal in that direction. The arrow check runs
				// afterwards, so if both touch in the same update, the arrow's direction and tween
				// replace the player's.
				Entity e = CollideFirst(GameTags.Player);
				if (e != null && (e as Player).State == Player.PlayerStates.Dodging && (e as Player).Speed.X != 0)
					Spin(Math.Sign((e as Player).Speed.X));

				e = CollideFirst(GameTags.Arrow);
				// An arrow must move at least 1 horizontally to count, so near-vertical arrows do
				// not spin the crystal.
				if (e != null && Math.Abs((e as Arrow).Speed.X) >= 1f)
					Spin(Math.Sign((e as Arrow).Speed.X));
			}
		}

		private void Spin(int dir)
		{
			sprite.Rate = dir * 5;

			// New spins are blocked until this counter runs out, but the tween below continues.
			canSpinCounter.Set(10);

			// The previous tween is dropped so that two tweens never write the radius, colour and
			// rate at the same time.
			if (tween != null && Contains(tween))
				tween.RemoveSelf();
			tween = Tween.Create(Tween.TweenMode.Oneshot, null, 120, true);
			tween.OnUpdate = (t) =>
			{
				lightRadiusTarget = t.Eased;
				LightColor = Color.Lerp(MaxColor, DefaultColor, t.Eased);
				// The rate eases from 5 down to 1 and keeps the spin's sign. At Eased 0.5 the rate
				// is 3 times the direction.
				sprite.Rate = MathHelper.Lerp(5, 1, t.Eased) * Math.Sign(sprite.Rate);
			};
			Add(tween);
		}
	}
}
