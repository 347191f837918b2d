/*
 * Turns a list of rectangular areas and a base solid grid into a random, left-right symmetric 32
 * by 24 solid grid. Each rectangle is sorted into a style by its position and by which of its
 * sides the base grid fully lines. Each style then carves random shapes into its rectangles. The
 * left half is OR-ed onto the right, the base grid is OR-ed in, and four sweeps fill cells
 * enclosed on three sides. TopVWrap reads row 23 as written by the earlier styles, so the
 * processing order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public static class LevelRandomGeometry
    {
        /// <summary>
        /// GenerateData creates one list per value from 0 through Floating, so Floating must stay
        /// the last member.
        /// </summary>
        private enum BlockStyles
        {
            HWrap,
            BottomVWrap,
            TopVWrap,
            Single,
            LeftPocket,
            RightPocket,
            LeftWall,
            RightWall,
            Ceiling,
            Floor,
            Floating
        }
        /// <summary>
        /// baseData is read at indexes up to [31, 23] and only copied into the new result; each
        /// rectangle must lie in the grid, as its edges and neighbouring cells are indexed without
        /// checks.
        /// </summary>
        public static bool[,] GenerateData(List<Rectangle> rects, bool[,] baseData)
        {
            bool[,] data = new bool[32, 24];
            Dictionary<BlockStyles, List<Rectangle>> styles = new Dictionary<BlockStyles, List<Rectangle>>();
            for (int i = 0; i <= (int)BlockStyles.Floating; i++)
                styles[(BlockStyles)i] = new List<Rectangle>();
            foreach (Rectangle rect in rects)
            {
                BlockStyles style;
                // Tests run in order, so a rectangle touching column 0 is HWrap even if it also
                // touches the top or bottom row.
                if (rect.X == 0)
                    style = BlockStyles.HWrap;
                else if (rect.Y == 0)
                    style = BlockStyles.TopVWrap;
                else if (rect.Bottom == 24)
                    style = BlockStyles.BottomVWrap;
                else if (rect.Width == 1 && rect.Height == 1)
                    style = BlockStyles.Single;
                else
                {
                    // Each flag is true when the base grid is solid along the whole line just
                    // outside that side; the earlier tests keep X - 1 and Y - 1 at 0 or more and
                    // Bottom below 24.
                    bool leftPocket = All(baseData, rect.X - 1, rect.Y, 1, rect.Height);
                    bool rightPocket = All(baseData, rect.Right, rect.Y, 1, rect.Height);
                    bool topPocket = All(baseData, rect.X, rect.Y - 1, rect.Width, 1);
                    bool bottomPocket = All(baseData, rect.X, rect.Bottom, rect.Width, 1);
                    // Lined left, top and bottom gives LeftPocket even if the right is lined too;
                    // lined only top and bottom gives Floor, since bottom is tested before top.
                    if (leftPocket && topPocket && bottomPocket)
                        style = BlockStyles.LeftPocket;
                    else if (rightPocket && topPocket && bottomPocket)
                        style = BlockStyles.RightPocket;
                    else if (bottomPocket)
                        style = BlockStyles.Floor;
                    else if (leftPocket)
                        style = BlockStyles.LeftWall;
                    else if (rightPocket)
                        style = BlockStyles.RightWall;
                    else if (topPocket)
                        style = BlockStyles.Ceiling;
                    else
                        style = BlockStyles.Floating;
                }
                styles[style].Add(rect);
            }
            foreach (var rect in styles[BlockStyles.HWrap])
            {
                bool wrapped = Calc.Chance(Calc.Random, 0.2f);
                int width = 1 + Calc.Random.Next(rect.Width);
                int height = Calc.Random.Next(rect.Height + 1);
                int x = 0;
                // Unless the 20% chance passed, a height one short of the area becomes the full
                // height or two short.
                if (height == rect.Height - 1 && !wrapped)
                    height += Calc.Random.Choose(-1, 1);
                int y;
                if (height == rect.Height - 1)
                {
                    // width is 1..rect.Width here; it is redrawn as 1 with weight 3 of 4, else
                    // min(2, rect.Width), and the block is top-aligned.
                    if (width > 0)
                        width = Calc.Random.Choose(1, 1, 1, (int)Math.Min(2, rect.Width));
                    y = rect.Y;
                }
                else
                    y = Calc.Random.Choose(rect.Y, rect.Bottom - height);
                Set(data, x, y, width, height);
            }
            foreach (var rect in styles[BlockStyles.BottomVWrap])
            {
                // wrapped is false only when the area is wider than one cell, starts at column 0
                // or has a solid base cell to its left on row 23, and ends at column 16 or beyond
                // or has a solid base cell to its right on row 23.
                bool wrapped = !(rect.Width != 1 && (rect.X <= 0 || baseData[rect.X - 1, 23]) && (rect.Right >= 16 || baseData[rect.Right, 23]));
                int width = Calc.Random.Next(rect.Width + 1);
                // When not wrapped, a width one short of the area becomes the full width or two
                // short.
                if (!wrapped && width == rect.Width - 1)
                    width += Calc.Random.Choose(1, -1);
                int height = 1 + Calc.Random.Next(rect.Height);
                int x = Calc.Random.Choose(rect.X, rect.Right - width);
                // The block rises from the bottom row, and the same columns are filled on row 0 so
                // the shape continues across the vertical wrap.
                int y = 24 - height;
                Set(data, x, y, width, height);
                Set(data, x, 0, width, 1);
            }
            foreach (var rect in styles[BlockStyles.TopVWrap])
            {
                // Finds the first column of the area whose row 23 is already filled; if there is
                // none, nothing is placed.
                int wrapTile = -1;
                for (int i = rect.X; i < rect.Right; i++)
                {
                    if (Check(data, i, 23))
                    {
                        wrapTile = i;
                        break;
                    }
                }
                if (wrapTile != -1)
                {
                    int width = 1;
                    // Extends over following columns filled on row 23, stopping at the area's
                    // right edge.
                    while (Check(data, wrapTile + width, 23) && width < rect.Width - (wrapTile - rect.X))
                        width++;
                    int height = 1 + Calc.Random.Next(rect.Height);
                    int y = 0;
                    // Hangs a block from row 0 and fills the same span on row 23 so both edges
                    // match.
                    Set(data, wrapTile, y, width, height);
                    Set(data, wrapTile, 23, width, 1);
                }
            }
            foreach (var rect in styles[BlockStyles.Single])
            {
                if (Calc.Random.Choose(true, false))
                    Set(data, rect.X, rect.Y, 1, 1);
            }
            foreach (var rect in styles[BlockStyles.LeftPocket])
            {
                int width = Calc.Random.Next(rect.Width + 1);
                int x = rect.X;
                if (width > 0)
                {
                    // pillarHeight is 0 or, after adding 2, between 3 and rect.Height - 1; those
                    // rows form an open gap between the upper and lower parts.
                    int pillarHeight = Calc.Random.Next(Math.Max(0, rect.Height - 2));
                    if (pillarHeight > 0)
                        pillarHeight += 2;
                    int pillarOffset = Calc.Random.Next(rect.Height - pillarHeight);
                    int pillarWidth;
                    if (pillarHeight > 0)
                    {
                        // With a gap, the lower rows get a total width from 1 to rect.Width.
                        pillarWidth = -width + 1 + Calc.Random.Next(rect.Width);
                    }
                    else
                    {
                        // Without a gap, the lower rows differ from the upper width by -1, 0 or +1
                        // (capped by the space left), and an offset on the last row is moved up so
                        // the lower part spans at least two rows.
                        pillarWidth = -1 + Calc.Random.Next((int)Math.Min(3, rect.Width - width + 1));
                        if (pillarOffset == rect.Height - 1)
                            pillarOffset--;
                    }
                    // Example: rect.Height 6, width 2, pillarHeight 4, pillarOffset 1: row 0 gets
                    // width 2, rows 1..4 stay open, row 5 gets 2 + pillarWidth.
                    for (int y = 0; y < rect.Height; y++)
                    {
                        if (y < pillarOffset)
                            Set(data, x, rect.Y + y, width, 1);
                        else if (y >= pillarOffset + pillarHeight)
                            Set(data, x, rect.Y + y, width + pillarWidth, 1);
                    }
                }
            }
            // Mirror of LeftPocket anchored at the right edge, with the lower part growing
            // leftward by pillarWidth.
            foreach (var rect in styles[BlockStyles.RightPocket])
            {
                int width = Calc.Random.Next(rect.Width + 1);
                int x = rect.Right - width;
                if (width > 0)
                {
                    int pillarHeight = Calc.Random.Next(Math.Max(0, rect.Height - 2));
                    if (pillarHeight > 0)
                        pillarHeight += 2;
                    int pillarOffset = Calc.Random.Next(rect.Height - pillarHeight);
                    int pillarWidth;
                    if (pillarHeight > 0)
                    {
                        pillarWidth = -width + 1 + Calc.Random.Next(rect.Width);
                    }
                    else
                    {
                        pillarWidth = -1 + Calc.Random.Next((int)Math.Min(3, rect.Width - width + 1));
                        if (pillarOffset == rect.Height - 1)
                            pillarOffset--;
                    }
                    for (int y = 0; y < rect.Height; y++)
                    {
                        if (y < pillarOffset)
                            Set(data, x, rect.Y + y, width, 1);
                        else if (y >= pillarOffset + pillarHeight)
                            Set(data, x - pillarWidth, rect.Y + y, width + pillarWidth, 1);
                    }
                }
            }
            // Each row gets the current width from the left edge; afterwards the width is kept
            // with chance 0.9 to the power of rows since the last change (0.9, 0.81, 0.729...),
            // otherwise redrawn, and the count resets only if the draw differs.
            foreach (var rect in styles[BlockStyles.LeftWall])
            {
                int width = Calc.Random.Next(rect.Width + 1);
                int maxRandomRepeats = 0;
                for (int y = 0; y < rect.Height; y++)
                {
                    Set(data, rect.X, rect.Y + y, width, 1);
                    maxRandomRepeats++;
                    double chance = Math.Pow(0.9, maxRandomRepeats);
                    if (!Calc.Chance(Calc.Random, chance))
                    {
                        int next = Calc.Random.Next(rect.Width + 1);
                        if (next != width)
                        {
                            width = next;
                            maxRandomRepeats = 0;
                        }
                    }
                }
            }
            foreach (var rect in styles[BlockStyles.RightWall])
            {
                int width = Calc.Random.Next(rect.Width + 1);
                int maxRandomRepeats = 0;
                for (int y = 0; y < rect.Height; y++)
                {
                    Set(data, rect.Right - width, rect.Y + y, width, 1);
                    maxRandomRepeats++;
                    double chance = Math.Pow(0.9, maxRandomRepeats);
                    // Unlike LeftWall, a redraw is attempted only once the width has held for at
                    // least two rows.
                    if (maxRandomRepeats >= 2 && !Calc.Chance(Calc.Random, chance))
                    {
                        int next = Calc.Random.Next(rect.Width + 1);
                        if (next != width)
                        {
                            width = next;
                            maxRandomRepeats = 0;
                        }
                    }
                }
            }
            // The same walk over columns, with heights hanging down from the top of the area.
            foreach (var rect in styles[BlockStyles.Ceiling])
            {
                int height = Calc.Random.Next(rect.Height + 1);
                int maxRandomRepeats = 0;
                for (int x = 0; x < rect.Width; x++)
                {
                    Set(data, rect.X + x, rect.Y, 1, height);
                    maxRandomRepeats++;
                    double chance = Math.Pow(0.9, maxRandomRepeats);
                    if (!Calc.Chance(Calc.Random, chance))
                    {
                        int next = Calc.Random.Next(rect.Height + 1);
                        if (next != height)
                        {
                            height = next;
                            maxRandomRepeats = 0;
                        }
                    }
                }
            }
            foreach (var rect in styles[BlockStyles.Floor])
            {
                int height = Calc.Random.Next(rect.Height + 1);
                int maxRandomRepeats = 0;
                for (int x = 0; x < rect.Width; x++)
                {
                    Set(data, rect.X + x, rect.Bottom - height, 1, height);
                    maxRandomRepeats++;
                    // 0.85 instead of 0.9 makes floor heights change more often than wall and
                    // ceiling sizes.
                    double chance = Math.Pow(0.85, maxRandomRepeats);
                    if (!Calc.Chance(Calc.Random, chance))
                    {
                        int next = Calc.Random.Next(rect.Height + 1);
                        if (next != height)
                        {
                            height = next;
                            maxRandomRepeats = 0;
                        }
                    }
                }
            }
            
            // Shuffled, then trimmed from the front to at most four areas.
            Calc.Shuffle(styles[BlockStyles.Floating]);
            while (styles[BlockStyles.Floating].Count >= 5)
                styles[BlockStyles.Floating].RemoveAt(0);
            foreach (var rect in styles[BlockStyles.Floating])
            {
                int area = rect.Width * rect.Height;
                // One chunk per four cells, at least one, plus 0 or 1: a 3 by 4 area gets 3 or 4
                // chunks, each possibly 0 wide or tall and kept inside the area.
                int rectCount = Math.Max(1, area / 4) + Calc.Random.Choose(0, 1);
                for (int i = 0; i < rectCount; i++)
                {
                    int width = Calc.Random.Next(rect.Width + 1);
                    int height = Calc.Random.Next(rect.Height + 1);
                    int x = rect.X + Calc.Random.Next(rect.Width - width);
                    int y = rect.Y + Calc.Random.Next(rect.Height - height);
                    Set(data, x, y, width, height);
                }
            }
            // This mirror only adds, so cells already set in the right half are kept.
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 24; y++)
                    if (data[x, y])
                        data[31 - x, y] = true;
            
            // Base solids are added after the mirror, so they are not mirrored.
            for (int x = 0; x < 32; x++)
                for (int y = 0; y < 24; y++)
                    if (baseData[x, y])
                        data[x, y] = true;
            
            // Four sweeps fill open cells closed on three sides (open right, open left, open
            // below, open above); each sweep runs in the direction that lets a cell it fills close
            // the next cell in the same pass.
            for (int y = 1; y < 23; y++)
                for (int x = 1; x < 31; x++)
                    if (!data[x, y] && data[x - 1, y] && data[x, y - 1] && data[x, y + 1])
                        data[x, y] = true;
            for (int y = 1; y < 23; y++)
                for (int x = 30; x > 0; x--)
                    if (!data[x, y] && data[x + 1, y] && data[x, y - 1] && data[x, y + 1])
                        data[x, y] = true;
            
            for (int x = 1; x < 31; x++)
                for (int y = 1; y < 23; y++)
                    if (!data[x, y] && data[x, y - 1] && data[x - 1, y] && data[x + 1, y])
                        data[x, y] = true;
            for (int x = 1; x < 31; x++)
                for (int y = 22; y > 0; y--)
                    if (!data[x, y] && data[x, y + 1] && data[x - 1, y] && data[x + 1, y])
                        data[x, y] = true;
            
            return data;
        }
        /// <summary>
        /// Fills a width by height block; a zero or negative size fills nothing, and no bounds are
        /// checked.
        /// </summary>
        private static void Set(bool[,] data, int x, int y, int width = 1, int height = 1)
        {
            for (int x2 = x; x2 < x + width; x2++)
                for (int y2 = y; y2 < y + height; y2++)
                    data[x2, y2] = true;
        }
        private static bool Check(bool[,] data, int x, int y, int width = 1, int height = 1)
        {
            for (int x2 = x; x2 < x + width; x2++)
                for (int y2 = y; y2 < y + height; y2++)
                    if (data[x2, y2])
                        return true;
            return false;
        }
        /// <summary>
        /// True only if every cell in the block is set; an empty block gives true.
        /// </summary>
        private static bool All(bool[,] data, int x, int y, int width = 1, int height = 1)
        {
            for (int x2 = x; x2 < x + width; x2++)
                for (int y2 = y; y2 < y + height; y2++)
                    if (!data[x2, y2])
                        return false;
            return true;
        }
        /// <summary>
        /// Returns the first rectangle in blocks that overlaps the given block, or null; touching
        /// at an edge does not count.
        /// </summary>
        private static Rectangle? Check(List<Rectangle> blocks, int x, int y, int width = 1, int height = 1)
        {
            foreach (var rect in blocks)
                if (rect.X < x + width && rect.Y < y + height && rect.Right > x && rect.Bottom > y)
                    return rect;
            return null;
        }
    }
}
