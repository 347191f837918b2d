/*
 * Simulates a hanging chain as a column of link images, each with its own rotation and angular
 * speed. Every update walks the links from top to bottom, placing each one at the summed bottoms
 * of the links above it and easing its rotation back toward hanging straight. The tip position and
 * angle go to any held entity. Moving arrows, players and enemies that overlap the chain call
 * Push, then a short cooldown blocks further hits.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Xml;

namespace TowerFall
{	
	public class Chain : LevelEntity
	{		
		private const int LINK_HEIGHT = 10;

		/// <summary>
		/// Rate at which speed is eased toward the negative of the rotation outside DOUBLE_RANGE;
		/// inside that range the rate used is twice this.
		/// </summary>
		private const float FRICTION = 0.004363323f;

		private const float ACCELERATION = 0.02f;

		private const float SPEED_SPREAD_MULT_ADD = 0.2f;

		private const float DOUBLE_RANGE = 0.034906585f;

		private const float SPEED_MIN = 2.2f;

		private const float SPEED_MAX = 3.6f;

		public LevelEntity Holding;

		private Image[] links;

		private float[] speeds;

		private Vector2[] bottoms;

		/// <summary>
		/// Set by Push; while it runs, Update skips all collision checks.
		/// </summary>
		private Counter cannotHitCounter;

		private int wind;
		
		public Chain(Vector2 position, int height)
			: base(position)
		{
			// Eight pixels wide centred on X, reaching the full height down from Y.
			Collider = new Hitbox(8f, height, -4f, 0f);
			Tag(GameTags.Chain);
			Subtexture subtexture = TFGame.Atlas["chain"];
			// The link count truncates, so a height of 35 gives three links covering 30 pixels.
			this.links = new Image[height / LINK_HEIGHT];
			this.speeds = new float[links.Length];
			this.bottoms = new Vector2[links.Length];
			for (int i = 0; i < height / LINK_HEIGHT; i++)
			{
				// Each link shows a randomly chosen LINK_HEIGHT-tall row of the chain texture.
				this.links[i] = new Image(subtexture, new Rectangle?(new Rectangle(0, Calc.Random.Next(subtexture.Height / LINK_HEIGHT), subtexture.Width, LINK_HEIGHT)));
				this.links[i].Origin.X = 5f;
				this.links[i].Y = (float)(i * LINK_HEIGHT);
				Add(this.links[i]);
				this.bottoms[i] = Vector2.UnitY * LINK_HEIGHT;
			}
			this.cannotHitCounter = new Counter();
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
			Vector2 val = Vector2.Zero;
			for (int i = 0; i < links.Length; i++)
			{
				links[i].Position = val;
				links[i].Rotation += speeds[i] * Engine.TimeMult;
				// Bottoms start straight down and are recomputed only while the link is moving.
				if (speeds[i] != 0f) bottoms[i] = Calc.Rotate(Vector2.UnitY * LINK_HEIGHT, links[i].Rotation);
				val += bottoms[i];
				speeds[i] -= links[i].Rotation * ACCELERATION * Engine.TimeMult;
				if (Math.Abs(links[i].Rotation) < DOUBLE_RANGE) speeds[i] = Calc.Approach(speeds[i], -links[i].Rotation, 0.008726646f * Engine.TimeMult);
				else speeds[i] = Calc.Approach(speeds[i], -links[i].Rotation, FRICTION * Engine.TimeMult);
			}
			if (Holding != null) Holding.ChainUpdate(Position + val, links[links.Length - 1].Rotation);
			if (cannotHitCounter) cannotHitCounter.Update();
			else
			{
				foreach (Arrow arrow in Scene[GameTags.Arrow])
				if (arrow.Speed.X != 0f && CollideCheck(arrow)) Push(arrow.Y, arrow.Speed.X);
				foreach (Player player in Level.Players)
				if (player.Speed.X != 0f && CollideCheck(player)) Push(player.Y, player.Speed.X * 1.5f);
				foreach (Enemy enemy in Scene[GameTags.Enemy])
				if (Math.Abs(enemy.Speed.X) > 0.8f && CollideCheck(enemy)) Push(enemy.Y, enemy.Speed.X);
			}
		}

		public void Push(float y, float speed)
		{
			Sounds.sfx_chainRattle.Play(X, 1f);
			// Keeps the sign but clamps the magnitude into SPEED_MIN..SPEED_MAX: 5 becomes 3.6 and
			// -1 becomes -2.2.
			if (Math.Abs(speed) >= SPEED_MAX) speed = Math.Sign(speed) * SPEED_MAX;
			else if (Math.Abs(speed) < SPEED_MIN) speed = Math.Sign(speed) * SPEED_MIN;
			cannotHitCounter.Set(12);
			speed *= -0.017453292f;
			// The struck link comes from the vertical offset: a hit 25 pixels below the top gives
			// index 2.
			int index = Calc.Clamp((int)((y - Y) / LINK_HEIGHT), 0, links.Length - 1);
			speeds[index] += speed;
			int i = index - 1;
			float mult = 0.8f;
			// Links above get 0.8, 0.6, 0.4 and so on of the push, shrinking until the factor runs
			// out. Links below get 1.2, 1.4 and rising, so the lower chain swings harder.
			while (i >= 0 && mult > 0f)
			{
				speeds[i] += speed * mult;
				i--;
				mult -= SPEED_SPREAD_MULT_ADD;
			}
			i = index + 1;
			mult = 1.2f;
			while (i < links.Length)
			{
				speeds[i] += speed * mult;
				i++;
				mult += SPEED_SPREAD_MULT_ADD;
			}
		}
	}
}
