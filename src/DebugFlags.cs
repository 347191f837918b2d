/*
 * Keeps global debugging values that any code can set: four toggles, a number and optional player
 * and arrow references. GetOutput formats them as one status line, for example "Debug Flags: 1000
 * - 0" when only Flag1 is set.
 */
using System;
using System.Text;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public static class DebugFlags
	{
		public static bool Flag1 = false;
		public static bool Flag2 = false;
		public static bool Flag3 = false;
		public static bool Flag4 = false;
		public static int Num = 0;
		public static Player Player;
		public static Arrow Arrow;

		public static void ResetAll()
		{
			Flag1 = Flag2 = Flag3 = Flag4 = false;
			Num = 0;
			// Player is left unchanged here; only the arrow reference is dropped.
			Arrow = null;
		}

		public static string GetOutput()
		{
			var sb = new StringBuilder();
			sb.Append("Debug Flags: ");
			// Each flag becomes one digit, in order Flag1 to Flag4.
			sb.Append(Flag1 ? '1' : '0');
			sb.Append(Flag2 ? '1' : '0');
			sb.Append(Flag3 ? '1' : '0');
			sb.Append(Flag4 ? '1' : '0');
			sb.Append(" - ");
			sb.Append(Num);
			if (Arrow != null)
			{
				sb.Append(" - Arrow: ");
				sb.Append(Arrow.ArrowType.ToString());
			}
			if (Player != null)
			{
				sb.Append(" - Player: ");
				sb.Append(Player.State.ToString());
			}
			return sb.ToString();
		}
	}
}
