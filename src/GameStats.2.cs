using System;
using Monocle;

namespace TowerFall
{
    [Serializable]
    public class GameStats
    {
        public long TimePlayed;

        // Kills
        public KillStats Kills;
        public KillStats Deaths;

        // Victories
        public ulong[] Wins;
        public ulong[][] Awards;

        public int VersusTipMatches;
        public VariantPresetData[] VariantPresets;

        public ulong[] VersusTowerPlays;

        public void ClearTips()
        {
            VersusTipMatches = 0;
        }

        public void AchievementCheck()
        {
        }

        public void Verify()
        {
            VersusTowerPlays = Calc.VerifyLength<ulong>(VersusTowerPlays, GameData.VersusTowers.Count);
            Wins = Calc.VerifyLength<ulong>(Wins, 8);
            Awards = Calc.VerifyLength<ulong>(Awards, VersusAwards.Awards.Length, 8);
            VariantPresets = Calc.VerifyLength<VariantPresetData>(VariantPresets, 3);
        }

        // STEAM

        public int TimesLaunched
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("LAUNCHES").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("LAUNCHES", value);
            }
        }

        public int TotalVersusKills
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("KILLS").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("KILLS", value);
            }
        }

        public int MatchesPlayed
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("MATCHES").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("MATCHES", value);
            }
        }

        public int RoundsPlayed
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("ROUNDS").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("ROUNDS", value);
            }
        }

        public int ArrowsShot
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("ARROWS_SHOT").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("ARROWS_SHOT", value);
            }
        }

        public int ArrowsCollected
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("ARROWS_COLLECTED").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("ARROWS_COLLECTED", value);
            }
        }

        public int ArrowsCaught
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("ARROWS_CAUGHT").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("ARROWS_CAUGHT", value);
            }
        }

        public int TreasuresTaken
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("TREASURES_TAKEN").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("TREASURES_TAKEN", value);
            }
        }

        public int Dodges
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("DODGES").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("DODGES", value);
            }
        }

        public int Jumps
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("JUMPS").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("JUMPS", value);
            }
        }

        public int VersusRandomPlays
        {
            get
            {
                if (TFGame.Steam != null)
                    return TFGame.Steam.Stats.GetStatInt("VERSUS_PLAYS_RANDOM").IntValue;
                return -1;
            }
            set
            {
                if (TFGame.Steam != null)
                    TFGame.Steam.Stats.SetStat("VERSUS_PLAYS_RANDOM", value);
            }
        }

        public void RegisterVersusTowerSelection(int towerID)
        {
            if (TFGame.Steam != null)
            {
                string stat = "VERSUS_PLAYS_" + towerID.ToString();
                int val = TFGame.Steam.Stats.GetStatInt(stat).IntValue;
                TFGame.Steam.Stats.SetStat(stat, val+1);
            }
        }

        public void RegisterVersusKill(int killerIndex)
        {
            if (TFGame.Steam != null && killerIndex >= 0 && killerIndex < 4)
            {
                int c = TFGame.Characters[killerIndex];
                string stat = "ARCHER_KILLS_" + c.ToString();
                int val = TFGame.Steam.Stats.GetStatInt(stat).IntValue;
                TFGame.Steam.Stats.SetStat(stat, val + 1);
            }
        }
    }

    [Serializable]
    public class VariantPresetData
    {
        public string[] Variants;
    }
}
