/*
 * Holds one match's configuration (level system, mode, length, teams and variants) and derives
 * rules from it: who may play, who is friendly, and how many points win. The static factories
 * build defaults from the first entry of each GameData collection. CleanSettingsVersus and
 * CleanSettingsDarkWorld force the mode and variants to fit TFGame.PlayerAmount; the versus
 * version keeps the previous player count in a static field shared by all instances. Most queries
 * read TFGame.Players or TFGame.PlayerAmount directly, so their answers change as players join or
 * leave. MatchTeams keeps one allegiance per player slot 0–3 and exposes the slots through an
 * indexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XDict = System.Collections.Generic.Dictionary<string, string>;
using Monocle;

namespace TowerFall
{
	public class MatchSettings
	{
        public enum MatchLengths
        {
            Instant, Quick, Standard, Epic,
        }

		public bool QuestHardcoreMode;
		public DarkWorldDifficulties DarkWorldDifficulty;
        /// <summary>
        /// Static, so it is shared across every MatchSettings instance. It starts at 0, so the
        /// first versus clean with any players present counts as a player-count change.
        /// </summary>
        private static int lastPlayers;
        public bool RandomVersusTower;
        /// <summary>
        /// Only the lowest nine decimal digits are drawn by RandomSeedIcons.
        /// </summary>
        public int RandomLevelSeed;

		public LevelSystem LevelSystem;
		public Modes Mode;
        public MatchLengths MatchLength;
		public MatchTeams Teams;
		public MatchVariants Variants;

		public float[] TreasureRates;

		
		/// <summary>
		/// Teams start all Neutral. DarkWorldDifficulty, QuestHardcoreMode, RandomLevelSeed and
		/// TreasureRates keep their default values.
		/// </summary>
		public MatchSettings(LevelSystem levelSystem, Modes mode, MatchLengths matchLength)
		{
			LevelSystem = levelSystem;
			Mode = mode;
			MatchLength = matchLength;
			Teams = new MatchTeams(Allegiance.Neutral);
			Variants = new MatchVariants(false);
		}

        public static MatchSettings GetDefaultVersus()
        {
            // Each default uses the first tower or level of its collection and Standard length.
            LevelSystem level = GameData.VersusTowers[0].GetLevelSystem();
            return new MatchSettings(level, Modes.HeadHunters, MatchLengths.Standard);
        }

        public static MatchSettings GetDefaultTrials()
        {
            LevelSystem level = GameData.TrialsLevels[0, 0].GetLevelSystem();
            return new MatchSettings(level, Modes.Trials, MatchLengths.Standard);
        }

        public static MatchSettings GetDefaultQuest()
        {
            LevelSystem level = GameData.QuestLevels[0].GetLevelSystem();
            return new MatchSettings(level, Modes.Quest, MatchLengths.Standard);
        }

        public static MatchSettings GetDefaultDarkWorld()
        {
            LevelSystem level = GameData.DarkWorldTowers[0].GetLevelSystem();
            return new MatchSettings(level, Modes.DarkWorld, MatchLengths.Standard);
        }

		/// <summary>
		/// With one player, variants are reset and any non-solo mode becomes Trials. With two, solo
		/// or team modes, or HeadHunters carried over from a different count, become
		/// LastManStanding. With three or more, solo modes, or LastManStanding chosen at two
		/// players, become HeadHunters.
		/// </summary>
		public void CleanSettingsVersus()
		{
			if (TFGame.PlayerAmount == 1)
			{
				Variants = new MatchVariants(false);
				if (!SoloMode)
					Mode = Modes.Trials;
			}
			else if (TFGame.PlayerAmount == 2)
			{
				if (SoloMode || TeamMode || (Mode == Modes.HeadHunters && lastPlayers != 2))
					Mode = Modes.LastManStanding;
			}
			else
			{
				if (SoloMode || (Mode == Modes.LastManStanding && lastPlayers == 2))
					Mode = Modes.HeadHunters;
			}
            // Clean receives the old count, so this must run before lastPlayers is overwritten.
            if (lastPlayers != TFGame.PlayerAmount)
                Variants.Clean(lastPlayers);
            lastPlayers = TFGame.PlayerAmount;
		}

		/// <summary>
		/// Enables all variants, drops one depending on player count, then trims co-op power-ups to
		/// the difficulty's cap.
		/// </summary>
		public void CleanSettingsDarkWorld()
		{
			Variants.EnforceAll();
			if (TFGame.PlayerAmount == 1)
                Variants.ExplodingCorpses.Value = false;
			else
                Variants.NoTreasure.Value = false;

			// Cap is 3 for Normal and for any other difficulty, 1 for Hardcore and 0 for
			// Legendary.
			int amount = 3;
			switch (DarkWorldDifficulty)
			{
				case DarkWorldDifficulties.Normal:
					break;
				case DarkWorldDifficulties.Hardcore:
					amount = 1;
					break;
				case DarkWorldDifficulties.Legendary:
					amount = 0;
					break;
			}

			// Each pass switches off the first enabled variant with a positive CoOpValue, then
			// rechecks the total. If nothing is left to disable, it returns so the loop cannot
			// spin forever.
			while (Variants.GetCoOpPowerUps() > amount)
			{
				bool removed = false;
				Variant variant;
				for (int i = 0; i < Variants.Variants.Length; i++)
				{
					variant = Variants.Variants[i];
					if (variant.Value && variant.CoOpValue > 0)
					{
						variant.Value = false;
						removed = true;
						break;
					}
				}
				if (!removed)
					return;
			}
		}

		public bool TeamMode
		{
			get { return Mode == Modes.TeamDeathmatch; }
		}

		public bool SoloMode
		{
			get
			{
				return Mode == Modes.Trials || Mode == Modes.Quest || Mode == Modes.DarkWorld || Mode == Modes.LevelTest || Mode == Modes.EditorTest;
			}
		}

		public int PlayerLimit
		{
			get
			{
				return SoloMode ? 1 : 4;
			}
		}

        /// <summary>
        /// Digit i is (seed mod 10^(i+1)) / 10^i, stored at 8-i so the most significant digit comes
        /// first. Seed 1234 gives slots 0–4 as 0, then 1, 2, 3, 4. Each digit picks a 12×10 cell at
        /// x = digit*12.
        /// </summary>
        public Subtexture[] RandomSeedIcons
        {
            get
            {
                Subtexture[] arr = new Subtexture[9];
                for (int i = 0; i < 9; i++)
                {
                    int num = RandomLevelSeed % (int)Math.Pow(10, i+1);
                    num /= (int)Math.Pow(10, i);
                    arr[8-i] = new Subtexture(TFGame.MenuAtlas["seedDigits"], num * 12, 0, 12, 10);
                }
                return arr;
            }
        }

        public int AutobalanceLosingAmount
        {
            get 
            {
                // LastManStanding with three or four players returns 2. Every other case returns
                // 3.
                if (Mode == Modes.LastManStanding && TFGame.PlayerAmount > 2)
                    return 2;
                return 3;
            }
        }

        public PauseMenu.MenuType PauseMenuType
        {
            get
            {
                if (Mode == Modes.Trials)
                    return PauseMenu.MenuType.TrialsPause;
                else if (Mode == Modes.Quest)
                    return PauseMenu.MenuType.QuestPause;
                else if (Mode == Modes.DarkWorld)
                    return PauseMenu.MenuType.DarkWorldPause;
                else if (Mode == Modes.LevelTest)
                    return PauseMenu.MenuType.TestPause;
                else if (Mode == Modes.EditorTest)
                    return PauseMenu.MenuType.EditorTestPause;
                return PauseMenu.MenuType.VersusPause;
            }
        }

        /// <summary>
        /// Solo modes need exactly one player, TeamDeathmatch needs at least three, and every other
        /// mode needs more than one.
        /// </summary>
        public bool CanPlayThisMode
        {
            get
            {
                if (SoloMode && TFGame.PlayerAmount != 1)
                    return false;
                if (TeamMode && TFGame.PlayerAmount < 3)
                    return false;
                if (TFGame.PlayerAmount == 1 && !SoloMode)
                    return false;
                return true;
            }
        }

		/// <summary>
		/// In team mode the Teams indexer throws for indices outside -1..3.
		/// </summary>
		public Allegiance GetPlayerAllegiance(int playerIndex)
		{
			if (TeamMode)
				return Teams[playerIndex];
			else
				return Allegiance.Neutral;
		}

        /// <summary>
        /// Counts active, non-neutral players per team, using each allegiance's numeric value as
        /// the array index.
        /// </summary>
        public int GetMaxTeamSize()
        {
            if (TeamMode)
            {
                int[] arr = new int[2] { 0, 0 };
                for (int i = 0; i < 4; i++)
                    if (TFGame.Players[i] && Teams[i] != Allegiance.Neutral)
                        arr[(int)Teams[i]]++;
                return Math.Max(arr[0], arr[1]);
            }
            return 1;
        }

		public bool IsFriendly(int playerA, int playerB)
		{
			// -1 is never friendly, not even with itself.
			if (playerA == -1 || playerB == -1)
				return false;
			if (TeamMode)
				return Teams[playerA] == Teams[playerB];
			else
				return playerA == playerB;
		}

		/// <summary>
		/// The count includes playerIndex itself only if that slot is active.
		/// </summary>
		public int GetPlayerTeamSize(int playerIndex)
		{
			if (!TeamMode)
				return 1;
			int amount = 0;

			Allegiance team = Teams[playerIndex];
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i] && Teams[i] == team)
					amount++;
			}
			return amount;
		}

		/// <summary>
		/// Active players on the team minus active players on any other allegiance, neutral
		/// included. Three Red and one Blue gives Red +2 and Blue -2.
		/// </summary>
		public int GetTeamMismatch(Allegiance team)
		{
			int a = 0;
			int b = 0;
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					if (Teams[i] == team)
						a++;
					else
						b++;
				}
			}
			return a - b;
		}


		public bool CanStartWithTeams
		{
			get
			{
				// No "neutral" players!
				for (int i = 0; i < 4; i++)
				{
					// Every active player must be on a team before the red/blue check.
					if (TFGame.Players[i] && Teams[i] == Allegiance.Neutral)
						return false;
				}

				// There must be one red one blue
				bool red = false;
				bool blue = false;
				for (int i = 0; i < 4; i++)
				{
					if (TFGame.Players[i])
					{
						if (Teams[i] == Allegiance.Blue)
							blue = true;
						else if (Teams[i] == Allegiance.Red)
							red = true;
					}
				}
				return red && blue;
			}
		}

		/// <summary>
		/// Indexed by (int)MatchLength, so the order must match the MatchLengths enum.
		/// </summary>
		private static readonly float[] GoalMultiplier = new float[]{
			0.01f, // Instant
			0.5f, // Quick
			1f, // Standard
			2f, // Epic
		};

		public int GoalScore
		{
			get
			{
				int score = 0;
				switch (Mode)
				{
					case Modes.LastManStanding:
						// The player count picks the base goal. Scaling by the length multiplier
						// follows the switch.
						score = PlayerGoals(5, 4, 3);
						break;
                    case Modes.HeadHunters:
					case Modes.Warlord:
						score = PlayerGoals(5, 8, 10);
						break;
					case Modes.TeamDeathmatch:
						score = 5;
						break;
					case Modes.Trials:
					case Modes.LevelTest:
						score = 1;
						break;
					default:
						// Quest, DarkWorld and EditorTest reach here and throw.
						throw new Exception("No Goal value defined for this mode!");
				}
                // Rounding up keeps every goal at least 1. For example, HeadHunters with four
                // players on Instant gives 10*0.01 → 1, and LastManStanding with two players on
                // Quick gives 2.5 → 3.
                return (int)Math.Ceiling(score * GoalMultiplier[(int)MatchLength]);
			}
		}

		private int PlayerGoals(int p2goal, int p3goal, int p4goal)
		{
			switch (TFGame.PlayerAmount)
			{
				case 2:
					return p2goal;
				case 3:
					return p3goal;
				case 4:
					return p4goal;
			}
			// Player counts outside 2–4 fall back to the two-player goal.
			return p2goal;
		}
	}

	public class MatchTeams
	{
		public Allegiance player1Team;
		public Allegiance player2Team;
		public Allegiance player3Team;
		public Allegiance player4Team;

		public MatchTeams(Allegiance start)
		{
			player4Team = player3Team = player2Team = player1Team = start;
		}

		/// <summary>
		/// Applies the same rule as CanStartWithTeams: no active neutral player, and at least one
		/// active Red and one active Blue.
		/// </summary>
		public bool ProperlyAssigned
		{
			get
			{
				bool red = false;
				bool blue = false;

				for (int i = 0; i < 4; i++)
				{
					if (!TFGame.Players[i])
						continue;
					else if (this[i] == Allegiance.Neutral)
						return false;
					else if (this[i] == Allegiance.Red)
						red = true;
					else if (this[i] == Allegiance.Blue)
						blue = true;
				}
				return red && blue;
			}
		}

		/// <summary>
		/// Counts only active players and ignores neutrals, so zero against zero counts as even.
		/// </summary>
		public bool HasEvenTeams
		{
			get
			{
				int blue = GetAmountOfPlayersOfAllegiance(Allegiance.Blue);
				int red = GetAmountOfPlayersOfAllegiance(Allegiance.Red);
				return blue == red;
			}
		}

		public List<int> GetPlayersOfAllegiance(Allegiance allegiance)
		{
			List<int> players = new List<int>();
			if (player1Team == allegiance && TFGame.Players[0])
				players.Add(0);
			if (player2Team == allegiance && TFGame.Players[1])
				players.Add(1);
			if (player3Team == allegiance && TFGame.Players[2])
				players.Add(2);
			if (player4Team == allegiance && TFGame.Players[3])
				players.Add(3);
			return players;
		}

		public int GetAmountOfPlayersOfAllegiance(Allegiance allegiance)
		{
			int amount = 0;
			if (player1Team == allegiance && TFGame.Players[0])
				amount++;
			if (player2Team == allegiance && TFGame.Players[1])
				amount++;
			if (player3Team == allegiance && TFGame.Players[2])
				amount++;
			if (player4Team == allegiance && TFGame.Players[3])
				amount++;
			return amount;
		}

		public Allegiance this[int index]
		{
			get
			{
				switch (index)
				{
					// -1 reads as Red, but the setter rejects -1 and throws.
					case -1:
						return Allegiance.Red;
					case 0:
						return player1Team;
					case 1:
						return player2Team;
					case 2:
						return player3Team;
					case 3:
						return player4Team;
					default:
						throw new Exception("Index out of bounds!");
				}
			}
			set
			{
				switch (index)
				{
					case 0:
						player1Team = value;
						break;
					case 1:
						player2Team = value;
						break;
					case 2:
						player3Team = value;
						break;
					case 3:
						player4Team = value;
						break;
					default:
						throw new Exception("Index out of bounds!");
				}
			}
		}
	}
}
