/*
 * An entity holding a fixed pool of particles. Emit starts particles of a ParticleType at a
 * point (spread over +-positionRange), optionally in a given direction and with an added speed;
 * when the pool is full the oldest slot is reused. Update moves, accelerates, recolours and ages
 * them by Engine.TimeMult; Render draws the living ones.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class ParticleSystem : Entity
	{
		private struct Particle
		{
			public ParticleType Type;
			public Vector2 Position;
			public Vector2 Speed;
			public Color Color;
			public bool SecondColor;
			public float ColorCounter;
			public float Size;
			public float Rotation;
			public float Life;
			public float StartLife;
		}

		private Particle[] particles;
		private int next;

		public ParticleSystem(int layerIndex, int depth, int maxParticles)
			: base(layerIndex)
		{
			Depth = depth;
			particles = new Particle[maxParticles];
		}

		public void Clear()
		{
			for (int i = 0; i < particles.Length; i++)
				particles[i].Life = 0;
		}

		public void Emit(ParticleType type, Vector2 position)
		{
			Emit(type, position, type.Direction);
		}

		public void Emit(ParticleType type, Vector2 position, float direction)
		{
			Start(type, position, direction, Vector2.Zero);
		}

		public void Emit(ParticleType type, Vector2 position, Vector2 addSpeed)
		{
			Start(type, position, type.Direction, addSpeed);
		}

		public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange)
		{
			Emit(type, amount, position, positionRange, type.Direction);
		}

		public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction)
		{
			for (int i = 0; i < amount; i++)
				Start(type, position + new Vector2(Spread(positionRange.X), Spread(positionRange.Y)), direction, Vector2.Zero);
		}

		private static float Spread(float range)
		{
			return ((float)Calc.Random.NextDouble() * 2 - 1) * range;
		}

		private void Start(ParticleType type, Vector2 position, float direction, Vector2 addSpeed)
		{
			Random random = Calc.Random;
			float angle = direction + ((float)random.NextDouble() - 0.5f) * type.DirectionRange;
			float speed = type.Speed + (float)random.NextDouble() * type.SpeedRange;
			Particle p = new Particle();
			p.Type = type;
			p.Position = position;
			p.Speed = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed + addSpeed;
			p.Color = type.Color;
			p.ColorCounter = type.ColorSwitch;
			p.Size = type.Size + (float)random.NextDouble() * type.SizeRange;
			p.Rotation = type.RandomRotate ? (float)(random.NextDouble() * Math.PI * 2) : type.Rotated ? angle : 0;
			p.Life = p.StartLife = type.Life + random.Next(type.LifeRange + 1);
			particles[next] = p;
			next = (next + 1) % particles.Length;
		}

		public override void Update()
		{
			float mult = Engine.TimeMult;
			for (int i = 0; i < particles.Length; i++)
			{
				if (particles[i].Life <= 0)
					continue;
				ParticleType type = particles[i].Type;
				particles[i].Life -= mult;
				particles[i].Position += particles[i].Speed * mult;
				particles[i].Speed += type.Acceleration * mult;
				if (type.SpeedMultiplier != 1)
					particles[i].Speed *= (float)Math.Pow(type.SpeedMultiplier, mult);
				if (type.Rotated && !type.RandomRotate && particles[i].Speed != Vector2.Zero)
					particles[i].Rotation = (float)Math.Atan2(particles[i].Speed.Y, particles[i].Speed.X);
				if (type.ColorSwitch > 0 && (type.ColorSwitchLoop || !particles[i].SecondColor))
				{
					particles[i].ColorCounter -= mult;
					if (particles[i].ColorCounter <= 0)
					{
						particles[i].ColorCounter += type.ColorSwitch;
						particles[i].SecondColor = !particles[i].SecondColor;
						particles[i].Color = particles[i].SecondColor ? type.Color2 : type.Color;
					}
				}
			}
		}

		public override void Render()
		{
			for (int i = 0; i < particles.Length; i++)
			{
				Particle p = particles[i];
				if (p.Life <= 0)
					continue;
				Subtexture source = p.Type.Source ?? Draw.Particle;
				float size = p.Type.ScaleOut ? p.Size * p.Life / p.StartLife : p.Size;
				Draw.SpriteBatch.Draw(source.Texture2D, p.Position, source.Rect, p.Color, p.Rotation, new Vector2(source.Width / 2f, source.Height / 2f), size, SpriteEffects.None, 0);
			}
		}
	}
}
