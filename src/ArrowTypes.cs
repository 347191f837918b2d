/*
 * Names eleven arrow kinds; Normal, value zero, is the default.
 */
namespace TowerFall
{
	public enum ArrowTypes
	{
		Normal,
		Bomb,
		SuperBomb,
		Laser,
		Bramble,
		Drill,
		Bolt,
		Toy,
		Feather,
		Trigger,
		Prism
	}
}
