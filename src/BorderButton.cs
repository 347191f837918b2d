/*
 * Defines a bordered menu button that slides in from a given start point to its home position and
 * pulses while selected. Update moves the scale toward a target each step, and Render reads that
 * scale to place two bow brackets around the button. While the button is selected, Render can also
 * draw bobbing arrows on either side, driven by the same sine wave. Selecting or confirming the
 * button restarts the wave, and confirming also shrinks the button briefly before the scale eases
 * back.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class BorderButton : MenuItem
	{
		public static readonly Color SelectedColor = Calc.HexToColor("EAC831");

		public static readonly Color NotSelectedColor = Calc.HexToColor("3CBCFC");

		private int width;

		private int height;

		private Vector2 tweenTo;

		private Vector2 tweenFrom;

		private SineWave sine;

		private float scale = 1f;

		public bool DrawRight;

		public bool DrawLeft;

		public BorderButton(Vector2 position, Vector2 tweenFrom, int width, int height) : base(position)
		{
			// The constructor position becomes the resting target, and both tweens lerp between it
			// and tweenFrom.
			this.tweenTo = position;
			this.tweenFrom = tweenFrom;
			this.width = width;
			this.height = height;
			base.Add(this.sine = new SineWave(60));
		}

		public void SetSize(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public override void Update()
		{
			base.Update();
			// Scale moves at most 0.02 per update. While selected, its target swings about 1 by
			// five percent of the sine value; otherwise the target is exactly 1.
			this.scale = Calc.Approach(this.scale, this.Selected ? (1f + this.sine.Value * 0.05f) : 1f, 0.02f);
		}

		public override void Render()
		{
			base.Render();
			if (this.Selected)
			{
				// The brackets sit at plus or minus (scaledWidth/2 - 8). For example, width 100 at
				// scale 1 puts them 42 pixels either side of the centre.
				float scaledWidth = (float)this.width * this.scale;
				float scaledHeight = (float)this.height * this.scale;
				Draw.TextureCentered(TFGame.MenuAtlas["bowSelection"], this.Position + new Vector2(-scaledWidth / 2f + 8f, 0f), Color.White);
				// This draws the same bracket texture mirrored horizontally by the (-1, 1) scale.
				Draw.TextureCentered(TFGame.MenuAtlas["bowSelection"], this.Position + new Vector2(scaledWidth / 2f - 8f, 0f), Color.White, new Vector2(-1f, 1f), 0f);
				// Arrow spacing uses the unscaled width, so the arrows do not pulse with the
				// brackets. For width 100 the span is 105, putting each arrow about 63.5 pixels
				// out, plus a sine bob of twice TwoValue.
				float arrowSpan = (float)this.width * 1.05f;
				if (this.DrawRight)
				{
					Draw.TextureCentered(TFGame.MenuAtlas["bowSelectionArrow"], this.Position + Vector2.UnitX * (arrowSpan / 2f + 11f + this.sine.TwoValue * 2f), Color.White, new Vector2(-1f, 1f), 0f);
				}
				if (this.DrawLeft)
				{
					Draw.TextureCentered(TFGame.MenuAtlas["bowSelectionArrow"], this.Position - Vector2.UnitX * (arrowSpan / 2f + 11f + this.sine.TwoValue * 2f), Color.White);
				}
			}
		}

		public Color DrawColor
		{
			get
			{
				return this.Selected ? BorderButton.SelectedColor : BorderButton.NotSelectedColor;
			}
		}

		protected override void OnConfirm()
		{
			// Starting at 0.9, the 0.02-per-update approach in Update takes about five updates to
			// return to full size.
			this.scale = 0.9f;
			this.sine.Restart();
		}

		public override void TweenIn()
		{
			// Position snaps to the start point first, so each tween-in replays from the same
			// place.
			this.Position = this.tweenFrom;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate
			{
				this.Position = Vector2.Lerp(this.tweenFrom, this.tweenTo, tween.Eased);
			};
			base.Add(tween);
		}

		public override void TweenOut()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate
			{
				this.Position = Vector2.Lerp(this.tweenTo, this.tweenFrom, tween.Eased);
			};
			base.Add(tween);
		}

		protected override void OnSelect()
		{
			this.sine.Restart();
		}

		protected override void OnDeselect()
		{
		}
	}
}
