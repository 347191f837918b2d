/*
 * Draws an animated stun-stars sprite, outlined by one pixel, at the entity's position plus a
 * fixed offset, only on frames when the supplied predicate returns true; the animation keeps
 * advancing while hidden.
 */
namespace TowerFall
{
	public class CooldownDisplay : Monocle.Component
	{
		private Monocle.Sprite<int> sprite;
		private Microsoft.Xna.Framework.Vector2 offset;
		private System.Func<bool> displayFunc;
		
		public CooldownDisplay(Microsoft.Xna.Framework.Vector2 offset, System.Func<bool> displayFunc) : base(true, true)
		{
			this.offset = offset;
			this.displayFunc = displayFunc;
			this.sprite = TFGame.SpriteData.GetSpriteInt("StunStars");
			this.sprite.Play(0, false);
		}
		
		public override void Update()
		{
			this.sprite.Update();
		}
		
		public override void Render()
		{
			if (this.displayFunc())
			{
				this.sprite.Position = this.Entity.Position + this.offset;
				this.sprite.DrawOutline(1);
				this.sprite.Render();
			}
		}
	}
}
