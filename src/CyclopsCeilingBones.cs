/*
 * Creates a ceiling decoration centred at the top of a 320-wide screen.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class CyclopsCeilingBones : Entity
	{
		public CyclopsCeilingBones()
			: base(new Vector2(320f / 2, 0f), 0)
		{
			this.Depth = -151;
			this.image = new Image(TFGame.BossAtlas["darkfang/ceiling"]);
			// The origin sits 15 pixels down, so the top 15 pixels of the texture sit above the
			// screen.
			this.image.Origin = new Vector2(this.image.Width / 2f, 15);
			this.Add(this.image);
		}

		Image image;
	}
}
