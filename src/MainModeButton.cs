/*
 * Provides an animated main-menu button. While not pressed, Update eases a 0-1 SelectionLerp and
 * uses it to grow the title, raise and bob the image, and fade in an optional subtitle. Confirming
 * locks the menu, runs a 50-frame grow tween and flashes visibility for 40 frames; at frame 60
 * OnComplete unlocks the menu and calls the subclass's MenuAction. Subclasses own the image
 * through the abstract scale, rotation and Y properties. ArchivesButton is one such button, whose
 * action switches the menu to the archives state.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public abstract class MainModeButton : MenuItem
	{
		public abstract float BaseScale { get; }
		public abstract float ImageScale { get; set; }
		public abstract float ImageRotation { get; set; }
		public abstract float ImageY { get; set; }

		private OutlineText title;
		private OutlineText players;
		private SineWave sine;
		private Tween rotationTween;
		private Alarm flashAlarm;

		private string text;
		private string playersText;
		private bool pressed;
		private Vector2 tweenFrom;
		private Vector2 tweenTo;
		private static readonly Color SubtitleColor = Calc.HexToColor("FFDC6B");

		public float SelectionLerp { get; private set; }

		public bool Confirmed { get; private set; }

		/// <summary>
		/// tweenTo records the constructor position as the resting spot that the slide-in,
		/// slide-out and confirm offsets refer to. The flash alarm is created stopped and only
		/// started by OnConfirm.
		/// </summary>
		public MainModeButton(Vector2 position, Vector2 tweenFrom, string text, string playersText) : base(position)
		{
			Depth = -10;
			this.text = text;
			this.tweenFrom = tweenFrom;
			this.playersText = playersText;

			tweenTo = Position;
			Add(sine = new SineWave(120));
			Add(flashAlarm = Alarm.Create(Alarm.AlarmMode.Looping, Flash, 2, false));
		}

		public override void Added()
		{
			base.Added();

			// The title sits 30 * AddYMult below the origin, and the subtitle sits 12 * AddYMult
			// below that.
			title = new OutlineText(TFGame.Font, text, new Vector2(0f, 30 * AddYMult), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			title.Color = Color.White;
			title.Scale = Vector2.One * BaseTextScale;
			Add(title);

			// An empty playersText creates no subtitle, and the later subtitle blocks are skipped.
			// The subtitle starts fully transparent and only appears through selection.
			if (playersText != "")
			{
				players = new OutlineText(TFGame.Font, playersText, new Vector2(0f, 42 * AddYMult), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
				players.Color = Color.Transparent;
				players.OutlineColor = Color.Transparent;
				Add(players);
			}

			ImageScale = BaseScale;
		}

		public override void Update()
		{
			base.Update();

			// pressed hands control of the title, image and subtitle to the confirm tween;
			// otherwise this per-frame write would override it.
			if (!pressed)
			{
				// At 0.1 per frame, a full select or deselect transition takes 10 frames.
				if (Selected)
					SelectionLerp = System.Math.Min(1f, SelectionLerp + 0.1f * Engine.TimeMult);
				else
					SelectionLerp = System.Math.Max(0f, SelectionLerp - 0.1f * Engine.TimeMult);

				title.Scale = Vector2.One * MathHelper.Lerp(BaseTextScale, BaseTextScale + 1f, SelectionLerp);
				// The selected image rises 15 * AddYMult and bobs by twice the sine value; the
				// result is rounded to whole pixels.
				ImageY = (float)System.Math.Round(MathHelper.Lerp(0f, -15 * AddYMult - sine.Value * 2, SelectionLerp));

				if (players)
				{
					players.Color = Color.Lerp(Color.Transparent, SubtitleColor, SelectionLerp);
					// Squaring makes the outline lag the fill: at a lerp of 0.5 the fill is
					// half-opaque and the outline a quarter.
					players.OutlineColor = Color.Lerp(Color.Transparent, Color.Black, SelectionLerp * SelectionLerp);
				}
			}
		}

		protected override void OnConfirm()
		{
			Sounds.ui_selectVersus.Play(160f, 1f);
			pressed = true;
			// The title grows from its current scale, so confirming mid-selection does not snap.
			Selected = false;
			Confirmed = true;
			float startTitleScale = title.Scale.X;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 50, true);
			tween.OnUpdate = delegate (Tween t)
			{
				title.Scale = Vector2.One * MathHelper.Lerp(startTitleScale, BaseTextScale + 1f, t.Eased);
				title.Y = MathHelper.Lerp(30 * AddYMult, 0, tween.Eased);

				Y = MathHelper.Lerp(tweenTo.Y, tweenTo.Y + 10, tween.Eased);

				ImageScale = MathHelper.Lerp(BaseScale, BaseScale * 1.35f, tween.Eased);

				if (players)
				{
					// Multiplying by 4 means the subtitle is fully transparent by the time Eased
					// reaches 0.25.
					players.Color = Color.Lerp(SubtitleColor, Color.Transparent, t.Eased * 4);
					players.OutlineColor = Color.Lerp(Color.Black, Color.Transparent, t.Eased * t.Eased * 4);
				}
			};
			Add(tween);
			// Menu input stays blocked until OnComplete, 60 frames later, after the 50-frame tween
			// has ended.
			MainMenu.CanAct = false;
			flashAlarm.Start();
			// Visibility toggles every 2 frames for 40 frames; forcing Visible afterward stops the
			// button from ending hidden.
			Alarm.Set(this, 40, delegate
			{
				flashAlarm.Stop();
				Visible = true;
			}, Alarm.AlarmMode.Oneshot);
			Alarm.Set(this, 60, OnComplete, Alarm.AlarmMode.Oneshot);
		}

		/// <summary>
		/// Reverses the confirm animation over 50 frames. Image scale and Y start from the values
		/// at which OnConfirm's tween ends, while the title starts from its current scale.
		/// </summary>
		public void Deconfirm()
		{
			pressed = false;
			Confirmed = false;
			float startTitleScale = title.Scale.X;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 50, true);
			tween.OnUpdate = delegate (Tween t)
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
			flashAlarm.Stop();
			Visible = true;
		}

		protected override void OnDeselect()
		{
			// Any running rotation tween is removed first, so two tweens never write ImageRotation
			// at once.
			if (Rotate)
			{
				if (rotationTween != null && Contains(rotationTween))
					Remove(rotationTween);
				float start = ImageRotation;
				rotationTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 40, true);
				rotationTween.OnUpdate = delegate (Tween t)
				{
					ImageRotation = MathHelper.Lerp(start, 0f, t.Eased);
				};
				Add(rotationTween);
			}
		}

		protected override void OnSelect()
		{
			if (PlaySound)
				Sounds.ui_moveVersus.Play(160f, 1f);
			if (Rotate)
			{
				if (rotationTween != null && Contains(rotationTween))
					Remove(rotationTween);
				float start = ImageRotation;
				rotationTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 40, true);
				rotationTween.OnUpdate = delegate (Tween t)
				{
					// Spins from the current angle to 2π; OnDeselect later tweens back to 0, which
					// makes one more turn in reverse.
					ImageRotation = MathHelper.Lerp(start, Calc.ToRad(360f), t.Eased);
				};
				Add(rotationTween);
			}
		}

		public override void TweenIn()
		{
			// Slides from the off-screen tweenFrom point to the resting spot over 20 frames.
			Position = tweenFrom;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate (Tween t)
			{
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			// Stops any confirm flash and restores visibility before sliding back to tweenFrom
			// over 12 frames.
			flashAlarm.Stop();
			Visible = true;
			Vector2 start = Position;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate (Tween t)
			{
				Position = Vector2.Lerp(start, tweenFrom, t.Eased);
			};
			Add(tween);
		}

		private void Flash()
		{
			Visible = !Visible;
		}

		private void OnComplete()
		{
			MainMenu.CanAct = true;
			MenuAction();
		}

		protected abstract void MenuAction();
		/// <summary>
		/// Defaults for subclasses: AddYMult scales every vertical offset, and BaseTextScale is the
		/// unselected title scale, which grows by 1 when selected.
		/// </summary>
		public virtual bool Rotate { get { return true; } }
		public virtual float AddYMult { get { return 1; } }
		public virtual float BaseTextScale { get { return 2; } }
		public virtual bool PlaySound { get { return true; } }
	}

	public class ArchivesButton : MainModeButton
	{
		private Image image;
		private Image glow;
		private SineWave glowSine;
		private static readonly Color GlowColor = Calc.HexToColor("A0FFFA");

		public ArchivesButton(Vector2 position, Vector2 tweenFrom) : base(position, tweenFrom, "ARCHIVES", "")
		{
			Add(image = new Image(TFGame.MenuAtlas["archivesButton"]));
			image.CenterOrigin();

			// The glow image and its sine wave exist only when the unlock flag is set, and Render
			// checks glow before using them.
			if (SaveData.Instance.Unlocks.ArchivesButtonShouldGlow)
			{
				Add(glow = new Image(TFGame.MenuAtlas["archivesButtonGlow"]));
				glow.CenterOrigin();
				Add(glowSine = new SineWave(120));
			}
		}

		public override void Render()
		{
			if ((bool)glow)
			{
				glow.Position = image.Position;
				// Glow opacity pulses around 0.8 by 0.4 times the sine value. Position and scale
				// are copied from the image each frame, so they follow the selection and confirm
				// animations.
				glow.Color = GlowColor * (0.8f + 0.4f * glowSine.Value);
				glow.Scale = image.Scale;
			}
			image.DrawOutline(1);

			base.Render();
		}

		protected override void MenuAction()
		{
			MainMenu.State = MainMenu.MenuState.Archives;
		}

		public override float ImageScale { get { return image.Scale.X; } set { image.Scale = Vector2.One * value; } }
		public override float ImageRotation { get { return image.Rotation; } set { image.Rotation = value; } }
		public override float ImageY { get { return image.Y; } set { image.Y = value; } }
		public override float BaseScale { get { return 1; } }
		/// <summary>
		/// With 0.4, the title sits at 12, the subtitle at 16.8 and the selection rise is 6; the
		/// title scale goes from 1 to 2, and the button neither rotates nor plays the move sound.
		/// </summary>
		public override float AddYMult { get { return 0.4f; } }
		public override float BaseTextScale { get { return 1; } }
		public override bool Rotate { get { return false; } }
		public override bool PlaySound { get { return false; } }
	}
}
