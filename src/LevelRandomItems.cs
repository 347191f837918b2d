/*
 * Adds random hazards and gadgets to a level described by a tile grid and an XML entity list,
 * keeping the level mirror-symmetric across its vertical centre line. AddItems goes through the
 * item kinds in a fixed order: exploding orbs, mud, jump pads, crumble walls, a spike ball and
 * finally at most one moving platform. Each kind draws a random count, collects candidate spots by
 * scanning the left half of the grid, shuffles them, and appends XML elements for the chosen spots
 * and their mirror images. Mud areas, orb areas, cleared tiles and the spike ball decision carry
 * forward into the later steps, so the order of the regions matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    /// <summary>
    /// Works on a grid indexed [x, y] whose size is 32 by 24 tiles (the bounds used by the grid
    /// Collide helper), with each tile 10 units wide in XML coordinates. Tile column c mirrors to
    /// 31 - c, and an edge at x mirrors to 32 - x.
    /// </summary>
    public class LevelRandomItems
    {
        /// <summary>
        /// Snapshot of the grid taken before AddItems changes anything. Checks that must ignore
        /// tiles cleared by jump pads or crumble walls read this copy instead of the live grid.
        /// </summary>
        public bool[,] BaseSolids;
        /// <summary>
        /// Filled anew on each AddItems call and holds at most one rectangle, for the platform that
        /// call generates. It stays empty when the spike ball is placed or the platform chance
        /// fails.
        /// </summary>
        public List<Rectangle> MovingPlatforms;

        /// <summary>
        /// Appends new child elements to entities and clears tiles in the caller's solids array,
        /// under jump pads and crumble walls. Candidate scans only look at columns up to 16, the
        /// centre column. Any element not on the centre is emitted twice, once at its left position
        /// and once at the mirrored position.
        /// </summary>
        public void AddItems(bool[,] solids, XmlElement entities, bool teams)
        {
            // The clone is needed because solids is changed in place further down, while the
            // crumble, spike ball and platform checks need the original layout.
            BaseSolids = (bool[,])solids.Clone();

            List<Rectangle> SpawnRects = new List<Rectangle>();
            XmlElement element;
            if (teams)
            {
                foreach (XmlElement e in entities.GetElementsByTagName("TeamSpawnA"))
                    SpawnRects.Add(new Rectangle((e.AttrInt("x") / 10) - 1, e.AttrInt("y") / 10, 2, 1));
                foreach (XmlElement e in entities.GetElementsByTagName("TeamSpawnB"))
                    SpawnRects.Add(new Rectangle((e.AttrInt("x") / 10) - 1, e.AttrInt("y") / 10, 2, 1));
            }
            else
            {
                foreach (XmlElement e in entities.GetElementsByTagName("PlayerSpawn"))
                    SpawnRects.Add(new Rectangle((e.AttrInt("x") / 10) - 1, e.AttrInt("y") / 10, 2, 1));
            }

            #region Exploding Orbs

            List<Rectangle> orbs = new List<Rectangle>();
            int orbCount = 0;
            // Each pass succeeds with chance 0.2 * 0.9^n, so at least one orb happens 20% of the
            // time and at least two happen 0.2 * 0.18 = 3.6% of the time.
            while (Calc.Chance(Calc.Random, 0.2f * (float)Math.Pow(0.9f, orbCount)))
            {
                orbCount++;
            }
            if (orbCount > 0)
            {
                string orbType = "ExplodingOrb";
                List<Point> possible = new List<Point>();
                // A candidate (x, y) is the corner shared by tiles x-1..x and y-1..y. All four of
                // those tiles must be empty.
                for (int x = 2; x <= 16; x++)
                {
                    for (int y = 2; y <= 23; y++)
                    {
                        if (solids[x, y] || solids[x - 1, y] || solids[x - 1, y - 1] || solids[x, y - 1])
                            continue;

                        bool noHeight = true;
                        // The two columns must also be empty for the 7 rows below the candidate.
                        // The row index wraps modulo 24, so a spot near the bottom is checked
                        // against the top rows.
                        for (int i = 1; i < 8; i++)
                        {
                            if (solids[x, (y + i) % 24] || solids[x - 1, (y + i) % 24])
                            {
                                noHeight = false;
                                break;
                            }
                        }
                        if (noHeight)
                            possible.Add(new Point(x, y));
                    }
                }
                Calc.Shuffle<Point>(possible);

                // Stops when the count runs out or no candidates remain, so fewer orbs than drawn
                // can appear. After each pick, every other candidate within one column is dropped,
                // whatever its row, so no two orbs share columns.
                while (orbCount > 0 && possible.Count > 0)
                {
                    Point p = possible[0];
                    possible.RemoveAt(0);

                    orbCount--;
                    // Only the left-half footprint is recorded, in tile units. Moving platform
                    // candidates are later rejected if they overlap it.
                    orbs.Add(new Rectangle(p.X - 1, p.Y - 1, 2, 2));
                    for (int i = 0; i < possible.Count; i++)
                    {
                        if (Math.Abs(possible[i].X - p.X) <= 1)
                        {
                            possible.RemoveAt(i);
                            i--;
                        }
                    }

                    element = entities.OwnerDocument.CreateElement(orbType);
                    // The corner point times 10 gives XML units. For example, p = (5, 12) gives
                    // (50, 120), and the mirror copy is at ((32 - 5) * 10, 120) = (270, 120).
                    element.SetAttr("x", (p.X * 10).ToString());
                    element.SetAttr("y", (p.Y * 10).ToString());
                    entities.AppendChild(element);

                    // A corner at column 16 lies on the centre line, where the mirror copy would
                    // land on the same spot.
                    if (p.X != 16)
                    {
                        element = entities.OwnerDocument.CreateElement(orbType);
                        element.SetAttr("x", ((32 - p.X) * 10).ToString());
                        element.SetAttr("y", (p.Y * 10).ToString());
                        entities.AppendChild(element);
                    }
                }
            }

            #endregion

            #region Mud Rects

            List<Rectangle> mudBadRects = new List<Rectangle>();
            int mudRectCount = 0;
            // The chance halves each time: 20% for at least one mud strip, then 0.2 * 0.1 = 2% for
            // at least two.
            while (Calc.Chance(Calc.Random, 0.2f * (float)Math.Pow(0.5, mudRectCount)))
            {
                mudRectCount++;
            }
            if (mudRectCount > 0)
            {
                List<Rectangle> mudPossible = new List<Rectangle>();
                Rectangle? rect = null;
                // Scans each row of the left half for runs of empty tiles that have floor directly
                // beneath them. In the mud section the final tile of each row is x = 15.
                for (int y = 2; y < 23; y++)
                {
                    for (int x = 1; x < 16; x++)
                    {
                        if (rect == null)
                        {
                            // A run may only start at an empty tile with a wall to its left and
                            // floor below. A run ends and is kept when it reaches a solid tile
                            // that also has floor below, that is, a wall on its right. It is
                            // thrown away as soon as the floor underneath stops.
                            if (!solids[x, y] && solids[x - 1, y] && solids[x, y + 1])
                                rect = new Rectangle(x, y, 1, 1);
                        }
                        else if (solids[x, y] && solids[x, y + 1])
                        {
                            mudPossible.Add(rect.Value);
                            rect = null;
                        }
                        else if (solids[x, y + 1])
                        {
                            Rectangle r = rect.Value;
                            r.Width++;
                            rect = r;
                        }
                        else
                            rect = null;
                    }
                    // A run still open at the end of the row reaches the centre line (Right ==
                    // 16). It is kept because its mirror continues it on the other side.
                    if (rect != null)
                    {
                        mudPossible.Add(rect.Value);
                        rect = null;
                    }
                }
                // Runs touching the centre need a width of at least 2, because they are doubled
                // into one strip at least 4 tiles wide. Other runs need a width of at least 3.
                for (int i = 0; i < mudPossible.Count; i++)
                {
                    Rectangle r = mudPossible[i];
                    if (r.Right == 16)
                    {
                        if (r.Width <= 1)
                        {
                            mudPossible.RemoveAt(i);
                            i--;
                        }
                    }
                    else
                    {
                        if (r.Width <= 2)
                        {
                            mudPossible.RemoveAt(i);
                            i--;
                        }
                    }
                }

                Calc.Shuffle<Rectangle>(mudPossible);
                for (int i = 0; i < mudPossible.Count && i < mudRectCount; i++)
                {
                    Rectangle r = mudPossible[i];
                    mudBadRects.Add(r);
                    // A centre-touching run becomes one Mud element covering both halves. For
                    // example, X = 13 and Width = 3 give x = 130 and width = 60, spanning
                    // 130..190.
                    if (r.Right == 16)
                    {
                        element = entities.OwnerDocument.CreateElement("Mud");
                        element.SetAttr("x", (r.X * 10).ToString());
                        element.SetAttr("y", (r.Y * 10 + 5).ToString());
                        element.SetAttr("width", (r.Width * 10 * 2).ToString());
                        entities.AppendChild(element);
                    }
                    else
                    {
                        // First Side
                        element = entities.OwnerDocument.CreateElement("Mud");
                        element.SetAttr("x", (r.X * 10).ToString());
                        element.SetAttr("y", (r.Y * 10 + 5).ToString());
                        element.SetAttr("width", (r.Width * 10).ToString());
                        entities.AppendChild(element);

                        // Symettric Opposite
                        element = entities.OwnerDocument.CreateElement("Mud");
                        // The mirror starts at 32 - X - Width. For X = 3 and Width = 4, the left
                        // strip covers 30..70 and the mirror covers 250..290.
                        element.SetAttr("x", ((32 - r.X - r.Width) * 10).ToString());
                        element.SetAttr("y", (r.Y * 10 + 5).ToString());
                        element.SetAttr("width", (r.Width * 10).ToString());
                        entities.AppendChild(element);
                    }
                }
            }

            #endregion

            #region Jump Pads

            List<Rectangle> padBadRects = new List<Rectangle>();
            int padCount = 0;
            // 50% for at least one pad, then 0.5 * 0.425 ≈ 21% for at least two.
            while (Calc.Chance(Calc.Random, 0.5f * (float)Math.Pow(0.85f, padCount)))
            {
                padCount++;
            }
            if (padCount > 0)
            {
                List<Rectangle> padPossible = new List<Rectangle>();
                Rectangle? rect = null;
                for (int y = 4; y < 24; y++)
                {
                    for (int x = 1; x < 16; x++)
                    {
                        // A pad tile is a solid tile whose tile above is empty and not inside a
                        // chosen mud strip. Mud rectangles sit on the empty row above the floor,
                        // so pads never share floor with mud.
                        if (solids[x, y] && !solids[x, y - 1] && !Collide(mudBadRects, x, y - 1))
                        {
                            if (rect.HasValue)
                            {
                                Rectangle r = rect.Value;
                                r.Width++;
                                rect = r;
                            }
                            else
                                rect = new Rectangle(x, y, 1, 1);
                        }
                        else
                        {
                            if (rect != null)
                            {
                                // Single-tile runs are kept only at column 15, where the mirror
                                // doubles them to 2 tiles.
                                if (rect.Value.Width > 1 || rect.Value.X == 15)
                                    padPossible.Add(rect.Value);
                                rect = null;
                            }
                        }
                    }
                    if (rect != null)
                    {
                        if (rect.Value.Width > 1 || rect.Value.X == 15)
                            padPossible.Add(rect.Value);
                        rect = null;
                    }
                }

                // Keep only the parts with open space above
                List<Rectangle> padClear = new List<Rectangle>();
                foreach (Rectangle r in padPossible)
                {
                    // A tile counts as open when the 6 tiles above it are all empty, with the row
                    // wrapping through the top of the grid.
                    bool[] open = new bool[r.Width];
                    for (int x = 0; x < open.Length; x++)
                    {
                        open[x] = true;
                        for (int y = -1; y > -7; y--)
                        {
                            if (solids[r.X + x, (r.Y + y + 24) % 24])
                            {
                                open[x] = false;
                                break;
                            }
                        }
                    }

                    bool inPart = false;
                    Rectangle part = Rectangle.Empty;
                    // The extra pass at x == open.Length closes a part that runs to the end of the
                    // surface. Parts follow the same width rule as surfaces: wider than 1, or
                    // touching the centre.
                    for (int x = 0; x < open.Length + 1; x++)
                    {
                        if (x < open.Length && open[x])
                        {
                            if (inPart)
                                part.Width++;
                            else
                            {
                                inPart = true;
                                part = new Rectangle(r.X + x, r.Y, 1, 1);
                            }
                        }
                        else if (inPart)
                        {
                            inPart = false;
                            if (part.Width > 1 || part.Right == 16)
                                padClear.Add(part);
                        }
                    }
                }
                Calc.Shuffle<Rectangle>(padClear);

                for (int i = 0; i < padCount && i < padClear.Count; i++)
                {
                    Rectangle r = padClear[i];

                    // Change width
                    if (r.Right == 16)
                    {
                        if (r.Width > 1)
                        {
                            int total = r.Width;
                            // A centre part keeps 1..total tiles, pinned to the centre. For
                            // example, total 4 and a new width of 3 give X = 13.
                            r.Width = Calc.Random.Next(total) + 1;
                            r.X = 16 - r.Width;
                        }
                    }
                    else if (r.Width > 2)
                    {
                        int total = r.Width;
                        // Other parts get a width from 2 to total and a random offset from 0 to
                        // total - width. For example, total 5 at X = 3 with width 3 can start at
                        // 3, 4 or 5.
                        r.Width = Calc.Random.Next(total - 1) + 2;
                        r.X = r.X + Calc.Random.Next(total - r.Width + 1);
                    }

                    // Remove spawn possiblity
                    for (int x = r.Left; x < r.Right; x++)
                    {
                        // Clearing these tiles and their mirrors (31 - x) in the live grid stops
                        // the crumble scan below from choosing blocks that include pad tiles.
                        // BaseSolids still shows them as solid.
                        solids[x, r.Y] = false;
                        solids[31 - x, r.Y] = false;
                    }

                    // Pads are placed at the top edge of the floor tile (Y * 10). Unlike mud,
                    // there is no half-tile offset.
                    if (r.Right == 16)
                    {
                        element = entities.OwnerDocument.CreateElement("JumpPad");
                        element.SetAttr("x", (r.X * 10).ToString());
                        element.SetAttr("y", (r.Y * 10).ToString());
                        element.SetAttr("width", (r.Width * 10 * 2).ToString());
                        entities.AppendChild(element);
                    }
                    else
                    {
                        // First Side
                        element = entities.OwnerDocument.CreateElement("JumpPad");
                        element.SetAttr("x", (r.X * 10).ToString());
                        element.SetAttr("y", (r.Y * 10).ToString());
                        element.SetAttr("width", (r.Width * 10).ToString());
                        entities.AppendChild(element);

                        // Symettric Opposite
                        element = entities.OwnerDocument.CreateElement("JumpPad");
                        element.SetAttr("x", ((32 - r.X - r.Width) * 10).ToString());
                        element.SetAttr("y", (r.Y * 10).ToString());
                        element.SetAttr("width", (r.Width * 10).ToString());
                        entities.AppendChild(element);
                    }
                }
            }

            #endregion

            #region Crumbles

            int crumbleCount = 0;
            // 80% for at least one crumble wall, 0.8 * 0.4 = 32% for at least two.
            while (Calc.Chance(Calc.Random, 0.8f * (float)Math.Pow(0.5, crumbleCount)))
            {
                crumbleCount++;
            }
            if (crumbleCount > 0)
            {
                List<Point> crumbles = new List<Point>();
                for (int x = 2; x <= 16; x++)
                {
                    for (int y = 1; y < 22; y++)
                    {
                        // These are the columns 1, 2 and 3 to the left of x. The modulo only
                        // matters at x = 2, where the column 3 to the left wraps to column 31.
                        int prevX = (x + (32 - 1)) % 32;
                        int prevprevX = (x + (32 - 2)) % 32;
                        int prevprevprevX = (x + (32 - 3)) % 32;

                        // Columns x-1 and x must be solid in the live grid from row y-1 to row
                        // y+1. The 2x2 wall itself occupies rows y and y+1.
                        if (!solids[x, y] || !solids[prevX, y] || !solids[x, y + 1] || !solids[prevX, y + 1] || !solids[x, y - 1] || !solids[prevX, y - 1])
                            continue;
                        // Counts how many open sides the block has, from the original layout. The
                        // sides are two empty columns to the left, two empty columns to the right,
                        // and the row just below. At least 2 of the 3 must be open.
                        int open = Calc.Count(true,
                            !BaseSolids[prevprevX, y] && !BaseSolids[prevprevX, y + 1] && !BaseSolids[prevprevprevX, y] && !BaseSolids[prevprevprevX, y + 1],
                            !BaseSolids[x + 1, y] && !BaseSolids[x + 1, y + 1] && !BaseSolids[x + 2, y] && !BaseSolids[x + 2, y + 1],
                            !BaseSolids[x, y + 2] && !BaseSolids[prevX, y + 2]);
                        if (open >= 2)
                            crumbles.Add(new Point(x, y));
                    }
                }
                Calc.Shuffle<Point>(crumbles);

                while (crumbleCount > 0 && crumbles.Count > 0)
                {
                    Point p = crumbles[0];
                    crumbles.RemoveAt(0);

                    crumbleCount--;
                    // Candidates within one tile in both x and y would overlap the chosen 2x2
                    // block, so they are removed. This keeps every chosen crumble wall separate.
                    for (int i = 0; i < crumbles.Count; i++)
                    {
                        if (Math.Abs(crumbles[i].X - p.X) <= 1 && Math.Abs(crumbles[i].Y - p.Y) <= 1)
                        {
                            crumbles.RemoveAt(i);
                            i--;
                        }
                    }

                    // At x = 16 the block covers columns 15 and 16, which mirror each other, so
                    // one element at x = 150 is enough.
                    if (p.X == 16)
                    {
                        solids[16, p.Y] = false;
                        solids[16, p.Y + 1] = false;
                        solids[15, p.Y] = false;
                        solids[15, p.Y + 1] = false;

                        element = entities.OwnerDocument.CreateElement("CrumbleWall");
                        element.SetAttr("x", (p.X * 10 - 10).ToString());
                        element.SetAttr("y", (p.Y * 10).ToString());
                        entities.AppendChild(element);
                    }
                    else
                    {
                        // The mirror block covers columns 31 - X and 32 - X, which is p2.X -
                        // 1..p2.X. For example, p = (5, 10) covers columns 4..5, and the mirror
                        // covers 26..27 at x = 260.
                        Point p2 = p;
                        p2.X = 32 - p.X;
                        solids[p.X, p.Y] = false;
                        solids[p.X, p.Y + 1] = false;
                        solids[p.X - 1, p.Y] = false;
                        solids[p.X - 1, p.Y + 1] = false;
                        solids[p2.X, p2.Y] = false;
                        solids[p2.X, p2.Y + 1] = false;
                        solids[p2.X - 1, p2.Y] = false;
                        solids[p2.X - 1, p2.Y + 1] = false;

                        element = entities.OwnerDocument.CreateElement("CrumbleWall");
                        element.SetAttr("x", (p.X * 10 - 10).ToString());
                        element.SetAttr("y", (p.Y * 10).ToString());
                        entities.AppendChild(element);

                        element = entities.OwnerDocument.CreateElement("CrumbleWall");
                        element.SetAttr("x", (p2.X * 10 - 10).ToString());
                        element.SetAttr("y", (p2.Y * 10).ToString());
                        entities.AppendChild(element);
                    }
                }
            }

            #endregion

            #region Spike Ball

            bool spikeball = false;
            List<int> sideCrumble = new List<int>();
            // A row qualifies when centre column 16 is solid at y-1 and y in the live grid, and no
            // orb lies in tiles 11..20, y-5..y+4.
            for (int y = 6; y < 18; y++)
            {
                if (solids[16, y] && solids[16, y - 1] && !Collide(orbs, new Rectangle(11, y - 5, 10, 10)))
                {
                    bool collide = true;
                    for (int add = 0; add <= 5 && collide; add++)
                    {
                        for (int i = -5; i <= 4; i++)
                        {
                            // The surrounding area (columns 16..21, rows y-5..y+4) must be empty
                            // in the original layout. Only the core at columns 16..17, rows
                            // y-2..y+1, and the two far corners of column 21 are left unchecked.
                            bool check = add >= 2 || i > 1 || i < -2;
                            if (check && add == 5 && (i == 4 || i == -5))
                                check = false;
                            if (check && BaseSolids[16 + add, y + i])
                            {
                                collide = false;
                                break;
                            }
                        }
                    }
                    if (collide)
                        sideCrumble.Add(y);
                }
            }
            // Even with qualifying rows, the spike ball appears only 30% of the time.
            if (sideCrumble.Count > 0 && Calc.Chance(Calc.Random, 0.3f))
            {
                spikeball = true;

                Calc.Shuffle<int>(sideCrumble);
                int ySpike = sideCrumble[0];
                int i;
                // Tests a ring at distance i = 4 and then i = 5 around the anchor row, using the
                // original layout. The loop leaves i at the first distance whose ring has a solid
                // tile, or at 6 if neither ring has one. The top row wraps modulo 24.
                for (i = 4; i < 6; i++)
                {
                    bool collide = true;
                    for (int add = 0; add <= 1 + i; add++)
                    {
                        if (BaseSolids[16 + add, ((ySpike - 2) - i + 24) % 24] || BaseSolids[16 + add, (ySpike + 1) + i])
                        {
                            collide = false;
                            break;
                        }
                    }
                    if (collide)
                    {
                        for (int y = -1 - i; y <= i; y++)
                        {
                            if (BaseSolids[17 + i, ySpike + y])
                            {
                                collide = false;
                                break;
                            }
                        }
                    }
                    if (!collide)
                        break;
                }

                element = entities.OwnerDocument.CreateElement("SpikeBall");
                element.SetAttr("x", "160");
                // The ball starts i tiles above the anchor row at the centre line, and its node is
                // the anchor row itself.
                element.SetAttr("y", ((ySpike - i) * 10).ToString());
                // Whether the ball explodes is chosen at random between true and false.
                element.SetAttr("Explodes", Calc.Choose<bool>(Calc.Random, true, false));
                entities.AppendChild(element);

                XmlElement node = entities.OwnerDocument.CreateElement("node");
                node.SetAttr("x", "160");
                node.SetAttr("y", (ySpike * 10).ToString());
                element.AppendChild(node);
            }

            #endregion

            #region Moving Platforms

            MovingPlatforms = new List<Rectangle>();
            // Platforms are skipped whenever a spike ball was placed, since both use the centre of
            // the level.
            if (!spikeball)
            {
                // Side Large Moving Platforms
                List<Rectangle> largeSide = new List<Rectangle>();
                // Candidate areas are 9 by 6 tiles over columns 7..15, with Y running from 8 to
                // 15. Each one is grown by 2 tiles on both sides and 3 tiles upward, to columns
                // 5..17, and must be free of original solids and orbs.
                Rectangle from = new Rectangle(7, 3, 9, 6);
                from.Y = 8;
                while (from.Bottom < 22)
                {
                    Rectangle r = from;
                    r.Y -= 3;
                    r.Height += 3;
                    r.X -= 2;
                    r.Width += 4;
                    if (!Collide(BaseSolids, r) && !Collide(orbs, r))
                        largeSide.Add(from);
                    from.Y++;
                }

                // Upper/Lower Moving Platforms
                List<Rectangle> topBottom = new List<Rectangle>();
                // Candidate columns are 4 wide (12..15) and 10 tall, with Y running from 1 to 11.
                // Each one is widened to columns 10..17 for the same checks.
                from = new Rectangle(12, 3, 4, 10);
                from.Y = 1;
                while (from.Bottom < 22)
                {
                    Rectangle r = from;
                    r.X -= 2;
                    r.Width += 4;
                    if (!Collide(BaseSolids, r) && !Collide(orbs, r))
                        topBottom.Add(from);
                    from.Y++;
                }

                // Generate Moving Platform
                if ((largeSide.Count > 0 || topBottom.Count > 0) && Calc.Chance(Calc.Random, 0.35f))
                {
                    // When topBottom is empty, largeSide must be non-empty, so both choices are
                    // true. Otherwise the next line forces false. As a result, the side path is
                    // taken only when there is no top/bottom candidate.
                    bool sideOrTop = Calc.Choose<bool>(Calc.Random, largeSide.Count > 0, topBottom.Count == 0);
                    if (topBottom.Count > 0)
                        sideOrTop = false;

                    string mps = "MovingPlatform";
                    if (sideOrTop)
                    {
                        Calc.Shuffle<Rectangle>(largeSide);
                        Rectangle total = largeSide[0];
                        Rectangle mp = Rectangle.Empty;
                        // The size is 3..5 by 2..3 tiles. The start sits 0..2 columns right of the
                        // area's left edge, and low enough that the platform stays within the
                        // area's 6 rows.
                        mp.Width = 3 + Calc.Random.Next(3);
                        mp.Height = 2 + Calc.Random.Next(2);
                        mp.X = total.X + Calc.Random.Next(3);
                        mp.Y = total.Y + Calc.Random.Next(7 - mp.Height);
                        Point finish = new Point(mp.X, mp.Y);
                        // The platform travels horizontally to its mirror position. For example, X
                        // = 8 and Width = 4 give finish.X = 20, which covers tiles 20..23.
                        finish.X = 32 - mp.X - mp.Width;

                        element = entities.OwnerDocument.CreateElement(mps);
                        element.SetAttr("x", (mp.X * 10).ToString());
                        element.SetAttr("y", (mp.Y * 10).ToString());
                        element.SetAttr("width", (mp.Width * 10).ToString());
                        element.SetAttr("height", (mp.Height * 10).ToString());
                        entities.AppendChild(element);

                        XmlElement node = entities.OwnerDocument.CreateElement("node");
                        node.SetAttr("x", (finish.X * 10).ToString());
                        node.SetAttr("y", (finish.Y * 10).ToString());
                        element.AppendChild(node);

                        // The stored rectangle keeps the start corner, then finish.X + mp.Width
                        // (equal to 32 - mp.X) and the height.
                        MovingPlatforms.Add(new Rectangle(mp.X, mp.Y, finish.X + mp.Width, mp.Height));
                    }
                    else
                    {
                        Calc.Shuffle<Rectangle>(topBottom);
                        Rectangle total = topBottom[0];
                        Rectangle mp = Rectangle.Empty;
                        // The width is 2, 4, 6 or 8 tiles, always even, so X = 16 - Width / 2
                        // centres the platform. The start is 0..1 rows below the area top, and the
                        // finish is 0..1 rows above the area bottom.
                        mp.Width = (1 + Calc.Random.Next(4)) * 2;
                        mp.Height = 2 + Calc.Random.Next(2);
                        mp.X = 16 - mp.Width / 2;
                        mp.Y = total.Y + Calc.Random.Next(2);
                        Point finish = new Point(mp.X, mp.Y);
                        finish.Y = total.Bottom - mp.Height - Calc.Random.Next(2);

                        // Stupid Fix For Solid-Less In Middle
                        if (Collide(BaseSolids, mp, 0, -2) && !Collide(BaseSolids, mp, 0, -1))
                            mp.Y -= 1;
                        // If there is exactly a one-tile gap between the platform and a solid tile
                        // two rows away, the platform is shifted to close it. The check above does
                        // this above the start position, and this one does it below the finish
                        // position.
                        Rectangle test = mp;
                        test.Y = finish.Y;
                        if (Collide(BaseSolids, test, 0, 2) && !Collide(BaseSolids, test, 0, 1))
                            finish.Y += 1;

                        // Randomize Start
                        if (Calc.Choose<bool>(Calc.Random, true, false))
                        {
                            // Swapping the two rows lets the platform start at either end of its
                            // path.
                            int y = mp.Y;
                            mp.Y = finish.Y;
                            finish.Y = y;
                        }

                        element = entities.OwnerDocument.CreateElement(mps);
                        element.SetAttr("x", (mp.X * 10).ToString());
                        element.SetAttr("y", (mp.Y * 10).ToString());
                        element.SetAttr("width", (mp.Width * 10).ToString());
                        element.SetAttr("height", (mp.Height * 10).ToString());
                        entities.AppendChild(element);

                        XmlElement node = entities.OwnerDocument.CreateElement("node");
                        node.SetAttr("x", (finish.X * 10).ToString());
                        node.SetAttr("y", (finish.Y * 10).ToString());
                        element.AppendChild(node);

                        // The stored rectangle keeps the start corner, the width, and finish.Y +
                        // mp.Height as its last value.
                        MovingPlatforms.Add(new Rectangle(mp.X, mp.Y, mp.Width, finish.Y + mp.Height));
                    }
                }
            }
            #endregion
        }
        
        /// <summary>
        /// Returns true when any rectangle contains the tile (x, y). An empty list gives false.
        /// </summary>
        private static bool Collide(List<Rectangle> rects, int x, int y)
        {
            foreach (Rectangle rect in rects)
            {
                if (rect.Contains(x, y))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when any rectangle in the list intersects rect.
        /// </summary>
        private static bool Collide(List<Rectangle> rects, Rectangle rect)
        {
            foreach (Rectangle r in rects)
            {
                if (r.Intersects(rect))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the list test, but with rect shifted by (addX, addY) first.
        /// </summary>
        private static bool Collide(List<Rectangle> rects, Rectangle rect, int addX, int addY)
        {
            Rectangle add = rect;
            add.X += addX;
            add.Y += addY;
            return Collide(rects, add);
        }

        /// <summary>
        /// Tests every tile covered by rect. Tiles outside the 32 by 24 grid count as empty, so a
        /// rectangle hanging off an edge is not rejected for that reason.
        /// </summary>
        private static bool Collide(bool[,] solids, Rectangle rect)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    if (x >= 0 && y >= 0 && x < 32 && y < 24 && solids[x, y])
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Grid test with rect shifted by (addX, addY). The platform gap checks use it to look one
        /// or two rows above or below.
        /// </summary>
        private static bool Collide(bool[,] solids, Rectangle rect, int addX, int addY)
        {
            Rectangle add = rect;
            add.X += addX;
            add.Y += addY;
            return Collide(solids, add);
        }
    }
}
