/*
 * Inactive static prop that never updates; it only shows frame 19 of the prison sprite at depth
 * 122.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class WhiteArcherPrisonBroken : Entity
	{
		public WhiteArcherPrisonBroken(Vector2 position)
			: base(position)
		{
			Active = false;
			Depth = 122;
			var image = TFGame.SpriteData.GetSpriteInt("WhiteArcherPrison");
			image.CurrentFrame = 19;
			Add(image);
		}
	}
}
