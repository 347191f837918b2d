/*
 * Builds a random 32 by 24 background mask around a grid of solid cells. It lines the open parts
 * of the top and bottom rows and fills the two left columns wherever column 0 is open. It then
 * adds either two horizontal bands or two vertical bands, each with a random-walk edge. Two
 * tidy-up passes thicken one-cell-thin spots and fill enclosed holes, and the left half is copied
 * onto the right. The static fields hold the grids for one call only, so calls must not overlap.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public static class LevelRandomBGTiles
    {
        /// <summary>
        /// The caller's solid grid, read by Check and Set during a call and released before
        /// GenerateBitData returns.
        /// </summary>
        private static bool[,] solids;
        /// <summary>
        /// The mask under construction, indexed [x, y] with x 0..31 and y 0..23.
        /// </summary>
        private static bool[,] data;
        /// <summary>
        /// solids is read at indexes up to [31, 23], so it must be at least 32 by 24; the result is
        /// a freshly allocated array.
        /// </summary>
        public static bool[,] GenerateBitData(bool[,] solids)
        {
            LevelRandomBGTiles.solids = solids;
            data = new bool[32, 24];
            for (int i = 0; i < 32; i++)
            {
                if (!solids[i, 0])
                {
                    // If the open top cell is a one-cell gap between solids, say i = 5 with
                    // columns 4 and 6 solid, columns 4 and 6 are filled to the same depth as well.
                    bool both = (i > 0 && i < 31 && solids[i - 1, 0] && solids[i + 1, 0]);
                    // Depth from the edge: 1 in 10 draws gives 1, 6 give 2, 3 give 3.
                    int h = Calc.Random.Choose(1, 2, 2, 2, 2, 2, 2, 3, 3, 3);
                    for (int j = 0; j < h; j++)
                    {
                        Set(i, j);
                        if (both)
                        {
                            Set(i - 1, j);
                            Set(i + 1, j);
                        }
                    }
                }
                if (!solids[i, 23])
                {
                    bool both = (i > 0 && i < 31 && solids[i - 1, 23] && solids[i + 1, 23]);
                    int h = Calc.Random.Choose(1, 2, 2, 2, 2, 2, 2, 3, 3, 3);
                    for (int j = 0; j < h; j++)
                    {
                        Set(i, 23 - j);
                        if (both)
                        {
                            Set(i - 1, 23 - j);
                            Set(i + 1, 23 - j);
                        }
                    }
                }
            }
            // Columns 0 and 1 are filled on each row where column 0 is open; the final mirror
            // copies them to columns 31 and 30.
            for (int j = 0; j < 24; j++)
            {
                if (!solids[0, j])
                {
                    Set(0, j);
                    Set(1, j);
                }
            }
            // Case 0 draws bands hanging from the top and rising from the bottom over columns
            // 0..15; case 1 draws bands over all rows reaching in from column 0.
            switch (Calc.Random.Choose(0, 1))
            {
                case 0:
                    int topMax = Calc.Random.Choose(8, 9, 9, 10);
                    int h = Calc.Random.Choose(4, 5, 5, 6);
                    int heightUnchanged = 0;
                    for (int i = 0; i < 16; i++)
                    {
                        // Random walk: the height changes on a 60% chance, or after four unchanged
                        // columns; at 2 or less it rises by one, at topMax or more it falls by
                        // one, else it moves by ±1 or ±2. With topMax 9 and h 8, a +2 step gives
                        // 10, which is pulled back on the next change.
                        if (heightUnchanged >= 4 || Calc.Chance(Calc.Random, 0.6f))
                        {
                            heightUnchanged = 0;
                            if (h <= 2)
                                h++;
                            else if (h >= topMax)
                                h--;
                            else
                                h += Calc.Random.Choose(-2, -1, -1, 1, 1, 2);
                        }
                        else
                            heightUnchanged++;
                        for (int j = 0; j < h; j++)
                            data[i, j] = true;
                    }
                    h = Calc.Random.Choose(4, 5, 5, 6);
                    heightUnchanged = 0;
                    for (int i = 0; i < 16; i++)
                    {
                        if (heightUnchanged >= 4 || Calc.Chance(Calc.Random, 0.6f))
                        {
                            heightUnchanged = 0;
                            if (h <= 2)
                                h++;
                            else if (h >= topMax)
                                h--;
                            else
                                h += Calc.Random.Choose(-2, -1, -1, 1, 1, 2);
                        }
                        else
                            heightUnchanged++;
                        for (int j = 0; j < h; j++)
                            data[i, 23 - j] = true;
                    }
                    break;
                case 1:
                    topMax = Calc.Random.Choose(8, 9, 10, 10, 11);
                    int max = Calc.Random.Choose(5, 6, 6, 7);
                    heightUnchanged = 0;
                    for (int j = 0; j < 24; j++)
                    {
                        if (heightUnchanged >= 4 || Calc.Chance(Calc.Random, 0.6f))
                        {
                            heightUnchanged = 0;
                            if (max <= 2)
                                max++;
                            else if (max >= topMax)
                                max--;
                            else
                                max += Calc.Random.Choose(-2, -1, -1, 1, 1, 2);
                        }
                        else
                            heightUnchanged++;
                        for (int i = 0; i < max; i++)
                            data[i, j] = true;
                    }
                    max = Calc.Random.Choose(5, 6, 6, 7);
                    heightUnchanged = 0;
                    for (int j = 0; j < 24; j++)
                    {
                        if (heightUnchanged >= 4 || Calc.Chance(Calc.Random, 0.6f))
                        {
                            heightUnchanged = 0;
                            if (max <= 2)
                                max++;
                            else if (max >= topMax)
                                max--;
                            else
                                max += Calc.Random.Choose(-2, -1, -1, 1, 1, 2);
                        }
                        else
                            heightUnchanged++;
                        for (int i = 0; i < max; i++)
                            data[i, j] = true;
                    }
                    break;
            }
            // Two passes, so cells added by the first are seen by the second; the border rows and
            // columns are skipped so every neighbour index stays in range.
            for (int k = 0; k < 2; k++)
            {
                for (int i = 1; i < 31; i++)
                {
                    for (int j = 1; j < 23; j++)
                    {
                        // A filled, non-solid cell with both horizontal neighbours empty is
                        // widened: to the right if both left diagonals are empty, else to the left
                        // if both right diagonals are empty, else to a random side.
                        if (data[i, j] && !solids[i, j])
                        {
                            if (!data[i - 1, j] && !data[i + 1, j])
                            {
                                if (!Check(i - 1, j + 1) && !Check(i - 1, j - 1))
                                    Set(i + 1, j);
                                else if (!Check(i + 1, j + 1) && !Check(i + 1, j - 1))
                                    Set(i - 1, j);
                                else
                                    Set(i + Calc.Random.Choose(1, -1), j);
                            }
                            else if (!data[i, j - 1] && !data[i, j + 1])
                            {
                                // Same rule vertically: a one-cell-tall cell grows down when both
                                // upper diagonals are empty, up when both lower diagonals are
                                // empty, otherwise to a random side.
                                if (!Check(i + 1, j - 1) && !Check(i - 1, j - 1))
                                    Set(i, j + 1);
                                else if (!Check(i + 1, j + 1) && !Check(i - 1, j + 1))
                                    Set(i, j - 1);
                                else
                                    Set(i, j + Calc.Random.Choose(1, -1));
                            }
                        }
                        else if (!data[i, j] && !solids[i, j])
                        {
                            // An open cell whose four neighbours are all filled or solid is
                            // filled.
                            if (Check(i - 1, j) && Check(i + 1, j) && Check(i, j - 1) && Check(i, j + 1))
                            {
                                Set(i, j);
                            }
                        }
                    }
                }
            }
            // Columns 16..31 are overwritten by columns 15..0, empty cells included, so any
            // right-half cells set earlier are replaced.
            for (int i = 0; i < 16; i++)
                for (int j = 0; j < 24; j++)
                    data[31 - i, j] = data[i, j];
            // The statics are cleared so the arrays are not kept after the call.
            bool[,] ret = data;
            data = null;
            LevelRandomBGTiles.solids = null;
            return ret;
        }
        /// <summary>
        /// A cell counts as occupied if it is in the mask or solid.
        /// </summary>
        private static bool Check(int x, int y)
        {
            return data[x, y] || solids[x, y];
        }
        /// <summary>
        /// Marks the cell and each orthogonal neighbour that is solid; only the neighbour steps are
        /// bounds-checked, so x and y must be in range.
        /// </summary>
        private static void Set(int x, int y)
        {
            data[x, y] = true;
            if (x > 0 && solids[x - 1, y])
                data[x - 1, y] = true;
            if (x < 31 && solids[x + 1, y])
                data[x + 1, y] = true;
            if (y > 0 && solids[x, y - 1])
                data[x, y - 1] = true;
            if (y < 23 && solids[x, y + 1])
                data[x, y + 1] = true;
        }
    }
}
