/*
 * Shows the "VARIANTS" button with the active variant icons, which are read once at construction,
 * and opens the variants menu on confirm. Up to ten icons are centered in one row. Larger sets
 * scroll back and forth in a looping marquee, and icons near the edges are squeezed and faded. A
 * pulsing tag marks newly unlocked variants.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
using Monocle;

namespace TowerFall
{
	public class VersusVariantsButton : BorderButton
	{
		const int ICONS_PER_ROW = 10;
		const int ICON_WIDTH = 14;
		const int ICON_SEP = 2;

		Subtexture[] images;
		bool marquee;
		float marqueeScroll;
		SineWave newSine;
		bool taggedNew;

		public VersusVariantsButton(Vector2 position, Vector2 tweenFrom)
			: base(position, tweenFrom, 180, 34)
		{
			images = MainMenu.VersusMatchSettings.Variants.GetIcons();
			marquee = images.Length > ICONS_PER_ROW;

			taggedNew = SaveData.Instance.Unlocks.NewVariants.Count > 0;
			Add(newSine = new SineWave(60));
		}

		public override void Added()
		{
			base.Added();

			if (marquee)
			{
				// With 13 icons the marquee scrolls up to (13 - 10) * 16 = 48 units. The tween
				// then lasts 50 + 3 * 10 = 80.
				int maxMarquee = (images.Length - ICONS_PER_ROW) * 16;

				var tween = Tween.Create(Tween.TweenMode.YoyoLooping, Ease.CubeInOut, 50 + (images.Length - ICONS_PER_ROW) * ICONS_PER_ROW, true);
				// The offset is rounded so icons land on whole positions.
				tween.OnUpdate = t => marqueeScroll = (float)Math.Round(t.Eased * maxMarquee);
				Add(tween);
			}
		}

		public override void Update()
		{
			base.Update();
			Visible = MainMenu.VersusMatchSettings.CanPlayThisMode;
		}

		public override void Render()
		{
			if (images.Length == 0)
				Draw.OutlineTextCentered(TFGame.Font, "VARIANTS", Position, DrawColor, 2f);
			else
			{
				Draw.OutlineTextCentered(
					TFGame.Font, "VARIANTS",
					Position + new Vector2(0, -8),
					DrawColor, 2f
				);

				if (!marquee)
				{
					// Icons are spaced 16 apart and centered. With 3 icons the width is 32, so
					// they sit at -16, 0 and 16.
					var iconWidth = 16 * (images.Length - 1);
					float left = -iconWidth / 2;
					for (int i = 0; i < images.Length; i++)
						Draw.OutlineTextureCentered(
							images[i],
							Position + new Vector2(left + i * 16, 6),
							Color.White
						);
				}
				else
				{
					for (int i = 0; i < images.Length; i++)
					{
						// The visible window is ±72, from (10 - 1) * 16 / 2 in integer math. Each
						// icon's place is the left edge, minus the scroll, plus 16 per index.
						float shift = -(ICONS_PER_ROW - 1) * 16 / 2 - marqueeScroll + i * 16;
						Vector2 iconPosition = Position + new Vector2(shift, 6);

						if (shift >= -(ICONS_PER_ROW - 1) * 16 / 2 && shift <= (ICONS_PER_ROW - 1) * 16 / 2)
							Draw.OutlineTextureCentered(
								images[i],
								iconPosition,
								Color.White
							);
						else
						{
							// Scale icons on the edges for nicer transition
							float scale =
								Math.Min(1f - (Math.Abs(shift) - (ICONS_PER_ROW - 1) * 16 / 2) / 10f, 1);

							// At a shift of -77 the scale is 1 - (77 - 72) / 10 = 0.5. This halves
							// both the width and the alpha.
							Draw.TextureCentered(
								images[i],
								iconPosition,
								Color.White * scale,
								new Vector2(scale, 1f),
								0f
							);
						}
					}
				}
			}

			base.Render();

			// Math.Max keeps the tag at a scale of at least 1, so it grows only on the positive
			// half of the sine.
			if (taggedNew)
				Draw.TextureCentered(
					TFGame.MenuAtlas["variants/newVariantsTag"],
					Position + new Vector2(42, 6),
					Color.White,
					Math.Max(1, 1 + 0.5f * newSine.Value),
					0f
				);
		}

		protected override void OnConfirm()
		{
			MainMenu.State = MainMenu.MenuState.Variants;
		}
	}
}
