/*
 * Rewrites a level's entity XML so that its treasure chests are placed at random instead of where
 * the map put them. It scans grid cells from X 20 to the center line for floor with clear headroom
 * and shuffles the results. It keeps up to six spots that stand apart from spawns and from each
 * other, raises each one, and mirrors it across X 160. One big chest is then placed on the center
 * column, chosen by a fixed ordering of heights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml;
using Monocle;

namespace TowerFall
{
    public static class LevelRandomTreasure
    {
        /// <summary>
        /// solids is indexed [x, y] by cell and must span at least 17 columns and 24 rows; blockers
        /// are tested in the same cell units, not pixels.
        /// </summary>
        public static void AddRandomTreasure(XmlElement xml, bool[,] solids, List<Rectangle> blockers, bool teams)
        {
            XmlElement mapEntities = xml["Entities"];
            // After each removal, i is stepped back because the next node shifts into the same
            // index.
            for (int i = 0; i < mapEntities.ChildNodes.Count; i++)
            {
                XmlNode node = mapEntities.ChildNodes[i];
                if (
                    node is XmlElement
                    &&
                    ((node as XmlElement).Name == "TreasureChest" || (node as XmlElement).Name == "BigTreasureChest")
                )
                {
                    mapEntities.RemoveChild(node);
                    i--;
                }
            }

            List<Vector2> possibleTreasureSpots = new List<Vector2>();
            // i runs from 1 to 15, skipping 14, and ii runs from 4 to 22, so candidates lie at X
            // 20 to 160 and the headroom check never reads above row 1.
            for (int i = 0; i < 16; i++)
            {
                for (int ii = 0; ii < 24; ii++)
                {
                    if (
                        i > 0 && i != 14
                        && ii >= 4 && ii < 23
                    )
                    {
                        // The chest straddles the line between columns i and i + 1, so both need a
                        // solid cell underneath.
                        if (!solids[i, ii + 1] || !solids[i + 1, ii + 1])
                            continue;

                        // Rows ii down to ii - 3 must be free of solids and blockers in both
                        // columns.
                        bool air = true;
                        for (int c = 0; c < 4; c++)
                        {
                            if (solids[i, ii - c] || solids[i + 1, ii - c] || Collide(blockers, i, ii - c) || Collide(blockers, i + 1, ii - c))
                            {
                                air = false;
                                break;
                            }
                        }
                        if (!air)
                            continue;

                        // Converts cells to pixels at ten per cell, using the corner shared with
                        // the next cell; for example, i = 3 and ii = 10 give (40, 110).
                        possibleTreasureSpots.Add(new Vector2((i + 1) * 10, (ii + 1) * 10));
                    }
                }
            }
            Calc.Shuffle<Vector2>(possibleTreasureSpots);

            List<Vector2> treasureSpots = new List<Vector2>();
            List<Vector2> playerSpawns = new List<Vector2>();

            if (!teams)
            {
                foreach (XmlElement spawn in mapEntities.GetElementsByTagName("PlayerSpawn"))
                    playerSpawns.Add(Calc.Position(spawn));
            }
            else
            {
                foreach (XmlElement spawn in mapEntities.GetElementsByTagName("TeamSpawnA"))
                    playerSpawns.Add(Calc.Position(spawn));
                foreach (XmlElement spawn in mapEntities.GetElementsByTagName("TeamSpawnB"))
                    playerSpawns.Add(Calc.Position(spawn));
            }

            int iter = 0;
            // Takes shuffled candidates in order until six are chosen or the list runs out. Each
            // accepted spot joins playerSpawns, so later picks must also be more than 30 pixels
            // away horizontally or more than 10 vertically from it.
            while (treasureSpots.Count < 6 && iter < possibleTreasureSpots.Count)
            {
                Vector2 spot = possibleTreasureSpots[iter];

                bool tooCloseToSpawn = false;
                foreach (Vector2 spawn in playerSpawns)
                {
                    if (Math.Abs(spot.X - spawn.X) <= 30 && Math.Abs(spot.Y - spawn.Y) <= 10)
                    {
                        tooCloseToSpawn = true;
                        break;
                    }
                }

                if (!tooCloseToSpawn)
                {
                    playerSpawns.Add(spot);
                    treasureSpots.Add(spot);
                }

                iter++;
            }

            // Spots are raised before mirroring so that each mirrored pair shares the same height.
            for (int i = 0; i < treasureSpots.Count; i++)
                treasureSpots[i] = ShiftSpawn(treasureSpots[i]);

            // Mirrors about X 160, so X 40 becomes 280; a spot on the center line is not
            // duplicated.
            List<Vector2> mirroredTreasures = new List<Vector2>();
            foreach (Vector2 pos in treasureSpots)
            {
                if (pos.X != 160)
                    mirroredTreasures.Add(new Vector2(320 - pos.X, pos.Y));
            }
            treasureSpots.AddRange(mirroredTreasures);

            foreach (Vector2 pos in treasureSpots)
            {
                XmlElement e = xml.OwnerDocument.CreateElement("TreasureChest");
                e.SetAttr("x", pos.X.ToString());
                e.SetAttr("y", pos.Y.ToString());
                mapEntities.AppendChild(e);
            }

            // Only candidates on the center line, X 160, remain for the big chest.
            for (int i = 0; i < possibleTreasureSpots.Count; i++)
            {
                if (possibleTreasureSpots[i].X != 160)
                {
                    possibleTreasureSpots.RemoveAt(i);
                    i--;
                }
            }

            // With no floor candidate at X 160, columns 15 and 16 are checked over all 24 rows. If
            // they are fully clear, the big chest gets a random height of 100 plus ten times the
            // draw; a draw of 3 gives Y 130.
            if (possibleTreasureSpots.Count == 0)
            {
                bool air = true;
                for (int c = 0; c < 24; c++)
                {
                    if (solids[15, c] || solids[16, c] || Collide(blockers, 15, c) || Collide(blockers, 16, c))
                    {
                        air = false;
                        break;
                    }
                }
                if (air)
                    possibleTreasureSpots.Add(new Vector2(160, 100 + Calc.Random.Next(10) * 10));
            }

            // If there is no candidate at all, the level gets no big chest.
            if (possibleTreasureSpots.Count > 0)
            {
                possibleTreasureSpots.Sort(CompareBigTreasureSpots);
                Vector2 spot = ShiftSpawn(possibleTreasureSpots[0]);

                XmlElement e = xml.OwnerDocument.CreateElement("BigTreasureChest");
                e.SetAttr("x", spot.X.ToString());
                e.SetAttr("y", spot.Y.ToString());
                mapEntities.AppendChild(e);
            }
        }

        /// <summary>
        /// Raises a spot by 20 or 30 pixels, picked at random; for example, Y 110 becomes 90 or 80.
        /// </summary>
        private static Vector2 ShiftSpawn(Vector2 spawn)
        {
            return spawn + (Vector2.UnitY * (-10 + Calc.Choose(Calc.Random, -10, -20)));
        }

        /// <summary>
        /// Orders spots by descending BigTreasureSpotValue, for use with List.Sort.
        /// </summary>
        private static int CompareBigTreasureSpots(Vector2 a, Vector2 b)
        {
            return BigTreasureSpotValue(b.Y) - BigTreasureSpotValue(a.Y);
        }

        /// <summary>
        /// Any Y above 110 scores near 10000 and beats every Y at or below 110. Among Y values
        /// above 110 the smaller one wins; among the rest the larger one wins. For example, Y 60,
        /// 100, 130 and 200 score 60, 100, 9870 and 9800, so Y 130 is chosen.
        /// </summary>
        private static int BigTreasureSpotValue(float y)
        {
            if (y <= 110) 
                return (int)y;
            return -(int)y + 10000;
        }

        /// <summary>
        /// Returns true when any rectangle contains the cell; an empty list never collides.
        /// </summary>
        private static bool Collide(List<Rectangle> rects, int x, int y)
        {
            foreach (Rectangle rect in rects)
                if (rect.Contains(x, y))
                    return true;
            return false;
        }
    }
}
