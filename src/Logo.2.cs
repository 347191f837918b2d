/*
 * Builds the title-screen logo from menu atlas images and animates it in and out. TweenIn slides
 * the title and arrow in from 320 pixels on opposite sides, grows the background with an
 * overshooting ease and raises the tower and its core from 50 pixels below, while TweenOut plays
 * the reverse over a shorter, cube-in tween. The nine letters have their own staggered alarms, and
 * the isIn and isLettersIn flags keep each direction from being started twice in a row. Render
 * bobs the letters on a sine wave only while drawing, then puts their positions back so the tweens
 * keep control of them. StartOut snaps everything to the hidden state without animating, so that a
 * later TweenIn has something to play.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System;

namespace TowerFall
{
	public class Logo : Entity
	{
		/// <summary>
		/// Start offsets for the tweens: the title comes from 320 pixels left of its rest point at
		/// the entity origin, the arrow from 320 pixels right.
		/// </summary>
		static readonly Vector2 titleTweenFrom = new Vector2(-320, 0);
		static readonly Vector2 arrowTweenFrom = new Vector2(320, 0);
		static readonly Vector2 towerTarget = new Vector2(0, 08);
		static readonly Vector2 coreTarget = new Vector2(-43, -35);

		Image title;
		Image titleLight;
		Image arrow;
		Image bg;

		Image ascension;
		Sprite<int> ascensionCore;

		Image[] letters;
		float[] lettersY;

		bool isIn;
		bool isLettersIn;
		/// <summary>
		/// Scales the core's brightness in Render; TweenIn drives it from 0 to 1, TweenOut from 1
		/// to 0 and StartOut sets it to 0.
		/// </summary>
		float tweenMult;

		SineWave lettersSine;
		SineWave lightSine;
		SineWave coreSine;

		/// <summary>
		/// isIn starts true, so the logo is shown at rest and TweenIn does nothing until TweenOut
		/// or StartOut clears the flag. Letters start transparent with isLettersIn false, so they
		/// stay hidden until TweenInLetters runs.
		/// </summary>
		public Logo()
			: base(new Vector2(160, 70), -2)
		{
			title = new Image(TFGame.MenuAtlas["title/titleLetters"]);
			title.CenterOrigin();

			titleLight = new Image(TFGame.MenuAtlas["title/titleLettersLight"]);
			titleLight.CenterOrigin();

			arrow = new Image(TFGame.MenuAtlas["title/bigArrow"]);
			arrow.CenterOrigin();

			bg = new Image(TFGame.MenuAtlas["title/titleBg"]);
			bg.CenterOrigin();

			ascension = new Image(TFGame.MenuAtlas["title/ascension"]);
			ascension.Position = towerTarget;
			ascension.CenterOrigin();

			ascensionCore = new Sprite<int>(TFGame.MenuAtlas["title/ascensionCoreAnimation"], 59, 55);
			ascensionCore.Add(0, 0.1f, 0, 1, 2, 3, 4, 5, 6, 7);
			ascensionCore.Play(0);
			ascensionCore.Position = coreTarget;
			ascensionCore.CenterOrigin();

			letters = new Image[9];
			lettersY = new float[9];
			for (int i = 0; i < letters.Length; i++)
			{
				letters[i] = new Image(TFGame.MenuAtlas["title/ascensionLetters/" + i.ToString()]);
				letters[i].CenterOrigin();
				letters[i].Color = Color.Transparent;
			}

			Add(bg, ascension, ascensionCore, arrow, title, titleLight);
			Add(letters);

			lettersSine = new SineWave(120);
			Add(lettersSine);
			lightSine = new SineWave(240);
			Add(lightSine);
			coreSine = new SineWave(120);
			Add(coreSine);

			isIn = true;
			isLettersIn = false;
			tweenMult = 1;
		}

		public override void Render()
		{
			// With the sine between -1 and 1, the light's brightness swings from 0.1 to 1.1.
			titleLight.Color = Color.White * (0.6f + 0.5f * lightSine.Value);

			for (int i = 0; i < letters.Length; i++)
			{
				// The bob is added on top of the stored Y and undone after drawing; without the
				// save and restore the offset would pile up every frame.
				lettersY[i] = letters[i].Y;
				// Each letter is a further PI/8 along the wave, so letter 8 moves opposite to
				// letter 0; amplitude is 2 pixels.
				letters[i].Y += lettersSine.ValueOffset(i * (float)Math.PI / 8) * 2;
			}

			ascensionCore.Color = Color.White * (0.9f + 0.1f * lightSine.Value) * tweenMult;

			base.Render();

			for (int i = 0; i < letters.Length; i++)
				letters[i].Y = lettersY[i];
		}

		/// <summary>
		/// Letters sit 26 pixels apart on one row: index 0 lands at x = -80, index 8 at x = 128.
		/// </summary>
		private Vector2 GetLetterTarget(int index)
		{
			return new Vector2(-80 + 26 * index, 35);
		}

		public void TweenIn(bool letters)
		{
			if (isIn)
				return;

			title.Position = titleTweenFrom;
			arrow.Position = arrowTweenFrom;
			bg.Scale = Vector2.Zero;
			ascension.Color = Color.Transparent;

			Tween a = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			a.OnUpdate = delegate (Tween t)
			{
				tweenMult = t.Eased;
				title.Position = Vector2.Lerp(titleTweenFrom, Vector2.Zero, t.Eased);
				arrow.Position = Vector2.Lerp(arrowTweenFrom, Vector2.Zero, t.Eased);
				titleLight.Position = title.Position;
				// BackOut is fed the raw percent, so the background's scale overshoots past 1
				// before settling at full size.
				bg.Scale = Vector2.One * Ease.BackOut(t.Percent);
				bg.Color = Color.White * t.Eased;
				ascension.Position = Vector2.Lerp(towerTarget + Vector2.UnitY * 50, towerTarget, t.Eased);
				ascension.Color = Color.White * t.Eased;
				ascensionCore.Position = Vector2.Lerp(coreTarget + Vector2.UnitY * 50, coreTarget, t.Eased);
			};
			Add(a);

			// Passing false leaves the letters hidden; TweenInLetters can be called on its own
			// later.
			if (letters)
				TweenInLetters();

			isIn = true;
		}

		public void TweenInLetters()
		{
			if (isLettersIn)
				return;

			for (int i = 0; i < letters.Length; i++)
			{
				Image letter = letters[i];
				Vector2 target = GetLetterTarget(i);
				// Letter i starts after 2 + i alarm ticks, giving a left-to-right cascade. The
				// check below drops this letter's tween if TweenOutLetters ran before the alarm
				// fired.
				Alarm.Set(this, 2 + i, delegate
				{
					if (!isLettersIn)
						return;

					Tween letta = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 12, true);
					letta.OnUpdate = delegate (Tween t)
					{
						letter.Color = Color.White * t.Eased;
						// Each letter slides in from 30 pixels down and right of its slot while
						// fading from transparent.
						letter.Position = Vector2.Lerp(target + Vector2.One * 30, target, t.Eased);
					};
					Add(letta);
				});
			}
			isLettersIn = true;
		}

		public void TweenOut()
		{
			if (!isIn)
				return;

			Tween a = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			a.OnUpdate = delegate (Tween t)
			{
				tweenMult = 1 - t.Eased;
				title.Position = Vector2.Lerp(Vector2.Zero, titleTweenFrom, t.Eased);
				arrow.Position = Vector2.Lerp(Vector2.Zero, arrowTweenFrom, t.Eased);
				titleLight.Position = title.Position;
				// The reversed percent makes the back-in curve shrink the background from scale 1
				// down to 0.
				bg.Scale = Vector2.One * Ease.BackIn(1 - t.Percent);
				bg.Color = Color.White * (1 - t.Eased);
				ascension.Position = Vector2.Lerp(towerTarget, towerTarget + Vector2.UnitY * 50, t.Eased);
				ascension.Color = Color.White * (1 - t.Eased);
				ascensionCore.Position = Vector2.Lerp(coreTarget, coreTarget + Vector2.UnitY * 50, t.Eased);
			};
			Add(a);

			// Hiding the logo always hides the letters too; TweenOutLetters returns at once if
			// they were not shown.
			TweenOutLetters();
			isIn = false;
		}

		public void TweenOutLetters()
		{
			if (!isLettersIn)
				return;

			for (int i = 0; i < letters.Length; i++)
			{
				Image letter = letters[i];
				Vector2 target = GetLetterTarget(i);
				// Reverse order: the last letter leaves after 1 tick and the first after 9.
				Alarm.Set(this, 1 + (letters.Length - 1 - i), delegate
				{
					if (isLettersIn)
						return;

					Tween letta = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
					letta.OnUpdate = delegate (Tween t)
					{
						letter.Color = Color.White * (1 - t.Eased);
						letter.Position = Vector2.Lerp(target, target + Vector2.One * 30, t.Eased);
					};
					Add(letta);
				});
			}
			isLettersIn = false;
		}

		/// <summary>
		/// Unlike TweenOut this sets no tweens and does not clear isLettersIn, it only makes the
		/// letters transparent.
		/// </summary>
		public void StartOut()
		{
			tweenMult = 0;
			title.Position = titleTweenFrom;
			titleLight.Position = title.Position;
			arrow.Position = arrowTweenFrom;
			bg.Scale = Vector2.Zero;
			ascension.Color = Color.Transparent;

			foreach (Image img in letters)
				img.Color = Color.Transparent;

			isIn = false;
		}
	}
}
