/*
 * Draws a floor strip of bones that spans a given width, with a collision band 4 pixels tall
 * starting 6 pixels down. Left and right caps frame a tiled middle texture.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System;

namespace TowerFall
{
	public class CyclopsBones : LevelEntity
	{
		public CyclopsBones(Vector2 position, int width)
			: base(position)
		{
			this.Collider = new Hitbox(width, 4f, 0f, 6f);
			this.Depth = 200;
			this.middle = TFGame.BossAtlas["darkfang/floorBones"];
			this.left = TFGame.BossAtlas["darkfang/floorBonesLeft"];
			this.right = TFGame.BossAtlas["darkfang/floorBonesRight"];
		}

		public override void Render()
		{
			// The middle texture tiles between the two caps, and the last tile is cropped to fit.
			// Example: with width 100, caps of 10 and a middle of 24, tiles start at 0, 24, 48 and
			// 72, and the last is cut to 8 pixels.
			for (int i = 0; i < this.Width - this.left.Width - this.right.Width; i += this.middle.Width)
			{
				Draw.Texture(this.middle, new Rectangle(0, 0, Math.Min(this.middle.Width, (int) (this.Width - this.left.Width - this.right.Width - i)), this.middle.Height), this.Position + Vector2.UnitX * (float) (this.left.Width + i), Color.White);
			}
			Draw.Texture(this.left, this.Position, Color.White);
			Draw.Texture(this.right, this.Position + Vector2.UnitX * (this.Width - this.right.Width), Color.White);
		}

		Subtexture middle;
		Subtexture left;
		Subtexture right;
	}
}
