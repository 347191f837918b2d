/*
 * Adds a main-menu button that opens the level editor only when GameData.DarkWorldDLC is set.
 * Without it, confirming tries to open the store page. If that page cannot be shown, it plays an
 * invalid sound, rumbles all controllers and shakes the first WorkshopDataDisplay on layer -1.
 * With it, the base confirm runs, and MenuAction sets the menu to fade with a swap to a new
 * EditorScene. Render draws a quill over the button image that straightens and wiggles more as
 * SelectionLerp rises.
 */
using Microsoft.Xna.Framework;
using Monocle;
using TowerFall.Editor;

namespace TowerFall
{
	public class EditorButton : MainModeButton
	{
		private Image image;
		private Image quill;
		/// <summary>
		/// Render sums these three waves to make the quill's wiggle.
		/// </summary>
		private SineWave sineX;
		private SineWave sineY;
		private SineWave sineY2;

		public EditorButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "EDITOR", "")
		{
			image = new Image(TFGame.MenuAtlas["editorButton"]);
			image.CenterOrigin();
			Add(image);

			quill = new Image(TFGame.MenuAtlas["editorQuill"]);
			quill.JustifyOrigin(0f, 1f);
			Add(quill);

			Add(sineX = new SineWave(240));
			Add(sineY = new SineWave(150));
			Add(sineY2 = new SineWave(10));
		}

		public override void Render()
		{
			// At SelectionLerp 0 the quill leans -22.5 degrees and does not wiggle. At 1 it stands
			// upright with the full wiggle.
			quill.Rotation = MathHelper.Lerp(-22.5f * Calc.DEG2RAD, 0f, SelectionLerp);
			quill.Scale = image.Scale;
			Vector2 wiggle = SelectionLerp * new Vector2(sineX.Value * 6, sineY.Value * 4 + sineY2.Value * 1);
			quill.Position = new Vector2(4, -4) + wiggle;
			// The offset is scaled with the image, so at scale 1.5 the resting offset (4, -4)
			// becomes (6, -6).
			quill.Position.X *= image.Scale.X;
			quill.Position.Y *= image.Scale.Y;

			image.DrawOutline();
			quill.DrawOutline();
			base.Render();
		}
		
		protected override void OnConfirm()
		{
			if (!GameData.DarkWorldDLC)
			{
				bool canShowStorePage = TFGame.OpenStoreDarkWorldDLC();
				if (!canShowStorePage)
				{
					Sounds.ui_invalid.Play(160);
					MenuInput.RumbleAll(1f, 20);
					var display = Scene.Layers[-1].GetFirst<WorkshopDataDisplay>();
					if (display != null)
						display.Shake();
				}
				// This returns whether or not the store page opened, so the base confirm never
				// runs here without the expansion.
				return;
			}

			base.OnConfirm();
		}

		protected override void MenuAction()
		{
			MainMenu.State = MainMenu.MenuState.Fade;
			MainMenu.FadeAction = () =>
			{
				Engine.Instance.Scene = new EditorScene(null);
			};
		}

		public override float ImageScale
		{
			get
			{
				return image.Scale.X;
			}
			set
			{
				image.Scale = Vector2.One * value;
			}
		}

		public override float ImageRotation
		{
			get
			{
				return image.Rotation;
			}
			set
			{
				image.Rotation = value;
			}
		}

		public override float ImageY
		{
			get
			{
				return image.Y;
			}
			set
			{
				image.Y = value;
			}
		}

		public override float BaseScale
		{
			get
			{
				return 1f;
			}
		}

		public override float AddYMult
		{
			get
			{
				return .4f;
			}
		}

		public override float BaseTextScale
		{
			get
			{
				return 1f;
			}
		}

		public override bool Rotate
		{
			get
			{
				return false;
			}
		}

		public override bool PlaySound
		{
			get
			{
				return false;
			}
		}
	}
}
