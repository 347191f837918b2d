/*
 * Simulates a hanging chain as a column of 10-pixel links, each with its own rotation and angular
 * speed. Arrows, players and enemies moving through it call Push, which spreads a kick over the
 * links. Any held entity is moved to the chain's end each update.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Chain : LevelEntity
	{
		public LevelEntity Holding;

		private const int LINK_HEIGHT = 10;
		private const float FRICTION = 0.004363323f;
		private const float ACCELERATION = 0.02f;
		private const float SPEED_SPREAD_MULT_ADD = 0.2f;
		private const float DOUBLE_RANGE = 0.034906585f;
		private const float SPEED_MIN = 2.2f;
		private const float SPEED_MAX = 3.6f;

		private Image[] links;
		private float[] speeds;
		private Vector2[] bottoms;
		private Counter cannotHitCounter;
		private int wind;

		public Chain(Vector2 position, int height)
			: base(position)
		{
			Collider = new Hitbox(8, height, -4);
			Tag(GameTags.Chain);
			Subtexture sub = TFGame.Atlas["chain"];
			// Integer division means any height left over past a multiple of 10 gets no link.
			links = new Image[height / LINK_HEIGHT];
			speeds = new float[links.Length];
			bottoms = new Vector2[links.Length];
			for (int i = 0; i < height / LINK_HEIGHT; i++)
			{
				links[i] = new Image(sub, new Rectangle(0, Calc.Random.Next(sub.Height / LINK_HEIGHT), sub.Width, LINK_HEIGHT));
				links[i].Origin.X = 5;
				links[i].Y = i * LINK_HEIGHT;
				Add(links[i]);
				bottoms[i] = Vector2.UnitY * 10;
			}
			cannotHitCounter = new Counter();
		}

		public Chain(XmlElement xml)
			: this(Calc.Position(xml), Calc.AttrInt(xml, "height"))
		{
		}

		public override void Added()
		{
			base.Added();
			wind = Level.Session.MatchSettings.LevelSystem.Theme.Wind;
		}

		public override void Update()
		{
			Vector2 bottom = Vector2.Zero;
			for (int i = 0; i < links.Length; i++)
			{
				links[i].Position = bottom;
				links[i].Rotation += speeds[i] * Engine.TimeMult;
				if (speeds[i] != 0f)
					bottoms[i] = Calc.Rotate(Vector2.UnitY * 10, links[i].Rotation);
				bottom += bottoms[i];
				// Each link is pulled back toward zero rotation like a spring, then its speed is
				// eased toward -rotation. Inside DOUBLE_RANGE the easing step is 0.0087, which is
				// twice FRICTION.
				speeds[i] -= links[i].Rotation * ACCELERATION * Engine.TimeMult;
				if (Math.Abs(links[i].Rotation) < DOUBLE_RANGE)
					speeds[i] = Calc.Approach(speeds[i], -links[i].Rotation, 0.00872664619237445f * Engine.TimeMult);
				else
					speeds[i] = Calc.Approach(speeds[i], -links[i].Rotation, FRICTION * Engine.TimeMult);
			}
			if (Holding != null)
				Holding.ChainUpdate(Position + bottom, links[links.Length - 1].Rotation);
			// After a push, pushes are ignored for 12 counter ticks.
			if (cannotHitCounter)
			{
				cannotHitCounter.Update();
				return;
			}
			foreach (Arrow a in Scene[GameTags.Arrow])
			{
				if (a.Speed.X != 0f && CollideCheck(a))
					Push(a.Y, a.Speed.X);
			}
			foreach (Player p in Level.Players)
			{
				if (p.Speed.X != 0f && CollideCheck(p))
					Push(p.Y, p.Speed.X * 1.5f);
			}
			foreach (Enemy e in Scene[GameTags.Enemy])
			{
				if (Math.Abs(e.Speed.X) > 0.8f && CollideCheck(e))
					Push(e.Y, e.Speed.X);
			}
		}

		public void Push(float y, float speed)
		{
			Sounds.sfx_chainRattle.Play(X);
			// The magnitude is clamped to between 2.2 and 3.6 while the sign is kept. For example,
			// 5 becomes 3.6 and -1 becomes -2.2.
			if (Math.Abs(speed) >= 3.6f)
				speed = Math.Sign(speed) * 3.6f;
			else
				if (Math.Abs(speed) < 2.2f)
					speed = Math.Sign(speed) * 2.2f;
			cannotHitCounter.Set(12);
			// The sign is flipped and the value scaled down: 3 becomes about -0.0524.
			speed *= -0.017453292f;
			// The link hit is chosen by height, counted in 10-pixel steps below Y and clamped to
			// valid links.
			int i = Calc.Clamp((int)((y - Y) / 10f), 0, links.Length - 1);
			speeds[i] += speed;
			int j = i - 1;
			float mult;
			// Links above get 0.8, 0.6 and so on of the kick, falling by 0.2 until the multiplier
			// reaches zero. Links below get 1.2, 1.4 and so on, rising to the bottom, so the lower
			// chain swings hardest.
			for (mult = 0.8f; j >= 0 && mult > 0f; mult -= SPEED_SPREAD_MULT_ADD)
			{
				speeds[j] += speed * mult;
				j--;
			}
			int k = i + 1;
			mult = 1.2f;
			while (k < links.Length)
			{
				speeds[k] += speed * mult;
				k++;
				mult += SPEED_SPREAD_MULT_ADD;
			}
		}
	}
}
