/*
 * Quadratic Bezier curve from Begin to End, pulled toward Control; GetPoint gives the point at
 * t in [0, 1].
 */
using Microsoft.Xna.Framework;

namespace Monocle
{
	public struct Bezier
	{
		public Vector2 Begin;
		public Vector2 End;
		public Vector2 Control;

		public Bezier(Vector2 begin, Vector2 end, Vector2 control)
		{
			Begin = begin;
			End = end;
			Control = control;
		}

		public Vector2 GetPoint(float t)
		{
			float u = 1f - t;
			return u * u * Begin + 2f * u * t * Control + t * t * End;
		}
	}
}
