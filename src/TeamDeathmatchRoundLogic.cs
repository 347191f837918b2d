/*
 * Runs a team deathmatch round: both teams spawn on their sides, and once a team has no living
 * (or revived) archer the level is marked Ending. After the end counter runs out the surviving
 * team gets the round's point. A team already one point short of the goal wins the match with
 * that point, so the final kill is staged at the death. A revive during the wait puts the round
 * back in play.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TeamDeathmatchRoundLogic : RoundLogic
	{
		private RoundEndCounter roundEndCounter;
		private bool done;
		private bool wasFinalKill;

		public TeamDeathmatchRoundLogic(Session session)
			: base(session, true)
		{
			roundEndCounter = new RoundEndCounter(session);
		}

		public override void OnLevelLoadFinish()
		{
			base.OnLevelLoadFinish();

			Session.CurrentLevel.Add(new VersusStart(Session));

			SpawnPlayersTeams();
			Players = 0;
			for (int i = 0; i < 4; i++)
				if (Session.ShouldSpawn(i))
					Players++;
		}

		public override void OnRoundStart()
		{
			base.OnRoundStart();

			SpawnTreasureChestsVersus();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			if (!RoundStarted || done || !Session.CurrentLevel.Ending)
				return;

			Allegiance surviving;
			if (!TeamCheckForRoundOver(out surviving))
			{
				// Someone was revived, so both teams are standing again.
				Session.CurrentLevel.Ending = false;
				roundEndCounter.Reset();
				if (wasFinalKill)
				{
					wasFinalKill = false;
					CancelFinalKill();
				}
				return;
			}

			if (!Session.CurrentLevel.CanEnd)
				return;
			roundEndCounter.Update();
			if (!roundEndCounter.Finished)
				return;

			done = true;
			if (surviving != Allegiance.Neutral)
				AddScore((int)surviving, 1);
			Session.EndRound();
		}

		public override void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause deathType, Vector2 position, int killerIndex)
		{
			base.OnPlayerDeath(player, corpse, playerIndex, deathType, position, killerIndex);

			if (wasFinalKill && Session.CurrentLevel.LivingPlayers == 0) // both teams fell
			{
				CancelFinalKill();
				return;
			}

			Allegiance surviving;
			if (TeamCheckForRoundOver(out surviving))
			{
				Session.CurrentLevel.Ending = true;
				if (!wasFinalKill && surviving != Allegiance.Neutral && Session.Scores[(int)surviving] >= Session.MatchSettings.GoalScore - 1)
				{
					wasFinalKill = true;
					FinalKillTeams(corpse, surviving);
				}
			}
		}
	}
}
