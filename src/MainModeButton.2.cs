/*
 * Base for main-menu mode buttons. Each button slides in from an offscreen point, swells and bobs
 * while selected, and on confirm plays a grow-and-flash sequence before running the subclass
 * action. Update eases selectionLerp toward 1 or 0 and uses it to drive title scale, image lift
 * and subtitle fade, but only while the button is not pressed. OnConfirm blocks menu input and
 * starts a blinking alarm, then stops it at tick 40 and calls OnComplete at tick 60, which
 * restores input and runs MenuAction. Deconfirm reverses the press for subclasses whose action is
 * cancelled, and subclasses expose their image through the abstract scale, rotation and Y
 * properties.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public abstract class MainModeButton : MenuItem
	{
		private static readonly Color SubtitleColor = Calc.HexToColor("FFDC6B");

		private OutlineText title;
		private OutlineText players;
		private SineWave sine;
		private Tween rotationTween;
		private Alarm flashAlarm;

		private string text;
		private string playersText;

		/// <summary>
		/// Set from confirm until Deconfirm; while it is set, Update leaves the title, image and
		/// subtitle to the press tween.
		/// </summary>
		private bool pressed;
		/// <summary>
		/// tweenTo is the resting position taken from the constructor's position; tweenFrom is
		/// where TweenIn starts and where TweenOut returns.
		/// </summary>
		private Vector2 tweenFrom, tweenTo;
		/// <summary>
		/// A 0 to 1 blend of how selected the button looks, stepped by 0.1 per frame-scaled tick,
		/// so a full fade takes about 10 ticks at TimeMult 1.
		/// </summary>
		private float selectionLerp;

		public abstract float BaseScale { get; }
		public abstract float ImageScale { get; set; }
		public abstract float ImageRotation { get; set; }
		public abstract float ImageY { get; set; }
		
		protected abstract void MenuAction();

		public MainModeButton(Vector2 position, Vector2 tweenFrom, string text, string playersText)
			: base(position)
		{
			Depth = -10;
			this.text = text;
			this.tweenFrom = tweenFrom;
			this.playersText = playersText;
			tweenTo = Position;

			
			sine = new SineWave(120);
			Add(sine);
			
			// Looping alarm that toggles Visible every 2 ticks, started on confirm to make the
			// button blink.
			flashAlarm = Alarm.Create(Alarm.AlarmMode.Looping, Flash, 2);
			Add(flashAlarm);
		}

		public override void Added()
		{
			base.Added();
			// Text is built here rather than in the constructor and reads the overridable AddYMult
			// and BaseTextScale; with the defaults the title sits 30 below centre at scale 2.
			title = new OutlineText(TFGame.Font, text, new Vector2(0, 30 * AddYMult), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			title.Color = Color.White;
			title.Scale = Vector2.One * BaseTextScale;
			Add(title);

			// An empty subtitle creates no players text, so every later use checks the field
			// first.
			if (playersText != "")
			{
				players = new OutlineText(TFGame.Font, playersText, new Vector2(0, 42 * AddYMult), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				players.Color = Color.Transparent;
				players.OutlineColor = Color.Transparent;
				Add(players);
			}

			// Lets subclasses start their image at base size once their components exist.
			ImageScale = BaseScale;
		}

		public override void Update()
		{
			base.Update();
			if (!pressed)
			{
				if (Selected)
					selectionLerp = Math.Min(1, selectionLerp + 0.1f * Engine.TimeMult);
				else
					selectionLerp = Math.Max(0, selectionLerp - 0.1f * Engine.TimeMult);

				// At selectionLerp 0.5 with the default text scale of 2, this gives 2.5.
				title.Scale = Vector2.One * MathHelper.Lerp(BaseTextScale, BaseTextScale + 1, selectionLerp);
				// Lifts the image by up to 15 times AddYMult plus twice the sine, scaled by
				// selection and rounded to whole pixels; fully selected with sine 0.5 and
				// multiplier 1 this gives -16.
				ImageY = (float)Math.Round(MathHelper.Lerp(0, -15 * AddYMult - sine.Value * 2, selectionLerp));

				if (players)
				{
					players.Color = Color.Lerp(Color.Transparent, SubtitleColor, selectionLerp);
					// The outline uses the squared blend so it trails the fill, reaching 0.25 at
					// half selection.
					players.OutlineColor = Color.Lerp(Color.Transparent, Color.Black, selectionLerp * selectionLerp);
				}
			}
		}

		protected override void OnConfirm()
		{
			Sounds.ui_selectVersus.Play(160);
			
			pressed = true;
			Selected = false;
			// The current title scale is captured so the press tween continues from it without a
			// jump.
			float startTitleScale = title.Scale.X;

			// Over 50 ticks this centres the title, moves the button 10 below its rest point and
			// grows the image to 1.35 times base.
			Tween tween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Ease.CubeOut, 50, start: true);
			tween.OnUpdate = delegate(Tween t)
			{
				title.Scale = Vector2.One * MathHelper.Lerp(startTitleScale, BaseTextScale + 1, t.Eased);
				title.Y = MathHelper.Lerp(30 * AddYMult, 0, tween.Eased);
				Y = MathHelper.Lerp(tweenTo.Y, tweenTo.Y + 10, tween.Eased);
				ImageScale = MathHelper.Lerp(BaseScale, BaseScale * 1.35f, tween.Eased);
				if (players)
				{
					// Multiplying by 4 makes the subtitle fade out within the first quarter of the
					// eased progress.
					players.Color = Color.Lerp(SubtitleColor, Color.Transparent, t.Eased * 4);
					players.OutlineColor = Color.Lerp(Color.Black, Color.Transparent, t.Eased * t.Eased * 4);
				}
			};

			Add(tween);
			// Input stays blocked until OnComplete at tick 60, or longer if MenuAction blocks it
			// again.
			this.MainMenu.CanAct = false;
			flashAlarm.Start();
			// Forcing Visible to true when the flash stops keeps the button from freezing in its
			// hidden phase.
			Alarm.Set(this, 40, delegate
			{
				flashAlarm.Stop();
				Visible = true;
			}, Alarm.AlarmMode.Oneshot);
			Alarm.Set(this, 60, OnComplete);
		}

		/// <summary>
		/// Reverses OnConfirm's tween from the pressed offset back to rest and fades the subtitle
		/// in again; callers also restore Selected and menu input.
		/// </summary>
		public void Deconfirm()
		{
			pressed = false;
			float startTitleScale = title.Scale.X;
			Tween tween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Ease.CubeOut, 50, start: true);
			tween.OnUpdate = delegate(Tween t)
			{
				title.Scale = Vector2.One * MathHelper.Lerp(startTitleScale, BaseTextScale, t.Eased);
				title.Y = MathHelper.Lerp(0, 30 * AddYMult, tween.Eased);
				Y = MathHelper.Lerp(tweenTo.Y + 10, tweenTo.Y, tween.Eased);
				ImageScale = MathHelper.Lerp(BaseScale * 1.35f, BaseScale, tween.Eased);
				if (players)
				{
					players.Color = Color.Lerp(Color.Transparent, SubtitleColor, t.Eased);
					players.OutlineColor = Color.Lerp(Color.Transparent, Color.Black, t.Eased * t.Eased);
				}
			};
			Add(tween);
			// Stops the blink in case cancel arrives before the tick-40 alarm.
			flashAlarm.Stop();
			Visible = true;
		}

		protected override void OnDeselect()
		{
			if (Rotate)
			{
				// Removing the running tween first keeps two tweens from writing ImageRotation at
				// once, and the new tween starts from the current angle so a reversal mid-spin
				// stays smooth.
				if (rotationTween != null && Contains(rotationTween))
					Remove(rotationTween);

				float start = ImageRotation;
				rotationTween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Ease.CubeInOut, 40, start: true);
				rotationTween.OnUpdate = delegate(Tween t)
				{
					ImageRotation = MathHelper.Lerp(start, 0, t.Eased);
				};
				Add(rotationTween);
			}
		}

		protected override void OnSelect()
		{
			if (PlaySound)
				Sounds.ui_moveVersus.Play(160);
			if (Rotate)
			{
				if (rotationTween != null && Contains(rotationTween))
					Remove(rotationTween);

				float start = ImageRotation;
				rotationTween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Ease.CubeInOut, 40, start: true);
				rotationTween.OnUpdate = delegate(Tween t)
				{
					// Spins a full turn on selection; deselect unwinds back to 0, so the next
					// select spins from 0 again.
					ImageRotation = MathHelper.Lerp(start, Calc.ToRad(360), t.Eased);
				};
				Add(rotationTween);
			}
		}

		public override void TweenIn()
		{
			Position = tweenFrom;
			Tween tween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Ease.CubeOut, 20, start: true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			// Makes sure the button leaves the screen visible even if it was mid-blink.
			flashAlarm.Stop();
			Visible = true;
			Vector2 from = Position;
			Tween tween = Monocle.Tween.Create(Monocle.Tween.TweenMode.Oneshot, Ease.CubeIn, 12, start: true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(from, tweenFrom, t.Eased);
			};
			Add(tween);
		}

		private void Flash()
		{
			Visible = !Visible;
		}

		private void OnComplete()
		{
			this.MainMenu.CanAct = true;
			MenuAction();
		}

		public virtual bool Rotate
		{
			get { return true; }
		}

		public virtual float AddYMult
		{
			get { return 1; }
		}

		public virtual float BaseTextScale
		{
			get { return 2; }
		}

		public virtual bool PlaySound
		{
			get { return true; }
		}
	}
}
