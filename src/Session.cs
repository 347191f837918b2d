/*
 * One match, from the first level load to the end: the match settings, the round index, the
 * level being played, a fresh round logic per level, the scores (per player, or per team in team
 * matches), per-player match stats, the treasure spawner and, in the co-op expansion, its run
 * state. StartGame, GotoNextRound and EndlessContinue hand the next level to a loader; the loader
 * reports back through LevelLoadStart and OnLevelLoadFinish. The score queries decide leader,
 * crown, winner and overtime, and the spawn queries give each archer's inventory and hat.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Session
	{
		public MatchSettings MatchSettings { get; private set; }
		public int RoundIndex { get; private set; }
		public Level CurrentLevel { get; set; }
		public RoundLogic RoundLogic { get; private set; }
		public TreasureSpawner TreasureSpawner { get; private set; }
		public DarkWorldSessionState DarkWorldState { get; private set; }
		public bool WasInOvertime { get; private set; }

		public int[] Scores;
		public int[] OldScores;
		public MatchStats[] MatchStats;
		public long SongTimer;

		public Allegiance TestTeam = Allegiance.Neutral;
		public Player.HatStates TestHatState = Player.HatStates.Normal;

		private bool[] wasWinning;
		private bool[] crowns;

		public Session(MatchSettings matchSettings)
		{
			MatchSettings = matchSettings;
			Reset();
		}

		private void Reset()
		{
			RoundIndex = 0;
			Scores = new int[MatchSettings.TeamMode ? 2 : 4];
			OldScores = new int[Scores.Length];
			crowns = new bool[Scores.Length];
			wasWinning = new bool[4];
			MatchStats = new MatchStats[4];
			DarkWorldState = MatchSettings.Mode == Modes.DarkWorld ? new DarkWorldSessionState(this) : null;
			TreasureSpawner = MatchSettings.LevelSystem.GetTreasureSpawner(this);
		}

		/// <summary>
		/// Versus matches play to a goal score; the co-op, trial and editor modes do not.
		/// </summary>
		private bool IsVersus
		{
			get { return !MatchSettings.SoloMode && MatchSettings.Mode != Modes.EditorPreview; }
		}

		private Scene CreateLoader()
		{
			// Custom and editor towers bring their own art, which only the XML loader asks for.
			if (MatchSettings.LevelSystem.CustomTower)
				return new LevelLoaderXML(this);
			return new LevelLoader(this);
		}

		#region Round flow

		/// <summary>
		/// Starts the match over from the first round with cleared scores and stats.
		/// </summary>
		public void StartGame()
		{
			Reset();
			if (MatchSettings.Mode == Modes.DarkWorld)
				SaveData.Instance.DarkWorld.Towers[MatchSettings.LevelSystem.ID.X].Attempts++;
			Engine.Instance.Scene = CreateLoader();
		}

		public void GotoNextRound()
		{
			RoundIndex++;
			Engine.Instance.Scene = CreateLoader();
		}

		/// <summary>
		/// Spends a continue in the co-op expansion and replays the current level.
		/// </summary>
		public void EndlessContinue()
		{
			DarkWorldState.OnContinue();
			Engine.Instance.Scene = CreateLoader();
		}

		public void LevelLoadStart(Level level)
		{
			CurrentLevel = level;
			Scores.CopyTo(OldScores, 0);
			WasInOvertime = IsInOvertime;
			for (int i = 0; i < 4; i++)
				wasWinning[i] = TFGame.Players[i] && IsWinningNotAllTied(i);
			for (int i = 0; i < crowns.Length; i++)
				crowns[i] = TeamHasCrown(i);
			RoundLogic = RoundLogic.GetRoundLogic(this);
		}

		public void OnLevelLoadFinish()
		{
			RoundLogic.OnLevelLoadFinish();
		}

		/// <summary>
		/// Players spawned before the round start frozen and flashing; the round start frees them.
		/// </summary>
		public void StartRound()
		{
			RoundLogic.OnRoundStart();
			foreach (Player player in CurrentLevel.Players)
			{
				player.Unfreeze();
				player.StopFlashing();
			}
		}

		public void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause cause, Vector2 position, int killerIndex)
		{
			RoundLogic.OnPlayerDeath(player, corpse, playerIndex, cause, position, killerIndex);
			CheckCrowns();
		}

		/// <summary>
		/// Closes a versus round: fills the round and match stats and shows the round results,
		/// which go on to the next round or to the match results.
		/// </summary>
		public void EndRound()
		{
			CheckCrowns();
			int highest = GetHighestScore();
			bool matchOver = GetWinner() != -1;
			for (int i = 0; i < 4; i++)
			{
				if (!TFGame.Players[i])
					continue;
				Player player = CurrentLevel.GetPlayer(i);
				if (player != null && !player.Dead && RoundLogic.Kills[i] == 0)
					MatchStats[i].SurvivedWithNoKills++;
				if (TFGame.PlayerAmount > 2 && RoundLogic.Kills[i] >= TFGame.PlayerAmount - 1)
					MatchStats[i].RoundSweeps++;
				int score = Scores[GetScoreIndex(i)];
				MatchStats[i].FurthestBehind = System.Math.Max(MatchStats[i].FurthestBehind, (uint)(highest - score));
				if (matchOver)
					MatchStats[i].PointsFromGoal = score - MatchSettings.GoalScore;
			}
			CurrentLevel.Add(new VersusRoundResults(this, RoundLogic.Events));
		}

		/// <summary>
		/// Counts a finished versus match.
		/// </summary>
		public void OnEnd()
		{
			SaveData.Instance.Stats.MatchesPlayed++;
			SessionStats.MatchesPlayed++;
			if (MatchSettings.RandomVersusTower)
				SaveData.Instance.Stats.VersusRandomPlays++;
			if (MatchSettings.LevelSystem is VersusLevelSystem)
				SaveData.Instance.Stats.VersusTowerPlays[MatchSettings.LevelSystem.ID.X]++;
		}

		private void CheckCrowns()
		{
			bool changed = false;
			for (int i = 0; i < crowns.Length; i++)
			{
				bool crown = TeamHasCrown(i);
				changed |= crown != crowns[i];
				crowns[i] = crown;
			}
			if (changed)
				RoundLogic.InsertCrownEvent();
		}

		#endregion

		#region Scores

		public int GetScoreIndex(int playerIndex)
		{
			return MatchSettings.TeamMode ? (int)MatchSettings.Teams[playerIndex] : playerIndex;
		}

		private bool IsScoreActive(int scoreIndex)
		{
			return MatchSettings.TeamMode || TFGame.Players[scoreIndex];
		}

		public int GetHighestScore()
		{
			int score = 0;
			for (int i = 0; i < Scores.Length; i++)
				if (IsScoreActive(i))
					score = System.Math.Max(score, Scores[i]);
			return score;
		}

		public int GetLowestScore()
		{
			int score = int.MaxValue;
			for (int i = 0; i < Scores.Length; i++)
				if (IsScoreActive(i))
					score = System.Math.Min(score, Scores[i]);
			return score == int.MaxValue ? 0 : score;
		}

		/// <summary>
		/// The score index alone at the top, or -1 when the top score is shared.
		/// </summary>
		private int GetLeader()
		{
			int highest = GetHighestScore();
			int leader = -1;
			for (int i = 0; i < Scores.Length; i++)
			{
				if (IsScoreActive(i) && Scores[i] == highest)
				{
					if (leader != -1)
						return -1;
					leader = i;
				}
			}
			return leader;
		}

		/// <summary>
		/// The score index that has reached the goal alone at the top, or -1.
		/// </summary>
		public int GetWinner()
		{
			if (!IsVersus)
				return -1;
			int leader = GetLeader();
			if (leader != -1 && Scores[leader] >= MatchSettings.GoalScore)
				return leader;
			return -1;
		}

		/// <summary>
		/// The goal is reached but shared, so only the tied leaders play on.
		/// </summary>
		public bool IsInOvertime
		{
			get { return IsVersus && GetHighestScore() >= MatchSettings.GoalScore && GetLeader() == -1; }
		}

		/// <summary>
		/// How many points the player's side is ahead of the best other side (negative if behind).
		/// </summary>
		public int GetScoreLead(int playerIndex)
		{
			int own = GetScoreIndex(playerIndex);
			int best = int.MinValue;
			for (int i = 0; i < Scores.Length; i++)
				if (i != own && IsScoreActive(i))
					best = System.Math.Max(best, Scores[i]);
			return best == int.MinValue ? Scores[own] : Scores[own] - best;
		}

		public bool IsWinningNotAllTied(int playerIndex)
		{
			int highest = GetHighestScore();
			return Scores[GetScoreIndex(playerIndex)] == highest && highest != GetLowestScore();
		}

		public bool WasWinningAtStartOfRound(int playerIndex)
		{
			return wasWinning[playerIndex];
		}

		/// <summary>
		/// The crown belongs to the side alone in the lead.
		/// </summary>
		public bool TeamHasCrown(int scoreIndex)
		{
			return IsVersus && GetLeader() == scoreIndex;
		}

		#endregion

		#region Spawning

		public bool ShouldSpawn(int playerIndex)
		{
			if (!TFGame.Players[playerIndex])
				return false;
			return !IsInOvertime || Scores[GetScoreIndex(playerIndex)] == GetHighestScore();
		}

		/// <summary>
		/// A versus side trailing the leader by the autobalance amount gets a spawn advantage.
		/// </summary>
		private bool IsAutobalanced(int playerIndex)
		{
			return IsVersus && !MatchSettings.Variants.NoAutobalance
				&& GetHighestScore() - Scores[GetScoreIndex(playerIndex)] >= MatchSettings.AutobalanceLosingAmount;
		}

		public bool GetSpawnShield(int playerIndex)
		{
			return MatchSettings.Variants.StartWithShields[playerIndex]
				|| (IsAutobalanced(playerIndex) && !MatchSettings.Variants.WeakAutobalance);
		}

		public Player.HatStates GetSpawnHatState(int playerIndex)
		{
			return TeamHasCrown(GetScoreIndex(playerIndex)) ? Player.HatStates.Crown : Player.HatStates.Normal;
		}

		public PlayerInventory GetPlayerInventory(int playerIndex)
		{
			if (DarkWorldState != null)
				return DarkWorldState.StartOfLevelInventories[playerIndex].Clone();

			MatchVariants variants = MatchSettings.Variants;
			int arrows;
			if (variants.NoArrows[playerIndex])
				arrows = 0;
			else if (variants.SingleArrow[playerIndex])
				arrows = 1;
			else if (variants.MaxArrows[playerIndex])
				arrows = 6;
			else
				arrows = IsAutobalanced(playerIndex) ? 4 : 3;

			PlayerInventory inventory = new PlayerInventory(
				GetSpawnShield(playerIndex),
				variants.StartWithWings[playerIndex],
				variants.StartInvisible[playerIndex],
				new ArrowList(arrows, GetRegenArrow(playerIndex)));
			inventory.SpeedBoots = variants.StartWithSpeedBoots[playerIndex];
			return inventory;
		}

		/// <summary>
		/// The arrow type the player starts with, and regains with regenerating arrows.
		/// </summary>
		public ArrowTypes GetRegenArrow(int playerIndex)
		{
			return MatchSettings.Variants.GetStartArrowType(playerIndex, TreasureSpawner.GetRandomArrowType(false));
		}

		public bool CanHurtPlayer(int attackerIndex, int playerIndex)
		{
			return !(MatchSettings.Variants.NoFriendlyFire && MatchSettings.IsFriendly(attackerIndex, playerIndex));
		}

		#endregion
	}
}
