/*
 * Global debug switches, a counter and references to a player and an arrow, which any code can set
 * and which GetOutput turns into one status line. ResetAll clears the four flags, Num and Arrow,
 * but leaves Player as it was.
 */
using System;
using System.Text;

namespace TowerFall
{
	public static class DebugFlags
	{
		public static bool Flag1;

		public static bool Flag2;

		public static bool Flag3;

		public static bool Flag4;

		public static int Num;

		public static Player Player;

		public static Arrow Arrow;

		public static void ResetAll()
		{
			DebugFlags.Flag4 = (DebugFlags.Flag3 = (DebugFlags.Flag2 = (DebugFlags.Flag1 = false)));
			DebugFlags.Num = 0;
			DebugFlags.Arrow = null;
		}

		/// <summary>
		/// Builds the line as a prefix, then one digit per flag, then Num, then the arrow type and
		/// player state only when those references are set; for example Flag1 and Flag4 true, Num 3
		/// and no references give "Debug Flags: 1001 - 3".
		/// </summary>
		public static string GetOutput()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("Debug Flags: ");
			stringBuilder.Append(DebugFlags.Flag1 ? '1' : '0');
			stringBuilder.Append(DebugFlags.Flag2 ? '1' : '0');
			stringBuilder.Append(DebugFlags.Flag3 ? '1' : '0');
			stringBuilder.Append(DebugFlags.Flag4 ? '1' : '0');
			stringBuilder.Append(" - ");
			stringBuilder.Append(DebugFlags.Num);
			if (DebugFlags.Arrow != null)
			{
				stringBuilder.Append(" - Arrow: ");
				stringBuilder.Append(DebugFlags.Arrow.ArrowType.ToString());
			}
			if (DebugFlags.Player != null)
			{
				stringBuilder.Append(" - Player: ");
				stringBuilder.Append(DebugFlags.Player.State.ToString());
			}
			return stringBuilder.ToString();
		}
	}
}
