using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    [Serializable]
    public class QuestStats
    {
        public QuestTowerStats[] Towers;

        public void AchievementCheck()
        {
            if (Towers[0].CompletedNormal && Towers[1].CompletedNormal && Towers[2].CompletedNormal)
                UnlockData.UnlockAchievement("QUEST_A");

            if (Towers[11].CompletedNormal)
                UnlockData.UnlockAchievement("QUEST_B");

            if (TotalRedSkulls >= 8)
                UnlockData.UnlockAchievement("QUEST_C");

            if (TotalRedSkulls >= 14)
                UnlockData.UnlockAchievement("QUEST_D");
        }

        public void Verify()
        {
            Towers = Calc.VerifyLength(Towers, GameData.QuestLevels.Length);
            for (int i = 0; i < Towers.Length; i++)
                if (Towers[i] == null)
                    Towers[i] = new QuestTowerStats();
            Towers[0].Revealed = true;
        }

        public void RevealAll()
        {
            foreach (QuestTowerStats tower in Towers)
                tower.Revealed = true;
        }

        public bool ShouldRevealTower(int towerID)
        {
            if (Towers[towerID].Revealed)
                return false;

            int required;
            switch (towerID)
            {
                case 1: case 2: required = 1; break;
                case 3: case 4: case 5: case 6: required = 3; break;
                case 7: required = 7; break;
                case 8: case 9: case 10: required = 8; break;
                case 11: required = 11; break;
                case 12: required = 12; break;
                case 13: required = 13; break;
                default: throw new Exception("Invalid Tower ID");
            }

            for (int i = 0; i < required; i++)
                if (!Towers[i].CompletedNormal && !Towers[i].CompletedHardcore)
                    return false;
            return true;
        }

        public int TotalWhiteSkulls
        {
            get
            {
                int skulls = 0;
                foreach (QuestTowerStats tower in Towers)
                    if (tower.CompletedNormal)
                        skulls++;
                return skulls;
            }
        }

        public int TotalRedSkulls
        {
            get
            {
                int skulls = 0;
                foreach (QuestTowerStats tower in Towers)
                    if (tower.CompletedHardcore)
                        skulls++;
                return skulls;
            }
        }

        public int TotalGoldSkulls
        {
            get
            {
                int skulls = 0;
                foreach (QuestTowerStats tower in Towers)
                    if (tower.CompletedNoDeaths)
                        skulls++;
                return skulls;
            }
        }

        public int TotalSoloScore
        {
            get
            {
                int score = 0;
                foreach (QuestTowerStats tower in Towers)
                    score += Math.Max(tower.Best1PNormalScore, tower.Best1PHardcoreScore);
                return score;
            }
        }

        public int TotalCoopScore
        {
            get
            {
                int score = 0;
                foreach (QuestTowerStats tower in Towers)
                    score += Math.Max(tower.Best2PNormalScore, tower.Best2PHardcoreScore);
                return score;
            }
        }

        public ulong TotalDeaths
        {
            get
            {
                ulong deaths = 0;
                foreach (QuestTowerStats tower in Towers)
                    deaths += tower.TotalDeaths;
                return deaths;
            }
        }

        public ulong TotalAttempts
        {
            get
            {
                ulong attempts = 0;
                foreach (QuestTowerStats tower in Towers)
                    attempts += tower.TotalAttempts;
                return attempts;
            }
        }

        public int CalculateChecksum(long timePlayed)
        {
            int checksum = 0;
            for (int i = 0; i < Towers.Length; i++)
            {
                checksum += Towers[i].CalculateChecksum(i + 1, timePlayed);
            }
            return checksum;
        }
    }
    
    [Serializable]
    public class QuestTowerStats
    {
        public bool Revealed;
        public bool CompletedNormal;
        public bool CompletedHardcore;
        public bool CompletedNoDeaths;
        public int Best1PNormalScore;
        public int Best1PHardcoreScore;
        public int Best2PNormalScore;
        public int Best2PHardcoreScore;
        public ulong TotalDeaths;
        public ulong TotalAttempts;

        public void BeatNormal(int players, int score)
        {
            CompletedNormal = true;
            if (players == 1)
                Best1PNormalScore = Math.Max(Best1PNormalScore, score);
            else if (players == 2)
                Best2PNormalScore = Math.Max(Best2PNormalScore, score);
            else
                throw new Exception("Unsupported player amount!");
        }

        public void BeatHardcore(int players, int score, bool noDeaths)
        {
            CompletedNormal = CompletedHardcore = true;
            if (noDeaths)
                CompletedNoDeaths = true;
            if (players == 1)
                Best1PHardcoreScore = Math.Max(Best1PHardcoreScore, score);
            else if (players == 2)
                Best2PHardcoreScore = Math.Max(Best2PHardcoreScore, score);
            else
                throw new Exception("Unsupported player amount!");
        }

        public int CalculateChecksum(int salt, long timePlayed)
        {
            salt += (int)(timePlayed % 579);
            int checksum = 0;
            if (Revealed)
                checksum += (salt + 1) * 17;
            checksum += Calc.Count(true, CompletedNormal, CompletedHardcore, CompletedNoDeaths) * (salt + 3) * 29;
            checksum += Best1PNormalScore % (3219 + salt * 3);
            checksum += Best1PHardcoreScore % (6666 + salt * 17);
            checksum += Best2PNormalScore % (2989 + salt * 9);
            checksum += Best2PHardcoreScore % (7101 + salt * 13);
            checksum += (int)(TotalAttempts % (ulong)(217 + salt));
            checksum += (int)(TotalDeaths % (ulong)(307 + salt));
            return checksum;
        }

        public int this[int players, bool hardcore]
        {
            get
            {
                if (players == 1)
                {
                    if (hardcore)
                        return Best1PHardcoreScore;
                    return Best1PNormalScore;
                }
                else if (players == 2)
                {
                    if (hardcore)
                        return Best2PHardcoreScore;
                    return Best2PNormalScore;
                }
                else
                    throw new Exception("Unsupported player amount!");
            }
            set
            {
                if (players == 1)
                {
                    if (hardcore)
                        Best1PHardcoreScore = value;
                    else
                        Best1PNormalScore = value;
                }
                else if (players == 2)
                {
                    if (hardcore)
                        Best2PHardcoreScore = value;
                    else
                        Best2PNormalScore = value;
                }
                else
                    throw new Exception("Unsupported player amount!");
            }
        }
    }
}
