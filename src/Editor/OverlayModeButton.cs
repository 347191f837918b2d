/*
 * A text button that switches the overlay mode. Its label is the mode name in capitals, except for
 * the two tile modes, whose labels are written out with spaces. The selected button is drawn
 * yellow and enlarged, with a line to its right.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayModeButton : EditorUI
	{
		private const float TEXT_SCALE = 3;

		private OverlayScene.Modes mode;
		private Text text;
		private Wiggler wiggler;

		public OverlayModeButton(Vector2 position, OverlayScene.Modes mode)
			: base(position, 200, 36, -100, -18)
		{
			this.mode = mode;

			string label;
			if (mode == OverlayScene.Modes.SolidTiles)
				label = "SOLID TILES";
			else if (mode == OverlayScene.Modes.BGTiles)
				label = "BG TILES";
			else
				label = mode.ToString().ToUpperInvariant();

			text = new Text(TFGame.Font, label, Vector2.Zero, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			text.Scale = Vector2.One * TEXT_SCALE;
			Add(text);

			Add(wiggler = Wiggler.Create(20, 4, f => {
				text.Scale = Vector2.One * (TEXT_SCALE + (Hovered ? 0.25F : 0) + 0.2f * f);
			}));
		}

		public bool Selected
		{
			get
			{
				return Overlay.Mode == mode;
			}
		}

		public override void Render()
		{
			if (Selected)
			{
				// The text is centred on Position, so Width times 1.5 is half its width at scale
				// 3. The line therefore starts 10 pixels past the text's right edge.
				Draw.Line(Position + new Vector2(text.Width * 1.5F + 10, 0), Position + new Vector2(120, 0), Color.White);
				// While the button is selected this fixed scale overrides the wiggle. An
				// unselected button keeps whatever scale the wiggler last set.
				text.Scale = Vector2.One * (TEXT_SCALE + 0.25F);
				text.Color = Color.Yellow;
			}
			else
				text.Color = Color.White;
			base.Render();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			Sounds.ed_overlayClick.Play();
			Overlay.SetMode(mode, false);
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			Sounds.ed_overlayMouse.Play();
			wiggler.Start();
		}

		public override void OnMouseLeave()
		{
			base.OnMouseLeave();
			wiggler.Start();
		}
	}
}
