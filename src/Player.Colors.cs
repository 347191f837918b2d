/*
 * Per-archer and per-team colour tables of the player, used to tint effects owned by a player
 * (e.g. brambles).
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public partial class Player
	{
		public static readonly Color[] Colors = new Color[]
		{
			Calc.HexToColor("00B800"),
			Calc.HexToColor("3C9FFC"),
			Calc.HexToColor("F878F8"),
			Calc.HexToColor("EF8C21"),
			Calc.HexToColor("E5E5E5"),
			Calc.HexToColor("F2FF00"),
			Calc.HexToColor("00FFF6"),
			Calc.HexToColor("7A42FF")
		};
		public static readonly Color[] LightColors = new Color[]
		{
			Calc.HexToColor("45E045"),
			Calc.HexToColor("90C7F9"),
			Calc.HexToColor("F8B8F8"),
			Calc.HexToColor("FFB15E"),
			Calc.HexToColor("FFFFFF"),
			Calc.HexToColor("FFFF66"),
			Calc.HexToColor("6DFFF6"),
			Calc.HexToColor("A77FFF")
		};
		public static readonly Color[] TeamColors = new Color[]
		{
            Calc.HexToColor("A4E4FC"),
            Calc.HexToColor("FF6338"),
		};
		public static readonly Color[] TeamDarkColors = new Color[]
		{
            Calc.HexToColor("3CBCFC"),
            Calc.HexToColor("AD4126"),
		};
	}
}
