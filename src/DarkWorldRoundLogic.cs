/*
 * Runs the co-op round flow for this mode: it places up to four players on sorted spawn points
 * when the level loads, keeps per-player kill combos, and turns a fully dead party into either a
 * delayed automatic revive paid for with an extra life or a game-over screen. OnPlayerDeath starts
 * autoReviveCounter, OnUpdate counts it down and calls DoAutoRevive, and that method either gives
 * a TeamReviver REVIVE_TIMEOUT frames or falls through to ForceGameOver. RegisterEnemyKill raises
 * the combo arrays, and OnUpdate clears them once a player lands.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class DarkWorldRoundLogic : RoundLogic
	{
		/// <summary>
		/// Frames, scaled by Engine.TimeMult, between the whole party dying and DoAutoRevive
		/// running.
		/// </summary>
		public const int REVIVE_DELAY = 60;
		/// <summary>
		/// 360 frames for a claimed TeamReviver to finish before ForceGameOver runs.
		/// </summary>
		public const int REVIVE_TIMEOUT = 6 * 60;

		public DarkWorldControl Control { get; private set; }

		public int BossHealth;
		public int MaxBossHealth;
		public bool BossFinished;

		/// <summary>
		/// Combo length per player slot 0 to 3, paired with comboCounters, which RegisterEnemyKill
		/// sets to 120 frames on each kill.
		/// </summary>
		private int[] combos;
		private Counter[] comboCounters;
		private TeamReviver reviver;
		private float autoReviveCounter;
		private float reviverTimeoutCounter;
		
		public DarkWorldRoundLogic(Session session)
			: base(session, false)
		{
			combos = new int[4];
			comboCounters = new Counter[4];
			for (int i = 0; i < 4; i++)
				comboCounters[i] = new Counter();
		}

		public override void OnLevelLoadFinish()
		{
			base.OnLevelLoadFinish();
			this.Session.CurrentLevel.Add(new DarkWorldHUD(this));
			this.Session.CurrentLevel.Add(Control = new DarkWorldControl());
			List<Vector2> respawns = this.Session.CurrentLevel.GetXMLPositions("PlayerSpawn");
			// Players take respawns[0], respawns[1] and so on in slot order, skipping empty slots,
			// so CompareSpawns decides who gets which point.
			respawns.Sort(CompareSpawns);

			Players = 0;
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					Player player = new Player(
						i, respawns[Players] + Vector2.UnitY * 2f,
						Allegiance.Blue, Allegiance.Neutral,
						Session.DarkWorldState.StartOfLevelInventories[i], Session.DarkWorldState.NextLevelHatStates[i],
						true, true, true
					);
					Session.CurrentLevel.Add(player);
					Players++;
					if (Players >= 4)
						break;
				}
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();

			// The run timer only advances between round start and the level starting to end.
			if (RoundStarted && !this.Session.CurrentLevel.Ending)
				this.Session.DarkWorldState.Time += Engine.DeltaTicks;

			for (int i = 0; i < 4; i++)
				if (TFGame.Players[i] && combos[i] > 0)
				{
					// While the window runs it just ticks. After it expires the combo stays alive
					// as long as the player is airborne and not ledge-grabbing, so a chain of
					// kills in mid-air can outlast 120 frames.
					if (comboCounters[i])
						comboCounters[i].Update();
					else
					{
						Player player = Session.CurrentLevel.GetPlayer(i);
						if (!player || player.OnGround || player.State == Player.PlayerStates.LedgeGrab)
							combos[i] = 0;
					}
				}

			if (autoReviveCounter > 0f)
			{
				autoReviveCounter -= Engine.TimeMult;
				if (autoReviveCounter <= 0f)
					DoAutoRevive();
			}

			// Once the reviver finishes, this timeout stops counting and never forces a game over.
			if (reviverTimeoutCounter > 0f && reviver != null && !reviver.Finished)
			{
				reviverTimeoutCounter -= Engine.TimeMult;
				if (reviverTimeoutCounter <= 0f)
				{
					reviver.AutoRevive = false;
					ForceGameOver();
				}
			}
		}

		/// <summary>
		/// Needs a first player and a TeamReviver on layer 0. Spending the life and setting
		/// AutoRevive makes CoOpCheckForAllDead return false until that reviver finishes.
		/// </summary>
		private void DoAutoRevive()
		{
			if (TFGame.FirstPlayer != -1)
			{
				reviver = Session.CurrentLevel.Layers[0].GetFirst<TeamReviver>();
				if (reviver != null)
				{
					Session.DarkWorldState.ExtraLives--;
					Session.CurrentLevel.Layers[3].GetFirst<DarkWorldHUD>().SpendLife(reviver);
					reviver.AutoRevive = true;
					reviverTimeoutCounter = REVIVE_TIMEOUT;
					return;
				}
			}
			ForceGameOver();
		}

		private void ForceGameOver()
		{
			Session.CurrentLevel.Layers[3].GetFirst<DarkWorldHUD>().LoseLives();
			Session.CurrentLevel.Ending = true;
			Session.CurrentLevel.Add(new DarkWorldGameOver(this));
		}

		public override void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause cause, Vector2 position, int killerIndex)
		{
			base.OnPlayerDeath(player, corpse, playerIndex, cause, position, killerIndex);

			// Deaths are tallied per tower, indexed by the level system's ID.X.
			SaveData.Instance.DarkWorld.Towers[Session.MatchSettings.LevelSystem.ID.X].Deaths++;

			Session.DarkWorldState.OnPlayerDeath(player);

			// Coop all dead but we check if the revive has been entered
			if (!Control.PlayerEnteredPortal &&!this.Session.CurrentLevel.Ending && CoOpCheckForAllDead())
			{
				// With lives left, the revive waits REVIVE_DELAY frames. Otherwise the game ends
				// now, and the music is stopped only when no continues remain.
				if (Session.DarkWorldState.ExtraLives > 0)
					autoReviveCounter = REVIVE_DELAY;
				else
				{
					if (Session.DarkWorldState.ContinuesRemaining == 0)
						FinalKillNoSpotlight();
					else
						FinalKillNoSpotlightOrMusicStop();
					Session.CurrentLevel.Ending = true;
					Session.CurrentLevel.Add(new DarkWorldGameOver(this));
				}
			}
		}

		/// <summary>
		/// Same all-dead test as OnPlayerDeath, but it never tries a revive.
		/// </summary>
		public void CheckForGameOver()
		{
			// Coop all dead but we check if the revive has been entered
			if (!Control.PlayerEnteredPortal && !this.Session.CurrentLevel.Ending && CoOpCheckForAllDead())
			{
				Session.CurrentLevel.Ending = true;
				Session.CurrentLevel.Add(new DarkWorldGameOver(this));
			}
		}
		
		public void EnterBossMode()
		{
			int health = 0;
			// Sums MaxHealth over every boss-tagged entity, so two bosses with 20 each give 40 for
			// both BossHealth and MaxBossHealth.
			foreach (DarkWorldBoss boss in Session.CurrentLevel[GameTags.DarkWorldBoss])
				health += boss.MaxHealth;

			MaxBossHealth = health;
			BossHealth = health;

			Session.CurrentLevel.Layers[3].GetFirst<DarkWorldHUD>().EnterBossMode();
		}

		public void RegisterEnemyKill(Vector2 at, int killerIndex, int points)
		{
			if (points > 0)
			{
				if (killerIndex != -1 && TFGame.Players[killerIndex])
				{
					combos[killerIndex]++;
					comboCounters[killerIndex].Set(2 * 60);

					// Combo 1 plays sound 0, and combos of 6 or more all play sound 5.
					int snd = Math.Min(combos[killerIndex], 6) - 1;
					Sounds.sfx_enemyKill[snd].Play(at.X);

					Session.DarkWorldState.EnemyKills[killerIndex]++;
					Session.DarkWorldState.BestCombos[killerIndex] = Math.Max(Session.DarkWorldState.BestCombos[killerIndex], combos[killerIndex]);
				}
			}
		}

		private int CompareSpawns(Vector2 a, Vector2 b)
		{
			// With fewer than three players, smaller Y sorts first and ties put the point farther
			// from x 161 first. For example, x 100 against x 150 gives (11 - 61) * 100 = -5000, so
			// x 100 comes first. With three or more players, points sort left to right and ties
			// sort by smaller Y.
			if (TFGame.PlayerAmount < 3)
			{
				if (a.Y == b.Y)
					return (int)((Math.Abs(b.X - 161) - Math.Abs(a.X - 161)) * 100);
				return (int)((a.Y - b.Y) * 100);
			}
			else
			{
				if (a.X == b.X)
					return (int)((a.Y - b.Y) * 100);
				return (int)((a.X - b.X) * 100);
			}
		}
	}
}
