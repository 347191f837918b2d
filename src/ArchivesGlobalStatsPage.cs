/*
 * Sets up the archives page titled GLOBAL, with a helper that spaces a long number into
 * three-digit groups.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesGlobalStatsPage : ArchivesPage
	{
		public ArchivesGlobalStatsPage()
			: base("GLOBAL")
		{
		}
		private string GetHugeNumber(long number)
		{
			return number.ToString("### ### ### ###");
		}
	}
}
