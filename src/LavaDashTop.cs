/*
 * An invisible, non-collidable 320-wide solid tagged for lava-dash logic; it starts 256 pixels
 * above the level bottom and each update sits 16 pixels above the camera top.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class LavaDashTop : Solid
	{
		private const int TOP_OFFSET = 6;

		public LavaDashTop() : base(Vector2.Zero, 320, 10, false)
		{
			Tag(GameTags.LavaDash);
			Active = true;
			Visible = false;
			Collidable = false;
		}

		public override void Added()
		{
			base.Added();
			Y = Level.LevelRect.Height - 250 - TOP_OFFSET;
		}

		public override void Update()
		{
			base.Update();
			Y = Level.Camera.Y - 10f - TOP_OFFSET;
		}
	}
}
