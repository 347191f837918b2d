/*
 * Draws the outline of every tagged boss bullet in one pass. Its depth is one above the bullets'
 * own depth.
 */
using Microsoft.Xna.Framework;
using Monocle;
namespace TowerFall
{
	public class CataclysmBulletOutlineRenderer : Entity
	{
		public CataclysmBulletOutlineRenderer()
			: base(0)
		{
			this.Depth = -250;
			// Inactive means it gets no updates, but Render still walks the bullets.
			this.Active = false;
		}
		public override void Render()
		{
			foreach (CataclysmBullet cataclysmBullet in this.Scene[GameTags.CataBullet])
			{
				cataclysmBullet.DrawOutline();
			}
		}
	}
}
