/*
 * Shows a broken prison as a still image: the prison sprite is set to frame 19 and the entity is
 * inactive, so it never updates or animates away from that frame.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class WhiteArcherPrisonBroken : Entity
	{
		public WhiteArcherPrisonBroken(Vector2 position) : base(position, 0)
		{
			this.Active = false;
			this.Depth = 122;

			Sprite<int> image = TFGame.SpriteData.GetSpriteInt("WhiteArcherPrison");
			image.CurrentFrame = 19;
			this.Add(image);
		}
	}
}
