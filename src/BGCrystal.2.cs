/*
 * A background crystal that casts light and spins when a dodging player or a moving arrow touches
 * it. Each spin widens and recolours its light and then eases it back through a tween. A counter
 * blocks new spins for a short while after each one.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class BGCrystal : LevelEntity
	{
		private static readonly Color DefaultColor = Calc.HexToColor("47C0D1").Invert();
		private static readonly Color MaxColor = Calc.HexToColor("CCF8FF").Invert();
		private const float DEFAULT_RADIUS = 40f;
		private const float MAX_RADIUS = 80f;
		
		private Sprite<string> sprite;
		private Tween tween;
		private Counter canSpinCounter;
		private float lightRadiusTarget;

		public BGCrystal(Vector2 position)
			: base(position)
		{
			LayerIndex = -3;

			Tag(GameTags.LightSource, GameTags.ExplosionCollider);

			Collider = new Hitbox(8, 12, -4, -8);
			
			sprite = TFGame.SpriteData.GetSpriteString("BGCrystal");
			sprite.Play("on", false);
			Add(sprite);

			LightRadius = DEFAULT_RADIUS;
			LightColor = DefaultColor;
			// At 1 the lerp in Update targets DEFAULT_RADIUS. At 0, set at the start of a spin
			// tween, it targets MAX_RADIUS.
			lightRadiusTarget = 1f;

			canSpinCounter = new Counter();
		}

		public BGCrystal(XmlElement xml)
			: this(Calc.Position(xml))
		{
		}

		public override void Update()
		{
			base.Update();
			// The radius moves toward its target by at most 2 per frame, so going from 40 to 80
			// takes about 20 frames.
			LightRadius = Calc.Approach(LightRadius, MathHelper.Lerp(MAX_RADIUS, DEFAULT_RADIUS, lightRadiusTarget), 2f * Engine.TimeMult);

			// While canSpinCounter is true, it is updated and collisions are not checked, so a
			// crystal cannot be spun again right away.
			if (canSpinCounter)
				canSpinCounter.Update();
			else 
			{
				Entity ply = CollideFirst(GameTags.Player);
				if (ply != null && ((Player)ply).State == Player.PlayerStates.Dodging && ((Player)ply).Speed.X != 0)
					Spin(Math.Sign(((Player)ply).Speed.X));

				Entity arr = CollideFirst(GameTags.Arrow);
				if (arr != null && Math.Abs(((Arrow)arr).Speed.X) >= 1)
					Spin(Math.Sign(((Arrow)arr).Speed.X));
			}
		}

		private void Spin(int dir)
		{
			sprite.Rate = dir * 5;
			canSpinCounter.Set(10);

			// A running spin tween is removed first, so only one tween at a time drives the light
			// and the sprite rate.
			if (tween && Contains(tween))
				tween.RemoveSelf();
			tween = Tween.Create(Tween.TweenMode.Oneshot, null, 120, true);
			tween.OnUpdate = t =>
			{
				lightRadiusTarget = t.Eased;
				LightColor = Color.Lerp(MaxColor, DefaultColor, t.Eased);
				// The rate falls from 5 to 1 over the tween, and the sign from Spin is kept, so
				// the crystal slows without reversing.
				sprite.Rate = MathHelper.Lerp(5, 1, t.Eased) * Math.Sign(sprite.Rate);
			};
			Add(tween);
		}
	}
}
