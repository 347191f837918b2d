/*
 * Runs a headhunter round: players spawn free-for-all, each kill gives the killer a point, and
 * each self or killer-less death costs the victim one. Deaths decide when the level is Ending and
 * whether to stage the final kill, either when one player or team is left or when a leader can no
 * longer be caught. OnUpdate then waits out a 90-update delay and ends the round once. A later
 * death that leaves no match winner undoes the final kill and restarts the delay.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class HeadhuntersRoundLogic : RoundLogic
	{
		public const int MATCH_END_DELAY = 90;

		private Counter endDelay;
		private bool done;
		private bool wasFinalKill;

		public HeadhuntersRoundLogic(Session session)
			: base(session, true)
		{
			endDelay = new Counter();
			endDelay.Set(MATCH_END_DELAY);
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

			// Waits until the level is Ending and allowed to end, then counts endDelay down one
			// step per update; done makes sure EndRound is called only once.
			if (RoundStarted && !done && Session.CurrentLevel.Ending && Session.CurrentLevel.CanEnd)
			{
				if (endDelay)
				{
					endDelay.Update();
					return;
				}
				done = true;
				Session.EndRound();
			}
        }

		public override void OnPlayerDeath(Player player, PlayerCorpse corpse, int playerIndex, DeathCause deathType, Vector2 position, int killerIndex)
		{
			base.OnPlayerDeath(player, corpse, playerIndex, deathType, position, killerIndex);

			// Scores
			if (killerIndex == playerIndex || killerIndex == -1)
				AddScore(playerIndex, -1);
			else if (killerIndex != -1)
				AddScore(killerIndex, 1);

			int winner = Session.GetWinner();

			if (wasFinalKill && winner == -1) // if the corpse exploded instead
			{
				wasFinalKill = false;
				Session.CurrentLevel.Ending = false;
				CancelFinalKill();
				endDelay.Set(MATCH_END_DELAY);
			}

			if (CheckForAllButOneDead())
			{
				Session.CurrentLevel.Ending = true; // can end on the next frame
				if (winner != -1 && !wasFinalKill)
				{
					wasFinalKill = true;
					FinalKill(corpse, winner);
				}
            }
			else if (!wasFinalKill && SaveData.Instance.Options.HeadHuntersCanEndEarly && winner != -1 && !OtherPlayerCouldWin(winner))
			{
				Session.CurrentLevel.Ending = true; // can end on the next frame
				wasFinalKill = true;
				FinalKill(corpse, winner);
			}
		}

		private bool OtherPlayerCouldWin(int playerIndex)
		{
			// Another player could still win unless the leader has reached the goal and leads
			// outright. Otherwise a living rival counts if it is within living players minus one
			// of the top score: with a top of 5 and 3 alive the threshold is 3, so a rival on 3
			// keeps the round open.
			if (Session.Scores[playerIndex] < Session.MatchSettings.GoalScore || Session.GetScoreLead(playerIndex) <= 0)
				return true;

			int thresholdScore = Session.GetHighestScore() - (Session.CurrentLevel.LivingPlayers - 1);
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i] && i != playerIndex)
				{
					Player player = Session.CurrentLevel.GetPlayer(i);
					if (player != null && !player.Dead && Session.Scores[i] >= thresholdScore)
						return true;
				}
			}
			return false;
		}
	}
}
