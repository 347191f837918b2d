/*
 * Time formatting shared by the trials, quest and dark-world screens: a tick count (TimeSpan
 * ticks) is written as minutes:seconds.milliseconds, e.g. "1:05.250".
 */
using System;

namespace TowerFall
{
	public static class TrialsResults
	{
		public static string GetTimeString(long ticks)
		{
			TimeSpan time = TimeSpan.FromTicks(ticks);
			return (int)time.TotalMinutes + ":" + time.Seconds.ToString("00") + "." + time.Milliseconds.ToString("000");
		}
	}
}
