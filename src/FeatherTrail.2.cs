/*
 * An entity that takes player collisions and draws just in front of other level layers. Its start
 * and end points both begin at its spawn position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public class FeatherTrail : LevelEntity
	{
		private Vector2 StartPoint;
		private Vector2 EndPoint;

		public FeatherTrail(Vector2 position)
			: base(position)
		{
			StartPoint = EndPoint = position;

			Depth = -69;

			Tag(GameTags.PlayerCollider);
		}
	}
}
