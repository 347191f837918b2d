/*
 * Serializable unlock state: tower unlock flags, archer reveal and intro flags, found yellow gems
 * and newly unlocked variant names. Its queries combine these flags with quest, dark world and
 * versus stats read from SaveData.Instance, so that save must be loaded first. Some queries have
 * side effects or randomness: GetArcherToIntro sets flags, and two reveal checks roll a new Random
 * on each read.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace TowerFall
{
	[Serializable]
	public class UnlockData
	{
		public enum Unlocks
		{
			WhiteArcher,
			YellowArcher,
			CyanArcher,
			PurpleArcher,
			RedArcher,
			Moonstone,
			SunkenCity,
			TowerForge,
			Ascension,
			GunnStyle
		}

		public const int SUNKEN_CITY_ID = 8, MOONSTONE_ID = 9, TOWERFORGE_ID = 10, ASCENSION_ID = 11;
		public const int GAUNTLET_A_ID = 12, GAUNTLET_B_ID = 13;
		public const int THE_AMARANTH_ID = 12, DREADWOOD_ID = 13;
		public const int DARKFANG_ID = 14, VORTEX_ID = 15;
		public const int YELLOW_GEMS = 7;

		public bool Moonstone;
		public bool SunkenCity;
		public bool TowerForge;
		public bool Ascension;

		public bool WhiteArcherRevealed;
		public List<Point> YellowGemsFound;
		public bool YellowArcherRevealed;
		public bool PurpleArcherRevealed;

		public bool WhiteArcherIntro;
		public bool YellowArcherIntro;
		public bool CyanArcherIntro;
		public bool PurpleArcherIntro;

		public bool AscensionBoxOpen;

		public bool GunnStyle;

		public List<String> NewVariants;

		public UnlockData()
		{
			// Verify recreates either list if it is null after loading.
			YellowGemsFound = new List<Point>();
			NewVariants = new List<String>();
		}

		public void Verify()
		{
			if (YellowGemsFound == null)
				YellowGemsFound = new List<Point>();
			if (NewVariants == null)
				NewVariants = new List<String>();
		}

		public void UnlockAll()
		{
			// Reflection over the public fields sets every bool field to true; ints, lists and the
			// constants are untouched.
			foreach (FieldInfo field in GetType().GetFields())
			{
				if (field.FieldType == typeof(bool))
					field.SetValue(this, true);
			}
		}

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

					// Archer entries report the Intro flags rather than the Revealed flags, and
					// RedArcher follows GameData.DarkWorldDLC instead of a saved field.
					case Unlocks.WhiteArcher:
						return WhiteArcherIntro;
					case Unlocks.YellowArcher:
						return YellowArcherIntro;
					case Unlocks.CyanArcher:
						return CyanArcherIntro;
					case Unlocks.PurpleArcher:
						return PurpleArcherIntro;
					case Unlocks.RedArcher:
						return GameData.DarkWorldDLC;

					case Unlocks.GunnStyle:
						return GunnStyle;

					default:
						throw new Exception("Getter not implemented for unlock!");
				}
			}
		}

		public int GetArcherToIntro()
		{
			// Hands out at most one archer per call, in the order 4, 5, 6, 7, and sets that
			// archer's intro flag so it is never returned again; -1 means none is pending. Cyan
			// has no reveal flag and waits instead for quest tower 8 (SUNKEN_CITY_ID) to be beaten
			// on normal.
			if (WhiteArcherRevealed && !WhiteArcherIntro)
			{
				WhiteArcherIntro = true;
				return 4;
			}
			if (YellowArcherRevealed && !YellowArcherIntro)
			{
				YellowArcherIntro = true;
				return 5;
			}
			if (SaveData.Instance.Quest.Towers[8].CompletedNormal && !CyanArcherIntro)
			{
				CyanArcherIntro = true;
				return 6;
			}
			if (PurpleArcherRevealed && !PurpleArcherIntro)
			{
				PurpleArcherIntro = true;
				return 7;
			}
			return -1;
		}

		public bool GetArcherUnlocked(int archerID)
		{
			// The IDs match GetArcherToIntro: archers 4 to 7 unlock with their intro flags, and
			// every other ID counts as unlocked.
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
				case 8:
					return true;
				default:
					return true;
			}
		}

		public int TotalUnlockedArchers
		{
			get
			{
				int count = 0;
				for (int i = 0; i < ArcherData.Amount; i++)
				{
					if (GetArcherUnlocked(i))
						count++;
				}
				return count;
			}
		}

		public bool GetDarkWorldTowerUnlocked(int towerID)
		{
			// Only dark world tower 4 is gated, opening when tower 3 is beaten on normal or tower
			// 4 is already revealed.
			if (towerID == 4)
				return SaveData.Instance.DarkWorld.Towers[3].CompletedNormal || SaveData.Instance.DarkWorld.Towers[4].Revealed;
			return true;
		}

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
				case 8:
					return SunkenCity;
				case 9:
					return Moonstone;
				case 10:
					return TowerForge;
				case 11:
					return Ascension;
				case 12:
					// Tower 12 needs Ascension unlocked and its quest tower beaten, and tower 13
					// needs 13 red skulls; either also opens if already revealed.
					return (Ascension && SaveData.Instance.Quest.Towers[UnlockData.ASCENSION_ID].CompletedNormal) || SaveData.Instance.Quest.Towers[12].Revealed;
				case 13:
					return SaveData.Instance.Quest.TotalRedSkulls >= 13 || SaveData.Instance.Quest.Towers[13].Revealed;
				default:
					return true;
			}
		}

		public bool GetTowerUnlocked(int towerID)
		{
			// In versus only towers 8 to 11 are gated by their unlock flags; all other IDs are
			// open.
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
				case 8:
					return SunkenCity;
				case 9:
					return Moonstone;
				case 10:
					return TowerForge;
				case 11:
					return Ascension;
				case 12:
					return true;
				case 13:
					return true;
				case 14:
					return true;
				case 15:
					return true;
				default:
					return true;
			}
		}

		public int TotalUnlockedTowers
		{
			get
			{
				int count = 0;
				for (int i = 0; i < GameData.VersusTowers.Count; i++)
				{
					if (GetTowerUnlocked(i))
						count++;
				}
				return count;
			}
		}

		private bool PlayedAllDefaultLevels
		{
			get
			{
				// True once each of the first eight versus towers has been played at least once.
				for (int i = 0; i < 8; i++)
				{
					if (SaveData.Instance.Stats.VersusTowerPlays[i] == 0)
						return false;
				}
				return true;
			}
		}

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
					// Some unlocks also queue a variant name. Each call appends, so repeating an
					// unlock adds the name again. Unlocks without a case, such as RedArcher, do
					// nothing.
					NewVariants.Add("DARK PORTALS");
					break;
				case Unlocks.SunkenCity:
					UnlockAchievement("SUNKEN_CITY");
					NewVariants.Add("START WITH BOLT ARROWS");
					break;
				case Unlocks.Moonstone:
					UnlockAchievement("MOONSTONE");
					break;
				case Unlocks.TowerForge:
					UnlockAchievement("TOWERFORGE");
					NewVariants.Add("START WITH SUPER BOMB ARROWS");
					break;
				case Unlocks.Ascension:
					UnlockAchievement("ASCENSION");
					NewVariants.Add("START WITH FEATHER ARROWS");
					break;
				
				case Unlocks.GunnStyle:
					NewVariants.Add("GUNN STYLE");
					break;
			}
		}

		public bool ShouldShowMoonBreakSequence
		{
			get
			{
				return !Moonstone && PlayedAllDefaultLevels;
			}
		}

		public bool ShouldSelectSunkenCity
		{
			get
			{
				// From three random plays on, the chance passed is plays / 20, e.g. 3 plays gives
				// 0.15 and 10 gives 0.5. Each read draws anew.
				return !SunkenCity && SaveData.Instance.Stats.VersusRandomPlays >= 3 && Calc.Chance(new System.Random(), SaveData.Instance.Stats.VersusRandomPlays / 20f);
			}
		}

		public bool ShouldSelectTowerForgeInVersus
		{
			get
			{
				// True once 200 rounds have been played while TowerForge is still locked.
				return !TowerForge && SaveData.Instance.Stats.RoundsPlayed >= 200;
			}
		}

		public bool ShouldRevealTowerForge
		{
			get
			{
				return !TowerForge;
			}
		}

		public bool ShouldOpenPurpleArcherPortal
		{
			get
			{
				if (PurpleArcherRevealed)
					return false;
				int roundsPlayed = SaveData.Instance.Stats.RoundsPlayed;
				if (roundsPlayed < 100)
					return false;
				// From 100 rounds on, the chance grows as rounds / 666, clamped to 1: 100 rounds
				// gives about 0.15, 333 gives 0.5, and 666 or more gives 1.
				float chance = MathHelper.Clamp(roundsPlayed / 666f, 0, 1) * 1;
				if (chance > 0)
					return Calc.Chance(new System.Random(), chance);
				return false;
			}
		}

		public bool ArchivesButtonShouldGlow
		{
			get
			{
				// Glows while the other three tower unlocks are held but Ascension is not.
				return SunkenCity && Moonstone && TowerForge && !Ascension;
			}
		}

		public static void UnlockAchievement(string id)
		{
		}
	}
}
