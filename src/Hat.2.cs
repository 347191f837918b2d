/*
 * Base class for dropped hats. It sets draw depth, screen wrapping and the Hat tag, and leaves
 * speed use, hat state and the pickup rule to subclasses.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public abstract class Hat : Actor
	{
		public Vector2 Speed;

		public abstract Player.HatState HatState { get; }
		public abstract bool CanPickUp(int playerIndex);

		public Hat(Vector2 position)
			: base(position)
		{
			Depth = -52;
			ScreenWrap = true;
			Tag(GameTags.Hat);
		}
	}
}
