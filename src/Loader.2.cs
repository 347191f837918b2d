/*
 * A menu item that draws an animated, double-size orb at (160, 120), with the static Message
 * outlined 22 pixels below it when showMessage is set. Tweening out slides it straight down to y
 * 280 over 12 steps. Tween-in, select, deselect and confirm do nothing.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Loader : MenuItem
	{
		public static string Message = "LOADING";

		private Sprite<int> sprite;

		private bool showMessage;

		public Loader(bool showMessage)
			: base(new Vector2(160f, 120f))
		{
			this.showMessage = showMessage;
			sprite = TFGame.SpriteData.GetSpriteInt("ChaosOrb");
			sprite.Play(0);
			sprite.Scale = Vector2.One * 2f;
			sprite.Rate = 1.5f;
			Add(sprite);
		}

		public override void Render()
		{
			// The outline goes down before base.Render, so the sprite itself is drawn over its own
			// outline.
			sprite.DrawOutline();
			base.Render();
			if (showMessage)
			{
				Draw.OutlineTextCentered(TFGame.Font, Message, Position + new Vector2(0f, 22f), Color.White, Color.Black);
			}
		}

		public override void TweenIn()
		{
		}

		public override void TweenOut()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(new Vector2(160f, 120f), new Vector2(160f, 280f), t.Eased);
			};
			Add(tween);
		}

		protected override void OnSelect()
		{
		}

		protected override void OnDeselect()
		{
		}

		protected override void OnConfirm()
		{
		}
	}
}
