/*
 * Holds the save-file unlock flags for quest towers, archers and variants, and answers unlock
 * questions by ID for the menus and quest code. Some answers also read SaveData.Instance, covering
 * quest completion, red skulls and play statistics, so that save data must be loaded before those
 * getters run. When an unlock is granted, HandleVariantsAndAchievements queues new variant names
 * and reports achievements through UnlockAchievement. CalculateChecksum folds every flag and found
 * gem into one number tied to the play time. UnlockAll and ClearAll use reflection, so any new
 * public bool field is covered by them automatically.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    [Serializable]
    public class UnlockData
    {
        // Don't modify these values!
        // Ever!
        public const int SUNKEN_CITY_ID = 8;
        /// <summary>
        /// Each ID is one more than the one before it, so Moonstone is 9, TowerForge 10, Ascension
        /// 11, Gauntlet A 12 and Gauntlet B 13. These values index SaveData.Instance.Quest.Towers
        /// and are matched by the switch statements below, where IDs 0 to 7 are always open.
        /// </summary>
        public const int MOONSTONE_ID = SUNKEN_CITY_ID + 1;
        public const int TOWERFORGE_ID = MOONSTONE_ID + 1;
        public const int ASCENSION_ID = TOWERFORGE_ID + 1;
        public const int GAUNTLET_A_ID = ASCENSION_ID + 1;
        public const int GAUNTLET_B_ID = GAUNTLET_A_ID + 1;

        public const int YELLOW_GEMS = 7;

        public bool Moonstone;
        public bool SunkenCity;
        public bool TowerForge;
        public bool Ascension;
        public bool WhiteArcherRevealed;
        /// <summary>
        /// The points are summed into CalculateChecksum in list order, so reordering them changes
        /// the checksum.
        /// </summary>
        public List<Point> YellowGemsFound;
        public bool YellowArcherRevealed;
        public bool PurpleArcherRevealed;
        public bool WhiteArcherIntro;
        public bool YellowArcherIntro;
        public bool CyanArcherIntro;
        public bool PurpleArcherIntro;
        public bool AscensionBoxOpen;
        public bool GunnStyle;

        /// <summary>
        /// Filled by HandleVariantsAndAchievements, which appends the display names of variants
        /// that an unlock has just made available.
        /// </summary>
        public List<string> NewVariants;

        public UnlockData()
        {
            YellowGemsFound = new List<Point>();
            NewVariants = new List<string>();
        }

        /// <summary>
        /// Replaces null lists with empty ones, so that CalculateChecksum, ClearAll and
        /// HandleVariantsAndAchievements can use them without null checks.
        /// </summary>
        public void Verify()
        {
            if (YellowGemsFound == null)
                YellowGemsFound = new List<Point>();
            if (NewVariants == null)
                NewVariants = new List<string>();
        }

        /// <summary>
        /// Reflection sets every public bool field to true, including the Revealed, Intro and
        /// AscensionBoxOpen flags. The lists and the int constants are left as they are.
        /// </summary>
        public void UnlockAll()
        {
            foreach (FieldInfo field in GetType().GetFields())
            {
                if (field.FieldType == typeof(bool))
                    field.SetValue(this, true);
            }
        }

        /// <summary>
        /// Literal fields are excluded because the tower ID constants are public ints and cannot be
        /// written through SetValue. Bools become false, and YellowGemsFound is emptied by hand
        /// because it is not an int or bool.
        /// </summary>
        public void ClearAll()
        {
            foreach (FieldInfo field in GetType().GetFields())
            {
                if (field.FieldType == typeof(bool))
                    field.SetValue(this, false);
                else if (field.FieldType == typeof(int) && !field.IsLiteral)
                    field.SetValue(this, 0);
            }
            YellowGemsFound.Clear();
        }

        /// <summary>
        /// For archers, this returns the Intro flag rather than the Revealed flag, so an archer
        /// counts as unlocked only after its introduction has been shown. The throw can only be
        /// reached by a value cast outside the enum.
        /// </summary>
        public bool this[Unlocks unlock]
        {
            get
            {
                switch (unlock)
                {
                    case Unlocks.Moonstone:
                        return Moonstone;
                    case Unlocks.SunkenCity:
                        return SunkenCity;
                    case Unlocks.TowerForge:
                        return TowerForge;
                    case Unlocks.Ascension:
                        return Ascension;
                    case Unlocks.WhiteArcher:
                        return WhiteArcherIntro;
                    case Unlocks.YellowArcher:
                        return YellowArcherIntro;
                    case Unlocks.CyanArcher:
                        return CyanArcherIntro;
                    case Unlocks.PurpleArcher:
                        return PurpleArcherIntro;
                    case Unlocks.GunnStyle:
                        return GunnStyle;
                    default:
                        throw new Exception("Getter not implemented for unlock!");
                }
            }
        }

        /// <summary>
        /// Each call hands out at most one pending introduction, in a fixed priority order, and
        /// marks it done. For example, if both White and Yellow are revealed, the first call
        /// returns 4 and the second returns 5. The returned IDs match the cases of
        /// GetArcherUnlocked, and -1 means nothing is pending. Cyan has no Revealed flag; it
        /// becomes pending when Sunken City's normal quest is completed.
        /// </summary>
        public int GetArcherToIntro()
        {
            if (WhiteArcherRevealed && !WhiteArcherIntro)
            {
                WhiteArcherIntro = true;
                return 4;
            }
            else if (YellowArcherRevealed && !YellowArcherIntro)
            {
                YellowArcherIntro = true;
                return 5;
            }
            else if (SaveData.Instance.Quest.Towers[SUNKEN_CITY_ID].CompletedNormal && !CyanArcherIntro)
            {
                CyanArcherIntro = true;
                return 6;
            }
            else if (PurpleArcherRevealed && !PurpleArcherIntro)
            {
                PurpleArcherIntro = true;
                return 7;
            }
            return -1;
        }

        /// <summary>
        /// Archers 0 to 3 are always available, and 4 to 7 follow their Intro flags. Any other ID
        /// throws, so callers must stay in the range 0 to 7.
        /// </summary>
        public bool GetArcherUnlocked(int archerID)
        {
            switch (archerID)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return true;
                case 4:
                    return WhiteArcherIntro;
                case 5:
                    return YellowArcherIntro;
                case 6:
                    return CyanArcherIntro;
                case 7:
                    return PurpleArcherIntro;
                default:
                    throw new Exception("Archer ID out of range!");
            }
        }

        /// <summary>
        /// Counts IDs 0 to 7, which is the exact range GetArcherUnlocked accepts.
        /// </summary>
        public int TotalUnlockedArchers
        {
            get
            {
                int amount = 0;
                for (int i = 0; i < 8; i++)
                {
                    if (GetArcherUnlocked(i))
                        amount += 1;
                }
                return amount;
            }
        }

        /// <summary>
        /// Gauntlet A opens once Ascension is unlocked and its normal quest is completed, or once
        /// the quest save has already revealed it. Gauntlet B opens once it has been revealed, or
        /// once the quest's total red skulls reach the value of its constant.
        /// </summary>
        public bool GetQuestTowerUnlocked(int towerID)
        {
            switch (towerID)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    return true;
                case SUNKEN_CITY_ID:
                    return SunkenCity;
                case MOONSTONE_ID:
                    return Moonstone;
                case TOWERFORGE_ID:
                    return TowerForge;
                case ASCENSION_ID:
                    return Ascension;
                case GAUNTLET_A_ID:
                    return (Ascension && SaveData.Instance.Quest.Towers[ASCENSION_ID].CompletedNormal) || SaveData.Instance.Quest.Towers[GAUNTLET_A_ID].Revealed;
                case GAUNTLET_B_ID:
                    return SaveData.Instance.Quest.TotalRedSkulls >= GAUNTLET_B_ID || SaveData.Instance.Quest.Towers[GAUNTLET_B_ID].Revealed;
                default:
                    throw new Exception("Tower ID out of range!");
            }
        }

        /// <summary>
        /// Only IDs 0 to 11 are valid here, because versus has no gauntlet towers. Higher IDs
        /// throw.
        /// </summary>
        public bool GetTowerUnlocked(int towerID)
        {
            switch (towerID)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    return true;
                case SUNKEN_CITY_ID:
                    return SunkenCity;
                case MOONSTONE_ID:
                    return Moonstone;
                case TOWERFORGE_ID:
                    return TowerForge;
                case ASCENSION_ID:
                    return Ascension;
                default:
                    throw new Exception("Tower ID out of range!");
            }
        }

        /// <summary>
        /// This loop calls GetTowerUnlocked for each versus tower, so GameData.VersusTowers must
        /// hold no more than 12 entries, or the count will throw.
        /// </summary>
        public int TotalUnlockedTowers
        {
            get
            {
                int amount = 0;
                for (int i = 0; i < GameData.VersusTowers.Count; i++)
                {
                    if (GetTowerUnlocked(i))
                        amount += 1;
                }
                return amount;
            }
        }

        /// <summary>
        /// True only when each of the eight default towers, at indices 0 to 7, has at least one
        /// recorded versus play.
        /// </summary>
        private bool PlayedAllDefaultLevels
        {
            get
            {
                for (int i = 0; i < 8; i ++)
                {
                    if (SaveData.Instance.Stats.VersusTowerPlays[i] == 0)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Each call appends its variant names again, so the caller must run it only once per newly
        /// granted unlock. Moonstone and the archers other than Purple give achievements without
        /// adding variants, and GunnStyle adds a variant without an achievement.
        /// </summary>
        public void HandleVariantsAndAchievements(Unlocks unlock)
        {
            switch (unlock)
            {
                case Unlocks.WhiteArcher:
                    UnlockAchievement("WHITE");
                    break;
                case Unlocks.YellowArcher:
                    UnlockAchievement("YELLOW");
                    break;
                case Unlocks.CyanArcher:
                    UnlockAchievement("CYAN");
                    break;
                case Unlocks.PurpleArcher:
                    UnlockAchievement("PURPLE");
                    NewVariants.Add("DARK PORTALS");
                    break;

                case Unlocks.SunkenCity:
                    TowerFall.UnlockData.UnlockAchievement("SUNKEN_CITY");
                    NewVariants.Add("START WITH BOLT ARROWS");
                    NewVariants.Add("NO BOLT ARROWS");
                    break;
                case Unlocks.Moonstone:
                    TowerFall.UnlockData.UnlockAchievement("MOONSTONE");
                    break;
                case Unlocks.TowerForge:
                    TowerFall.UnlockData.UnlockAchievement("TOWERFORGE");
                    NewVariants.Add("START WITH SUPER BOMB ARROWS");
                    NewVariants.Add("NO SUPER BOMB ARROWS");
                    break;
                case Unlocks.Ascension:
                    TowerFall.UnlockData.UnlockAchievement("ASCENSION");
                    NewVariants.Add("START WITH FEATHER ARROWS");
                    NewVariants.Add("NO FEATHER ARROWS");
                    break;

                case Unlocks.GunnStyle:
                    NewVariants.Add("GUNN STYLE");
                    break;
            }
        }

        /// <summary>
        /// Each set flag adds a weight times the offset play time modulo a per-flag number. For
        /// example, with timePlayed 0 the offset value is 2317, and SunkenCity adds 17 × (2317 %
        /// 451) = 17 × 62 = 1054. Changing any flag, weight or modulus changes the checksums of
        /// existing saves.
        /// </summary>
        public int CalculateChecksum(long timePlayed)
        {
            timePlayed += 2317;
            int checksum = 0;
            if (SunkenCity)
                checksum += 17 * (int)(timePlayed % 451);
            if (Moonstone)
                checksum += 23 * (int)(timePlayed % 327);
            if (TowerForge)
                checksum += 39 * (int)(timePlayed % 299);
            if (Ascension)
                checksum += 11 * (int)(timePlayed % 983);
            if (WhiteArcherRevealed)
                checksum += 15 * (int)(timePlayed % 292);
            if (YellowArcherRevealed)
                checksum += 12 * (int)(timePlayed % 777);
            if (PurpleArcherRevealed)
                checksum += 13 * (int)(timePlayed % 372);
            // Each gem adds (X+1)(Y+3) modulo (index+17). For example, a gem at (2,3) in first
            // place adds 18 % 17 = 1.
            for (int i = 0; i < YellowGemsFound.Count; i++)
            {
                Point gemsFound = YellowGemsFound[i];
                checksum += ((gemsFound.X + 1) * (gemsFound.Y + 3)) % (i + 17);
            }
            if (WhiteArcherIntro)
                checksum += 77 * (int)(timePlayed % 102);
            if (YellowArcherIntro)
                checksum += 21 * (int)(timePlayed % 317);
            if (CyanArcherIntro)
                checksum += 19 * (int)(timePlayed % 449);
            if (PurpleArcherIntro)
                checksum += 17 * (int)(timePlayed % 117);
            if (AscensionBoxOpen)
                checksum += 92 * (int)(timePlayed % 107);
            if (GunnStyle)
                checksum += 48 * (int)(timePlayed % 271);
            return checksum;
        }

        /// <summary>
        /// The sequence is offered until Moonstone is unlocked, and only after every default versus
        /// tower has been played.
        /// </summary>
        public bool ShouldShowMoonBreakSequence
        {
            get
            {
                return !Moonstone && PlayedAllDefaultLevels;
            }
        }

        /// <summary>
        /// Once there have been at least three random versus plays, the chance is plays divided by
        /// 20. For example, 5 plays give 0.25. A new Random is rolled on every read.
        /// </summary>
        public bool ShouldSelectSunkenCity
        {
            get
            {
                return !SunkenCity && SaveData.Instance.Stats.VersusRandomPlays >= 3
                    && Monocle.Calc.Chance(new Random(), (float)SaveData.Instance.Stats.VersusRandomPlays / 20f);
            }
        }

        public bool ShouldRevealTowerForge
        {
            get
            {
                return !TowerForge;
            }
        }

        /// <summary>
        /// Nothing happens before 100 rounds. After that, the chance grows as rounds divided by
        /// 666, clamped to 1; for example, 100 rounds give about 0.15.
        /// </summary>
        public bool ShouldOpenPurpleArcherPortal
        {
            get
            {
                if (PurpleArcherRevealed)
                    return false;
                int playCount = SaveData.Instance.Stats.RoundsPlayed;
                if (playCount < 100)
                    return false;
                float chance = MathHelper.Clamp((float)playCount / 666, 0f, 1f);
                chance *= (float)1;
                return chance > 0f && Monocle.Calc.Chance(new Random(), chance);
            }
        }

        /// <summary>
        /// Glows only when the first three extra towers are unlocked and Ascension is still locked.
        /// </summary>
        public bool ArchivesButtonShouldGlow
        {
            get
            {
                return SunkenCity && Moonstone && TowerForge && !Ascension;
            }
        }

        /// <summary>
        /// Does nothing when TFGame.Steam is null, so it can run without Steam.
        /// </summary>
        public static void UnlockAchievement(string id)
        {
            if (TFGame.Steam != null)
                TFGame.Steam.Stats.SetAchievement(id);
        }

        public enum Unlocks
        {
            WhiteArcher,
            YellowArcher,
            CyanArcher,
            PurpleArcher,

            Moonstone,
            SunkenCity,
            TowerForge,
            Ascension,

            GunnStyle
        }
    }
}
