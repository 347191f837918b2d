/*
 * Shows a boss's name and title at screen centre with a growing horizontal line, then fades
 * everything out and removes itself. The constructor picks the strings by boss ID and starts the
 * Sequence coroutine. Sequence adds three invisible text components, then starts tweens that
 * change their colours and the line fields. Render reads those line fields each frame.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class DarkWorldBossTitle : HUD
	{
		private string name;
		private string title;
		private string titleB;
		private float lineWidth;
		private float lineAlpha;
		private float lineOutlineAlpha;
		private Color nameColor;
		private Color titleColor;

		public DarkWorldBossTitle(int bossID)
		{
			Depth = -11000;
			Position = new Vector2(160, 120);
			// Any ID other than 1, 2 or 3 falls to the default branch and shows the first boss's
			// text.
			switch (bossID)
			{
				case 0:
				default:
					name = "WRETCHED SEER";
					title = "RELENTLESS GAZE OF THE ABYSS";
					// titleB is empty in every case but 3, so the third text line draws nothing
					// for the other bosses.
					titleB = "";
					break;
				case 1:
					name = "LADY ABIGAIL";
					title = "TYRANT QUEEN OF THE FOREST";
					titleB = "";
					break;
				case 2:
					name = "THE BLIND LICH";
					title = "TORMENTOR OF THE FORSAKEN";
					titleB = "";
					break;
				case 3: // Cataclysm
					name = "CATACLYSM";
					title = "IMPOSSIBLE HORROR";
					titleB = "AT THE CENTER OF ALL CREATION";
					break;
			}

			nameColor = Calc.HexToColor("EF4A52");
			titleColor = Calc.HexToColor("87E2ED");

			Add(new Coroutine(Sequence()));
		}

		IEnumerator Sequence()
		{
			OutlineText nameText = new OutlineText(TFGame.Font, name, new Vector2(0f, -10f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			nameText.Scale = Vector2.One * 2f;
			// Texts start fully transparent, and only the tweens below make them visible.
			nameText.Color = nameText.OutlineColor = Color.Transparent;
			Add(nameText);

			OutlineText titleText = new OutlineText(TFGame.Font, title, new Vector2(0f, 10f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			titleText.Color = titleText.OutlineColor = Color.Transparent;
			Add(titleText);

			OutlineText titleBText = new OutlineText(TFGame.Font, titleB, new Vector2(0f, 18f), Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			titleBText.Color = titleBText.OutlineColor = Color.Transparent;
			Add(titleBText);

			yield return 30;

			// lineWidth goes from 0 to 200, eased over a run of 600, much longer than the 60 of
			// each fade.
			Tween lineTween = Tween.Create(Tween.TweenMode.Oneshot, null, 600, true);
			lineTween.OnUpdate = (Tween t) =>
			{
				lineWidth = 200 * t.Eased;
			};
			Add(lineTween);

			Tween t2 = Tween.Create(Tween.TweenMode.Oneshot, null, 60, true);
			t2.OnUpdate = (Tween t) =>
			{
				nameText.Color = nameColor * t.Eased;
				// ExpoIn keeps the black outline faint until late in the fade, so it lags behind
				// the fill colour.
				nameText.OutlineColor = Color.Black * Ease.ExpoIn(t.Percent);
				lineAlpha = t.Eased;
				lineOutlineAlpha = Ease.ExpoIn(t.Percent);
			};
			Add(t2);

			yield return 30;

			Tween t3 = Tween.Create(Tween.TweenMode.Oneshot, null, 60, true);
			t3.OnUpdate = (Tween t) =>
			{
				titleText.Color = titleBText.Color = titleColor * t.Eased;
				titleText.OutlineColor = titleBText.OutlineColor = Color.Black * Ease.ExpoIn(t.Percent);
			};
			Add(t3);

			// Holds the fully shown title before the fade-out.
			yield return 240;

			Tween t4 = Tween.Create(Tween.TweenMode.Oneshot, null, 60, true);
			t4.OnUpdate = (Tween t) =>
			{
				nameText.Color = nameColor * (1 - t.Eased);
				// ExpoOut drops the outline quickly at the start of the fade-out, so the outline
				// leaves before the fill.
				nameText.OutlineColor = Color.Black * (1 - Ease.ExpoOut(t.Percent));
				titleText.Color = titleBText.Color = titleColor * (1 - t.Eased);
				titleText.OutlineColor = titleBText.OutlineColor = Color.Black * (1 - Ease.ExpoOut(t.Percent));
				lineAlpha = 1 - t.Eased;
				lineOutlineAlpha = 1 - Ease.ExpoOut(t.Percent);
			};
			Add(t4);

			// Waits out t4's 60 so the fade-out finishes before the entity is removed.
			yield return 60;

			RemoveSelf();
			yield break;
		}

		public override void Render()
		{
			base.Render();

			// Nothing is drawn until t2 raises lineAlpha, and nothing once t4 brings it back to 0.
			if (lineAlpha > 0)
			{
				float y = Y;

				float x = lineWidth / 2f;
				// Draws the line shifted one pixel in each of the eight surrounding directions to
				// form a black outline, then the white line on top. For example, lineWidth 200 at
				// X 160 spans 60 to 260.
				for (int i = -1; i <= 1; i++)
					for (int j = -1; j <= 1; j++)
						if (i != 0 || j != 0)
							Draw.Line(X - x + i, y + j, X + x + i, y + j, Color.Black * lineOutlineAlpha);
				Draw.Line(X - x, y, X + x, y, Color.White * lineAlpha);
			}
		}
	}
}
