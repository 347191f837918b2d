/*
 * Holds one match's configuration: level system, mode, length, team assignments and variants. It
 * derives from these the rules other code asks about, such as player limits, pause menu type,
 * friendliness and the winning score. OnEnterSettingsScreen adjusts the mode to suit the current
 * player count and cleans the variants when that count has changed since the last visit. The
 * player count is remembered in a static field shared by all instances.
 */
using System;
using TowerFall.Quest;

namespace TowerFall
{
	public class MatchSettings
	{
		public enum MatchLengths
		{
			Instant,
			Quick,
			Standard,
			Epic
		}
		/// <summary>
		/// Indexed by (int)MatchLength, so the order must match the enum: Instant 0.01, Quick 0.5,
		/// Standard 1, Epic 2.
		/// </summary>
		private static readonly float[] GoalMultiplier = new float[] { 0.01f, .5f, 1f, 2f };

        /// <summary>
        /// Static, so the player count seen on the last settings visit carries over between
        /// MatchSettings instances; it starts at 0.
        /// </summary>
        private static int lastPlayers;

        public bool QuestHardcoreMode;
        public bool RandomVersusTower;
		public LevelSystem LevelSystem;
		public Modes Mode;
		public MatchLengths MatchLength;
		public MatchTeams Teams;
		public MatchVariants Variants;
		
		public MatchSettings(LevelSystem levelSystem, Modes mode, MatchLengths matchLength)
		{
			this.LevelSystem = levelSystem;
			this.Mode = mode;
			this.MatchLength = matchLength;
			this.Teams = new MatchTeams(Allegiance.Neutral);
			this.Variants = new MatchVariants();
		}

		public static MatchSettings GetDefaultVersus()
		{
			return new MatchSettings(GameData.VersusTowers[0].GetLevelSystem(), Modes.HeadHunters, MatchLengths.Standard);
		}

		public static MatchSettings GetDefaultTrials()
		{
			return new MatchSettings(GameData.TrialsLevels[0, 0].GetLevelSystem(), Modes.Trials, MatchLengths.Standard);
		}

        public static MatchSettings GetDefaultQuest()
        {
            return new MatchSettings(GameData.QuestLevels[0].GetLevelSystem(), Modes.Quest, MatchLengths.Standard);
        }

		/// <summary>
		/// Must run before lastPlayers is overwritten at the end, because every branch compares the
		/// new player count with the previous one.
		/// </summary>
		public void OnEnterSettingsScreen()
		{
            if (TFGame.PlayerAmount == 1)
            {
                // Solo.
                Variants = new MatchVariants();
                // With one player the variants are always reset, and any versus mode falls back to
                // Trials.
                if (!SoloMode)
                    Mode = Modes.Trials;
            }
            else if (TFGame.PlayerAmount == 2)
            {
                // Two players cannot play solo or team modes, and HeadHunters switches to
                // LastManStanding unless the previous visit also had two players, which keeps a
                // deliberate two-player HeadHunters choice.
                if (SoloMode || TeamMode || (Mode == Modes.HeadHunters && lastPlayers != 2))
                {
                    Mode = Modes.LastManStanding;
                }
            }
            else
            {
                // With three or more players, a LastManStanding mode that was set for two players
                // switches back to HeadHunters.
                if (SoloMode || (Mode == Modes.LastManStanding && lastPlayers == 2))
                {
                    Mode = Modes.HeadHunters;
                }
            }

            if (lastPlayers != TFGame.PlayerAmount)
            {
                Variants.Clean(lastPlayers);
            }
			lastPlayers = TFGame.PlayerAmount;
		}

        // Modes
		public bool TeamMode { get { return Mode == Modes.TeamDeathmatch; } }
		public bool SoloMode { get { return Mode == Modes.Trials || Mode == Modes.Quest; } }

        // Player Information
		public int PlayerLimit { get { return SoloMode ? 1 : 4; } }
		/// <summary>
		/// LastManStanding with more than 2 players yields 2; every other case yields 3.
		/// </summary>
		public int AutobalanceLosingAmount { get { return Mode == Modes.LastManStanding && TFGame.PlayerAmount > 2 ? 2 : 3; } }
		public PauseMenu.MenuType PauseMenuType
		{ 
			get
			{
				switch (Mode)
				{
					case Modes.Trials:
						return PauseMenu.MenuType.TrialsPause;
					case Modes.Quest:
						return PauseMenu.MenuType.QuestPause;
					default:
						return PauseMenu.MenuType.VersusPause;
				}
			}
		}

		/// <summary>
		/// Team mode needs at least 3 players, solo modes need exactly 1, and any other mode needs
		/// more than 1.
		/// </summary>
		public bool CanPlayThisMode { get {
			if (SoloMode && TFGame.PlayerAmount != 1)
				return false;
			if (TeamMode && TFGame.PlayerAmount < 3)
				return false;
			if (TFGame.PlayerAmount == 1 && !SoloMode)
				return false;
			return true;
		} }
		
		public Allegiance GetPlayerAllegiance(int playerIndex)
		{
			if (TeamMode)
				return Teams[playerIndex];
			return Allegiance.Neutral;
		}

		public int GetMaxTeamSize()
		{
			if (TeamMode)
			{
				// Counts by the allegiance's numeric value, so the two non-neutral allegiances
				// must map to indexes 0 and 1; neutral players are skipped.
				int[] team = new int[2];
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i] && Teams[i] != Allegiance.Neutral)
						team[(int)Teams[i]]++;
				return Math.Max(team[0], team[1]);
			}
			return 1;
		}

		public bool IsFriendly(int playerA, int playerB)
		{
            // An index of -1 is never friendly, even to itself.
            if (playerA == -1 || playerB == -1)
                return false;

			if (TeamMode)
			{
				return Teams[playerA] == Teams[playerB];
			}
			return playerA == playerB;
		}

		/// <summary>
		/// Counts active players whose team equals this player's, including the player itself if
		/// active.
		/// </summary>
		public int GetPlayerTeamSize(int playerIndex)
		{
			if (!TeamMode)
				return 1;
			int amount = 0;
			Allegiance team = Teams[playerIndex];
			for (int i = 0; i < 4; i++)
				if (TFGame.Players[i] && Teams[i] == team)
					amount++;
			return amount;
		}
		
		/// <summary>
		/// True only when every active player has a non-neutral team and both Red and Blue have at
		/// least one active player.
		/// </summary>
		public bool CanStartWithTeams
		{
			get
			{
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i] && Teams[i] == Allegiance.Neutral)
						return false;
				bool red = false, blue = false;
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

		public int GoalScore
		{
			get
			{
                int value;
				switch (Mode)
				{
					case Modes.LastManStanding:
                        value = PlayerGoals(5, 4, 3);
                        break;
					case Modes.HeadHunters:
                        value = PlayerGoals(5, 8, 10);
                        break;
					case Modes.TeamDeathmatch:
                        value = 5;
                        break;
					case Modes.Trials:
					case Modes.LevelTest:
                        value = 1;
                        break;
                    default:
                        // Quest mode, along with any other mode not listed, reaches this throw.
                        throw new Exception("No Goal value defined for this mode!");
				}
				// The base value is scaled and rounded up: HeadHunters with 3 players on Quick
				// gives ceil(8 × 0.5) = 4, and Instant gives ceil(5 × 0.01) = 1, so the goal is
				// never below 1.
				return (int)Math.Ceiling(value * GoalMultiplier[(int)MatchLength]);
			}
		}

        private int PlayerGoals(int p2goal, int p3goal, int p4goal)
        {
            switch(TFGame.PlayerAmount)
            {
                case 2: return p2goal;
                case 3: return p3goal;
                case 4: return p4goal;
                // Player counts other than 3 or 4 use the two-player goal.
                default: return p2goal;
            }
        }
	}
}
