/*
 * Main-menu button for the level workshop: a single outlined image that turns an eighth of a
 * circle every 40 frames, with an overshooting ease, while selected or after confirming.
 * Confirming sets a flag so the turning keeps going. MenuAction starts the workshop music and
 * switches the menu state.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class WorkshopButton : MainModeButton
	{
		private Image image;
		private Tween tween;
		private float tweenStart;
		private float tweenEnd;
		private bool confirmed;

		public WorkshopButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, "WORKSHOP", "")
		{
			this.image = new Image(TFGame.MenuAtlas["workshopButton"]);
			this.image.CenterOrigin();
			this.Add(this.image);
			// Turn reuses this persistent tween. Each run eases the rotation from tweenStart to
			// tweenEnd over 20 frames, half the 40-frame looping alarm, so turns never overlap.
			this.tween = Tween.Create(Tween.TweenMode.Persist, Ease.BackOut, 20, false);
			this.tween.OnUpdate = delegate(Tween t)
			{
				this.image.Rotation = MathHelper.Lerp(this.tweenStart, this.tweenEnd, t.Eased);
			};
			this.Add(this.tween);
			Alarm.Set(this, 40, new Action(this.Turn), Alarm.AlarmMode.Looping);
		}

		public override void Render()
		{
			this.image.DrawOutline();
			base.Render();
		}

		protected override void MenuAction()
		{
			Music.Play("TheTale");
			this.MainMenu.State = MainMenu.MenuState.Workshop;
		}

		private void Turn()
		{
			if (this.Selected || this.confirmed)
			{
				// Wrapping keeps the rotation bounded as turns add up, and adding 2π first keeps
				// the result non-negative for rotations above -2π. Example: 6.785 wraps to about
				// 0.502, then tweens to about 1.287.
				this.image.Rotation = (this.image.Rotation + 6.28318548f) % 6.28318548f;
				this.tweenStart = this.image.Rotation;
				this.tweenEnd = this.image.Rotation + 0.7853982f;
				this.tween.Start();
			}
		}

		protected override void OnConfirm()
		{
			base.OnConfirm();
			this.confirmed = true;
		}

		public override float ImageScale
		{
			get
			{
				return this.image.Scale.X;
			}
			set
			{
				this.image.Scale = Vector2.One * value;
			}
		}

		public override float ImageRotation
		{
			get
			{
				return this.image.Rotation;
			}
			set
			{
				this.image.Rotation = value;
			}
		}

		public override float ImageY
		{
			get
			{
				return this.image.Y;
			}
			set
			{
				this.image.Y = value;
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
				return 0.4f;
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
