using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	/// <summary>
	/// Wrap-around math.
	/// </summary>
	public static class WrapMath
	{
		public const int WIDTH = 320;
		public const int HEIGHT = 240;

		/// <summary>
		/// Returns the horizontally opposite point.
		/// </summary>
		public static Vector2 Opposite(Vector2 vec)
		{
			return new Vector2(160 + (160 - vec.X), vec.Y);
		}

		public static readonly Vector2 AddWidth = new Vector2(WIDTH, 0);
		public static readonly Vector2 AddHeight = new Vector2(0, HEIGHT);

		/// <summary>
		/// Returns a value wrapped within the multiverse.
		/// </summary>
		public static Vector2 Vec(float x, float y)
		{
			return ApplyWrap(new Vector2(x, y));
		}

		/// <summary>
		/// Returns a vector wrapped within the multiverse.
		/// </summary>
		public static Vector2 ApplyWrap(Vector2 p)
		{
			p.X = ApplyWrapX(p.X);
			p.Y = ApplyWrapY(p.Y);
			return p;
		}

		/// <summary>
		/// Returns a rectangle wrapped within the multiverse.
		/// </summary>
		public static Rectangle ApplyWrap(Rectangle rect)
		{
			if (rect.X >= WIDTH)
				rect.X -= WIDTH;
			else if (rect.X < 0)
				rect.X += WIDTH;

			if (rect.Y >= HEIGHT)
				rect.Y -= HEIGHT;
			else if (rect.Y < 0)
				rect.Y += HEIGHT;

			return rect;
		}

		/// <summary>
		/// Returns an X value wrapped within the multiverse.
		/// </summary>
		public static float ApplyWrapX(float x)
		{
			if (x < 0)
				x += WIDTH;
			return x % WIDTH;
		}

		/// <summary>
		/// Returns a Y value wrapped within the multiverse.
		/// </summary>
		public static float ApplyWrapY(float y)
		{
			if (y < 0)
				y += HEIGHT;
			return y % HEIGHT;
		}

		/// <summary>
		/// Returns the shortest vector between two positions.
		/// </summary>
		public static Vector2 Shortest(Vector2 from, Vector2 to)
		{
			return new Vector2(
				DiffX(from.X, to.X),
				DiffY(from.Y, to.Y)
			);
		}

		private static Vector2[] shortestOpenTester = new Vector2[4];

		/// <summary>
		/// Finds the shortest wrapped vector between two positions whose path is not blocked by solids.
		/// </summary>
		public static bool ShortestOpen(Level level, Vector2 from, Vector2 to, out Vector2 shortest)
		{
			float x1, y1, x2, y2;

			if (from.X < to.X)
			{
				y2 = -(WIDTH - to.X + from.X);
				if (Math.Abs(y2) < Math.Abs(to.X - from.X))
				{
					x1 = y2;
					x2 = to.X - from.X;
				}
				else
				{
					x1 = to.X - from.X;
					x2 = y2;
				}
			}
			else
			{
				y2 = WIDTH - from.X + to.X;
				if (Math.Abs(y2) < Math.Abs(to.X - from.X))
				{
					x1 = y2;
					x2 = to.X - from.X;
				}
				else
				{
					x1 = to.X - from.X;
					x2 = y2;
				}
			}

			if (from.Y < to.Y)
			{
				y2 = -(HEIGHT - to.Y + from.Y);
				if (Math.Abs(y2) < Math.Abs(to.Y - from.Y))
				{
					y1 = y2;
					y2 = to.Y - from.Y;
				}
				else
				{
					y1 = to.Y - from.Y;
				}
			}
			else
			{
				y2 = HEIGHT - from.Y + to.Y;
				if (Math.Abs(y2) < Math.Abs(to.Y - from.Y))
				{
					y1 = y2;
					y2 = to.Y - from.Y;
				}
				else
				{
					y1 = to.Y - from.Y;
				}
			}

			shortestOpenTester[0] = new Vector2(x1, y1);

			float dist1 = x1 * x1 + y2 * y2;
			float dist2 = x2 * x2 + y1 * y1;

			if (dist1 < dist2)
			{
				shortestOpenTester[1] = new Vector2(x1, y2);
				shortestOpenTester[2] = new Vector2(x2, y1);
			}
			else
			{
				shortestOpenTester[1] = new Vector2(x2, y1);
				shortestOpenTester[2] = new Vector2(x1, y2);
			}

			shortestOpenTester[3] = new Vector2(x2, y2);

			for (int i = 0; i < 4; i++)
			{
				Vector2 pos = shortestOpenTester[i];

				if (!level.CollideCheck(from, from + pos, GameTags.Solid))
				{
					Vector2 vecAfter = Vector2.Zero;
					if (from.X + pos.X < 0 || from.X + pos.X >= WIDTH || from.Y + pos.Y < 0 || from.Y + pos.Y >= HEIGHT)
						vecAfter = -pos;

					if (vecAfter != Vector2.Zero && level.CollideCheck(to, to + vecAfter, GameTags.Solid))
					{
						continue;
					}
					else
					{
						shortest = pos;
						return true;
					}
				}
			}

			shortest = shortestOpenTester[0];
			return false;
		}

		/// <summary>
		/// Returns the shortest distance between two x values.
		/// </summary>
		public static float DiffX(float fromX, float toX)
		{
			float x;

			if (fromX < toX)
			{
				x = -(WIDTH - toX + fromX);
				if (Math.Abs(x) < Math.Abs(toX - fromX))
					return x;
			}
			else
			{
				x = WIDTH - fromX + toX;
				if (Math.Abs(x) < Math.Abs(toX - fromX))
					return x;
			}

			return toX - fromX;
		}

		/// <summary>
		/// Returns the shortest distance between two y values.
		/// </summary>
		public static float DiffY(float fromY, float toY)
		{
			float y;

			if (fromY < toY)
			{
				y = -(HEIGHT - toY + fromY);
				if (Math.Abs(y) < Math.Abs(toY - fromY))
					return y;
			}
			else
			{
				y = HEIGHT - fromY + toY;
				if (Math.Abs(y) < Math.Abs(toY - fromY))
					return y;
			}

			return toY - fromY;
		}
		/// <summary>
		/// Returns the absolute shortest distance between two x values.
		/// </summary>
		public static float AbsDiffX(float fromX, float toX)
		{
			return Math.Abs(DiffX(fromX, toX));
		}

		/// <summary>
		/// Returns the absolute shortest distance between two y values.
		/// </summary>
		public static float AbsDiffY(float fromY, float toY)
		{
			return Math.Abs(DiffY(fromY, toY));
		}

		/// <summary>
		/// Returns the sign of the shortest distance between two x values.
		/// </summary>
		public static int SignX(float fromX, float toX)
		{
			return Math.Sign(DiffX(fromX, toX));
		}

		/// <summary>
		/// Returns the sign of the shortest distance between two y values.
		/// </summary>
		public static int SignY(float fromY, float toY)
		{
			return Math.Sign(DiffY(fromY, toY));
		}

		/// <summary>
		/// Returns the shortest distance squared between two positions, horizontally.
		/// </summary>
		public static float WrapHorizDistanceSquared(Vector2 a, Vector2 b)
		{
			if (a.X + (WIDTH - b.X) < Math.Abs(b.X - a.X))
				return Vector2.DistanceSquared(a, b - AddWidth);
			else if (b.X + (WIDTH - a.X) < Math.Abs(b.X - a.X))
				return Vector2.DistanceSquared(a - AddWidth, b);

			return Vector2.DistanceSquared(a, b);
		}

		/// <summary>
		/// Returns the shortest distance squared between two positions, vertically.
		/// </summary>
		public static float WrapVertDistanceSquared(Vector2 a, Vector2 b)
		{
			if (a.Y + (HEIGHT - b.Y) < Math.Abs(b.Y - a.Y))
				return Vector2.DistanceSquared(a, b - AddHeight);
			else if (b.Y + (HEIGHT - a.Y) < Math.Abs(b.Y - a.Y))
				return Vector2.DistanceSquared(a - AddHeight, b);

			return Vector2.DistanceSquared(a, b);
		}

		/// <summary>
		/// Returns the minimal of both horizantal and vertical shortest distance between two positions squared.
		/// </summary>
		public static float WrapDistanceSquared(Vector2 a, Vector2 b)
		{
			return MathHelper.Min(WrapHorizDistanceSquared(a, b), WrapVertDistanceSquared(a, b));
		}

		/// <summary>
		/// Returns the shortest distance between two positions, horizontally.
		/// </summary>
		public static float WrapHorizDistance(Vector2 a, Vector2 b)
		{
			if (a.X + (WIDTH - b.X) < Math.Abs(b.X - a.X))
				return Vector2.Distance(a, b - AddWidth);
			else if (b.X + (WIDTH - a.X) < Math.Abs(b.X - a.X))
				return Vector2.Distance(a - AddWidth, b);

			return Vector2.Distance(a, b);
		}

		/// <summary>
		/// Returns the shortest distance between two positions, vertically.
		/// </summary>
		public static float WrapVertDistance(Vector2 a, Vector2 b)
		{
			if (a.Y + (HEIGHT - b.Y) < Math.Abs(b.Y - a.Y))
				return Vector2.Distance(a, b - AddHeight);
			else if (b.Y + (HEIGHT - a.Y) < Math.Abs(b.Y - a.Y))
				return Vector2.Distance(a - AddHeight, b);

			return Vector2.Distance(a, b);
		}

		/// <summary>
		/// Returns the shortest distance between two positions.
		/// </summary>
		public static float WrapDistance(Vector2 a, Vector2 b)
		{
			return MathHelper.Min(WrapHorizDistance(a, b), WrapVertDistance(a, b));
		}

		/// <summary>
		/// Returns true if something with the tag lies between point A and point B, horizontally.
		/// </summary>
		public static bool WrapHorizLineHit(Level level, GameTags tag, Vector2 a, Vector2 b)
		{
			if (a.X + (WIDTH - b.X) < Math.Abs(b.X - a.X))
				return level.CollideCheck(a, b - AddWidth, tag) || level.CollideCheck(a + AddWidth, b, tag);
			else if (b.X + (WIDTH - a.X) < Math.Abs(b.X - a.X))
				return level.CollideCheck(a - AddWidth, b, tag) || level.CollideCheck(a, b + AddWidth, tag);

			return level.CollideCheck(a, b, tag);
		}

		/// <summary>
		/// Returns true if something with the tag lies between point A and point B, vertically.
		/// </summary>
		public static bool WrapVertLineHit(Level level, GameTags tag, Vector2 a, Vector2 b)
		{
			if (a.Y + (HEIGHT - b.Y) < Math.Abs(b.Y - a.Y))
				return level.CollideCheck(a, b - AddHeight, tag) || level.CollideCheck(a + AddHeight, b, tag);
			else if (b.Y + (HEIGHT - a.Y) < Math.Abs(b.Y - a.Y))
				return level.CollideCheck(a - AddHeight, b, tag) || level.CollideCheck(a, b + AddHeight, tag);

			return level.CollideCheck(a, b, tag);
		}

		/// <summary>
		/// Returns true if something with the tag lies between point A and point B, shortest distance.
		/// </summary>
		public static bool WrapLineHit(Level level, GameTags tag, Vector2 a, Vector2 b)
		{
			if (WrapHorizDistanceSquared(a, b) < WrapVertDistanceSquared(a, b))
				return WrapHorizLineHit(level, tag, a, b);

			return WrapVertLineHit(level, tag, a, b);
		}

		/// <summary>
		/// Returns the angle between two positions, horizontally.
		/// </summary>
		public static float WrapHorizAngle(Vector2 a, Vector2 b)
		{
			if (a.X + (WIDTH - b.X) < Math.Abs(b.X - a.X))
				return Calc.Angle(a, b - AddWidth);
			else if (b.X + (WIDTH - a.X) < Math.Abs(b.X - a.X))
				return Calc.Angle(a - AddWidth, b);

			return Calc.Angle(a, b);
		}

		/// <summary>
		/// Returns the angle between two positions, vertically.
		/// </summary>
		public static float WrapVertAngle(Vector2 a, Vector2 b)
		{
			if (a.Y + (HEIGHT - b.Y) < Math.Abs(b.Y - a.Y))
				return Calc.Angle(a, b - AddHeight);
			else if (b.Y + (HEIGHT - a.Y) < Math.Abs(b.Y - a.Y))
				return Calc.Angle(a - AddHeight, b);

			return Calc.Angle(a, b);
		}

		/// <summary>
		/// Returns the angle between two positions.
		/// </summary>
		public static float WrapAngle(Vector2 a, Vector2 b)
		{
			if (WrapHorizDistanceSquared(a, b) < WrapVertDistanceSquared(a, b))
				return WrapHorizAngle(a, b);
			else
				return WrapVertAngle(a, b);
		}
	}
}
