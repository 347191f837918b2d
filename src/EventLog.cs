/*
 * Each event wraps one round-results change and replays it by returning the matching
 * VersusRoundResults coroutine, so a list of events can be played back in order as animations.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public abstract class EventLog
	{
		public abstract IEnumerator Sequence(VersusRoundResults roundResults);
	}

	public class GainPointEvent : EventLog
	{
		public int ScoreIndex;

		public GainPointEvent(int scoreIndex)
		{
			this.ScoreIndex = scoreIndex;
		}

		public override IEnumerator Sequence(VersusRoundResults roundResults)
		{
			return roundResults.GainPoint(this.ScoreIndex);
		}
	}

	public class LosePointEvent : EventLog
	{
		public int ScoreIndex;

		public LosePointEvent(int scoreIndex)
		{
			this.ScoreIndex = scoreIndex;
		}

		public override IEnumerator Sequence(VersusRoundResults roundResults)
		{
			return roundResults.LosePoint(this.ScoreIndex);
		}
	}

	public class CrownChangeEvent : EventLog
	{
		public bool[] HasCrown;

		public CrownChangeEvent(bool[] hasCrown)
		{
			// Only the array reference is stored, so later writes to the caller's array show up
			// when the event replays.
			this.HasCrown = hasCrown;
		}

		public override IEnumerator Sequence(VersusRoundResults roundResults)
		{
			return roundResults.SetCrowns(this.HasCrown);
		}
	}
}
