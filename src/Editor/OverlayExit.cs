/*
 * A back button for the overlay: clicking it calls Overlay.Exit, and entering or leaving its 120
 * by 40 area plays a wiggle.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayExit : EditorUI
	{
		private Image image;
		private Wiggler wiggler;

		public OverlayExit(Vector2 position)
			: base(position, 120, 40, -60, -20)
		{
			image = new Image(TFGame.EditorAtlas["overlay/back"]);
			image.CenterOrigin();
			Add(image);
			// Each step sets the scale from scratch: 1, plus 0.2 while hovered, plus 0.1 times the
			// wiggle value. After the mouse leaves, the image therefore settles back to 1.
			Add(wiggler = Wiggler.Create(30, 4, v => {
				image.Scale = Vector2.One * (1 + (Hovered ? 0.2f : 0) + 0.1f * v);
			}));
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			Overlay.Exit();
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			Sounds.ed_buttonMouse.Play();
			wiggler.Start();
		}

		public override void OnMouseLeave()
		{
			base.OnMouseLeave();
			wiggler.Start();
		}
	}
}
