/*
 * A toggle for previewing the tower's music. While a song other than TheTale is playing, the icon
 * turns lime and pulses every 60 frames, and a click stops the preview; otherwise a click starts
 * it.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall.Editor
{
	public class OverlayMusicPreview : EditorUI
	{
		private Image image;
		private Wiggler scaleWiggler, rotateWiggler;

		public OverlayMusicPreview(Vector2 position)
			: base(position, 60, 60, -30, -30)
		{
			image = new Image(TFGame.EditorAtlas["overlay/music/preview"]);
			image.CenterOrigin();
			image.Scale = Vector2.One * 3;
			Add(image);

			Add(scaleWiggler = Wiggler.Create(20, 4, v => {
				image.Scale = Vector2.One * (3 + 0.4f * v);
			}));

			Add(rotateWiggler = Wiggler.Create(20, 4, v => {
				// On hover the icon rocks by up to 10 degrees (0.1745 rad).
				image.Rotation = 0.17453294F * v;
			}));
		}

		public override void Update()
		{
			base.Update();
			if (Music.CurrentSong != "TheTale")
			{
				image.Color = Color.Lime;
				// OnInterval(60) fires once in each 60-frame period, which produces the repeating
				// pulse.
				if (Scene.OnInterval(60))
					scaleWiggler.Start();
			}
			else
				image.Color = Color.White;
		}

		public override void OnMouseEnter()
		{
			base.OnMouseEnter();
			rotateWiggler.Start();
		}

		public override void OnMouseClick(Vector2 localPosition)
		{
			base.OnMouseClick(localPosition);
			scaleWiggler.Start();
			if (Music.CurrentSong != "TheTale")
				Editor.StopPreviewingMusic();
			else
				Editor.PreviewMusic();
		}
	}
}
