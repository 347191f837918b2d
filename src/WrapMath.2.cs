/*
 * Geometry helpers for a 320x240 playfield whose edges wrap, so leaving one side re-enters on the
 * other. DiffX and DiffY give the signed shortest displacement along one axis, and the sign and
 * absolute helpers build on them. The distance, line-hit and angle helpers each consider wrapping
 * on one axis at a time, and their combined versions take whichever axis gives the shorter squared
 * distance. ShortestOpen searches, shortest first, for a direct or wrapped offset whose path is
 * free of solids, keeping its candidates in a static buffer.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace TowerFall
{
    public static class WrapMath
    {
        public const int WIDTH = 320;
        public const int HEIGHT = 240;

        public static Vector2 Opposite(Vector2 vec)
        {
            return new Vector2(160f + (160f - vec.X), vec.Y);
        }

        public static Vector2 Vec(float x, float y)
        {
            return ApplyWrap(new Vector2(x, y));
        }

        public static Vector2 ApplyWrap(Vector2 p)
        {
            p.X = ApplyWrapX(p.X);
            p.Y = ApplyWrapY(p.Y);
            return p;
        }

        /// <summary>
        /// Shifts each coordinate by at most one screen size, so only rectangles less than one
        /// screen outside are brought back in; for example, X = -5 becomes 315.
        /// </summary>
        public static Rectangle ApplyWrap(Rectangle rect)
        {
            if (rect.X >= 320)
                rect.X = rect.X - 320;
            else if (rect.X < 0)
                rect.X = rect.X + 320;
            if (rect.Y >= 240)
                rect.Y = rect.Y - 240;
            else if (rect.Y < 0)
                rect.Y = rect.Y + 240;
            return rect;
        }

        public static float ApplyWrapX(float x)
        {
            // Adds one width to negative values and then takes the remainder: -10 gives 310 and
            // 330 gives 10. Because the C# remainder keeps the sign, the result lies in [0, 320)
            // only for x ≥ -320.
            if (x < 0f)
                x += 320f;

            return x % 320f;
        }

        public static float ApplyWrapY(float y)
        {
            // Same as ApplyWrapX, using the height 240.
            if (y < 0f)
                y += 240f;
            return y % 240f;
        }

        public static Vector2 Shortest(Vector2 from, Vector2 to)
        {
            return new Vector2(WrapMath.DiffX(from.X, to.X), WrapMath.DiffY(from.Y, to.Y));
        }

        /// <summary>
        /// Finds an offset from `from` that reaches `to` without crossing solids. For each axis it
        /// computes the short and the long signed displacement (one direct, one wrapped). It then
        /// tries four candidates in order: short/short, the cheaper of the two mixed pairs by
        /// squared length, then long/long.
        /// </summary>
        public static bool ShortestOpen(
          Level level,
          Vector2 from,
          Vector2 to,
          out Vector2 shortest)
        {
            float shortX;
            float longX;
            if (from.X < to.X)
            {
                float wrapped = -(320f - to.X + from.X);
                if ((double)Math.Abs(wrapped) < (double)Math.Abs(to.X - from.X))
                {
                    shortX = wrapped;
                    longX = to.X - from.X;
                }
                else
                {
                    shortX = to.X - from.X;
                    longX = wrapped;
                }
            }
            else
            {
                float wrapped = (float)(320.0 - from.X + to.X);
                if ((double)Math.Abs(wrapped) < (double)Math.Abs(to.X - from.X))
                {
                    shortX = wrapped;
                    longX = to.X - from.X;
                }
                else
                {
                    shortX = to.X - from.X;
                    longX = wrapped;
                }
            }
            float shortY;
            float longY;
            if (from.Y < to.Y)
            {
                float wrapped = -(240f - to.Y + from.Y);
                if ((double)Math.Abs(wrapped) < (double)Math.Abs(to.Y - from.Y))
                {
                    shortY = wrapped;
                    longY = to.Y - from.Y;
                }
                else
                {
                    shortY = to.Y - from.Y;
                    longY = wrapped;
                }
            }
            else
            {
                float wrapped = (float)(240.0 - from.Y + to.Y);
                if ((double)Math.Abs(wrapped) < (double)Math.Abs(to.Y - from.Y))
                {
                    shortY = wrapped;
                    longY = to.Y - from.Y;
                }
                else
                {
                    shortY = to.Y - from.Y;
                    longY = wrapped;
                }
            }
            // Candidate 0 is also what comes back when every path is blocked.
            WrapMath.shortestOpenTester[0] = new Vector2(shortX, shortY);
            float shortXLongY = (shortX * shortX) + (longY * longY);
            if ((double)shortXLongY < (double)(longX * longX) + (double)shortY * (double)shortY)
            {
                WrapMath.shortestOpenTester[1] = new Vector2(shortX, longY);
                WrapMath.shortestOpenTester[2] = new Vector2(longX, shortY);
            }
            else
            {
                WrapMath.shortestOpenTester[1] = new Vector2(longX, shortY);
                WrapMath.shortestOpenTester[2] = new Vector2(shortX, longY);
            }
            WrapMath.shortestOpenTester[3] = new Vector2(longX, longY);
            for (int index = 0; index < 4; ++index)
            {
                Vector2 vector2 = WrapMath.shortestOpenTester[index];
                // A candidate passes if the segment from `from` is clear. When its end lies off
                // screen, the path re-enters on the other side, so the segment running back from
                // `to` along the negated offset must be clear as well.
                if (!level.CollideCheck(from, from + vector2, GameTags.Solid))
                {
                    Vector2 zero = Vector2.Zero;
                    if ((double)from.X + (double)vector2.X < 0.0 || (double)from.X + (double)vector2.X >= 320.0 || (double)from.Y + (double)vector2.Y < 0.0 || (double)from.Y + (double)vector2.Y >= 240.0)
                        zero = -vector2;
                    if (!(zero != Vector2.Zero) || !level.CollideCheck(to, to + zero, GameTags.Solid))
                    {
                        shortest = vector2;
                        return true;
                    }
                }
            }
            // Returns false together with the shortest offset when no candidate is clear.
            shortest = WrapMath.shortestOpenTester[0];
            return false;
        }

        /// <summary>
        /// Returns the signed X step from fromX to toX, taking the wrapped route only when it is
        /// strictly shorter. For example, 10 to 300 gives wrapped = -(320 - 300 + 10) = -30, which
        /// beats 290, so the result is -30; 0 to 160 is a tie and returns the direct 160.
        /// </summary>
        public static float DiffX(float fromX, float toX)
        {
            if (fromX < toX)
            {
                float wrapped = -(320f - toX + fromX);
                if ((double)Math.Abs(wrapped) < (double)Math.Abs(toX - fromX))
                    return wrapped;
            }
            else
            {
                float wrapped = (float)(320.0 - fromX + toX);
                if ((double)Math.Abs(wrapped) < (double)Math.Abs(toX - fromX))
                    return wrapped;
            }
            return toX - fromX;
        }

        public static float DiffY(float fromY, float toY)
        {
            // Same as DiffX, over the height 240.
            if (fromY < toY)
            {
                float wrapped = -(240f - toY + fromY);
                if ((double)Math.Abs(wrapped) < (double)Math.Abs(toY - fromY))
                    return wrapped;
            }
            else
            {
                float wrapped = (float)(240.0 - fromY + toY);
                if ((double)Math.Abs(wrapped) < (double)Math.Abs(toY - fromY))
                    return wrapped;
            }
            return toY - fromY;
        }

        public static float AbsDiffX(float fromX, float toX)
        {
            return Math.Abs(WrapMath.DiffX(fromX, toX));
        }

        public static float AbsDiffY(float fromY, float toY)
        {
            return Math.Abs(WrapMath.DiffY(fromY, toY));
        }

        /// <summary>
        /// Gives 1, -1 or 0 for the direction of the shortest horizontal route; for example,
        /// SignX(10, 300) is -1.
        /// </summary>
        public static int SignX(float fromX, float toX)
        {
            return Math.Sign(WrapMath.DiffX(fromX, toX));
        }

        public static int SignY(float fromY, float toY)
        {
            return Math.Sign(WrapMath.DiffY(fromY, toY));
        }

        /// <summary>
        /// If going left from a across the seam (a.X + 320 - b.X) is shorter than the direct gap, b
        /// is shifted left by one width; if going right is shorter, a is shifted left instead. Y is
        /// never wrapped here. For example, a = (10, 0) and b = (300, 0) give 10 + 20 = 30 &lt;
        /// 290, so the result is the squared distance to (-20, 0), which is 900.
        /// </summary>
        public static float WrapHorizDistanceSquared(Vector2 a, Vector2 b)
        {
            return (double)a.X + (320.0 - (double)b.X) < (double)Math.Abs(b.X - a.X) ? Vector2.DistanceSquared(a, b - WrapMath.AddWidth) : ((double)b.X + (320.0 - (double)a.X) < (double)Math.Abs(b.X - a.X) ? Vector2.DistanceSquared(a - WrapMath.AddWidth, b) : Vector2.DistanceSquared(a, b));
        }

        public static float WrapVertDistanceSquared(Vector2 a, Vector2 b)
        {
            return (double)a.Y + (240.0 - (double)b.Y) < (double)Math.Abs(b.Y - a.Y) ? Vector2.DistanceSquared(a, b - WrapMath.AddHeight) : ((double)b.Y + (240.0 - (double)a.Y) < (double)Math.Abs(b.Y - a.Y) ? Vector2.DistanceSquared(a - WrapMath.AddHeight, b) : Vector2.DistanceSquared(a, b));
        }

        /// <summary>
        /// Takes the smaller of the horizontal-only and vertical-only results. A route that wraps
        /// on both axes at once is not considered.
        /// </summary>
        public static float WrapDistanceSquared(Vector2 a, Vector2 b)
        {
            return MathHelper.Min(WrapMath.WrapHorizDistanceSquared(a, b), WrapMath.WrapVertDistanceSquared(a, b));
        }

        /// <summary>
        /// Uses the same wrap test as WrapHorizDistanceSquared but returns the plain distance.
        /// </summary>
        public static float WrapHorizDistance(Vector2 a, Vector2 b)
        {
            return (double)a.X + (320.0 - (double)b.X) < (double)Math.Abs(b.X - a.X) ? Vector2.Distance(a, b - WrapMath.AddWidth) : ((double)b.X + (320.0 - (double)a.X) < (double)Math.Abs(b.X - a.X) ? Vector2.Distance(a - WrapMath.AddWidth, b) : Vector2.Distance(a, b));
        }

        public static float WrapVertDistance(Vector2 a, Vector2 b)
        {
            return (double)a.Y + (240.0 - (double)b.Y) < (double)Math.Abs(b.Y - a.Y) ? Vector2.Distance(a, b - WrapMath.AddHeight) : ((double)b.Y + (240.0 - (double)a.Y) < (double)Math.Abs(b.Y - a.Y) ? Vector2.Distance(a - WrapMath.AddHeight, b) : Vector2.Distance(a, b));
        }

        public static float WrapDistance(Vector2 a, Vector2 b)
        {
            return MathHelper.Min(WrapMath.WrapHorizDistance(a, b), WrapMath.WrapVertDistance(a, b));
        }

        /// <summary>
        /// When the line wraps, it is tested as two segments that together cover both sides of the
        /// seam: a to b shifted one width, and a shifted one width to b. A solid on either side
        /// therefore counts as a hit. Without wrapping, one direct check is made.
        /// </summary>
        public static bool WrapHorizLineHit(
          Level level,
          GameTags tag,
          Vector2 a,
          Vector2 b)
        {
            if ((double)a.X + (320.0 - (double)b.X) < (double)Math.Abs(b.X - a.X))
                return level.CollideCheck(a, b - WrapMath.AddWidth, tag) || level.CollideCheck(a + WrapMath.AddWidth, b, tag);
            if ((double)b.X + (320.0 - (double)a.X) < (double)Math.Abs(b.X - a.X))
                return level.CollideCheck(a - WrapMath.AddWidth, b, tag) || level.CollideCheck(a, b + WrapMath.AddWidth, tag);
            return level.CollideCheck(a, b, tag);
        }

        public static bool WrapVertLineHit(
          Level level,
          GameTags tag,
          Vector2 a,
          Vector2 b)
        {
            if ((double)a.Y + (240.0 - (double)b.Y) < (double)Math.Abs(b.Y - a.Y))
                return level.CollideCheck(a, b - WrapMath.AddHeight, tag) || level.CollideCheck(a + WrapMath.AddHeight, b, tag);
            if ((double)b.Y + (240.0 - (double)a.Y) < (double)Math.Abs(b.Y - a.Y))
                return level.CollideCheck(a - WrapMath.AddHeight, b, tag) || level.CollideCheck(a, b + WrapMath.AddHeight, tag);
            return level.CollideCheck(a, b, tag);
        }

        /// <summary>
        /// Picks the axis whose wrap-aware squared distance is smaller; on a tie, the vertical
        /// check is used.
        /// </summary>
        public static bool WrapLineHit(Level level, GameTags tag, Vector2 a, Vector2 b)
        {
            if ((double)WrapMath.WrapHorizDistanceSquared(a, b) < (double)WrapMath.WrapVertDistanceSquared(a, b))
                return WrapMath.WrapHorizLineHit(level, tag, a, b);
            return WrapMath.WrapVertLineHit(level, tag, a, b);
        }

        /// <summary>
        /// Angle from a toward b, using the same shifted copies as WrapHorizDistance, so the
        /// direction points across the seam whenever that route is shorter.
        /// </summary>
        public static float WrapHorizAngle(Vector2 a, Vector2 b)
        {
            return (double)a.X + (320.0 - (double)b.X) < (double)Math.Abs(b.X - a.X) ? Calc.Angle(a, b - WrapMath.AddWidth) : ((double)b.X + (320.0 - (double)a.X) < (double)Math.Abs(b.X - a.X) ? Calc.Angle(a - WrapMath.AddWidth, b) : Calc.Angle(a, b));
        }

        public static float WrapVertAngle(Vector2 a, Vector2 b)
        {
            return (double)a.Y + (240.0 - (double)b.Y) < (double)Math.Abs(b.Y - a.Y) ? Calc.Angle(a, b - WrapMath.AddHeight) : ((double)b.Y + (240.0 - (double)a.Y) < (double)Math.Abs(b.Y - a.Y) ? Calc.Angle(a - WrapMath.AddHeight, b) : Calc.Angle(a, b));
        }

        public static float WrapAngle(Vector2 a, Vector2 b)
        {
            // On a tie of squared distances, the vertical angle is returned.
            if ((double)WrapMath.WrapHorizDistanceSquared(a, b) < (double)WrapMath.WrapVertDistanceSquared(a, b))
                return WrapMath.WrapHorizAngle(a, b);
            return WrapMath.WrapVertAngle(a, b);
        }

        /// <summary>
        /// Offsets of one screen width and one screen height, used to shift points across the
        /// seams.
        /// </summary>
        public static readonly Vector2 AddWidth = new Vector2(320f, 0.0f);
        public static readonly Vector2 AddHeight = new Vector2(0.0f, 240f);
        /// <summary>
        /// Candidate buffer for ShortestOpen, shared by all calls rather than allocated per call.
        /// </summary>
        private static Vector2[] shortestOpenTester = new Vector2[4];
    }
}
