/*
 * Serializable per-player totals that can be summed with +, field by field, and printed as a short
 * summary.
 */
using System;

namespace TowerFall
{
	[Serializable]
	public struct Stats
	{
		public TimeSpan Time;
		
		public ulong ArrowsShot;
		
		public KillStats Kills;
		
		public KillStats Deaths;
		
		public ulong CoinsCollected;
		
		public ulong Wins;
		
		public ulong Losses;

		public static Stats operator +(Stats a, Stats b)
		{
			return new Stats()
			{
				Time = a.Time + b.Time,
				ArrowsShot = a.ArrowsShot + b.ArrowsShot,
				Kills = a.Kills + b.Kills,
				Deaths = a.Deaths + b.Deaths,
				CoinsCollected = a.CoinsCollected + b.CoinsCollected,
				Wins = a.Wins + b.Wins,
				Losses = a.Losses + b.Losses
			};
		}

		public override string ToString()
		{
			// Only the time and the kill and death totals appear in the string; the other counts
			// are left out.
			return "Versus Stats { Time: " + Time.ToString() + ", Kills: " + Kills.Total + " Deaths: " + Deaths.Total + " }";
		}
	}
}
