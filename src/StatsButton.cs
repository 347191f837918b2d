/*
 * Draws a menu tome labelled STATS that slides between tweenFrom and its set position. While
 * selected, it grows, bobs and steps through its opening frames. Confirming marks the menu as
 * transitioning, plays a 50-frame settle tween, blinks every 3 frames and calls the menu action
 * after 60 frames. TweenIn and TweenOut only set the target, and Update moves toward it.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall
{
	public class StatsButton : MenuItem
	{
		private Sprite<int> image;
		private Text title;

		private Vector2 tweenFrom;
		private Vector2 tweenTo;
		private Vector2 targetPosition;
		private Action menuAction;
		private SineWave sine;
		private bool pressed;

		public StatsButton(Vector2 position, Vector2 tweenFrom, Action menuAction)
			: base(position)
		{
			Depth = -10;
			this.tweenFrom = tweenFrom;
			this.menuAction = menuAction;
			// The constructor position is both the resting spot and the starting target, so the
			// button stays put until TweenIn or TweenOut changes it.
			tweenTo = targetPosition = position;

			image = new Sprite<int>(TFGame.Atlas["tome"], 17, 18);
			image.CenterOrigin();
			image.Scale = Vector2.One * 3f;
			Add(image);

			title = new OutlineText(TFGame.Font, "STATS", new Vector2(0f, 30f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			title.Color = Color.White;
			title.Scale = Vector2.One * 2f;
			Add(title);

			sine = new SineWave(120);
			Add(sine);
		}

		public override void Update()
		{
			base.Update();
			if (pressed)
			{
				if (Scene.OnInterval(2))
					image.CurrentFrame = Math.Max(0, image.CurrentFrame - 1);
				
				// After a press, the tween owns the button's position unless TweenOut has since
				// pointed it back toward tweenFrom.
				if (targetPosition != tweenTo)
					Position = Calc.LerpSnap(Position, targetPosition, 0.2f, 0.1f);
			}
			else
			{
				Position = Calc.LerpSnap(Position, targetPosition, 0.2f, 0.1f);
				if (Selected)
				{
					title.Scale = Vector2.One * Calc.Approach(title.Scale.X, 3f, 0.1f);
					image.Scale = Vector2.One * Calc.Approach(image.Scale.X, 4f, 0.1f);
					// Bobs by up to 2 pixels, following the 120-frame sine, while raised 15
					// pixels.
					image.Y = Calc.Approach(image.Y, -15f - sine.Value * 2f, 0.2f);
				}
				else
				{
					title.Scale = Vector2.One * Calc.Approach(title.Scale.X, 2f, 0.1f);
					image.Scale = Vector2.One * Calc.Approach(image.Scale.X, 3f, 0.1f);
					image.Y = Calc.Approach(image.Y, 0f, 0.2f);
				}

				if (Scene.OnInterval(5))
				{
					if (Selected)
						image.CurrentFrame = Math.Min(image.FramesTotal - 1, image.CurrentFrame + 1);
					else
						image.CurrentFrame = Math.Max(0, image.CurrentFrame - 1);
				}
			}
		}

		protected override void OnConfirm()
		{
			pressed = true;
			Selected = false;
			(Scene as MainMenu).Transitioning = true;
			Tween tween = new Tween(Tween.TweenMode.Oneshot, Ease.CubeOut, 50, true);
			tween.OnUpdate = (Tween t) =>
			{
				title.Y = MathHelper.Lerp(30f, 0f, tween.Eased);
				// Sinks 10 pixels below the resting position as the tween eases out.
				Y = MathHelper.Lerp(tweenTo.Y, tweenTo.Y + 10, tween.Eased);
				image.Scale = Vector2.Lerp(Vector2.One * 3f, Vector2.One * 4f, tween.Eased);
			};
			Add(tween);
			// The blink loops until the scene changes, and the menu action fires at frame 60,
			// after the 50-frame tween has finished.
			Alarm.Set(this, 3, Flash, Alarm.AlarmMode.Looping);
			Alarm.Set(this, 60, menuAction, Alarm.AlarmMode.Oneshot);
		}

		protected override void OnDeselect()
		{
			
		}

		protected override void OnSelect()
		{
			
		}

		public override void TweenIn()
		{
			Position = tweenFrom;
			targetPosition = tweenTo;
		}

		public override void TweenOut()
		{
			targetPosition = tweenFrom;
		}

		private void Flash()
		{
			Visible = !Visible;
		}
	}
}
