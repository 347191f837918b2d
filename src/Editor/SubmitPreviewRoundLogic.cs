/*
 * Round logic for preview sessions that places archers once a level finishes loading. If the level
 * has at most one PlayerSpawn and its XML has teams set, it gathers the team spawns and places
 * players 0–1 as blue on the left and 2–3 as red on the right. Otherwise it sorts the PlayerSpawn
 * points and places up to four neutral players. Each player gets the character index of its slot
 * and the normal archer type, and is shifted 2 pixels along +Y from its spawn.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall.Editor
{
    public class SubmitPreviewRoundLogic : RoundLogic
    {
        public SubmitPreviewRoundLogic(Session session)
            : base(session, false)
        {
        }

        public override void OnLevelLoadFinish()
        {
            List<Vector2> spawns = this.Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
            if (spawns.Count <= 1 && Calc.AttrBool(this.Session.CurrentLevel.XML, "teams", false))
            {
                spawns = this.Session.CurrentLevel.GetXMLPositions("TeamSpawn");
                List<Vector2> teamASpawns = this.Session.CurrentLevel.GetXMLPositions("TeamSpawnA");
                List<Vector2> teamBSpawns = this.Session.CurrentLevel.GetXMLPositions("TeamSpawnB");
                foreach (Vector2 v in spawns)
                {
                    // Generic TeamSpawn points at or left of the screen's middle join team A, and
                    // the rest join team B.
                    if (v.X <= (float)(TFGame.GameWidth / 2))
                    {
                        teamASpawns.Add(v);
                    }
                    else
                    {
                        teamBSpawns.Add(v);
                    }
                }
                // Both lists put smaller Y first. On equal Y, the left list puts larger X first
                // and the right list puts smaller X first, so each side starts with the spawns
                // nearest the middle.
                teamASpawns.Sort(new Comparison<Vector2>(this.SortTeamSpawnsLeft));
                teamBSpawns.Sort(new Comparison<Vector2>(this.SortTeamSpawnsRight));
                int indexLeft = 0;
                // Exactly the first two entries of each team list are used, so the level is
                // expected to give at least two spawns per side.
                for (int i = 0; i < 2; i++)
                {
                    TFGame.Characters[i] = i;
                    TFGame.AltSelect[i] = ArcherData.ArcherTypes.Normal;
                    Player player = new Player(i, teamASpawns[indexLeft] + Vector2.UnitY * 2f, Allegiance.Blue, Allegiance.Blue, this.Session.GetPlayerInventory(0), Player.HatStates.Normal, true, false, false);
                    this.Session.CurrentLevel.Add<Player>(player);
                    indexLeft++;
                }
                int indexRight = 0;
                for (int i = 2; i < 4; i++)
                {
                    TFGame.Characters[i] = i;
                    TFGame.AltSelect[i] = ArcherData.ArcherTypes.Normal;
                    Player player2 = new Player(i, teamBSpawns[indexRight] + Vector2.UnitY * 2f, Allegiance.Red, Allegiance.Red, this.Session.GetPlayerInventory(0), Player.HatStates.Normal, true, false, false);
                    this.Session.CurrentLevel.Add<Player>(player2);
                    indexRight++;
                }
                return;
            }
            spawns.Sort(new Comparison<Vector2>(this.CompareSpawns));
            // The loop stops at four players or at the spawn count, whichever comes first, so a
            // level with two spawns gets two archers.
            for (int j = 0; j < 4 && j < spawns.Count; j++)
            {
                TFGame.Characters[j] = j;
                TFGame.AltSelect[j] = ArcherData.ArcherTypes.Normal;
                Player player3 = new Player(j, spawns[j] + Vector2.UnitY * 2f, Allegiance.Neutral, Allegiance.Neutral, this.Session.GetPlayerInventory(0), Player.HatStates.Normal, true, false, false);
                this.Session.CurrentLevel.Add<Player>(player3);
            }
        }

        private int CompareSpawns(Vector2 a, Vector2 b)
        {
            // With fewer than 3 players, spawns sort by Y first. Ties go by distance from x =
            // GameWidth/2 + 1, with the farther point first, since a positive result orders a
            // after b when a is closer. With 3 or more players, spawns sort by X and then by Y.
            if (TFGame.PlayerAmount < 3)
            {
                if (a.Y == b.Y)
                    return (int)((Math.Abs(b.X - (float)(TFGame.GameWidth / 2 + 1)) - Math.Abs(a.X - (float)(TFGame.GameWidth / 2 + 1))) * 100f);
                return (int)((a.Y - b.Y) * 100f);
            }
            else
            {
                if (a.X == b.X)
                    return (int)((a.Y - b.Y) * 100f);
                return (int)((a.X - b.X) * 100f);
            }
        }

        private int SortTeamSpawnsLeft(Vector2 a, Vector2 b)
        {
            if (a.Y != b.Y)
                return (int)((a.Y - b.Y) * 10f);
            // On equal Y this returns a positive value when b.X is larger, so larger X sorts
            // first.
            return (int)((b.X - a.X) * 10f);
        }


        private int SortTeamSpawnsRight(Vector2 a, Vector2 b)
        {
            if (a.Y != b.Y)
                return (int)((a.Y - b.Y) * 10f);
            return (int)((a.X - b.X) * 10f);
        }
    }
}
