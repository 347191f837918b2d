/*
 * Names twenty-one pickups; arrow ones match ArrowTypes values through Bolt (6), then Feather is
 * 7, not 8.
 */
using Monocle;

namespace TowerFall
{
	public enum Pickups
	{
		Arrows,
		BombArrows,
		SuperBombArrows,
		LaserArrows,
		BrambleArrows,
		DrillArrows,
		BoltArrows,
		FeatherArrows,
		TriggerArrows,
		PrismArrows,
		Shield,
		Wings,
		SpeedBoots,
		Mirror,
		TimeOrb,
		DarkOrb,
		LavaOrb,
		SpaceOrb,
		ChaosOrb,
		Bomb,
		Gem
	}
}
