/*
 * Holds the fixed table of end-of-match versus awards and decides which players get which awards.
 * Initialize builds the table, numbers each entry by its position and must run before GetAwards.
 * GetAwards stores the match stats in shared static fields, then calls AssignAward once per award
 * to grant it to the clear leader. It then settles ties, trims each player to three awards while
 * keeping high-priority ones, and gives the consolation prize to anyone left empty. Finally it
 * records the results in the save data and checks the awards unlock.
 */
using System;
using System.Collections.Generic;
using Monocle;

namespace TowerFall
{
	public static class VersusAwards
	{

		/// <summary>
		/// The full award table, in ID order; null until Initialize runs.
		/// </summary>
		public static AwardInfo[] Awards 
		{
			get { return awards; }
			private set { awards = value; }
		}


		/// <summary>
		/// Cap enforced after ties are settled, except that high-priority awards are never dropped
		/// to meet it.
		/// </summary>
		private const int MAX_AWARDS_PER_PLAYER = 3;
		private static AwardInfo consolationPrize;
		/// <summary>
		/// Per-player award lists for the match being scored, indexed by player slot 0 to 3; a slot
		/// is null when that player is absent. Only set during GetAwards.
		/// </summary>
		private static List<AwardInfo>[] playerAwards;
		/// <summary>
		/// Stats passed to GetAwards, kept here so AssignAward can rate each player without taking
		/// them as a parameter.
		/// </summary>
		private static MatchStats[] playerStats;
		private static AwardInfo[] awards;

		public static void Initialize()
		{
			// Position in this array becomes the award ID, which indexes the saved award counters,
			// so inserting or reordering entries shifts which saved counter each award increments.
			Awards = new[]
			{
				new AwardInfo 
				{	
					Name = "Most Lethal",
					WinBy = 2,
					Rater = (s, p) => s.Kills.Kills,
					CanAward = (s, p) => s.Mode != Modes.HeadHunters && TFGame.PlayerAmount > 2
				},
				new AwardInfo
				{
					Name = "Bubble Breaker Award",
					WinBy = 1,
					Rater = (s, p) => s.ShieldsBroken
				},
				new AwardInfo
				{
					Name = "Quick Draw Award",
					Rater = (s, p) => {
						// A faster kill must rate higher, so the tick count is subtracted from
						// all-ones; the result works out to ulong.MaxValue minus FastestKill.
						// Kills slower than three seconds, or a zero time, rate 0.
						return (s.FastestKill <= TimeSpan.FromSeconds(3).Ticks && s.FastestKill > 0) ? (ulong)(-1 - s.FastestKill) : 0;
					}
				},
				new AwardInfo
				{
					Name = "Most Devious",
					Rater = (s, p) => {
						// Arrow wraps count double; for example, 3 arrow wraps plus 4 body wraps
						// gives 10, which just reaches the threshold.
						uint i = s.ArrowScreenWraps * 2 + s.ScreenWraps;
						return (i >= 10) ? i : 0;
					}
				},
				new AwardInfo
				{
					Name = "Most Vindictive",
					WinBy = 3,
					Rater = (s, p) => s.KillsWhileDead
				},
				new AwardInfo
				{
					Name = "Greediest",
					WinBy = 2,
					Rater = (s, p) => s.TreasuresTaken
				},
				new AwardInfo
				{
					Name = "Late To The Party Award",
					Rater = (s, p) => s.SurvivedWithNoKills,
					CanAward = (s, p) => TFGame.PlayerAmount > 2 && s.Mode != Modes.LastManStanding
				},
				new AwardInfo
				{
					Name = "Mostly Harmless",
					WinBy = 1,
					Rater = (s, p) => s.Kills.Kills < 3 ? ulong.MaxValue - s.Kills.Kills : 0,
					CanAward = (s, p) => TFGame.PlayerAmount > 2
				},
				new AwardInfo
				{
					Name = "Most Prepared",
					WinBy = 3,
					Rater = (s, p) => s.ArrowsCollected
				},
				new AwardInfo
				{
					Name = "Least Prepared",
					Rater = (s, p) => s.ArrowsCollected < 8 ? ulong.MaxValue - s.ArrowsCollected : 0
				},
				new AwardInfo
				{
					Name = "Most Trigger-Happy",
					WinBy = 3,
					Rater = (s, p) => s.SpamShots >= 5 ? s.SpamShots : 0
				},
				new AwardInfo
				{
					Name = "Worst Accounting",
					Rater = (s, p) => s.FailedShots
				},
				new AwardInfo
				{
					Name = "Who Needs Arrows?",
					WinBy = 2,
					Rater = (s, p) => s.Kills.JumpedOnKills >= 4 ? s.Kills.JumpedOnKills : 0
				},
				new AwardInfo
				{
					Name = "Marksmanship Award",
					Rater = (s, p) => s.ArrowsShot >= 5 ? (ulong)((float)s.Kills.ArrowKills / (float)s.ArrowsShot * 1000f) : 0
				},
				new AwardInfo
				{
					Name = "Longest Shot",
					Rater = (s, p) => s.LongestShot >= 30 ? (ulong)s.LongestShot : 0
				},
				new AwardInfo
				{
					Name = "Pickpocket Award",
					WinBy = 2,
					Rater = (s, p) => s.ArrowsStolen
				},
				new AwardInfo
				{
					Name = "Happy Accident Award",
					Rater = (s, p) => s.DroppedArrowKills
				},
				new AwardInfo
				{
					Name = "Most Regal",
					WinBy = 1,
					Rater = (s, p) => s.CrownSpawns,
					CanAward = (s, p) => !s.TeamMode && TFGame.PlayerAmount > 2
				},
				new AwardInfo
				{
					Name = "Regicide Award",
					Rater = (s, p) => s.WinnerKills,
					CanAward = (s, p) => TFGame.PlayerAmount > 2
				},
				new AwardInfo
				{
					Name = "Fetal Position Award",
					Rater = (s, p) => s.DuckFrames >= 300 ? (ulong)s.DuckFrames : 0
				},
				new AwardInfo
				{
					Name = "Cannonball Award",
					Rater = (s, p) => s.FastFallFrames >= 180 ? (ulong)s.FastFallFrames : 0
				},
				new AwardInfo
				{
					Name = "Koala Award",
					Rater = (s, p) => s.LedgeFrames >= 300 ? (ulong)s.LedgeFrames : 0
				},
				new AwardInfo
				{
					Name = "Koala Hunter Award",
					Rater = (s, p) => s.LedgeGrabbedKills >= 2 ? s.LedgeGrabbedKills : 0
				},
				new AwardInfo
				{
					Name = "Most Evasive",
					Rater = (s, p) => s.Dodges
				},
				new AwardInfo
				{
					Name = "Most Zen",
					Rater = (s, p) => s.ArrowsCaught
				},
				new AwardInfo
				{
					Name = "Least Composed",
					Rater = (s, p) => s.DeathsDuringDodgeCooldown >= 3 ? s.DeathsDuringDodgeCooldown : 0
				},
				new AwardInfo
				{
					Name = "Artless Dodger Award",
					Rater = (s, p) => s.DodgesTooLate >= 3 ? s.DodgesTooLate : 0
				},
				new AwardInfo
				{
					Name = "Most Twitchy",
					Rater = (s, p) => s.GracePeriodCatches >= 2 ? s.GracePeriodCatches : 0
				},
				new AwardInfo
				{
					Name = "Most Takebacks",
					Rater = (s, p) => s.OwnArrowsCaught
				},
				new AwardInfo
				{
					Name = "Super Booper",
					Rater = (s, p) => s.DodgeStomps >= 3 ? s.DodgeStomps : 0,
				},
				new AwardInfo
				{
					Name = "Speed of Light Award",
					Rater = (s, p) => s.HyperArrowKills
				},
				new AwardInfo
				{
					Name = "Hyper Booper",
					Rater = (s, p) => s.HyperStomps
				},
				new AwardInfo
				{
					Name = "Hyper Martyr Award",
					Rater = (s, p) => s.HyperDeaths
				},
				new AwardInfo
				{
					Name = "Too Fast Too Furious",
					Rater = (s, p) => s.HyperSelfKills
				},
				new AwardInfo
				{
					Name = "Turncloak Award",
					Rater = (s, p) => s.Kills.TeamKills,
					CanAward = (s, p) => s.TeamMode
				},
				new AwardInfo
				{
					Name = "Damage Control Award",
					Rater = (s, p) => s.TeamArrowCatches,
					CanAward = (s, p) => s.TeamMode
				},
				new AwardInfo
				{
					Name = "Reanimator Award",
					Rater = (s, p) => s.Revives >= 3 ? s.Revives : 0,
					CanAward = (s, p) => s.TeamMode
				},
				new AwardInfo
				{
					Name = "Most Reckless",
					Rater = (s, p) => s.Kills.SelfKills >= 2 ? s.Kills.SelfKills : 0,
					WinBy = 1
				},
				new AwardInfo
				{
					Name = "Most Compressed",
					Rater = (s, p) => s.Deaths.SquishKills
				},
				new AwardInfo
				{
					Name = "Gravedigger Award",
					Rater = (s, p) => s.CrushOthersKills
				},
				new AwardInfo
				{
					Name = "Special Delivery Award",
					Rater = (s, p) => s.BombTrapKills
				},
				new AwardInfo
				{
					Name = "Nerves Of Steel Award",
					Rater = (s, p) => s.KillsDuringMiasma
				},
				new AwardInfo
				{
					Name = "Most Fashionable",
					Rater = (s, p) => s.HatsPickedUp
				},
				new AwardInfo
				{
					Name = "Usurper Award",
					Rater = (s, p) => s.CrownsPickedUp
				},
				new AwardInfo
				{
					Name = "William Tell Award",
					Rater = (s, p) => s.HatsShotOff >= 3 ? s.HatsShotOff : 0
				},
				new AwardInfo
				{
					Name = "Bottle Rocket Award",
					Rater = (s, p) => s.ExplosionsSurvived >= 3 ? s.ExplosionsSurvived : 0
				},
				new AwardInfo
				{
					Name = "Double Kill",
					Rater = (s, p) => s.BombMultiKill == 2 ? 1ul : 0,
					CanAward = (s, p) => TFGame.PlayerAmount > 2,
					HighPriority = true,
					CanTie = true
				},
				new AwardInfo
				{
					Name = "Triple Kill",
					Rater = (s, p) => s.BombMultiKill == 3 ? 1ul : 0,
					CanAward = (s, p) => TFGame.PlayerAmount > 2,
					HighPriority = true,
					CanTie = true
				},
				new AwardInfo
				{
					Name = "Bomb Squad Award",
					Rater = (s, p) => s.BombsDefused
				},
				new AwardInfo
				{
					Name = "Cause And Effect Award",
					Rater = (s, p) => s.SelfLaserKills
				},
				new AwardInfo
				{
					Name = "Bank Shot Award",
					Rater = (s, p) => s.MostBouncesLaserKill > 1 ? s.MostBouncesLaserKill : 0
				},
				new AwardInfo
				{
					Name = "Green Thumb Award",
					Rater = (s, p) => s.Kills.BramblesKills,
					WinBy = 2
				},
				new AwardInfo
				{
					Name = "X-Ray Vision Award",
					Rater = (s, p) => s.DrillHits >= 3 ? s.DrillHits : 0
				},
				new AwardInfo
				{
					Name = "Most Conductive",
					Rater = (s, p) => s.Kills.ShockKills
				},
				new AwardInfo
				{
					Name = "Right Angle Award",
					Rater = (s, p) => s.MostBoltTurns >= 2 ? s.MostBoltTurns : 0
				},
				new AwardInfo
				{
					Name = "Mastermind Award",
					Rater = (s, p) => s.TriggerBombKills >= 2 ? s.TriggerBombKills : 0
				},
				new AwardInfo
				{
					Name = "Web of Lies Award",
					Rater = (s, p) => s.TriggerBombsLost
				},
				new AwardInfo
				{
					Name = "Prism Warden Award",
					Rater = (s, p) => s.EnemyInPrismKills >= 2 ? s.EnemyInPrismKills : 0
				},
				new AwardInfo
				{
					Name = "Caged Animal Award",
					Rater = (s, p) => s.SelfInPrismKills >= 2 ? s.SelfInPrismKills : 0
				},
				new AwardInfo
				{
					Name = "Ally Oop Award",
					Rater = (s, p) => s.EnemyInTeamPrismKills,
					CanAward = (s, p) => s.TeamMode
				},
				new AwardInfo
				{
					Name = "From The Grave Award",
					Rater = (s, p) => s.KillsAsGhost >= 2 ? s.KillsAsGhost : 0
				},
				new AwardInfo
				{
					Name = "Exorcist Award",
					Rater = (s, p) => s.GhostKills >= 3 ? s.GhostKills : 0
				},
				new AwardInfo
				{
					Name = "Eagle Eye Award",
					Rater = (s, p) =>
					{
						// If ArrowsShot is 0 this ratio is not a usable number, but the ArrowsShot
						// >= 5 test below means it is never returned in that case.
						float i = (float)(s.Kills.ArrowKills + s.Kills.ExplosionKills) / (float)s.ArrowsShot;
						// Rates by shots taken, not accuracy, once accuracy reaches half; for
						// example, 4 kills from 6 shots gives 0.67, so the rating is 6.
						return ( i >= 0.5f && s.ArrowsShot >= 5 ) ? s.ArrowsShot : 0;
					},
					HighPriority = true
				},
				new AwardInfo
				{
					Name = "Vendetta Award",
					Rater = (s, p) =>
					{
						// Looks for one character index, other than the player's own character,
						// that took at least 80% of the player's kills. For example, with 5 kills
						// and 4 of them on character 2, 4 >= 4.0 and the rating is 4.
						if (s.Kills.Kills >= 4)
						{
							for (int i = 0; i < Math.Min(ArcherData.Amount, 8); i++)
								if (i != TFGame.Characters[p] && (float)s.Kills[i] >= (float)s.Kills.Kills * 0.80f)
									return s.Kills[i];
						}
						return 0;
					},
					CanAward = (s, p) =>
					{
						// Withheld when the player's team size is at least the player count minus
						// one; for example, with 3 players, a team size of 2 blocks it.
						if (s.GetPlayerTeamSize(p) >= TFGame.PlayerAmount - 1)
							return false;
						return true;
					},
					HighPriority = true
				},
				new AwardInfo
				{
					Name = "Most Thorough",
					Rater = (s, p) => s.RoundSweeps,
					CanAward = (s, p) => TFGame.PlayerAmount > 2
				},
				new AwardInfo
				{
					Name = "Comeback King",
					FemaleName = "Comeback Queen",
					AmbiguousName = "Comeback Kid",
					Rater = (s, p) => s.FurthestBehind > 3 && s.Won ? s.FurthestBehind : 0,
					HighPriority = true,
					CanTie = true
				},
				new AwardInfo
				{
					Name = "Steak In Mouth Award",
					Rater = (s, p) => (s.GotWin && !s.Won) ? 1ul : 0,
					HighPriority = true,
					CanTie = true
				},
				new AwardInfo
				{
					Name = "Consolation Prize",
					Rater = (s, p) => 0,
					CanAward = (s, p) => false
				},
				new AwardInfo
				{
					Name = "Overachiever Award",
					Rater = (s, p) => s.PointsFromGoal >= 2 ? (ulong)s.PointsFromGoal : 0,
					CanAward = (s, p) => s.Mode == Modes.HeadHunters,
					HighPriority = true
				},
				new AwardInfo
				{
					Name = "Ironman Award",
					Rater = (s, p) => (s.Deaths.Total == 0 && s.Kills.Total > 1) ? 1ul : 0,
					HighPriority = true,
					CanTie = true
				},
			};

			// Depends on Consolation Prize being the third entry from the end; adding or removing
			// entries after it changes which award this picks. Its CanAward always returns false,
			// so AssignAward never grants it.
			consolationPrize = Awards[Awards.Length - 3];

			var id = 0;
			foreach (var awardInfo in Awards)
			{
				// IDs follow array order and match the indexes used for
				// SaveData.Instance.Stats.Awards in GetAwards.
				awardInfo.ID = id;
				id++;

				awardInfo.ErrorCheck();
			}
		}
		
		public static List<AwardInfo>[] GetAwards(MatchSettings settings, MatchStats[] stats)
		{
			// Must be set before AssignAward runs, since it reads stats from this field.
			playerStats = stats;

			// Create awards lists
			playerAwards = new List<AwardInfo>[4];
			// Only active slots get a list; every later loop checks TFGame.Players or null to skip
			// the others.
			int i = 0;
			for (; i < 4; i++)
				if (TFGame.Players[i])
					playerAwards[i] = new List<AwardInfo>();

			// See who did good
			foreach (var awardInfo in Awards)
				AssignAward(settings, awardInfo);

			// Post-process ties
			// If an award can't tie and two players received it, give it to the one with fewer awards
			List<int> tiedPlayers = new List<int>();
			// Awards are settled in table order, so dropping an award from one player here lowers
			// their count for later tie decisions.
			foreach (var awardInfo in Awards)
			{
				// Tie-allowed awards keep every player whose rating equalled the top value in
				// AssignAward.
				if (awardInfo.CanTie)
					continue;

				i = 0;
				for (; i < 4; i++)
					if (TFGame.Players[i] && playerAwards[i].Contains(awardInfo))
						tiedPlayers.Add(i);

				// There was a tie
				if (tiedPlayers.Count > 1)
				{
					// Whittle down to whoever has fewer awards
					int min = playerAwards[tiedPlayers[0]].Count;
					// Finds the smallest award total among the tied players.
					i = 1;
					for (; i < tiedPlayers.Count; i++)
						min = Math.Min(playerAwards[tiedPlayers[i]].Count, min);
					i = 0;
					for (; i < tiedPlayers.Count; i++)
					{
						int p = tiedPlayers[i];
						if (playerAwards[p].Count > min)
						{
							// Both the tied list and the award list shrink; i is stepped back so
							// the next entry, which has shifted into this index, is not skipped.
							tiedPlayers.Remove(p);
							playerAwards[p].Remove(awardInfo);
							i--;
						}
					}

					// Still a tie? If so, pick a random and remove from the rest
					if (tiedPlayers.Count > 1)
					{
						// Players still tied on the smallest total have an equal claim, so one is
						// chosen at random.
						int take = Calc.Choose(Calc.Random, tiedPlayers);
						foreach (var p in tiedPlayers)
							if (p != take)
								playerAwards[p].Remove(awardInfo);
					}
				}

				// The list is reused across awards, so it must be emptied before the next one.
				tiedPlayers.Clear();
			}

			// Find anyone with 4+ awards, and choose 3 awards,
			// AS LONG AS high priority awards are still used
			i = 0;
			for (; i < 4; i++)
			{
				// Players at or under the cap keep their awards unchanged.
				if (TFGame.Players[i] && playerAwards[i].Count > MAX_AWARDS_PER_PLAYER)
				{
					var priority = new List<AwardInfo>();

					// Remove all the high-priority awards
					for (int a = 0; a < playerAwards[i].Count; a++)
					{
						// Every high-priority award is kept, so a player with more than three of
						// them ends above the cap.
						if (playerAwards[i][a].HighPriority)
						{
							priority.Add(playerAwards[i][a]);
							playerAwards[i].RemoveAt(a);
							a--;
						}
					}

					// Shuffle normal awards, and add priority awards, fill with a normal award until we have 3 awards
					Calc.Shuffle(playerAwards[i]);
					// Refills from the shuffled normal awards up to three. The list had more than
					// three awards in total, so enough normal ones remain to fill it.
					while (priority.Count < MAX_AWARDS_PER_PLAYER)
					{
						priority.Add(playerAwards[i][0]);
						playerAwards[i].RemoveAt(0);
					}

					// Any normal awards not picked are dropped here.
					playerAwards[i] = priority;
				}
			}

			// Players that got nothing get the consolation prize
			foreach (var list in playerAwards)
				if (list != null && list.Count == 0)
					list.Add(consolationPrize);

			// Record stats
			i = 0;
			for (; i < 4; i++)
				if (TFGame.Players[i])
					foreach (var awardInfo in playerAwards[i])
						SaveData.Instance.Stats.Awards[awardInfo.ID][TFGame.Characters[i]]++;
			// Check for AWARDS unlock
			{
				int awardsReceived = 0;
				foreach (ulong[] awardWinners in SaveData.Instance.Stats.Awards)
				{
					// Counts each award at most once, as soon as any character has a nonzero count
					// for it.
					foreach (ulong awardWinners2 in awardWinners)
					{
						if (awardWinners2 != 0)
						{
							awardsReceived++;
							break;
						}
					}
				}
				// Unlocks once 63 or more distinct awards have ever been received.
				if (awardsReceived >= 63)
					UnlockData.UnlockAchievement("AWARDS");
			}

			var result = playerAwards;
			// Clears the shared field so the caller owns the returned lists; playerStats is left
			// in place.
			playerAwards = null;
			return result;
		}

		private static void AssignAward(MatchSettings settings, AwardInfo awardInfo)
		{
			// See who got the most, then see who won by the WinnedBy value

			ulong max = 0;
			// Holds the highest rating strictly below max, so players tied on the top value do not
			// raise it.
			ulong second = 0;

			int i = 0;
			for (; i < 4; i++)
			{
				if (TFGame.Players[i] && awardInfo.CheckCanAward(settings, i))
				{
					ulong val = awardInfo.Rater(playerStats[i], i);
					// For example, ratings arriving as 3 then 5 end with max 5 and second 3, and
					// the order 5 then 3 gives the same result.
					if (val > max)
					{
						second = max;
						max = val;
					}
					else if (val < max && val > second)
						second = val;
				}
			}
			// Raising max to at least 1 means a rating of 0 can never equal it, so nobody wins an
			// award with a zero rating.
			max = Math.Max(max, 1);
			i = 0;
			for (; i < 4; i++)
			{
				if (TFGame.Players[i] && awardInfo.CheckCanAward(settings, i))
				{
					// Win conditions come from the award's MustWin and MustNotWin flags. They are
					// checked here, after the top two values are found, so a blocked player's
					// rating still counts toward max and second.
					bool winCheck = true;
					if (awardInfo.MustWin && !playerStats[i].Won)
						winCheck = false;
					else if (awardInfo.MustNotWin && playerStats[i].Won)
						winCheck = false;

					// The rater runs again here; the first pass kept only the top two values, not
					// each player's rating.
					ulong rating = awardInfo.Rater(playerStats[i], i);
					// The leader must beat the next distinct rating by WinBy. For example, with
					// WinBy 2, ratings 5 and 4 give 5 >= 6, which fails, so nobody gets it, while
					// 5 and 3 pass. Players tied on max all receive it, and GetAwards settles the
					// tie afterwards.
					if (winCheck && rating == max && rating >= second + awardInfo.WinBy)
						playerAwards[i].Add(awardInfo);
				}
			}
		}
	}
}
