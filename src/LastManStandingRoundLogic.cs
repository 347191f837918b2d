/*
 * Runs a last man standing round: players spawn free-for-all, and once at most one player or team
 * is left, the level is marked Ending. After a 90-update delay the round ends, and if exactly one
 * entry remains in Players, that player gets the round's point. A survivor already one point short
 * of the goal wins the match with that point, so the final kill is staged at the death.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class LastManStandingRoundLogic : RoundLogic
	{
		private Counter endDelay;
		private bool done;
		private bool wasFinalKill;

		public LastManStandingRoundLogic(Session session)
			: base(session, true)
		{
			endDelay = new Counter();
			endDelay.Set(90);
		}

		public override void OnLevelLoadFinish()
		{
			base.OnLevelLoadFinish();

			Session.CurrentLevel.Add(new VersusStart(Session));

			Players = SpawnPlayersFFA();
		}

		public override void OnRoundStart()
		{
			base.OnRoundStart();

			SpawnTreasureChestsVersus();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			if (RoundStarted && !done && Session.CurrentLevel.Ending && Session.CurrentLevel.CanEnd)
			{
				if (endDelay)
				{
					endDelay.Update();
					return;
				}
				done = true;
				if (Session.CurrentLevel.Players.Count == 1)
					AddScore(Session.CurrentLevel.Player.PlayerIndex, 1);
				Session.EndRound();
			}
        }

		public override void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause deathType, Vector2 position, int killerIndex)
		{
			base.OnPlayerDeath(player, corpse, playerIndex, deathType, position, killerIndex);

			if (wasFinalKill && Session.CurrentLevel.LivingPlayers == 0) // if the corpse exploded instead
			{
				CancelFinalKill();
				return;
			}

			if (CheckForAllButOneDead())
			{
				int winner = -1;
				foreach (Player p in Session.CurrentLevel[GameTags.Player])
				{
					if (!p.Dead)
					{
						winner = p.PlayerIndex;
						break;
					}
				}
				Session.CurrentLevel.Ending = true; // can end on the next frame
				// With a goal of 5, a survivor on 4 triggers the final kill, while the point
				// itself is only added in OnUpdate.
				if (winner != -1 && Session.Scores[winner] >= Session.MatchSettings.GoalScore - 1) // final kill!
				{
					wasFinalKill = true;
					FinalKill(corpse, winner);
				}
			}
		}
	}
}
