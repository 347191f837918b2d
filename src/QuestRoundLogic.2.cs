/*
 * Runs a co-op wave round for one or two players, with a shared pool of lives. The constructor
 * gives each active slot its lives, a starting inventory and a combo timer. OnLevelLoadFinish then
 * assigns sorted spawn points and spawns the players. OnPlayerDeath either ends the round or
 * starts RespawnPlayerSequence, which spends a life and places a QuestRespawnStatue at the
 * player's spawn. Enemy kills build combos that feed scores through RegisterEnemyKill and
 * AwardPoints, and OnUpdate clears a combo once its timer has lapsed and the player has landed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class QuestRoundLogic : RoundLogic
	{
		private Coroutine coroutine;
		private List<Vector2> spawns;

		public int[] Lives;
		public bool[] Respawning;
		public bool BetweenWaves;

		public int[] Scores;
		public int ScoreBonuses;
		public int[] EnemyKills;
		public int[] Deaths;
		public int[] BestCombos;

		public QuestPlayerHUD[] PlayerHUDs;
		public QuestGauntletCounter GauntletCounter;
		public bool HardcoreMode;
		public int TotalWaves;
		public int CurrentWave;

		private Vector2[] playerSpawns;
		private PlayerInventory[] playerInventories;
		private Counter[] comboCounters;
		private int[] combos;

		const int SOLO_LIVES = 5;
		const int TEAM_LIVES = 4;

		public QuestRoundLogic(Session session) : base(session, false)
		{
			coroutine = new Coroutine();
			
			Lives = new int[4];
			Respawning = new bool[4];
			Scores = new int[4];
			EnemyKills = new int[4];
			Deaths = new int[4];
			BestCombos = new int[4];
			PlayerHUDs = new QuestPlayerHUD[4];

			playerSpawns = new Vector2[4];
			playerInventories = new PlayerInventory[4];
			comboCounters = new Counter[4];
			combos = new int[4];

			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					// Two players get 4 lives each and any other count gets 5, so a pair starts
					// with 8 lives in TotalLives and a solo player with 5.
					Lives[i] = TFGame.PlayerAmount == 2 ? TEAM_LIVES : SOLO_LIVES;
					playerInventories[i] = PlayerInventory.Default;
					comboCounters[i] = new Counter();
				}
			}
		}

		public override void OnLevelLoadFinish()
		{
			base.OnLevelLoadFinish();

			for (int i = 0; i < 4; i++)
				Kills[i] = 0;
			
			Session.CurrentLevel.Add(new QuestControl());
			spawns = Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
			// Sorting by X, then by Y, puts spawns in left-to-right order. Compare scales
			// differences by 100 before truncating, so points less than 0.01 apart compare as
			// equal.
			spawns.Sort(Compare);

			// j counts only active slots, so with slots 0 and 2 active they take spawns[0] and
			// spawns[1]. The level needs at least as many PlayerSpawn points as active players, or
			// the list index throws.
			for (int i = 0, j = 0; i < TFGame.Players.Length; i++)
			{
				if (TFGame.Players[i])
				{
					playerSpawns[i] = spawns[j];
					j++;
				}
			}

			Players = 0;
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					// The first HUD added faces left and the second faces right.
					Session.CurrentLevel.Add(PlayerHUDs[i] = new QuestPlayerHUD(this, (Players == 0) ? Facing.Left : Facing.Right, i));
					SpawnPlayer(i);
					Players++;

					// Spawning stops after two players, even if more slots are active.
					if (Players >= 2)
						break;
				}
			}

			// Stats Tracking
			SaveData.Instance.Quest.Towers[Session.MatchSettings.LevelSystem.ID.X].TotalAttempts += 1;
		}

		public override void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause cause, Vector2 position, int killerIndex)
		{
			base.OnPlayerDeath(player, corpse, playerIndex, cause, position, killerIndex);

			// Stats Tracking
			SaveData.Instance.Quest.Towers[Session.MatchSettings.LevelSystem.ID.X].TotalDeaths += 1;
			Deaths[playerIndex] += 1;

			// A player who dies with no arrows comes back with one normal arrow; otherwise they
			// keep the arrows held at death. SpawnPlayer hands out this inventory on the next
			// spawn.
			if (player.Arrows.Count == 0)
				playerInventories[playerIndex] = new PlayerInventory(new ArrowList(1, ArrowTypes.Normal));
			else
				playerInventories[playerIndex] = new PlayerInventory(player.Arrows);

			if (!Session.CurrentLevel.Ending)
			{
				// With the pool empty, the round ends only when nobody is alive or respawning. In
				// two-player rounds it also waits until the gap between waves is over, while a
				// solo player loses at once.
				if (TotalLives == 0)
				{
					if (Session.CurrentLevel.LivingPlayers == 0 && !AnyPlayersRespawning && (!BetweenWaves || TFGame.PlayerAmount == 1))
					{
						Session.CurrentLevel.Ending = true;
						Session.CurrentLevel.OrbLogic.EndSlow();
						FinalKillNoSpotlight();
						Session.CurrentLevel.Add(new QuestGameOver(this));
					}
				}
				else if (!Respawning[playerIndex])
					Session.CurrentLevel.Add(new CoroutineEntity(RespawnPlayerSequence(playerIndex)));
			}

			if (Session.CurrentLevel.KingIntro)
				Session.CurrentLevel.KingIntro.Laugh();
		}

		bool AnyPlayersRespawning
		{
			get
			{
				foreach (bool r in Respawning)
					if (r)
						return true;
				return false;
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			if (coroutine.Active)
				coroutine.Update();

			for (int i = 0; i < 4; i++)
			{
				// Slots that are inactive have no combo counter, so the TFGame.Players check must
				// come first. Once the counter no longer tests true, the combo survives only while
				// the player stays airborne and is not grabbing a ledge.
				if (TFGame.Players[i] && combos[i] > 0)
				{
					if (comboCounters[i])
						comboCounters[i].Update();
					else
					{
						var player = Session.CurrentLevel.GetPlayer(i);
						if (!player || player.OnGround || player.State == Player.PlayerStates.LedgeGrab)
							combos[i] = 0;
					}
				}
			}
		}

		public void RegisterEnemyKill(Vector2 at, int killerIndex, int points)
		{
			// The gauntlet counter drops on every call, even for kills worth no points or with no
			// player as killer.
			if (GauntletCounter != null)
			{
				GauntletCounter.Decrement();
			}

			if (points <= 0)
				return;
			
			if (killerIndex != -1 && TFGame.Players[killerIndex])
			{
				combos[killerIndex]++;
				comboCounters[killerIndex].Set(2 * 60);

				// The multiplier is the combo minus one, capped at 5. For example, the third kill
				// of a 100-point enemy scores 100 + 2 * 100 = 300. The multiplier also indexes
				// sfx_enemyKill, so that array needs six entries.
				int multiplier = Math.Min(combos[killerIndex], 6) - 1;
				int pts = points + multiplier * 100;
				Scores[killerIndex] += pts;

				var popup = Cache.Create<QuestScorePopup>();
				popup.Init(at, pts, TFGame.Characters[killerIndex]);
				Session.CurrentLevel.Add(popup);

				Sounds.sfx_enemyKill[multiplier].Play(at.X);

				// Stats Tracking
				EnemyKills[killerIndex] += 1;
				BestCombos[killerIndex] = Math.Max(BestCombos[killerIndex], combos[killerIndex]);
			}
		}

		public void AwardPoints(Vector2 at, int killerIndex, int points)
		{
			// Points with no killer (-1) or for an inactive slot are dropped.
			if (killerIndex == -1 || !TFGame.Players[killerIndex])
				return;

			var popup = Cache.Create<QuestScorePopup>();
			popup.Init(at, points, TFGame.Characters[killerIndex]);
			Session.CurrentLevel.Add(popup);

			Scores[killerIndex] += points;
		}

		public Player SpawnPlayer(int playerIndex, bool jump = false)
		{
			// The player appears 2 units below the spawn point. The last argument is true only
			// before the round starts; after that, the indicator is removed 10 later by an alarm.
			Player player = new Player(playerIndex, playerSpawns[playerIndex] + Vector2.UnitY * 2, Allegiance.Blue, Allegiance.Neutral, playerInventories[playerIndex], Player.HatState.Normal, !RoundStarted);
			if (RoundStarted)
				Alarm.Set(player, 10, player.RemoveIndicator);

			if (jump)
				player.Speed.Y = -3f;
			
			Session.CurrentLevel.Add(player);
			return player;
		}

		public void TryForcedRespawn()
		{
			// This runs only in two-player rounds. A partner with no personal lives who is absent
			// from the level gets a statue without spending any life.
			if (TFGame.PlayerAmount == 2 && !Session.CurrentLevel.Ending)
			{
				for (int i = 0; i < 4; i++)
				{
					if (TFGame.Players[i] && Lives[i] == 0 && !Respawning[i] && Session.CurrentLevel.GetPlayer(i) == null)
					{
						Respawning[i] = true;
						Session.CurrentLevel.Add(new QuestRespawnStatue(playerSpawns[i] + Vector2.UnitY * 10, this, i));
					}
				}
			}
		}

		bool LevelContainsPlayerStatue(int playerIndex)
		{
			foreach (QuestRespawnStatue statue in Session.CurrentLevel.Layers[0].GetList<QuestRespawnStatue>())
				if (statue.PlayerIndex == playerIndex)
					return true;
			return false;
		}

		IEnumerator RespawnPlayerSequence(int playerIndex)
		{
			// The sequence waits 30 before deciding, which lets a statue added meanwhile stop it
			// at the next check.
			yield return 30;
			
			// While the player has personal lives, one is spent and, after 60, a statue is added
			// at their spawn.
			if (Lives[playerIndex] > 0)
			{
				if (LevelContainsPlayerStatue(playerIndex))
					yield break;
				
				Respawning[playerIndex] = true;
				Lives[playerIndex]--;
				Sounds.sfx_respawn1Gem.Play(160);
				PlayerHUDs[playerIndex].TweenNextGemTo(playerSpawns[playerIndex], true);

				yield return 60;

				Session.CurrentLevel.Add(new QuestRespawnStatue(playerSpawns[playerIndex] + (Vector2.UnitY * 10), this, playerIndex));

				yield break;
			}
			else
				yield return 60;

			// Out of personal lives, the player may press confirm while the pool still holds
			// lives. This borrows a life from the lowest slot that has one, and the gem tweens
			// from that teammate's HUD to this player's spawn. The loop checks again every frame
			// and stops once the pool is empty or a statue for this player exists.
			while (TotalLives > 0 && !LevelContainsPlayerStatue(playerIndex))
			{
				if (TFGame.PlayerInputs[playerIndex].MenuConfirm)
				{
					Respawning[playerIndex] = true;

					for (int i = 0; i < 4; i++)
					{
						if (Lives[i] > 0)
						{
							Lives[i]--;
							Sounds.sfx_respawn1Gem.Play(160);
							PlayerHUDs[i].TweenNextGemTo(playerSpawns[playerIndex], true);
							break;
						}
					}

					yield return 60;
					
					Session.CurrentLevel.Add(new QuestRespawnStatue(playerSpawns[playerIndex] + (Vector2.UnitY * 10), this, playerIndex));

					yield break;
				}
				else
					yield return 0;
			}
		}

		public int TotalLives
		{
			get
			{
				int count = 0;
				for (int i = 0; i < 4; i++)
					count += Lives[i];
				return count;
			}
		}

		public int TotalScore
		{
			get
			{
				// ScoreBonuses count toward the total without belonging to any player.
				int score = ScoreBonuses;
				for (int i = 0; i < 4; i++)
					score += Scores[i];
				return score;
			}
		}

		private int Compare(Vector2 a, Vector2 b)
		{
			if (a.X == b.X)
				return (int)((a.Y - b.Y) * 100);
			return (int)((a.X - b.X) * 100);
		}
	}
}
