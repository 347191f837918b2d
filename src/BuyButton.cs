/*
 * Purchase entry that opens the buy screen after the press animation. A completed purchase slides
 * the button away and removes it from the menu's navigation, while cancel returns it to rest.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class BuyButton : MainModeButton
	{
		private Image image;
		
		public BuyButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "BUY", "")
		{
			image = new Image(TFGame.Atlas["menu/buy"]);
			image.CenterOrigin();
			Add(image);
		}

		public override void Render()
		{
			image.DrawOutline();
			base.Render();
		}

		protected override void MenuAction()
		{
			this.MainMenu.CanAct = false;
			this.MainMenu.Add(new BuyScreen(false, 0, BuyScreen.BuyModes.MainMenu, OnBuy, OnCancel));
		}

		private void OnBuy()
		{
			TweenOut();
			// Links the item above to this button's right neighbour and selects that item's left
			// neighbour before extracting this button, so navigation goes around it.
			UpItem.DownItem = RightItem;
			UpItem.LeftItem.Selected = true;
			this.MainMenu.ExtractItem(this);
			this.MainMenu.CanAct = true;
		}

		private void OnCancel()
		{
			this.MainMenu.CanAct = true;
			Selected = true;
			Deconfirm();
		}

		public override float ImageScale
		{
			get { return image.Scale.X; }
			set { image.Scale = Vector2.One * value; }
		}

		public override float ImageRotation
		{
			get { return image.Rotation; }
			set { image.Rotation = value; }
		}

		public override float ImageY
		{
			get { return image.Y; }
			set { image.Y = value; }
		}

		public override float BaseScale
		{
			get { return 1; }
		}

		public override float AddYMult
		{
			get { return 0.4f; }
		}

		public override float BaseTextScale
		{
			get { return 1; }
		}

		public override bool Rotate
		{
			get
			{
				return false;
			}
		}
	}
}
