/*
 * Names three difficulty levels; Normal, value zero, is the default.
 */
using Monocle;

namespace TowerFall
{
	public enum DarkWorldDifficulties
	{
		Normal,
		Hardcore,
		Legendary
	}
}
