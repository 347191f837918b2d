/*
 * Abstract base for level platforms, with an optional paired-platform link.
 */
namespace TowerFall
{
	public abstract class Platform : LevelEntity
	{
		public Platform StuckPair;

		public Platform(Microsoft.Xna.Framework.Vector2 position) : base(position)
		{
		}
	}
}
