/*
 * Holds the per-round rules shared by every game mode: a factory picks the subclass from the
 * session's mode, and subclasses override the hooks OnLevelLoadFinish, OnRoundStart, OnUpdate and
 * OnPlayerDeath. The base class counts round time, brings in a Miasma when its countdown runs out,
 * and records kills, deaths and stats into the session and save data. Subclasses spawn players and
 * treasure, score with AddScore and decide when the round ends. The final kill helpers start the
 * slow-motion ending and optional spotlight, and CancelFinalKill restores the music when that
 * ending is undone.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace TowerFall
{
	public abstract class RoundLogic
	{
		/// <summary>
		/// Maps the match mode to a new logic bound to the session; any mode without a case throws
		/// rather than returning null.
		/// </summary>
		public static RoundLogic GetRoundLogic(Session session)
		{
			switch (session.MatchSettings.Mode)
			{
				case Modes.Trials:
					return new TrialsRoundLogic(session);
				case Modes.Quest:
					return new QuestRoundLogic(session);
				case Modes.LastManStanding:
					return new LastManStandingRoundLogic(session);
				case Modes.HeadHunters:
					return new HeadhuntersRoundLogic(session);
				case Modes.TeamDeathmatch:
					return new TeamDeathmatchRoundLogic(session);
				case Modes.LevelTest:
					return new LevelTestRoundLogic(session);
			}
			throw new Exception("No defined Round Logic for that mode!");
		}

		public static bool Restarted;

		/// <summary>
		/// The Session that holds this logic.
		/// </summary>
		public Session Session { get; private set; }

		/// <summary>
		/// Whether the round has started or not.
		/// </summary>
		public bool RoundStarted { get; private set; }
		/// <summary>
		/// Gets the score gained on this round, for each player.
		/// </summary>
		public int[] ScoreGained { get; private set; }
		/// <summary>
		/// Gets the score lost on this round, for each player.
		/// </summary>
		public int[] ScoreLost { get; private set; }
		/// <summary>
		/// Kills recorded on this round.
		/// </summary>
		public int[] Kills { get; private set; }
		/// <summary>
		/// Time the round lasted.
		/// </summary>
		public long Time { get; private set; }
		/// <summary>
		/// Players that will be spawned along.
		/// </summary>
		public int Players { get; protected set; }
		/// <summary>
		/// Whether this round logic can have Miasma.
		/// </summary>
		public bool CanMiasma;

		/// <summary>
		/// Counts down while the round runs and the Miasma is still pending; a counter built with 0
		/// is used wherever no Miasma should come.
		/// </summary>
		private Counter miasmaCounter;
		private Miasma miasma;

		/// <summary>
		/// Creates a round logic.
		/// </summary>
		/// <param name="session">The session to create this logic with.</param>
		protected RoundLogic(Session session, bool canHaveMiasma)
		{
			Session = session;
			ScoreGained = new int[session.Scores.Length];
			ScoreLost = new int[session.Scores.Length];
			Kills = new int[4];
			// CanMiasma always starts true and the no-Miasma case is carried by a zero counter
			// instead; clearing CanMiasma later pauses the countdown.
			CanMiasma = true;
			if (!canHaveMiasma)
			{
				miasmaCounter = new Counter(0);
				return;
			}
			// Sudden Death brings the Miasma after 300 counter updates, a normal time limit after
			// 1500, and No Time Limit never; Sudden Death takes precedence when both are on.
			if ((bool)Session.MatchSettings.Variants.SuddenDeath)
				miasmaCounter = new Counter(300);
			else if (!(bool)Session.MatchSettings.Variants.NoTimeLimit)
				miasmaCounter = new Counter(1500);
			else
				miasmaCounter = new Counter(0);
		}

		/// <summary>
		/// Called after the current level has been loaded.
		/// </summary>
		public virtual void OnLevelLoadFinish()
		{
			if (!Session.MatchSettings.SoloMode)
				SaveData.Instance.Stats.RoundsPlayed++;
		}

		/// <summary>
		/// Called each frame.
		/// </summary>
		public virtual void OnUpdate()
		{
			// Converts this frame's delta to ticks; lifetime play time grows every frame, even
			// before the round starts, while Time only grows after OnRoundStart.
			long addTime = TimeSpan.FromSeconds(Engine.DeltaTime).Ticks;
			SaveData.Instance.Stats.TimePlayed += addTime;
			if (RoundStarted)
			{
				Time += addTime;
				if (CanMiasma && (bool)miasmaCounter)
				{
					// The Miasma is added on the update that empties the counter; afterwards the
					// counter reads false, so the outer check keeps it from being added twice.
					miasmaCounter.Update();
					if (!(bool)miasmaCounter)
						Session.CurrentLevel.Add(miasma = new Miasma());
				}
			}
		}

		/// <summary>
		/// Called at the start of a round.
		/// </summary>
		public virtual void OnRoundStart()
		{
			RoundStarted = true;
		}

		/// <summary>
		/// Called when a player dies.
		/// </summary>
		/// <param name="player">The killed Player.</param>
		/// <param name="corpse">The Corpse created following the Player's death.</param>
		/// <param name="playerIndex">The Player's index.</param>
		/// <param name="cause">The DeathCause</param>
		/// <param name="position">The position of death.</param>
		/// <param name="killerIndex">Index of the Player that's responsible for the kill.</param>
		public virtual void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause cause, Vector2 position, int killerIndex)
		{
			if ((bool)Session.MatchSettings.Variants.GunnStyle)
				Session.CurrentLevel.Add(new GunnStyle(corpse));

			// When a kill leaves at most one player or one team alive, an active Miasma is told to
			// dissipate; deaths with no killer (index -1) leave it in place.
			if ((bool)miasma && killerIndex != -1 && CheckForAllButOneDead())
			{
				miasma.Dissipate();
			}

			// Kills
			if (killerIndex != -1 && killerIndex != playerIndex)
				Kills[killerIndex]++;

			if (killerIndex != -1 && !Session.CurrentLevel.IsPlayerAlive(killerIndex))
				Session.MatchStats[killerIndex].KillsWhileDead++;

			if (killerIndex != -1 && killerIndex != playerIndex)
			{
				// for fastest kills
				Session.MatchStats[killerIndex].RegisterFastestKill(Time);
			}

			// Killing yourself is Self, killing someone of your own allegiance in team mode is
			// Team, and everything else, including deaths with no killer, stays Normal.
			DeathType type = DeathType.Normal;
			if (killerIndex == playerIndex)
			{
				type = DeathType.Self;
			}
			else if (killerIndex != -1
				&& Session.MatchSettings.TeamMode
				&& Session.MatchSettings.GetPlayerAllegiance(playerIndex) == Session.MatchSettings.GetPlayerAllegiance(killerIndex))
			{
				type = DeathType.Team;
			}

			// Kills
			if (killerIndex != -1)
			{
				// Only a Normal kill of someone who was winning at the start of the round counts
				// as a winner kill.
				if (type == DeathType.Normal && Session.WasWinningAtStartOfRound(playerIndex))
					Session.MatchStats[killerIndex].WinnerKills++;

				// Solo mode skips every kill record for the killer, both match and lifetime, while
				// the death records below are kept in all modes.
				if (!Session.MatchSettings.SoloMode)
				{
					Session.MatchStats[killerIndex].Kills.Add(type, cause, TFGame.Characters[playerIndex]);
					SaveData.Instance.Stats.Kills.Add(type, cause, TFGame.Characters[killerIndex]);
					SaveData.Instance.Stats.TotalVersusKills += 1;
					SaveData.Instance.Stats.RegisterVersusKill(killerIndex);
				}
			}
			// Deaths
			Session.MatchStats[playerIndex].Deaths.Add(type, cause, (killerIndex == -1 ? -1 : TFGame.Characters[killerIndex]));
			SaveData.Instance.Stats.Deaths.Add(type, cause, TFGame.Characters[playerIndex]);
		}

		/// <summary>
		/// Spawns players to all available spawnpoints.
		/// </summary>
		protected int SpawnPlayersFFA()
		{
			Vector2[] spawns = new Vector2[4];
			var spawnList = Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
			spawnList.Shuffle(new System.Random());
			int amount;
			if (!Session.IsInOvertime)
				amount = TFGame.PlayerAmount;
			else
			{
				int highestScore = Session.GetHighestScore();
				amount = 0;
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i] && Session.Scores[i] == highestScore)
						amount++;
			}
			int spawnIndex = 0;
			for (int i = 0; i < 4; i++)
			{
				if (Session.ShouldSpawn(i))
				{
					spawns[i] = spawnList[spawnIndex] + Vector2.UnitY * 2;
					Player player = new Player(i, spawns[i], Allegiance.Neutral, Allegiance.Neutral, Session.GetPlayerInventory(i), Session.GetSpawnHatState(i), true);
					Session.CurrentLevel.Add(player);
					// With exactly two players and a first spawn away from x 160, the second slot
					// is swapped for the first spawn's opposite when the level has it; this runs
					// before spawnIndex advances, so the next spawning player takes that slot.
					if (spawnIndex == 0 && amount == 2 && spawnList[0].X != 160f)
					{
						var opposite = WrapMath.Opposite(spawnList[0]);
						if (spawnList.Contains(opposite))
						{
							// if this is a 1v1, don't spawn them on opposite sides of the same platform
							spawnList[1] = opposite;
						}
					}
					spawnIndex++;
				}
			}
			return amount;
		}

		/// <summary>
		/// Spawns Players on their team's side of the level.
		/// </summary>
		protected void SpawnPlayersTeams()
		{
			// Blue players take TeamSpawnA positions and Red players take TeamSpawnB positions,
			// each side counted from its own spawnIndex.
			var leftList = Session.CurrentLevel.GetXMLPositions("TeamSpawnA");
			var rightList = Session.CurrentLevel.GetXMLPositions("TeamSpawnB");
			leftList.Sort(SortTeamSpawnsLeft);
			rightList.Sort(SortTeamSpawnsRight);
			// Both lists are sorted first so they start in a fixed order, then shuffled with one
			// shared seed; with equal lengths both sides get the same permutation, keeping the two
			// teams' placements matched.
			int seed = new System.Random().Next();
			leftList.Shuffle(new System.Random(seed));
			rightList.Shuffle(new System.Random(seed));
			int spawnIndex = 0;
			for (int i = 0; i < 4; i++)
			{
				if (Session.ShouldSpawn(i) && Session.MatchSettings.Teams[i] == Allegiance.Blue)
				{
					Player player = new Player(i, leftList[spawnIndex] + Vector2.UnitY * 2, Session.MatchSettings.GetPlayerAllegiance(i), Session.MatchSettings.GetPlayerAllegiance(i), Session.GetPlayerInventory(i), Session.GetSpawnHatState(i), true);
					Session.CurrentLevel.Add(player);
					spawnIndex++;
				}
			}
			spawnIndex = 0;
			for (int i = 0; i < 4; i++)
			{
				if (Session.ShouldSpawn(i) && Session.MatchSettings.Teams[i] == Allegiance.Red)
				{
					Player player = new Player(i, rightList[spawnIndex] + Vector2.UnitY * 2, Session.MatchSettings.GetPlayerAllegiance(i), Session.MatchSettings.GetPlayerAllegiance(i), Session.GetPlayerInventory(i), Session.GetSpawnHatState(i), true);
					Session.CurrentLevel.Add(player);
					spawnIndex++;
				}
			}
		}

		/// <summary>
		/// Differences are scaled by 10 and truncated to int, so coordinates less than 0.1 apart
		/// compare as equal; the right-side comparer differs only in ordering X the other way.
		/// </summary>
		private int SortTeamSpawnsLeft(Vector2 a, Vector2 b)
		{
			if (a.Y != b.Y) // Y descending
				return (int)((a.Y - b.Y) * 10);
			return (int)((b.X - a.X) * 10); // X descending
		}

		private int SortTeamSpawnsRight(Vector2 a, Vector2 b)
		{
			if (a.Y != b.Y) // Y descending
				return (int)((a.Y - b.Y) * 10);
			return (int)((a.X - b.X) * 10); // X ascending
		}

		/// <summary>
		/// Does nothing when the level cannot hold treasure, No Treasure is on, or the match is in
		/// overtime. Only the first BigTreasureChest entity is passed on, or null when there is
		/// none, and the level system decides which chests to create.
		/// </summary>
		protected void SpawnTreasureChestsVersus()
		{
			if (!Session.CurrentLevel.CanSpawnTreasure || (bool)Session.MatchSettings.Variants.NoTreasure || Session.IsInOvertime)
				return;
			Vector2? spawn = new Vector2?();
			foreach (System.Xml.XmlElement xml in Session.CurrentLevel.GetXMLEntities("BigTreasureChest"))
			{
				spawn = new Vector2?(Calc.Position(xml));
				break;
			}
			var treasureChests = Session.MatchSettings.LevelSystem.GetTreasureSpawns(Session.MatchSettings, Session.CurrentLevel.GetXMLPositions("TreasureChest"), spawn);
			foreach (var t in treasureChests)
			{
				Session.CurrentLevel.Add(t);
			}
		}

		/// <summary>
		/// Adds score to the game score (Session.Scores) and records the change for the current round.
		/// </summary>
		/// <param name="scoreIndex">Score index.</param>
		/// <param name="add">Amount of score to add.</param>
		public void AddScore(int scoreIndex, int add)
		{
			// The score never drops below zero, but the gain or loss is recorded as the requested
			// amount: with a score of 1 and an add of -3, the score becomes 0 and ScoreLost grows
			// by 3. An add of 0, or a loss when the score is already 0, records nothing.
			int score = Math.Max(0, Session.Scores[scoreIndex] + add);
			int delta = score - Session.Scores[scoreIndex];
			Session.Scores[scoreIndex] = score;
			if (delta > 0)
			{
				ScoreGained[scoreIndex] += add;
			}
			else if (delta < 0)
			{
				ScoreLost[scoreIndex] -= add;
			}
		}

		/// <summary>
		/// Checks if only one player remains alive.
		/// </summary>
		public bool CheckForAllButOneDead()
		{
			// Without teams this is true with one or zero living players. With teams, the first
			// living player's allegiance is kept and any living player of another allegiance makes
			// it false, so it is also true when nobody is alive. Every entry in Players is cast to
			// Player and dereferenced.
			if (!Session.MatchSettings.TeamMode)
				return Session.CurrentLevel.LivingPlayers <= 1;

			Allegiance team = Allegiance.Neutral;
			bool canEnd = true;
			for (int i = 0; i < Session.CurrentLevel.Players.Count; i++)
			{
				Player player = Session.CurrentLevel.Players[i] as Player;
				if (!player.Dead)
				{
					if (team == Allegiance.Neutral)
						team = player.Allegiance;
					else if (player.Allegiance != team)
					{
						canEnd = false;
						break;
					}
				}
			}
			return canEnd;
		}

		/// <summary>
		/// Checks if all living players are part of the team you specify.
		/// </summary>
		/// <param name="killerTeam">The team all living players must belong to for this method to return true.</param>
		public bool CheckOtherTeamDead(int killerTeam)
		{
			// Returns false at the first living player whose allegiance, as an int, differs from
			// killerTeam, and true when every living player matches it or nobody is alive.
			Allegiance team = Allegiance.Neutral;
			bool canEnd = true;
			for (int i = 0; i < Session.CurrentLevel.Players.Count; i++)
			{
				Player player = Session.CurrentLevel.Players[i] as Player;
				if (!player.Dead)
				{
					if ((int)player.Allegiance != killerTeam)
						return false;

					if (team == Allegiance.Neutral)
						team = player.Allegiance;
					else if (player.Allegiance != team)
					{
						canEnd = false;
						break;
					}
				}
			}
			return canEnd;
		}

		/// <summary>
		/// Activates the final kill with a spotlight.
		/// </summary>
		/// <param name="otherSpotlightIndex">Player index for other spotlight entity.</param>
		protected void FinalKill(PlayerCorpse corpse, int otherSpotlightIndex)
		{
			// The winner is marked before the spotlight check, so the win is recorded even when
			// the spotlight is off or the level cannot end yet. The second target is the winner's
			// player or corpse, left out when none exists or it is the same corpse.
			Session.MatchStats[otherSpotlightIndex].GotWin = true;
			if (SaveData.Instance.Options.FinalKillSpotlight && Session.CurrentLevel.CanEnd)
			{
				LevelEntity other = Session.CurrentLevel.GetPlayerOrCorpse(otherSpotlightIndex);
				if (other != null && other != corpse)
					Session.CurrentLevel.LightingLayer.SetSpotlight(corpse, other);
				else
					Session.CurrentLevel.LightingLayer.SetSpotlight(corpse);
			}
			FinalKillNoSpotlight();
		}

		/// <summary>
		/// Activates the final kill with a spotlight.
		/// </summary>
		/// <param name="otherSpotlightTeam">Team for other spotlight entities.</param>
		protected void FinalKillTeams(PlayerCorpse corpse, Allegiance otherSpotlightTeam)
		{
			// Every active player on the given team is marked as a winner, and their players or
			// corpses, except the corpse passed in, become the spotlight targets.
			var others = new List<LevelEntity>();
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i] && Session.MatchSettings.Teams[i] == otherSpotlightTeam)
				{
					Session.MatchStats[i].GotWin = true;

					LevelEntity other = Session.CurrentLevel.GetPlayerOrCorpse(i);
					if (other != null && other != corpse)
						others.Add(other);
				}
			}

			if (SaveData.Instance.Options.FinalKillSpotlight)
				Session.CurrentLevel.LightingLayer.SetSpotlight(others.ToArray());
			FinalKillNoSpotlight();
		}

		/// <summary>
		/// Plays the Final Kill without a spotlight.
		/// </summary>
		protected void FinalKillNoSpotlight()
		{
			// Both FinalKill methods end here: the orb logic starts the slow motion, the music
			// stops and the final kill sound plays.
			Session.CurrentLevel.OrbLogic.DoSlowMoKill();
			Music.Stop();
			Sounds.sfx_finalKill.Play(160, 1);
		}

		protected void CancelFinalKill()
		{
			// Undoes the spotlight only when the option could have set it, then restarts the
			// music, using the Boss track if the session was in overtime and the level theme
			// otherwise.
			if (SaveData.Instance.Options.FinalKillSpotlight)
				Session.CurrentLevel.LightingLayer.CancelSpotlight();
			if (Session.WasInOvertime)
				Music.Play("Boss");
			else
				Music.Play(Session.MatchSettings.LevelSystem.Theme.Music);
		}
	}
}
