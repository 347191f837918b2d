/*
 * The skull a skeleton archer loses when it dies: a loose head that is thrown with the speed it
 * is given, tumbles, bounces with the skull drop sound and fades away like other heavy debris.
 */
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class SkeletonHead : HeavyPhysicsObject
	{
		public SkeletonHead(Vector2 position, Vector2 speed)
			: base(position, TFGame.Atlas["enemies/skeleton/looseHead"], Sounds.sfx_endropSkull)
		{
			Speed = speed;
		}
	}
}
