/*
 * Shows the active versus variants as a row of icons under a VARIANTS label and opens the variants
 * menu on confirm. The icon list is captured once in the constructor. If it holds more than ten
 * icons, a looping tween set up in Added scrolls the row back and forth, and Render fades icons
 * that slide outside the visible band. The button hides itself while the current mode can't be
 * played, and a pulsing tag marks unseen new variants.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;


namespace TowerFall
{
	public class VersusVariantsButton : BorderButton
	{
		private const int ICONS_PER_ROW = 10;
		private const int ICON_WIDTH = 14;
		private const int ICON_SEP = 2;

		private Subtexture[] images;
		private bool marquee;
		private float marqueeScroll;
		private SineWave newSine;
		private bool taggedNew;

		public VersusVariantsButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, 180, 34)
		{
			images = MainMenu.VersusMatchSettings.Variants.GetIcons();
			// The icon list isn't refreshed later, so its length here fixes whether the row
			// scrolls for the button's whole life.
			marquee = images.Length > ICONS_PER_ROW;
			taggedNew = SaveData.Instance.Unlocks.NewVariants.Count > 0;
			Add(newSine = new SineWave(60));
		}

		public override void Added()
		{
			base.Added();

			Tween tween;
			if (marquee)
			{
				// Scroll distance is 16 pixels, icon width plus gap, per icon beyond ten. For
				// example, 13 icons give 48 pixels and a tween of 50 + 3 * 10 = 80 frames each
				// way.
				float maxMarquee = (images.Length - ICONS_PER_ROW) * 16;
				tween = Tween.Create(Tween.TweenMode.YoyoLooping, Ease.CubeInOut, 50 + (images.Length - ICONS_PER_ROW) * ICONS_PER_ROW, true);
				tween.OnUpdate = (t) =>
				{
					// Rounding keeps the scrolled icons on whole pixels.
					marqueeScroll = (float)Math.Round(t.Eased * maxMarquee);
				};
				Add(tween);
			}
		}

		public override void Update()
		{
			base.Update();
			this.Visible = MainMenu.VersusMatchSettings.CanPlayThisMode;
		}

		public override void Render()
		{
			if (images.Length == 0)
			{
				Draw.OutlineTextCentered(TFGame.Font, "VARIANTS", Position, DrawColor, 2);
			}
			else
			{
				Draw.OutlineTextCentered(TFGame.Font, "VARIANTS", Position + new Vector2(0, -8), DrawColor, 2);

				if (!marquee)
				{
					// Draw in 1 line
					float width = (ICON_WIDTH + ICON_SEP) * (images.Length - 1);
					float add = -width / 2;
					for (int i = 0; i < images.Length; i++)
					{
						Draw.OutlineTextureCentered(images[i], Position + new Vector2(add + i * (ICON_WIDTH + ICON_SEP), 6), Color.White);
					}
				}
				else
				{
					for (int i = 0; i < images.Length; i++)
					{
						// Ten icons at 16-pixel spacing fill -72 to 72, so the row starts at the
						// left edge and slides left as marqueeScroll grows.
						float x = -72 - marqueeScroll + i * (ICON_WIDTH + ICON_SEP);
						Vector2 draw = Position + new Vector2(x, 6);
						if (x >= -72 && x <= 72)
							Draw.OutlineTextureCentered(images[i], draw, Color.White);
						else
						{
							// Outside the band, alpha drops by 0.1 per pixel past 72, reaching 0
							// at 82; for example, x = 77 gives 0.5, and the icon is squeezed
							// horizontally by the same factor.
							float alpha = Math.Min(1 - (Math.Abs(x) - 72f) / 10, 1f);
							Draw.TextureCentered(images[i], draw, Color.White * alpha, new Vector2(alpha, 1), 0);
						}
					}
				}
			}

			base.Render();

			if (taggedNew)
				Draw.TextureCentered(TFGame.MenuAtlas["variants/newVariantsTag"], Position + new Vector2(42, 6), Color.White, Math.Max(1, 1 + 0.5f * newSine.Value), 0);
		}

		protected override void OnConfirm()
		{
			MainMenu.State = MainMenu.MenuState.Variants;
		}
	}
}
