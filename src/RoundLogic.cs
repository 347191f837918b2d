/*
 * Base for per-mode round rules, and GetRoundLogic picks the subclass from the match mode.
 * Subclasses override the level-load, update, round-start and death hooks and call the base
 * versions, which update save and session statistics, run the round clock and add the miasma when
 * its counter expires. Shared helpers spawn players and chests, change scores while appending to
 * Events, test whether a round is over, and play final-kill effects. RoundStarted gates both the
 * clock and the miasma, so neither advances until OnRoundStart has run.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using TowerFall.Editor;

namespace TowerFall
{
	public abstract class RoundLogic
	{
		public static bool Restarted;
		/// <summary>
		/// Set to true in the constructor and checked on every update, so clearing it freezes the
		/// miasma countdown.
		/// </summary>
		public bool CanMiasma;

		/// <summary>
		/// A Counter counts as true while it still runs, so Counter(0) means the miasma never
		/// comes.
		/// </summary>
		private Counter miasmaCounter;
		private Miasma miasma;
		private Session session;

		private bool roundStarted;

		/// <summary>
		/// Indexed by score slot, and sized from Session.Scores like ScoreLost.
		/// </summary>
		private int[] scoreGained;
		
		private int[] scoreLost;

		private int[] kills;

		private long time;

		private int players;

		private List<EventLog> events;

		/// <summary>
		/// Throws for any mode not listed.
		/// </summary>
		public static RoundLogic GetRoundLogic(Session session)
		{
			switch (session.MatchSettings.Mode)
			{
				case Modes.Trials:
					return new TrialsRoundLogic(session);
				case Modes.Quest:
					return new QuestRoundLogic(session);
				case Modes.DarkWorld:
					return new DarkWorldRoundLogic(session);
				case Modes.LastManStanding:
					return new LastManStandingRoundLogic(session);
				case Modes.HeadHunters:
					return new HeadhuntersRoundLogic(session);
				case Modes.TeamDeathmatch:
					return new TeamDeathmatchRoundLogic(session);
				case Modes.Warlord:
					return new WarlordRoundLogic(session);
				case Modes.LevelTest:
					return new LevelTestRoundLogic(session);
				case Modes.EditorTest:
					return new EditorTestRoundLogic(session);
				case Modes.EditorPreview:
					return new SubmitPreviewRoundLogic(session);
			}
			throw new Exception("No defined Round Logic for that mode!");
		}

		public Session Session
		{
			get { return this.session; }
			private set { this.session = value; }
		}

		public bool RoundStarted
		{
			get { return this.roundStarted; }
			private set { this.roundStarted = value; }
		}

		public int[] ScoreGained
		{
			get { return this.scoreGained; }
			private set { this.scoreGained = value; }
		}

		public int[] ScoreLost
		{
			get { return this.scoreLost; }
			private set { this.scoreLost = value; }
		}

		public int[] Kills
		{
			get { return this.kills; }
			private set { this.kills = value; }
		}

		public long Time
		{
			get { return this.time; }
			private set { this.time = value; }
		}

		/// <summary>
		/// Subclasses store the spawned player count here after spawning.
		/// </summary>
		public int Players
		{
			get { return this.players; }
			protected set { this.players = value; }
		}

		public List<EventLog> Events
		{
			get { return this.events; }
			private set { this.events = value; }
		}

		protected RoundLogic(Session session, bool canHaveMiasma)
		{
			Session = session;
			Events = new List<EventLog>();
			ScoreGained = new int[session.Scores.Length];
			ScoreLost = new int[session.Scores.Length];
			Kills = new int[4];

			// The miasma delay is 60 frames for sudden death and 1500 frames otherwise. It is
			// zero, so the miasma never comes, when the mode disallows it or there is no time
			// limit.
			CanMiasma = true;
			if (!canHaveMiasma)
				miasmaCounter = new Counter(0);
			else if (Session.MatchSettings.Variants.SuddenDeath)
				miasmaCounter = new Counter(60);
			else if (!Session.MatchSettings.Variants.NoTimeLimit)
				miasmaCounter = new Counter(25 * 60);
			else
				miasmaCounter = new Counter(0);
		}

		public virtual void OnLevelLoadFinish()
		{
			// Solo matches do not count toward rounds played.
			if (!Session.MatchSettings.SoloMode)
			{
				SaveData.Instance.Stats.RoundsPlayed++;
				SessionStats.RoundsPlayed++;
			}
		}

		public virtual void OnUpdate()
		{
			// Play time and song time grow on every update, even before the round starts, while
			// Time grows only after.
			SaveData.Instance.Stats.TimePlayed += Engine.DeltaTicks;
			Session.SongTimer += Engine.DeltaTicks;
			if (RoundStarted)
			{
				Time += Engine.DeltaTicks;

				// The miasma is added once: after the update that expires the counter, the counter
				// reads false and this branch is skipped.
				if (CanMiasma && miasmaCounter)
				{
					miasmaCounter.Update();
					if (!miasmaCounter)
						Session.CurrentLevel.Add(miasma = new Miasma(Miasma.Modes.Versus));
				}
			}
		}

		public virtual void OnRoundStart()
		{
			Events.Clear();
			RoundStarted = true;
		}

		/// <summary>
		/// A killerIndex of -1 means nobody got the kill. A self-kill never raises Kills but is
		/// still recorded, as DeathType.Self.
		/// </summary>
		public virtual void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause cause, Vector2 position, int killerIndex)
		{
			if (Session.CurrentLevel.KingIntro)
				Session.CurrentLevel.KingIntro.Laugh();

			if (Session.MatchSettings.Variants.GunnStyle)
				Session.CurrentLevel.Add(new GunnStyle(corpse));

			// A kill by a player that leaves at most one player alive clears an active miasma.
			if (miasma && killerIndex != -1 && FFACheckForAllButOneDead())
				miasma.Dissipate();

			if (killerIndex != -1 && killerIndex != playerIndex)
				Kills[killerIndex]++;

			if (killerIndex != -1 && !Session.CurrentLevel.IsPlayerAlive(killerIndex))
				Session.MatchStats[killerIndex].KillsWhileDead++;

			if (killerIndex != -1 && killerIndex != playerIndex)
				Session.MatchStats[killerIndex].RegisterFastestKill(Time);

			// The self check comes first, so a self-kill in team mode counts as Self, not Team.
			DeathType type = DeathType.Normal;
			if (killerIndex == playerIndex)
				type = DeathType.Self;
			else if (killerIndex != -1 && Session.MatchSettings.TeamMode &&
				Session.MatchSettings.GetPlayerAllegiance(playerIndex) == Session.MatchSettings.GetPlayerAllegiance(killerIndex))
				type = DeathType.Team;

			if (killerIndex != -1)
			{
				if (type == DeathType.Normal && Session.WasWinningAtStartOfRound(playerIndex))
					Session.MatchStats[killerIndex].WinnerKills++;
				
				if (!Session.MatchSettings.SoloMode)
				{
					// The match stat is keyed by the victim's character, while the saved stat is
					// keyed by the killer's character.
					Session.MatchStats[killerIndex].Kills.Add(type, cause, TFGame.Characters[playerIndex]);
					SaveData.Instance.Stats.Kills.Add(type, cause, TFGame.Characters[killerIndex]);
					SaveData.Instance.Stats.TotalVersusKills++;
					SaveData.Instance.Stats.RegisterVersusKill(killerIndex);
				}
			}

			// Death records are written even in solo mode.
			Session.MatchStats[playerIndex].Deaths.Add(type, cause, killerIndex == -1 ? -1 : TFGame.Characters[killerIndex]);
			SaveData.Instance.Stats.Deaths.Add(type, cause, TFGame.Characters[playerIndex]);
			if (!Session.MatchSettings.SoloMode)
				SessionStats.RegisterVersusKill(killerIndex, playerIndex, type == DeathType.Team);
		}

		/// <summary>
		/// Shuffles the spawn points and returns the number of expected players: PlayerAmount
		/// normally, or in overtime the number tied at the high score. For example, scores 5, 5 and
		/// 3 give 2.
		/// </summary>
		protected int SpawnPlayersFFA()
		{
			Vector2[] spawns = new Vector2[4];
			List<Vector2> respawns = Session.CurrentLevel.GetXMLPositions("PlayerSpawn");

			Calc.Shuffle(respawns, new Random());

			int length;
			if (!Session.IsInOvertime)
				length = TFGame.PlayerAmount;
			else
			{
				int highScore = Session.GetHighestScore();
				length = 0;
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i] && Session.Scores[i] == highScore)
						length++;
			}

			int index = 0;
			for (int i = 0; i < 4; i++)
			{
				if (Session.ShouldSpawn(i))
				{
					spawns[i] = respawns[index] + Vector2.UnitY * 2f;
					Player player = new Player(i, spawns[i], Allegiance.Neutral, Allegiance.Neutral, Session.GetPlayerInventory(i), Session.GetSpawnHatState(i), true, true, true);
					Session.CurrentLevel.Add(player);

					// 1v1 with autowrap over the center
					if (index == 0 && length == 2 && respawns[0].X != 160f)
					{
						// When the first player's point is off x 160 and its WrapMath.Opposite
						// point is also a spawn, that opposite point replaces respawns[1], the
						// second player's spot.
						Vector2 opposite = WrapMath.Opposite(respawns[0]);
						if (respawns.Contains(opposite))
							respawns[1] = opposite;
					}

					index++;
				}
			}

			return length;
		}

		protected void SpawnPlayersTeams()
		{
			// Shared TeamSpawn points split at x 160: blue uses the left list and red uses the
			// right list.
			List<Vector2> mixed = Session.CurrentLevel.GetXMLPositions("TeamSpawn");
			List<Vector2> left = Session.CurrentLevel.GetXMLPositions("TeamSpawnA");
			List<Vector2> right = Session.CurrentLevel.GetXMLPositions("TeamSpawnB");

			foreach (Vector2 pos in mixed)
			{
				if (pos.X <= 160f)
					left.Add(pos);
				else
					right.Add(pos);
			}

			// The lists are sorted first so that the shuffles depend only on the set of points,
			// not on their order in the file. Both shuffles then draw from Random instances with
			// the same seed.
			left.Sort(SortTeamSpawnsLeft);
			right.Sort(SortTeamSpawnsRight);

			int seed = new Random().Next();
			Calc.Shuffle(left, new Random(seed));
			Calc.Shuffle(right, new Random(seed));

			int index = 0;

			Player player;

			// Blue team
			for (int i = 0; i < 4; i++)
			{
				if (Session.ShouldSpawn(i) && Session.MatchSettings.Teams[i] == Allegiance.Blue)
				{
					player = new Player(i, left[index] + Vector2.UnitY * 2f, Session.MatchSettings.GetPlayerAllegiance(i), Session.MatchSettings.GetPlayerAllegiance(i), Session.GetPlayerInventory(i), Session.GetSpawnHatState(i), true, true, true);
					Session.CurrentLevel.Add(player);
					index++;
				}
			}

			// Red team
			index = 0;
			for (int i = 0; i < 4; i++)
			{
				if (Session.ShouldSpawn(i) && Session.MatchSettings.Teams[i] == Allegiance.Red)
				{
					player = new Player(i, right[index] + Vector2.UnitY * 2f, Session.MatchSettings.GetPlayerAllegiance(i), Session.MatchSettings.GetPlayerAllegiance(i), Session.GetPlayerInventory(i), Session.GetSpawnHatState(i), true, true, true);
					Session.CurrentLevel.Add(player);
					index++;
				}
			}
		}

		/// <summary>
		/// Top first, then larger X first, which is nearer the center on the left side.
		/// SortTeamSpawnsRight uses smaller X for the right side.
		/// </summary>
		private int SortTeamSpawnsLeft(Vector2 a, Vector2 b)
		{
			if (a.Y != b.Y)
				return (int)((a.Y - b.Y) * 10);
			return (int)((b.X - a.X) * 10);
		}

		private int SortTeamSpawnsRight(Vector2 a, Vector2 b)
		{
			if (a.Y != b.Y)
				return (int)((a.Y - b.Y) * 10);
			return (int)((a.X - b.X) * 10);
		}

		protected void SpawnTreasureChestsVersus()
		{
			// No chests in overtime or on levels that forbid treasure.
			if (!Session.CurrentLevel.CanSpawnTreasure || Session.IsInOvertime)
				return;

			List<Vector2> normal = Session.CurrentLevel.GetXMLPositions("TreasureChest");
			List<Vector2> big = Session.CurrentLevel.GetXMLPositions("BigTreasureChest");

			foreach (TreasureChest chest in Session.TreasureSpawner.GetChestSpawnsForLevel(normal, big))
			{
				Session.CurrentLevel.Add(chest);
			}
		}

		public void InsertCrownEvent()
		{
			// One crown flag per score slot, taken at the moment the event is logged.
			bool[] teamHasCrown = new bool[Session.Scores.Length];
			for (int i = 0; i < teamHasCrown.Length; i++)
				teamHasCrown[i] = Session.TeamHasCrown(i);
			Events.Add(new CrownChangeEvent(teamHasCrown));
		}

		public void AddScore(int scoreIndex, int add)
		{
			// Scores never go below zero. Adding -3 to a score of 1 gives 0 and logs a
			// LosePointEvent, while ScoreLost grows by 3.
			int newScore = Math.Max(0, Session.Scores[scoreIndex] + add);
			int diff = newScore - Session.Scores[scoreIndex];
			Session.Scores[scoreIndex] = newScore;

			if (diff > 0)
			{
				ScoreGained[scoreIndex] += add;
				Events.Add(new GainPointEvent(scoreIndex));
			}
			else if (diff < 0)
			{
				ScoreLost[scoreIndex] -= add;
				Events.Add(new LosePointEvent(scoreIndex));
			}
		}

		/// <summary>
		/// True only when nobody is alive, no corpse has been revived and no auto-reviving
		/// TeamReviver is still working.
		/// </summary>
		public virtual bool CoOpCheckForAllDead()
		{
			if (Session.CurrentLevel.LivingPlayers == 0)
			{
				foreach (PlayerCorpse corpse in Session.CurrentLevel[GameTags.Corpse])
					if (corpse.Revived)
						return false;
				foreach (TeamReviver tr in Session.CurrentLevel[GameTags.TeamReviver])
					if (tr.AutoRevive && !tr.Finished)
						return false;
				return true;
			}
			return false;
		}

		public bool FFACheckForAllButOneDead()
		{
			return Session.CurrentLevel.LivingPlayers <= 1;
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

		public bool TeamCheckForRoundOver(out Allegiance surviving)
		{
			// Slot 0 is Blue and slot 1 is Red, by the mapping below. Revived corpses count their
			// team as surviving.
			bool[] teams = new bool[2];
			foreach (Player player in Session.CurrentLevel.Players)
				if (!player.Dead)
					teams[(int)player.Allegiance] = true;
			foreach (PlayerCorpse corpse in Session.CurrentLevel[GameTags.Corpse])
				if (corpse.Revived)
					teams[(int)corpse.Allegiance] = true;

			// Surviving is Neutral when both teams or neither team remains, and the method returns
			// true whenever at most one team remains.
			if (teams[0] == teams[1])
				surviving = Allegiance.Neutral;
			else if (teams[0])
				surviving = Allegiance.Blue;
			else
				surviving = Allegiance.Red;

			return !teams[0] || !teams[1];
		}

		/// <summary>
		/// Always marks the win, but adds the spotlight only when the level can end. It lights two
		/// targets unless the other player is missing or is the corpse itself.
		/// </summary>
		protected void FinalKill(PlayerCorpse corpse, int otherSpotlightIndex)
		{
			Session.MatchStats[otherSpotlightIndex].GotWin = true;
			if (Session.CurrentLevel.CanEnd)
			{
				LevelEntity otherSpotlight = Session.CurrentLevel.GetPlayerOrCorpse(otherSpotlightIndex);
				if (otherSpotlight != null && otherSpotlight != corpse)
					Session.CurrentLevel.LightingLayer.SetSpotlight(corpse, otherSpotlight);
				else
					Session.CurrentLevel.LightingLayer.SetSpotlight(corpse);
			}

			FinalKillNoSpotlight();
		}

		/// <summary>
		/// Lights every present member of the winning team except the corpse, with no CanEnd check.
		/// </summary>
		protected void FinalKillTeams(PlayerCorpse corpse, Allegiance otherSpotlightTeam)
		{
			List<LevelEntity> entities = new List<LevelEntity>();

			for (int i = 0; i < 4; i++)
				if (TFGame.Players[i] && Session.MatchSettings.Teams[i] == otherSpotlightTeam)
				{
					Session.MatchStats[i].GotWin = true;
					LevelEntity entity = Session.CurrentLevel.GetPlayerOrCorpse(i);
					if (entity != null && entity != corpse)
						entities.Add(entity);
				}

			Session.CurrentLevel.LightingLayer.SetSpotlight(entities.ToArray());

			FinalKillNoSpotlight();
		}

		protected void FinalKillNoSpotlight()
		{
			Session.CurrentLevel.OrbLogic.DoSlowMoKill();
			Session.MatchSettings.LevelSystem.StopVersusMusic();
			Sounds.sfx_finalKill.Play(160f);
		}

		/// <summary>
		/// Same slow-motion kill and sound as FinalKillNoSpotlight, but the versus music keeps
		/// playing.
		/// </summary>
		protected void FinalKillNoSpotlightOrMusicStop()
		{
			Session.CurrentLevel.OrbLogic.DoSlowMoKill();
			Sounds.sfx_finalKill.Play(160f);
		}

		protected void CancelFinalKill()
		{
			Session.CurrentLevel.LightingLayer.CancelSpotlight();
			// Restarts the music using the overtime flag.
			Session.MatchSettings.LevelSystem.PlayVersusMusic(Session.WasInOvertime);
		}
	}
}
