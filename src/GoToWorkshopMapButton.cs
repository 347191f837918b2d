/*
 * Button that enters the workshop tower list when the expansion is owned. Otherwise confirming
 * opens the store, and if that fails it buzzes, rumbles and shakes the logo. While it is selected
 * without the expansion, a promo panel fades in above it, its alpha capped by TweenAt so it hides
 * as the button tweens away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class GoToWorkshopMapButton : MapButton
	{
		float dlcAlpha;

		float shakeCounter;
		Vector2 shake;

		SineWave alphaSine;

		public GoToWorkshopMapButton()
			: base("WORKSHOP LEVELS")
		{
			Add((alphaSine = new SineWave(120)));
		}


		public override void Update()
		{
			base.Update();

			if (!GameData.DarkWorldDLC && Selected)
				dlcAlpha = Calc.Approach(dlcAlpha, 1, 0.2f * Engine.TimeMult);
			else
				dlcAlpha = Calc.Approach(dlcAlpha, 0, 0.2f * Engine.TimeMult);

			// shakeCounter counts down from 30 in TimeMult steps, picking a new random offset each
			// frame and zeroing the offset on the last step.
			if (shakeCounter > 0)
			{
				shakeCounter -= Engine.TimeMult;
				if (shakeCounter > 0)
					shake = Calc.Range(Calc.Random, -Vector2.One * 2, Vector2.One * 4);
				else
					shake = Vector2.Zero;
			}
		}

		protected override List<Image> InitImages()
		{
			return InitWorkshopGraphics();
		}

		public override void OnConfirm()
		{
			if (GameData.DarkWorldDLC)
			{
				Map.Selection = null;
				OnDeselect();
				Map.GoToWorkshop();
			}
			else if (!TFGame.OpenStoreDarkWorldDLC())
			{
				Sounds.ui_invalid.Play(160f, 1f);
				MenuInput.RumbleAll(1f, 20);
				shakeCounter = 30;
			}
			// Reset in every branch, so a confirm here never leaves a match pending.
			Map.MatchStarting = false;
		}

		public override void Render()
		{
			base.Render();

			float dlcAppear = Math.Min(dlcAlpha, TweenAt);
			if (dlcAppear > 0)
			{
				Color color = Color.White * dlcAppear;
				// Cubing the alpha makes the outline fade faster than the text; 0.5 gives 0.125.
				Color colorShadow = Color.Black * dlcAppear * dlcAppear * dlcAppear;
				float bgSize = MathHelper.Lerp(0, 50, Ease.CubeInOut(dlcAppear));
				Vector2 adjust = Vector2.Lerp(Vector2.UnitY * 20, Vector2.Zero, Ease.CubeOut(dlcAppear));
				Vector2 textPosition = Position + adjust + new Vector2(0f, -45f);
				// Only the logo and its caption shake; the two text lines above stay still.
				Vector2 logoPosition = textPosition + shake;

				// A dark band across the 320-pixel width grows to 50 pixels tall behind the text.
				if (bgSize > 0)
					Draw.Rect(0, textPosition.Y - 4 - bgSize / 2 + adjust.Y, 320, bgSize, Color.Black * 0.65f);

				Draw.OutlineTextCentered(TFGame.Font, "PLAY, CREATE, AND SHARE", textPosition + new Vector2(0, -22), color, colorShadow);
				Draw.OutlineTextCentered(TFGame.Font, "CUSTOM TOWERS WITH THE", textPosition + new Vector2(0f, -14f), color, colorShadow);
				Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/smallGlow"], logoPosition + new Vector2(0, 0), color * (0.7f + 0.3f * alphaSine.Value));
				Draw.TextureCentered(TFGame.MenuAtlas["darkWorld/small"], logoPosition + new Vector2(0, 0), color);
				Draw.OutlineTextCentered(TFGame.Font, "EXPANSION", logoPosition + new Vector2(0f, 15f), QuestDifficultySelect.LegendaryColor * dlcAppear, colorShadow);
			}
		}
	}
}
