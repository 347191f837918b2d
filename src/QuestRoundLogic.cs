/*
 * Runs the wave-based co-op round. When the level loads it sets up lives, spawns and HUDs, and on
 * each update it runs combo timers, auto-revive countdowns and the life-stealing prompt. A death
 * does one of three things: it spends one of the player's extra lives and starts an auto-revive
 * countdown, it ends the game when CoOpCheckForAllDead finds nobody left, or it starts the
 * steal-life delay. Every revive goes through DoAutoRevive, and enemy kills come in through
 * RegisterEnemyKill.
 */
using Monocle;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System;

namespace TowerFall
{
	public class QuestRoundLogic : RoundLogic
	{
		public const int SOLO_LIVES = 5;
		public const int TEAM_LIVES = 4;

		private const int STEAL_LIFE_DELAY = 90;

		private List<Vector2> spawns;
		
		public int[] ExtraLives;
		public bool BetweenWaves;
		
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
		private TeamReviver[] revivers;
		
		private float[] autoReviveCounters;

		private float[] stealLifeCounters;
		private bool[] canStealLife;

		public QuestRoundLogic(Session session) : base(session, false)
		{
			HardcoreMode = session.MatchSettings.QuestHardcoreMode;

			// Solo play gives SOLO_LIVES to the first active slot only, while team play gives
			// TEAM_LIVES to every active slot; inactive slots keep zero, so the lifeFrom search in
			// OnUpdate never picks them.
			ExtraLives = new int[4];
			if (TFGame.PlayerAmount == 1)
			{
				for (int i = 0; i < 4; i++)
				{
					if (TFGame.Players[i])
					{
						ExtraLives[i] = SOLO_LIVES;
						break;
					}
				}
			}
			else
			{
				for (int i = 0; i < 4; i++)
					if (TFGame.Players[i])
						ExtraLives[i] = TEAM_LIVES;
			}

			EnemyKills = new int[4];
			Deaths = new int[4];
			BestCombos = new int[4];
			PlayerHUDs = new QuestPlayerHUD[4];

			playerSpawns = new Vector2[4];
			playerInventories = new PlayerInventory[4];
			comboCounters = new Counter[4];
			combos = new int[4];
			// Only active slots get an inventory and a combo counter, and OnUpdate and
			// RegisterEnemyKill touch comboCounters only for active players.
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					playerInventories[i] = PlayerInventory.Default;
					comboCounters[i] = new Counter();
				}
			}
			revivers = new TeamReviver[4];

			autoReviveCounters = new float[4];
			stealLifeCounters = new float[4];
			canStealLife = new bool[4];
		}

		public override void OnLevelLoadFinish()
		{
			base.OnLevelLoadFinish();

			for (int i = 0; i < 4; i++)
				Kills[i] = 0;
			Session.CurrentLevel.Add(new QuestControl());

			spawns = Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
			// Spawns are sorted by X, then by Y, and handed out in slot order, so the lowest
			// active slot gets the leftmost spawn.
			spawns.Sort(CompareSpawns);
			int at = 0;
			for (int i = 0; i < TFGame.Players.Length; i++)
			{
				if (TFGame.Players[i])
				{
					playerSpawns[i] = spawns[at];
					at++;
				}
			}
			Players = 0;
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					// The first HUD faces left and the second faces right; the loop stops after
					// two players.
					Session.CurrentLevel.Add(PlayerHUDs[i] = new QuestPlayerHUD(this, Players == 0 ? Facing.Left : Facing.Right, i));
					SpawnPlayer(i);
					Players += 1;
					if (Players >= 2)
						break;
				}
			}

			SaveData.Instance.Quest.Towers[Session.MatchSettings.LevelSystem.ID.X].TotalAttempts++;
		}

		public override void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause cause, Vector2 position, int killerIndex)
		{
			base.OnPlayerDeath(player, corpse, playerIndex, cause, position, killerIndex);

			Deaths[player.PlayerIndex]++;
			SaveData.Instance.Quest.Towers[Session.MatchSettings.LevelSystem.ID.X].TotalDeaths++;
			
			if (!Session.CurrentLevel.Ending)
			{
				// If the player has lives remaining, give them an automatic revive
				if (ExtraLives[playerIndex] > 0)
				{
					ExtraLives[playerIndex] -= 1;
					// OnUpdate runs this countdown down by Engine.TimeMult, and while it stays
					// positive, CoOpCheckForAllDead and WillAutoRevive treat the player as coming
					// back.
					autoReviveCounters[playerIndex] = 60f;
				}
				// If all players are out of lives, end game.
				else if (CoOpCheckForAllDead())
				{
					FinalKillNoSpotlight();
					Session.CurrentLevel.Ending = true;
					Session.CurrentLevel.Add(new QuestGameOver(this));
				}
				// Otherwise, initialize steal life counter
				else
					stealLifeCounters[playerIndex] = STEAL_LIFE_DELAY;
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			for (int i = 0; i < 4; i++)
			{
				// Do combo updating, only if theres a player and combo is set
				if (TFGame.Players[i] && combos[i] > 0)
				{
					// While the counter tests true, the combo stays alive; after that, it is
					// cleared only once the player is gone, lands or grabs a ledge, so airborne
					// kill chains keep growing.
					if (comboCounters[i])
						comboCounters[i].Update();
					// Reset on ground/ledge
					else
					{
						Player player = Session.CurrentLevel.GetPlayer(i);
						if (!player || player.OnGround || player.State == Player.PlayerStates.LedgeGrab)
							combos[i] = 0;
					}
				}

				// Auto revive runs down, if that player still lives
				if (autoReviveCounters[i] > 0f)
				{
					// The player's own life was already taken at death, so the revive draws on
					// slot i itself; an archer whose body is gone (burnt in lava) respawns at the
					// spawn instead, flashing, and the life flies there.
					autoReviveCounters[i] -= Engine.TimeMult;
					if (autoReviveCounters[i] <= 0f && !DoAutoRevive(i, i) && !Session.CurrentLevel.Ending)
					{
						Player player = SpawnPlayer(i, true);
						player.Flash(120, null);
						PlayerHUDs[i].TweenNextGemTo(player.Position, true);
					}
				}

				// Handle stealing lives
				if (canStealLife[i])
				{
					// Find the available life
					int lifeFrom = -1;
					// The life comes from the lowest slot that has one; if no slot has a life, the
					// prompt stays open.
					for (int ii = 0; ii < 4; ii++)
					{
						if (ExtraLives[ii] > 0)
						{
							lifeFrom = ii;
							break;
						}
					}

					// Check for confirm
					if (lifeFrom != -1
						&& (TFGame.PlayerInputs[i].MenuConfirm
						|| TFGame.PlayerInputs[i].MenuBack))
					{
						// A life is removed only when a reviver was actually sent, but the prompt
						// closes either way.
						if (DoAutoRevive(i, lifeFrom))
							ExtraLives[lifeFrom]--;
						canStealLife[i] = false;
					}
				}
				else if (stealLifeCounters[i] > 0f)
				{
					stealLifeCounters[i] -= Engine.TimeMult;
					if (stealLifeCounters[i] <= 0f)
						canStealLife[i] = true;
				}
			}
		}

		/// <summary>
		/// Returns true only if the level isn't ending and a TeamReviver for this player's corpse
		/// exists and isn't already auto-reviving. The HUD of lifeFrom shows the spent life, so a
		/// teammate's HUD can pay for someone else's revive.
		/// </summary>
		private bool DoAutoRevive(int playerIndex, int lifeFrom)
		{
			if (!Session.CurrentLevel.Ending)
			{
				TeamReviver sendReviver = null;
				foreach (TeamReviver reviver in Session.CurrentLevel[GameTags.TeamReviver])
				{
					if (reviver.Corpse.PlayerIndex == playerIndex)
					{
						sendReviver = reviver;
						break;
					}
				}

				if (sendReviver != null && !sendReviver.AutoRevive)
				{
					revivers[playerIndex] = sendReviver;
					PlayerHUDs[lifeFrom].SpendLife(sendReviver);
					sendReviver.AutoRevive = true;
					return true;
				}
			}
			return false;
		}

		public void RegisterEnemyKill(Vector2 at, int killerIndex, int points)
		{
			// The gauntlet counter counts every kill, including kills worth no points.
			if (GauntletCounter != null)
				GauntletCounter.Decrement();

			if (points > 0)
			{
				// Combo?
				if (killerIndex != -1 && TFGame.Players[killerIndex])
				{
					combos[killerIndex]++;
					comboCounters[killerIndex].Set(2 * 60);
					// The sound index follows the combo length and is capped, so combo 1 plays
					// index 0 and combo 9 plays index 5.
					int sfx = Math.Min(combos[killerIndex], 6) - 1;
					Sounds.sfx_enemyKill[sfx].Play(at.X, 1f);

					EnemyKills[killerIndex]++;
					BestCombos[killerIndex] = Math.Max(BestCombos[killerIndex], combos[killerIndex]);
				}
			}
		}
		
		/// <summary>
		/// Before the round starts, the three flags passed are true; after it starts, an alarm
		/// removes the indicator after 10. With jump set, the player spawns moving upward.
		/// </summary>
		public Player SpawnPlayer(int playerIndex, bool jump=false)
		{
			Player.HatStates hat = Player.HatStates.Normal;
			if (TFGame.PlayerAmount > 1 && TFGame.CoOpCrowns[playerIndex])
				hat = Player.HatStates.Crown;

			Player player = new Player(
				playerIndex,
				playerSpawns[playerIndex] + Vector2.UnitY * 2f,
				Allegiance.Blue,
				Allegiance.Neutral,
				playerInventories[playerIndex],
				hat,
				!RoundStarted,
				!RoundStarted,
				!RoundStarted
			); 
			if (RoundStarted)
				Alarm.Set(player, 10, player.RemoveIndicator, Alarm.AlarmMode.Oneshot);
			if (jump)
				player.Speed.Y = -3f;
			Session.CurrentLevel.Add<Player>(player);
			return player;
		}

		/// <summary>
		/// Any spare life or pending auto-revive keeps the game going; only after that does the
		/// base check decide.
		/// </summary>
		public override bool CoOpCheckForAllDead()
		{
			for (int i = 0; i < 4; i++)
				if (ExtraLives[i] > 0 || autoReviveCounters[i] > 0f)
					return false;
			return base.CoOpCheckForAllDead();
		}

		public bool WillAutoRevive(int playerIndex)
		{
			return autoReviveCounters[playerIndex] > 0f;
		}

		/// <summary>
		/// Orders by X, then by Y, with differences scaled by 100 before they are truncated to int.
		/// </summary>
		private int CompareSpawns(Vector2 a, Vector2 b)
		{
			if (a.X == b.X)
				return (int)((a.Y - b.Y) * 100);
			return (int)((a.X - b.X) * 100);
		}
	}
}
