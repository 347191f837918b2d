/*
 * The intro's running order: fade in over the scrolling studio background, spin the fourteen
 * studio-logo letters into place one by one (rows of 4, 5 and 5), brighten the background, hold,
 * fade out and hand over to the auto-save notice, which goes on to the loading menu.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public partial class IntroScene : Scene
	{
		private const int LETTERS = 14;
		private const float ROW_HEIGHT = 25f;
		private const float LETTER_SCALE = 3f;

		private IEnumerator Sequence()
		{
			Entity logo = new Entity(new Vector2(160f, 120f));
			Add(logo);

			Tween fade = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 30, true);
			fade.OnUpdate = FadeIn;
			logo.Add(fade);
			yield return 30;

			// Every letter sits in a cell as wide as the widest letter, rows centred on the screen.
			float cell = 0f;
			for (int i = 0; i < LETTERS; i++)
				cell = Math.Max(cell, GetLetterSub(i).Width * LETTER_SCALE + 4f);

			for (int i = 0; i < LETTERS; i++)
			{
				int row = GetLetterYIndex(i);
				Image letter = new Image(GetLetterSub(i));
				letter.CenterOrigin();
				letter.Position = new Vector2((GetLetterXIndex(i) - (GetLettersOnRow(row) - 1) / 2f) * cell, (row - 1) * ROW_HEIGHT);
				letter.Color = Color.Transparent;
				logo.Add(letter);

				// Each letter turns in from a random angle, shrinking from twice its size.
				float startAngle = MathHelper.TwoPi + Calc.NextAngle(Calc.Random);
				Tween spin = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 24, true);
				spin.OnUpdate = (t) =>
				{
					letter.Rotation = startAngle * (1f - t.Eased);
					letter.Scale = Vector2.One * LETTER_SCALE * MathHelper.Lerp(2f, 1f, t.Eased);
					letter.Color = Color.White * t.Percent;
				};
				logo.Add(spin);
				yield return 5;
			}

			targetBgAlpha = 0.5f;
			yield return 120;

			fade = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 30, true);
			fade.OnUpdate = FadeOut;
			logo.Add(fade);
			yield return 40;

			Engine.Instance.Scene = new SavingInfoScene();
		}
	}
}
