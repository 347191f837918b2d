/*
 * Holds per-player stats and inventories for a dark world session, indexed by player slot 0 to 3.
 * LastKnownInventories is written when a player dies or leaves a level. OnLevelComplete copies it
 * into StartOfLevelInventories, and OnContinue resets both to a default inventory built from the
 * match variants. Extra lives, continues, level tries and boss hits are also reset or rolled back
 * here.
 */
using System;
using System.Collections.Generic;

namespace TowerFall
{
	public class DarkWorldSessionState
	{
		private const int SOLO_LIVES = 3;

		public DarkWorldSessionState(Session session)
		{
			this.session = session;
			this.EnemyKills = new int[4];
			this.BestCombos = new int[4];
			this.Revives = new int[4];
			this.Deaths = new int[4];
			this.BossHits = new int[4];
			this.OldBossHits = new int[4];
			this.LastKnownInventories = new PlayerInventory[4];
			this.StartOfLevelInventories = new PlayerInventory[4];
			this.NextLevelHatStates = new Player.HatStates[4];
			// A solo player gets 3 extra lives; in co-op there are none.
			if (TFGame.PlayerAmount == 1)
				this.ExtraLives = 3;
			else
				this.ExtraLives = 0;
			// A clone is used so that the variant flags set below stay off the shared default.
			this.defaultInventory = PlayerInventory.Default.Clone();
			if (session.MatchSettings.Variants.StartWithShields.Value)
				this.defaultInventory.Shield = true;
			if (session.MatchSettings.Variants.StartWithWings.Value)
				this.defaultInventory.Wings = true;
			if (session.MatchSettings.Variants.StartWithSpeedBoots.Value)
				this.defaultInventory.SpeedBoots = true;
			if (session.MatchSettings.Variants.SingleArrow.Value)
				this.defaultInventory.Arrows = new ArrowList(1, ArrowTypes.Normal);
			for (int i = 0; i < 4; i++)
			{
				this.StartOfLevelInventories[i] = this.defaultInventory.Clone();
				this.LastKnownInventories[i] = this.defaultInventory.Clone();
				// Players who hold a co-op crown start wearing it.
				if (TFGame.CoOpCrowns[i])
					this.NextLevelHatStates[i] = Player.HatStates.Crown;
				else
					this.NextLevelHatStates[i] = Player.HatStates.Normal;
			}
		}

		public void OnPlayerDeath(Player player)
		{
			this.LastKnownInventories[player.PlayerIndex] = new PlayerInventory(player);
			// A dead player's saved inventory drops speed boots and invisibility, and their hat
			// goes back to Normal.
			this.LastKnownInventories[player.PlayerIndex].SpeedBoots = false;
			this.LastKnownInventories[player.PlayerIndex].Invisible = false;
			this.NextLevelHatStates[player.PlayerIndex] = Player.HatStates.Normal;
			this.Deaths[player.PlayerIndex]++;
		}

		public void OnPlayerExitLevel(Player player)
		{
			this.LastKnownInventories[player.PlayerIndex] = new PlayerInventory(player);
			// Shields and wings granted by variants are restored on exit, even if they were lost
			// during the level.
			if (this.defaultInventory.Shield)
				this.LastKnownInventories[player.PlayerIndex].Shield = true;
			if (this.defaultInventory.Wings)
				this.LastKnownInventories[player.PlayerIndex].Wings = true;
			this.NextLevelHatStates[player.PlayerIndex] = player.HatState;
		}

		public void OnLevelComplete()
		{
			this.LevelTries = 0;
			for (int i = 0; i < 4; i++)
			{
				this.StartOfLevelInventories[i] = this.LastKnownInventories[i].Clone();
				// An empty quiver gets one arrow; new ArrowTypes[1] holds the enum's default value
				// (0).
				if (this.StartOfLevelInventories[i].Arrows.Count == 0)
				{
					ArrowList arrows = this.StartOfLevelInventories[i].Arrows;
					ArrowTypes[] array = new ArrowTypes[1];
					arrows.AddArrows(array);
				}
				// Boss hits are snapshotted here so that OnContinue can roll them back to this
				// point.
				this.OldBossHits[i] = this.BossHits[i];
			}
		}

		public void OnContinue()
		{
			if (TFGame.PlayerAmount == 1)
				this.ExtraLives = 3;
			else
				this.ExtraLives = 0;
			this.LevelTries++;
			this.Continues++;
			for (int i = 0; i < 4; i++)
			{
				this.StartOfLevelInventories[i] = this.defaultInventory.Clone();
				this.LastKnownInventories[i] = this.defaultInventory.Clone();
				this.NextLevelHatStates[i] = Player.HatStates.Normal;
				// Boss hits scored since the last completed level are discarded.
				this.BossHits[i] = this.OldBossHits[i];
			}
		}

		public void DistributeArrows(List<ArrowTypes> arrows)
		{
			foreach (ArrowTypes arrow in arrows)
				this.DistributeArrow(arrow);
		}

		/// <summary>
		/// The arrow goes to the active player with the fewest arrows who can still take one;
		/// because the test is strict, a tie goes to the lowest slot. For example, counts of 2, 1
		/// and 1 give the arrow to slot 1. If no one can take it, the arrow is dropped.
		/// </summary>
		private void DistributeArrow(ArrowTypes arrow)
		{
			int num = 2147483647;
			int index = -1;
			for (int i = 0; i < 4; i++)
				if (TFGame.Players[i] && this.LastKnownInventories[i].Arrows.Count < num && this.LastKnownInventories[i].Arrows.CanAddArrow(arrow))
				{
					num = this.LastKnownInventories[i].Arrows.Count;
					index = i;
				}
			if (index != -1)
				this.LastKnownInventories[index].Arrows.AddArrows(new ArrowTypes[]
				{
					arrow
				});
		}

		public int ContinuesRemaining
		{
			get
			{
				// -1 stands for unlimited. For example, Hardcore after 3 continues gives 8 - 3 =
				// 5.
				switch (this.session.MatchSettings.DarkWorldDifficulty)
				{
					case DarkWorldDifficulties.Normal:
						return -1;
					case DarkWorldDifficulties.Hardcore:
						return 8 - this.Continues;
					case DarkWorldDifficulties.Legendary:
						return 5 - this.Continues;
					default:
						return -1;
				}
			}
		}

		public int ExtraLives;

		public int[] EnemyKills;

		public int[] BestCombos;

		public int[] Revives;

		public int[] Deaths;

		public int[] BossHits;

		public int[] OldBossHits;

		public int Continues;

		public long Time;

		public int LevelTries;

		public bool FinalBossTestEnd;

		public PlayerInventory[] LastKnownInventories;

		public PlayerInventory[] StartOfLevelInventories;

		public Player.HatStates[] NextLevelHatStates;

		private Session session;

		private PlayerInventory defaultInventory;
	}
}
