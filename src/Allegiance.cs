/*
 * Team side values: Neutral is -1, Blue is 0, Red is 1.
 */
namespace TowerFall
{
	public enum Allegiance
	{
		Neutral = -1,
		Blue,
		Red
	}
}
