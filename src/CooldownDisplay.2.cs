/*
 * A component that keeps the stun-stars animation running on every update. It draws the sprite,
 * outlined, at the owner's position plus the offset only while the given check returns true, so
 * the animation resumes mid-cycle when shown again.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class CooldownDisplay : Component
	{
		private Sprite<int> sprite;
		private Vector2 offset;
		private Func<bool> displayFunc;

		public CooldownDisplay(Vector2 offset, Func<bool> displayFunc)
			: base(active: true, visible: true)
		{
			this.offset = offset;
			this.displayFunc = displayFunc;
			sprite = TFGame.SpriteData.GetSpriteInt("StunStars");
			sprite.Play();
		}

		public override void Update()
		{
			sprite.Update();
		}

		public override void Render()
		{
			if (displayFunc())
			{
				sprite.Position = Entity.Position + offset;
				sprite.DrawOutline();
				sprite.Render();
			}
		}
	}
}
