/*
 * Breaks a subtexture into one-pixel pieces that wait out staggered delays, then fall, drift left
 * and fade. For FallAndSweep the constructor gives lower rows shorter delays, so the image
 * crumbles from the bottom up. Update advances a shared timer that ramps up a leftward sweep added
 * to every piece's speed. Render draws each piece that still has alpha, relative to the entity's
 * position.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TurnToDustImage : Component
	{
		private const int ChunkSize = 1;

		public enum DustModes
		{
			FallAndSweep,
		}

		/// <summary>
		/// PixelData is a struct, so it is changed in place through data[x, y]; a local copy would
		/// not persist.
		/// </summary>
		private struct PixelData
		{
			public Vector2 Offset;
			public Subtexture Subtexture;
			public float Alpha;

			public float Delay;
			public Vector2 Speed;

			public PixelData(Subtexture from, int x, int y, Vector2 origin)
			{
				Subtexture = new Subtexture(from, x, y, 1, 1);
				Offset = -origin + new Vector2(x, y);
				// Alpha starts at 4 and loses 0.05 per frame once moving, so a piece vanishes 80
				// frames after its delay ends.
				Alpha = 4;
				Delay = 0;
				Speed = Vector2.Zero;
			}

			public void Update()
			{
				if (this.Delay > 0)
					this.Delay -= Engine.TimeMult;
				else
				{
					this.Offset += this.Speed * Engine.TimeMult;
					this.Alpha -= Engine.TimeMult * 0.05f;
				}
			}

			public void Update(Vector2 speedAdd)
			{
				if (this.Delay > 0)
					this.Delay -= Engine.TimeMult;
				else
				{
					this.Offset += (this.Speed + speedAdd) * Engine.TimeMult;
					this.Alpha -= Engine.TimeMult * 0.05f;
				}
			}

			public void Render(Vector2 from)
			{
				Draw.Texture(Subtexture, from + Offset, Color.White * Alpha);
			}
		}

		private DustModes mode;
		private PixelData[,] data;
		private float timer;

		public TurnToDustImage(Subtexture subtexture, Vector2 origin, DustModes dustMode)
			: base(true, true)
		{
			mode = dustMode;
			origin = Calc.Round(origin);
			// With ChunkSize 1 there is one piece per pixel, so the grid matches the subtexture's
			// width and height.
			data = new PixelData[subtexture.Width / ChunkSize, subtexture.Height / ChunkSize];
			for (int x = 0; x < data.GetLength(0); x++)
			{
				for (int y = 0; y < data.GetLength(1); y++)
					data[x, y] = new PixelData(subtexture, x, y, origin);
			}

			switch (dustMode)
			{
				case DustModes.FallAndSweep:
				default:
					timer = 0;
					int del = 0;

					// Rows are walked from the bottom, and del grows by 4 per row: 0 for the
					// bottom row, 4 for the row above, and so on, so higher rows start later.
					for (int y = data.GetLength(1) - 1; y >= 0; y--)
					{
						for (int x = 0; x < data.GetLength(0); x++)
						{
							data[x, y].Delay = Calc.Range(Calc.Random, del, 10);
							data[x, y].Speed = Vector2.UnitY * 0.2f;
						}

						del += 4;
					}
					break;
			}
		}

		public override void Update()
		{
			timer += Engine.TimeMult;

			Vector2 sweepAdd; 
			switch (this.mode)
			{
				case DustModes.FallAndSweep:
				default:
					// The sweep is zero for the first 60 frames, then moves linearly toward -0.6
					// in x over 420 frames. It is -0.3 at frame 270 and full from frame 480.
					sweepAdd = Vector2.Lerp(Vector2.Zero, Vector2.UnitX * -0.6f, MathHelper.Clamp((timer - 60) / 420, 0, 1));
					break;
			}

			for (int x = 0; x < data.GetLength(0); x++)
				for (int y = 0; y < data.GetLength(1); y++)
					if (data[x, y].Alpha > 0)
						data[x, y].Update(sweepAdd);
		}

		public override void Render()
		{
			for (int x = 0; x < data.GetLength(0); x++)
				for (int y = 0; y < data.GetLength(1); y++)
					if (data[x, y].Alpha > 0)
					{
						data[x, y].Render(Entity.Position);
					}
		}
	}
}
