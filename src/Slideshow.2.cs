/*
 * Cycles through slides, each a run of screen images sharing two caption lines, panning every
 * screen from 10 pixels right to 10 pixels left over 120 updates at normal speed. The image fades
 * in over the first fifth of the pan and out over the last fifth, while the captions fade only on
 * a slide's first and last screen so they stay up between its screens. A lone slide with one
 * screen instead pans once at full opacity in its Dir direction and stops. FadeOut swaps in a new
 * coroutine that replaces whichever sequence is running.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class Slideshow : Component
	{
		public Vector2 Position;

		SlideData[] slides;
		int slideIndex;
		int screenIndex;
		float scrollValue;
		float fadeValue;
		float textFadeValue;
		Coroutine sequence;

		public Slideshow(params SlideData[] slides)
			: base(true, true)
		{
			this.slides = slides;
			if (slides.Length == 1 && slides[0].Screens.Length == 1)
				sequence = new Coroutine(SequenceSingle());
			else
				sequence = new Coroutine(Sequence());
		}

		IEnumerator Sequence()
		{
			while (true)
			{
				while (scrollValue < 1)
				{
					// 1/120 per tick means a full pan takes 120 ticks when TimeMult is 1.
					scrollValue += (1f/120f) * Engine.TimeMult;
					if (scrollValue > 1)
						scrollValue = 1;
					if (scrollValue < 0.5f)
					{
						// Fade-in reaches 1 at scroll 0.2; below, scroll 0.9 gives 1 - (0.1 / 0.2)
						// = 0.5 on the way out.
						fadeValue = MathHelper.Clamp(scrollValue / 0.2f, 0, 1);
						if (screenIndex == 0)
							textFadeValue = fadeValue;
					}
					else
					{
						fadeValue = MathHelper.Clamp(1 - ((scrollValue - 0.8f) / 0.2f), 0, 1);
						if (screenIndex == slides[slideIndex].Screens.Length - 1)
							textFadeValue = fadeValue;
					}

					yield return 0;
				}

				screenIndex++;
				scrollValue = 0;
				
				// After the last screen, move to the next slide, wrapping to slide 0 after the
				// last one.
				if (screenIndex >= slides[slideIndex].Screens.Length)
				{
					screenIndex = 0;
					slideIndex++;
					slideIndex %= slides.Length;
				}

				yield return 0;
			}
		}

		IEnumerator SequenceSingle()
		{
			fadeValue = textFadeValue = 1;
			// Dir 1 pans from 0 to 1; any other value pans back from 1 to 0.
			if (slides[0].Dir == 1)
			{
				while (scrollValue < 1)
				{
					scrollValue += (1f / 120f) * Engine.TimeMult;
					if (scrollValue > 1)
						scrollValue = 1;
					yield return 0;
				}
			}
			else
			{
				scrollValue = 1;
				while (scrollValue > 0)
				{
					scrollValue -= (1f / 120f) * Engine.TimeMult;
					if (scrollValue < 0)
						scrollValue = 0;
					yield return 0;
				}
			}
		}

		public void FadeOut(Action onComplete)
		{
			sequence = new Coroutine(FadeOutSequence(onComplete));
		}

		IEnumerator FadeOutSequence(Action onComplete)
		{
			while (fadeValue > 0)
			{
				// At 0.1 per tick the fade takes about 10 ticks; fadeValue may end slightly below
				// 0 before onComplete runs.
				fadeValue -= (0.1f * Engine.TimeMult);
				textFadeValue = fadeValue;
				yield return 0;
			}
			onComplete();
		}

		public override void Update()
		{
			// Once a coroutine finishes it is not updated again, so a finished single pan holds
			// its last frame.
			if (!sequence.Finished)
				sequence.Update();
		}

		public override void Render()
		{
			Draw.TextureCentered(
				slides[slideIndex].Screens[screenIndex],
				RenderPosition + Vector2.Lerp(new Vector2(10, 0), new Vector2(-10, 0), scrollValue),
				Color.White * fadeValue);
			Draw.TextureCentered(
				TFGame.MenuAtlas["buy/overlay"],
				RenderPosition,
				Color.White);
			Draw.TextCentered(
				TFGame.Font,
				slides[slideIndex].TextA,
				RenderPosition + new Vector2(0, 43f + 10f),
				Color.White * textFadeValue);
			Draw.TextCentered(
				TFGame.Font,
				slides[slideIndex].TextB,
				RenderPosition + new Vector2(0, 43f + 18f),
				Color.White * textFadeValue);
		}

		/// <summary>
		/// Offsets Position by the owning entity's position when attached, otherwise uses Position
		/// alone.
		/// </summary>
		public Vector2 RenderPosition
		{
			get
			{
				Vector2 pos = Position;
				if (Entity != null)
					pos += Entity.Position;
				return pos;
			}
		}
	}

	public class SlideData
	{
		public string TextA;
		public string TextB;
		public int Dir;
		public Subtexture[] Screens;
		
		/// <summary>
		/// Slides made without a direction pan in the forward direction, Dir = 1.
		/// </summary>
		public SlideData(string textA, string textB, params string[] images)
			: this(textA, textB, 1, images)
		{
		}
		
		public SlideData(string textA, string textB, int dir, params string[] images)
		{
			TextA = textA;
			TextB = textB;
			Dir = dir;
			Screens = new Subtexture[images.Length];
			for (int i = 0; i < Screens.Length; i++)
				Screens[i] = TFGame.MenuAtlas[images[i]];
		}
	}
}
