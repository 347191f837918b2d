/*
 * Round rules for Warlord: the miasma is allowed, a VersusStart entity is added and players spawn
 * on shuffled points through SpawnPlayersFFA, chests appear at round start, and session play time
 * is counted before the base update runs.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class WarlordRoundLogic : RoundLogic
	{
		private RoundEndCounter roundEndCounter;

		public WarlordRoundLogic(Session session)
			: base(session, true)
		{
			roundEndCounter = new RoundEndCounter(session);
		}

		public override void OnUpdate()
		{
			SessionStats.TimePlayed += Engine.DeltaTicks;

			base.OnUpdate();
		}

		public override void OnLevelLoadFinish()
		{
			base.OnLevelLoadFinish();
			this.Session.CurrentLevel.Add(new VersusStart(this.Session));

			Players = SpawnPlayersFFA();
		}

		public override void OnRoundStart()
		{
			base.OnRoundStart();
			SpawnTreasureChestsVersus();
		}

		/// <summary>
		/// Deaths go straight to the base class handling.
		/// </summary>
		public override void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause cause, Vector2 position, int killerIndex)
		{
			base.OnPlayerDeath(player, corpse, playerIndex, cause, position, killerIndex);
		}
	}
}
