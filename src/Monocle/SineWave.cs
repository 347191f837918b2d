/*
 * Component that advances an angle (Counter) so that Value = sin(Counter) completes one cycle every
 * given number of frames (or advances by a given speed in radians per frame), times Rate and
 * Engine.TimeMult. ValueOverTwo runs at half and TwoValue at twice that frequency, which gives
 * figure-eight paths when paired with Value. Counter wraps after two cycles so that ValueOverTwo
 * stays continuous.
 */
using System;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class SineWave : Component
	{
		private const float WRAP = MathHelper.TwoPi * 2f;

		public float Counter;
		public float Rate = 1f;
		private float frames;

		public SineWave(int frames, float counter = 0f)
			: base(true, false)
		{
			this.frames = frames;
			Counter = counter;
		}

		/// <summary>
		/// A wave that advances by speed radians each frame.
		/// </summary>
		public SineWave(float speed)
			: base(true, false)
		{
			frames = MathHelper.TwoPi / speed;
		}

		public float Value
		{
			get { return (float)Math.Sin(Counter); }
		}

		public float ValueOverTwo
		{
			get { return (float)Math.Sin(Counter / 2f); }
		}

		public float TwoValue
		{
			get { return (float)Math.Sin(Counter * 2f); }
		}

		public float ValueOffset(float offset)
		{
			return (float)Math.Sin(Counter + offset);
		}

		public void SetFrames(int frames, float rate = 1f)
		{
			this.frames = frames;
			Rate = rate;
		}

		public void Randomize()
		{
			Counter = Calc.NextFloat(Calc.Random, WRAP);
		}

		public void Restart()
		{
			Counter = 0f;
		}

		/// <summary>
		/// Jumps to the top of the wave (Value 1).
		/// </summary>
		public void StartUp()
		{
			Counter = MathHelper.PiOver2;
		}

		/// <summary>
		/// Jumps to the bottom of the wave (Value -1).
		/// </summary>
		public void StartDown()
		{
			Counter = MathHelper.Pi * 1.5f;
		}

		public override void Update()
		{
			Counter = (Counter + MathHelper.TwoPi / frames * Rate * Engine.TimeMult) % WRAP;
		}
	}
}
