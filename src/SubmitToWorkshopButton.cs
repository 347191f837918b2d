/*
 * Adds a main-menu button that opens level submission behind the same GameData.DarkWorldDLC check
 * as the editor button. A looping 60-tick alarm calls Bounce, which starts the wiggler only while
 * the button is selected or after it has been confirmed. The wiggler writes addY, and Render uses
 * addY to lift the arrow sprite above the button image. MenuAction fades the menu and swaps in an
 * EditorSubmit scene.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using TowerFall.Editor;

namespace TowerFall
{
	public class SubmitToWorkshopButton : MainModeButton
	{
		private Image image;
		private Image arrow;
		private Wiggler wiggler;
		private bool confirmed;
		private float addY;

		public SubmitToWorkshopButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "SUBMIT", "")
		{
			image = new Image(TFGame.MenuAtlas["submitWorkshopButton"]);
			image.CenterOrigin();
			Add(image);

			arrow = new Image(TFGame.MenuAtlas["submitWorkshopArrow"]);
			arrow.CenterOrigin();
			Add(arrow);

			// Each wiggler value v becomes addY = -5|v|, so the arrow only rises. For example, v =
			// -0.6 gives addY -3.
			Add(wiggler = Wiggler.Create(40, 2f, null,
				(float v) => addY = Math.Abs(v) * -5f));

			Alarm.Set(this, 60, Bounce, Alarm.AlarmMode.Looping);
		}

		public override void Render()
		{
			arrow.Scale = image.Scale;
			// At rest the arrow sits one unit above the image; at addY -3 and scale 2 it sits (-3
			// - 1) × 2 = 8 units above.
			arrow.Y = image.Y + (addY - 1) * image.Scale.Y;

			image.DrawOutline();
			arrow.DrawOutline();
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
				return;
			}

			base.OnConfirm();
			// This is set only after the base confirm has run, so Bounce keeps firing even when
			// Selected is false.
			confirmed = true;
		}

		private void Bounce()
		{
			if (Selected || confirmed)
				wiggler.Start();
		}

		protected override void MenuAction()
		{
			MainMenu.State = MainMenu.MenuState.Fade;
			MainMenu.FadeAction = () =>
			{
				Engine.Instance.Scene = new EditorSubmit();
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
