/*
 * Shows a spinning orb menu item at (160, 120), outlined, with the shared static Message text
 * drawn 22 pixels below it when requested. Tweening out slides it straight down to y 280, while
 * tweening in, selecting, deselecting and confirming do nothing.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall {
	public class Loader : MenuItem {
		public static string Message = "LOADING";
		
		private Monocle.Sprite<int> sprite;
		private bool showMessage;
		
		public Loader(bool showMessage) : base(new Vector2(160f, 120f)) {
			this.showMessage = showMessage;
			this.sprite = TFGame.SpriteData.GetSpriteInt("ChaosOrb");
			this.sprite.Play(0, false);
			this.sprite.Scale = Vector2.One * 2f;
			this.sprite.Rate = 1.5f;
			base.Add(this.sprite);
		}
		
		public override void Render() {
			// The outline is drawn before base.Render draws the added sprite, so the sprite sits
			// on top of its own outline.
			this.sprite.DrawOutline(1);
			base.Render();
			if (this.showMessage) {
				Monocle.Draw.OutlineTextCentered(TFGame.Font, Loader.Message, this.Position + new Vector2(0f, 22f), Color.White, Color.Black);
			}
		}
		
		public override void TweenOut() {
			Monocle.Tween tween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Monocle.Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate(Monocle.Tween t) {
				// The move always starts from the fixed point (160, 120), not the current
				// position; at Eased 0.5 the y is 200.
				this.Position = Vector2.Lerp(new Vector2(160f, 120f), new Vector2(160f, 280f), t.Eased);
			};
			this.Add(tween);
		}

		public override void TweenIn() {
		}

		protected override void OnSelect() {
		}

		protected override void OnDeselect() {
		}

		protected override void OnConfirm() {
		}
	}
}
