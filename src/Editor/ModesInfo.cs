/*
 * Holds a player count and three on-off flags, copied by value.
 */
namespace TowerFall.Editor
{
	public struct ModesInfo
	{
		public int FFAPlayers;
		public bool Teams;
		public bool BigTreasure;
		public bool Portal;
	}
}
