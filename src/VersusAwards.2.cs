/*
 * Picks end-of-match awards for up to four player slots in versus play and records them in save
 * data. Initialize builds the ordered award catalog, with each entry pairing a rating function
 * over one player's MatchStats with optional eligibility, margin, priority and tie rules, and
 * numbers the entries by position. GetAwards needs Initialize to have run first. It stores the
 * stats in a static field, lets AssignAward find each award's top-rated eligible players, breaks
 * ties and trims long lists to three, favouring high-priority awards. It then gives a consolation
 * prize to anyone left empty, bumps the saved per-character counts and may unlock the awards
 * achievement. GetAwards and AssignAward share the static working fields for the duration of one
 * GetAwards call.
 */
using System;
using System.Collections.Generic;
using Monocle;

namespace TowerFall
{
	public static class VersusAwards
	{
		private const int MAX_AWARDS_PER_PLAYER = 3;

		/// <summary>
		/// The same instance is stored in Awards. Its rater returns 0 and its CanAward is always
		/// false, so AssignAward never grants it; GetAwards only adds it to a player who ends with
		/// no awards.
		/// </summary>
		private static AwardInfo consolationPrize;

		/// <summary>
		/// One list per player slot 0–3, built by GetAwards. Slots where TFGame.Players is false
		/// stay null, so each loop over it checks Players or null first.
		/// </summary>
		private static List<AwardInfo>[] playerAwards;

		/// <summary>
		/// Stats passed to the current GetAwards call, indexed by player slot and read by
		/// AssignAward.
		/// </summary>
		private static MatchStats[] playerStats;

		/// <summary>
		/// Each entry's ID equals its index here, and that ID indexes
		/// SaveData.Instance.Stats.Awards. Inserting or reordering entries therefore changes which
		/// saved counter an award updates.
		/// </summary>
		public static AwardInfo[] Awards { get; private set; }

		/// <summary>
		/// Must run before GetAwards, which iterates Awards and hands out consolationPrize, both
		/// set here.
		/// </summary>
		public static void Initialize()
		{
			// Ratings are ulong and higher wins. Raters that return 0 below a threshold keep that
			// player from winning, because AssignAward needs a top rating of at least 1. Inverted
			// raters make smaller values rank higher: -1 minus FastestKill cast to ulong rates a
			// 1000-tick kill above a 2000-tick one, and ulong.MaxValue minus kills puts 0 kills
			// above 2.
			Awards = new AwardInfo[]
			{
				new AwardInfo
				{
					// WinBy 2 means the leader's kill count must beat the best lower count by at
					// least 2, as checked in AssignAward.
					Name = "Most Lethal",
					Description = "Dispatched the most archers.",
					Rater = ((MatchStats s, int p) => s.Kills.Kills),
					CanAward = ((MatchSettings s, int p) => s.Mode != Modes.HeadHunters && TFGame.PlayerAmount > 2),
					WinBy = 2uL
				},
				new AwardInfo
				{
					Name = "Bubble Breaker Award",
					Description = "Destroyed the most shields.",
					Rater = ((MatchStats s, int p) => s.ShieldsBroken),
					WinBy = 1uL
				},
				new AwardInfo
				{
					Name = "Quick Draw Award",
					Description = "Be efficient.",
					Rater = ((MatchStats s, int p) => (ulong)((s.FastestKill <= TimeSpan.FromSeconds(3.0).Ticks && s.FastestKill > 0L) ? (-1L - s.FastestKill) : 0L))
				},
				new AwardInfo
				{
					Name = "Most Devious",
					Description = "Exploiting screen wrap.",
					Rater = ((MatchStats s, int p) => (ulong)((s.ArrowScreenWraps * 2u + s.ScreenWraps >= 10u) ? ((ulong)(s.ArrowScreenWraps * 2u + s.ScreenWraps)) : 0uL))
				},
				new AwardInfo
				{
					Name = "Most Vindictive",
					Description = "Kills from beyond the grave.",
					Rater = ((MatchStats s, int p) => s.KillsWhileDead),
					WinBy = 3uL
				},
				new AwardInfo
				{
					Name = "Greediest",
					Description = "Swiped the most treasure.",
					Rater = ((MatchStats s, int p) => s.TreasuresTaken),
					WinBy = 2uL
				},
				new AwardInfo
				{
					Name = "Longest Innings",
					Description = "Survived the longest.",
					Rater = ((MatchStats s, int p) => (ulong)s.FramesAlive),
					CanAward = ((MatchSettings s, int p) => TFGame.PlayerAmount > 2)
				},
				new AwardInfo
				{
					Name = "Late To The Party Award",
					Description = "",
					Rater = ((MatchStats s, int p) => s.SurvivedWithNoKills),
					CanAward = ((MatchSettings s, int p) => TFGame.PlayerAmount > 2 && !(s.Mode == Modes.LastManStanding))
				},
				new AwardInfo
				{
					Name = "Mostly Harmless",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.Kills.Kills < 3uL) ? (18446744073709551615uL - s.Kills.Kills) : 0uL)),
					CanAward = ((MatchSettings s, int p) => TFGame.PlayerAmount > 2),
					WinBy = 1uL
				},
				new AwardInfo
				{
					Name = "Most Prepared",
					Description = "Always ready for a fight!",
					Rater = ((MatchStats s, int p) => s.ArrowsCollected),
					WinBy = 3uL
				},
				new AwardInfo
				{
					Name = "Least Prepared",
					Description = "Gathered the least arrows.",
					Rater = ((MatchStats s, int p) => (ulong)((s.ArrowsCollected < 8u) ? (18446744073709551615uL - (ulong)s.ArrowsCollected) : 0uL))
				},
				new AwardInfo
				{
					Name = "Most Trigger-Happy",
					Description = "Shot the most arrows. Settle down!",
					Rater = ((MatchStats s, int p) => s.ArrowsShot),
					WinBy = 3uL
				},
				new AwardInfo
				{
					Name = "Worst Accounting",
					Description = "Shooting with an empty quiver.",
					Rater = ((MatchStats s, int p) => s.FailedShots)
				},
				new AwardInfo
				{
					Name = "Who Needs Arrows?",
					Description = "For stomping archers to death.",
					Rater = ((MatchStats s, int p) => (ulong)((s.Kills.JumpedOnKills < 4uL) ? 0uL : s.Kills.JumpedOnKills)),
					WinBy = 2uL
				},
				new AwardInfo
				{
					Name = "Marksmanship Award",
					Description = "Best shot to kill ratio.",
					Rater = ((MatchStats s, int p) => (ulong)((s.ArrowsShot < 5u) ? 0uL : ((ulong)((float)s.Kills.ArrowKills / (float)s.ArrowsShot * 1000f))))
				},
				new AwardInfo
				{
					Name = "Longest Shot",
					Description = "Trick shot!",
					Rater = ((MatchStats s, int p) => (ulong)((!(s.LongestShot >= 30f)) ? 0f : s.LongestShot))
				},
				new AwardInfo
				{
					Name = "Pickpocket Award",
					Description = "Stole the most arrows.",
					Rater = ((MatchStats s, int p) => s.ArrowsStolen),
					WinBy = 2uL
				},
				new AwardInfo
				{
					Name = "Most Regal",
					Description = "Wore the crown the most.",
					Rater = ((MatchStats s, int p) => s.CrownSpawns),
					CanAward = ((MatchSettings s, int p) => !s.TeamMode && TFGame.PlayerAmount > 2),
					WinBy = 1uL
				},
				new AwardInfo
				{
					Name = "Regicide Award",
					Description = "Assassinated the most queens and kings.",
					Rater = ((MatchStats s, int p) => s.WinnerKills),
					CanAward = ((MatchSettings s, int p) => TFGame.PlayerAmount > 2)
				},
				new AwardInfo
				{
					Name = "Fetal Position Award",
					Description = "Ducking the most.",
					Rater = ((MatchStats s, int p) => (ulong)((!(s.DuckFrames >= 300f)) ? 0f : s.DuckFrames))
				},
				new AwardInfo
				{
					Name = "Cannonball Award",
					Description = "Hold down to fall fast.",
					Rater = ((MatchStats s, int p) => (ulong)((!(s.FastFallFrames >= 180f)) ? 0f : s.FastFallFrames))
				},
				new AwardInfo
				{
					Name = "Koala Award",
					Description = "Clinging to ledges the most.",
					Rater = ((MatchStats s, int p) => (ulong)((!(s.LedgeFrames >= 300f)) ? 0f : s.LedgeFrames))
				},
				new AwardInfo
				{
					Name = "Koala Hunter Award",
					Description = "Killed those koalas.",
					Rater = ((MatchStats s, int p) => (ulong)((s.LedgeGrabbedKills < 2u) ? 0uL : s.LedgeGrabbedKills))
				},
				new AwardInfo
				{
					Name = "Most Evasive",
					Description = "Dodged the most.",
					Rater = ((MatchStats s, int p) => s.Dodges)
				},
				new AwardInfo
				{
					Name = "Most Zen",
					Description = "Caught the most arrows.",
					Rater = ((MatchStats s, int p) => s.ArrowsCaught)
				},
				new AwardInfo
				{
					Name = "Least Composed",
					Description = "Dying during your dodge cooldown.",
					Rater = ((MatchStats s, int p) => (ulong)((s.DeathsDuringDodgeCooldown < 3u) ? 0uL : s.DeathsDuringDodgeCooldown))
				},
				new AwardInfo
				{
					Name = "Artless Dodger Award",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.DodgesTooLate < 3u) ? 0uL : s.DodgesTooLate))
				},
				new AwardInfo
				{
					Name = "Most Twitchy",
					Description = "Barely catching arrows.",
					Rater = ((MatchStats s, int p) => (ulong)((s.GracePeriodCatches < 2u) ? 0uL : s.GracePeriodCatches))
				},
				new AwardInfo
				{
					Name = "Super Booper",
					Description = "Crafty dodger.",
					Rater = ((MatchStats s, int p) => (ulong)((s.DodgeStomps < 3u) ? 0uL : s.DodgeStomps))
				},
				new AwardInfo
				{
					Name = "Most Takebacks",
					Description = "Caught your own arrows.",
					Rater = ((MatchStats s, int p) => s.OwnArrowsCaught)
				},
				new AwardInfo
				{
					Name = "Turncloak Award",
					Description = "Betrayed your teammates.",
					Rater = ((MatchStats s, int p) => s.Kills.TeamKills),
					CanAward = ((MatchSettings s, int p) => s.TeamMode)
				},
				new AwardInfo
				{
					Name = "Damage Control Award",
					Description = "Crisis averted.",
					Rater = ((MatchStats s, int p) => s.TeamArrowCatches),
					CanAward = ((MatchSettings s, int p) => s.TeamMode)
				},
				new AwardInfo
				{
					Name = "Most Reckless",
					Description = "Accident-prone.",
					Rater = ((MatchStats s, int p) => (ulong)((s.Kills.SelfKills < 2uL) ? 0uL : s.Kills.SelfKills)),
					WinBy = 1uL
				},
				new AwardInfo
				{
					Name = "Most Compressed",
					Description = "Crushed by moving platforms :(",
					Rater = ((MatchStats s, int p) => s.Deaths.SquishKills)
				},
				new AwardInfo
				{
					Name = "Most Fashionable",
					Description = "Retrieved your hat. Style points!",
					Rater = ((MatchStats s, int p) => s.HatsPickedUp)
				},
				new AwardInfo
				{
					Name = "Usurper Award",
					Description = "For putting on other archers' crowns.",
					Rater = ((MatchStats s, int p) => s.CrownsPickedUp)
				},
				new AwardInfo
				{
					Name = "William Tell Award",
					Description = "Shot the hats off your enemies' heads.",
					Rater = ((MatchStats s, int p) => (ulong)((s.HatsShotOff < 3u) ? 0uL : s.HatsShotOff))
				},
				new AwardInfo
				{
					Name = "Bottle Rocket Award",
					Description = "Adept at surviving explosions.",
					Rater = ((MatchStats s, int p) => (ulong)((s.ExplosionsSurvived < 3u) ? 0uL : s.ExplosionsSurvived))
				},
				new AwardInfo
				{
					Name = "Double Kill",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.BombMultiKill != 2u) ? 0uL : 1uL)),
					CanAward = ((MatchSettings s, int p) => TFGame.PlayerAmount > 2),
					HighPriority = true,
					CanTie = true
				},
				new AwardInfo
				{
					Name = "Triple Kill",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.BombMultiKill != 3u) ? 0uL : 1uL)),
					CanAward = ((MatchSettings s, int p) => TFGame.PlayerAmount > 2),
					HighPriority = true,
					CanTie = true
				},
				new AwardInfo
				{
					Name = "Cause And Effect Award",
					Description = "Consequences.",
					Rater = ((MatchStats s, int p) => s.SelfLaserKills)
				},
				new AwardInfo
				{
					Name = "Bank Shot Award",
					Description = "Best laser bounce kill.",
					Rater = ((MatchStats s, int p) => (ulong)((s.MostBouncesLaserKill <= 1u) ? 0uL : s.MostBouncesLaserKill))
				},
				new AwardInfo
				{
					Name = "Green Thumb Award",
					Description = "Call the Brambulance.",
					Rater = ((MatchStats s, int p) => s.Kills.BramblesKills),
					WinBy = 2uL
				},
				new AwardInfo
				{
					Name = "X-Ray Vision Award",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.DrillHits < 3u) ? 0uL : s.DrillHits))
				},
				new AwardInfo
				{
					Name = "Most Conductive",
					Description = "",
					Rater = ((MatchStats s, int p) => s.Kills.ShockKills)
				},
				new AwardInfo
				{
					Name = "Right Angle Award",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.MostBoltTurns < 2u) ? 0uL : s.MostBoltTurns))
				},
				new AwardInfo
				{
					Name = "From The Grave Award",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.GhostKills < 2u) ? 0uL : s.GhostKills))
				},
				new AwardInfo
				{
					Name = "Eagle Eye Award",
					Description = "Extreme accuracy.",
					Rater = delegate(MatchStats s, int p)
					{
						// Explosion kills count along with arrow kills. With zero shots the float
						// division gives NaN or infinity, and the ArrowsShot check below then
						// rejects the player.
						float ratio = (float)(s.Kills.ArrowKills + s.Kills.ExplosionKills) / (float)s.ArrowsShot;
						if (ratio >= 0.5f && s.ArrowsShot >= 5u)
						{
							// The rating is the shot count, not the ratio: 3 kills from 6 shots
							// gives 0.5 and rates 6, so among qualifying players the one who shot
							// most wins.
							return s.ArrowsShot;
						}
						return 0uL;
					},
					HighPriority = true
				},
				new AwardInfo
				{
					Name = "Vendetta Award",
					Description = "Bullied a specific archer.",
					Rater = delegate(MatchStats s, int p)
					{
						// At least 4 kills in total are needed before any single victim counts.
						if (s.Kills.Kills >= 4uL)
						{
							// Indexes s.Kills by character 0–7, skipping the player's own
							// character from TFGame.Characters.
							for (int j = 0; j < 8; j++)
							{
								// A victim qualifies at 80% of total kills. With 5 kills, 4 on one
								// character meets 4 >= 4.0 and rates 4; the first qualifying index
								// is returned.
								if (j != TFGame.Characters[p] && (float)s.Kills[j] >= (float)s.Kills.Kills * 0.8f)
								{
									return s.Kills[j];
								}
							}
						}
						// Below 4 kills, or with no dominant victim, the rating is 0, which never
						// wins.
						return 0uL;
					},
					CanAward = ((MatchSettings s, int p) => s.GetPlayerTeamSize(p) < TFGame.PlayerAmount - 1),
					HighPriority = true
				},
				new AwardInfo
				{
					Name = "Most Thorough",
					Description = "Swept the most rounds.",
					Rater = ((MatchStats s, int p) => s.RoundSweeps),
					CanAward = ((MatchSettings s, int p) => TFGame.PlayerAmount > 2)
				},
				new AwardInfo
				{
					Name = "Comeback King",
					FemaleName = "Comeback Queen",
					AmbiguousName = "Comeback Kid",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.FurthestBehind > 3u && s.Won) ? s.FurthestBehind : 0uL)),
					HighPriority = true,
					CanTie = true
				},
				new AwardInfo
				{
					Name = "Steak In Mouth Award",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.GotWin && !s.Won) ? 1uL : 0uL)),
					HighPriority = true,
					CanTie = true
				},
				consolationPrize = new AwardInfo
				{
					Name = "Consolation Prize",
					Description = "Well, at least you showed up.",
					Rater = ((MatchStats s, int p) => 0uL),
					CanAward = ((MatchSettings s, int p) => false)
				},
				new AwardInfo
				{
					Name = "Overachiever Award",
					Description = "",
					Rater = ((MatchStats s, int p) => (ulong)((s.PointsFromGoal < 2) ? 0uL : ((ulong)((long)s.PointsFromGoal)))),
					CanAward = ((MatchSettings s, int p) => s.Mode == Modes.HeadHunters),
					HighPriority = true
				},
				new AwardInfo
				{
					Name = "Ironman Award",
					Description = "Didn't die at all.",
					Rater = ((MatchStats s, int p) => (ulong)((s.Deaths.Total == 0uL && s.Kills.Total > 1uL) ? 1uL : 0uL)),
					HighPriority = true,
					CanTie = true
				}
			};
			// IDs follow array order from 0, and ErrorCheck runs on each entry after its ID is
			// set.
			int id = 0;
			AwardInfo[] awards = Awards;
			foreach (AwardInfo award in awards)
			{
				award.ID = id;
				id++;
				award.ErrorCheck();
			}
		}

		/// <summary>
		/// Returns four lists indexed by player slot, null for inactive slots. Each call also adds
		/// to the SaveData award counts, so calling it twice for one match counts the awards twice.
		/// </summary>
		public static List<AwardInfo>[] GetAwards(MatchSettings settings, MatchStats[] stats)
		{
			// AssignAward reads the stats through this field, so it must be set before the
			// assignment loop.
			playerStats = stats;
			playerAwards = new List<AwardInfo>[4];
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i])
				{
					playerAwards[i] = new List<AwardInfo>();
				}
			}
			AwardInfo[] awards = Awards;
			// First pass: each award goes to every eligible player who shares the top rating and
			// clears the WinBy margin, so an award that cannot tie may still sit on several lists
			// here.
			foreach (AwardInfo awardInfo in awards)
			{
				AssignAward(settings, awardInfo);
			}
			// Reused for every award and cleared at the end of each iteration.
			List<int> winners = new List<int>();
			awards = Awards;
			foreach (AwardInfo award in awards)
			{
				// CanTie awards stay with every player who earned them.
				if (award.CanTie)
				{
					continue;
				}
				for (int j = 0; j < 4; j++)
				{
					if (TFGame.Players[j] && playerAwards[j].Contains(award))
					{
						winners.Add(j);
					}
				}
				if (winners.Count <= 1)
				{
					continue;
				}
				// Counts include the contested award itself and whatever earlier resolutions left
				// each player.
				int fewestAwards = playerAwards[winners[0]].Count;
				for (int k = 1; k < winners.Count; k++)
				{
					fewestAwards = Math.Min(playerAwards[winners[k]].Count, fewestAwards);
				}
				// Holders with more awards than the fewest lose this award, and l steps back
				// because Remove shifts the remaining entries. Example: holders with 4, 2 and 2
				// awards leave the two with 2.
				for (int l = 0; l < winners.Count; l++)
				{
					int winner = winners[l];
					if (playerAwards[winner].Count > fewestAwards)
					{
						winners.Remove(winner);
						playerAwards[winner].Remove(award);
						l--;
					}
				}
				// The remaining holders tie on count, so one is picked at random and the award is
				// removed from the rest. In the example, one of the two with 2 keeps it.
				if (winners.Count > 1)
				{
					int chosen = Calc.Choose(Calc.Random, winners);
					foreach (int item in winners)
					{
						if (item != chosen)
						{
							playerAwards[item].Remove(award);
						}
					}
				}
				winners.Clear();
			}
			// Lists longer than 3 are rebuilt: high-priority awards move into kept first, then the
			// rest are shuffled and taken from the front until kept has 3.
			for (int m = 0; m < 4; m++)
			{
				if (TFGame.Players[m] && playerAwards[m].Count > 3)
				{
					List<AwardInfo> kept = new List<AwardInfo>();
					for (int n = 0; n < playerAwards[m].Count; n++)
					{
						if (playerAwards[m][n].HighPriority)
						{
							kept.Add(playerAwards[m][n]);
							playerAwards[m].RemoveAt(n);
							n--;
						}
					}
					// The shuffle makes the choice of surviving low-priority awards random. Enough
					// entries remain for the loop below, because the list started above 3 and kept
					// is still short of 3.
					Calc.Shuffle(playerAwards[m]);
					// If the player already holds 3 or more high-priority awards, this adds
					// nothing and all of them are kept, so a list can end above 3.
					while (kept.Count < 3)
					{
						kept.Add(playerAwards[m][0]);
						playerAwards[m].RemoveAt(0);
					}
					playerAwards[m] = kept;
				}
			}
			// Inactive slots are null and skipped. A player left with nothing after tie resolution
			// gets the consolation prize.
			foreach (List<AwardInfo> awardList in playerAwards)
			{
				if (awardList != null && awardList.Count == 0)
				{
					awardList.Add(consolationPrize);
				}
			}
			// Saved counts are indexed by award ID and then by the player's character, not by
			// slot.
			for (int player = 0; player < 4; player++)
			{
				if (TFGame.Players[player])
				{
					foreach (AwardInfo item2 in playerAwards[player])
					{
						SaveData.Instance.Stats.Awards[item2.ID][TFGame.Characters[player]]++;
					}
				}
			}
			// The achievement needs every award row, the consolation prize included, to show a
			// nonzero count for at least one character. The scan stops at the first empty row.
			bool allAwarded = true;
			ulong[][] savedAwards = SaveData.Instance.Stats.Awards;
			foreach (ulong[] characterCounts in savedAwards)
			{
				bool anyAwarded = false;
				ulong[] counts = characterCounts;
				foreach (ulong count in counts)
				{
					if (count > 0)
					{
						anyAwarded = true;
						break;
					}
				}
				if (!anyAwarded)
				{
					allAwarded = false;
					break;
				}
			}
			if (allAwarded)
			{
				UnlockData.UnlockAchievement("AWARDS");
			}
			// The static list field is cleared once its arrays are captured for return.
			List<AwardInfo>[] result = playerAwards;
			playerAwards = null;
			stats = null;
			return result;
		}

		/// <summary>
		/// Adds awardInfo to each active, eligible player whose rating equals the highest and is at
		/// least WinBy above the best lower rating. It relies on playerStats and playerAwards set
		/// by GetAwards, so it only works inside that call.
		/// </summary>
		private static void AssignAward(MatchSettings settings, AwardInfo awardInfo)
		{
			// highest starts at 1, so a rating of 0 never wins. secondHighest tracks the largest
			// rating strictly below the top, and topRating is the running maximum without that
			// floor.
			ulong highest = 1uL;
			ulong secondHighest = 0uL;
			ulong topRating = 0uL;
			for (int i = 0; i < 4; i++)
			{
				if (TFGame.Players[i] && awardInfo.CheckCanAward(settings, i))
				{
					ulong rating = awardInfo.Rater(playerStats[i], i);
					// A new leader pushes the previous maximum down to second place. Trace 3, 7,
					// 5: after 3 second is 0, after 7 it becomes 3, and after 5 (below 7, above 3)
					// it becomes 5.
					if (rating > highest)
					{
						secondHighest = Math.Max(secondHighest, topRating);
					}
					highest = Math.Max(rating, highest);
					topRating = Math.Max(rating, topRating);
					// Ratings equal to the top leave secondHighest alone, so tied leaders all
					// qualify and GetAwards resolves the tie.
					if (rating < highest && rating > secondHighest)
					{
						secondHighest = rating;
					}
				}
			}
			for (int j = 0; j < 4; j++)
			{
				if (TFGame.Players[j] && awardInfo.CheckCanAward(settings, j))
				{
					ulong rating = awardInfo.Rater(playerStats[j], j);
					// The rater is called again on the same stats. Continuing 3, 7, 5 with WinBy
					// 2: 7 >= 5 + 2, so the player rated 7 wins; with WinBy 3 nobody does.
					if (rating == highest && rating >= secondHighest + awardInfo.WinBy)
					{
						playerAwards[j].Add(awardInfo);
					}
				}
			}
		}
	}
}
