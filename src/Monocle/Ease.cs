/*
 * Easing curves: each Easer maps a linear progress t in [0, 1] to an eased value that starts at 0
 * and ends at 1 (Back and Bounce curves overshoot or rebound on the way). Invert turns an ease-in
 * into the matching ease-out; UpDown goes 0 to 1 and back over t.
 */
using System;

namespace Monocle
{
	public static class Ease
	{
		public delegate float Easer(float t);

		public static readonly Easer SineIn = t => 1f - (float)Math.Cos(t * Math.PI / 2);
		public static readonly Easer SineOut = Invert(SineIn);
		public static readonly Easer SineInOut = Follow(SineIn, SineOut);

		public static readonly Easer QuadIn = t => t * t;

		public static readonly Easer CubeIn = t => t * t * t;
		public static readonly Easer CubeOut = Invert(CubeIn);
		public static readonly Easer CubeInOut = Follow(CubeIn, CubeOut);

		public static readonly Easer ExpoIn = t => t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
		public static readonly Easer ExpoOut = Invert(ExpoIn);

		public static readonly Easer BackIn = t => t * t * (2.70158f * t - 1.70158f);
		public static readonly Easer BackOut = Invert(BackIn);
		private static readonly Easer BigBackIn = t => t * t * (4f * t - 3f);
		public static readonly Easer BigBackOut = Invert(BigBackIn);

		public static readonly Easer BounceOut = t =>
		{
			const float k = 7.5625f;
			if (t < 1f / 2.75f)
				return k * t * t;
			if (t < 2f / 2.75f)
				return k * (t -= 1.5f / 2.75f) * t + 0.75f;
			if (t < 2.5f / 2.75f)
				return k * (t -= 2.25f / 2.75f) * t + 0.9375f;
			return k * (t -= 2.625f / 2.75f) * t + 0.984375f;
		};
		public static readonly Easer BounceIn = Invert(BounceOut);

		/// <summary>
		/// The mirror curve: an ease-in becomes an ease-out and the other way round.
		/// </summary>
		public static Easer Invert(Easer easer)
		{
			return t => 1f - easer(1f - t);
		}

		/// <summary>
		/// first over the first half of t, second over the second half.
		/// </summary>
		private static Easer Follow(Easer first, Easer second)
		{
			return t => t <= 0.5f ? first(t * 2f) / 2f : second(t * 2f - 1f) / 2f + 0.5f;
		}

		/// <summary>
		/// 0 at t = 0, 1 at t = 0.5, back to 0 at t = 1.
		/// </summary>
		public static float UpDown(float t)
		{
			return t <= 0.5f ? t * 2f : 2f - t * 2f;
		}
	}
}
