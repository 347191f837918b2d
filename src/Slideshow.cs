/*
 * Plays slides as panning, fading images with two centred caption lines under a fixed overlay. The
 * component drives one coroutine itself in Update and replaces it in FadeOut. Scroll, fade and
 * text-fade values are written by that coroutine and read by Render.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections;

namespace TowerFall
{
	public class Slideshow : Component
	{
		public Vector2 Position;

		private SlideData[] slides;
		private int slideIndex;
		private int screenIndex;
		private float scrollValue;
		private float fadeValue;
		private float textFadeValue;
		private Coroutine sequence;

		public Slideshow(params SlideData[] slides) : base(true, true)
		{
			this.slides = slides;

			// A lone slide with a single screen pans once without fading. Anything else loops
			// through every screen of every slide.
			if (slides.Length == 1 && slides[0].Screens.Length == 1)
				sequence = new Coroutine(SequenceSingle());
			else
				sequence = new Coroutine(Sequence());
		}

		private IEnumerator Sequence()
		{
			while (true)
			{
				float speed = 0.2f;
				// At TimeMult 1 this adds 1/120 per frame, so each screen takes about 120 frames
				// to pan.
				float scrollSpeed = 1f / (float)120f;

				while (scrollValue < 1f)
				{
					scrollValue += scrollSpeed * Engine.TimeMult;
					if (scrollValue > 1f)
						scrollValue = 1f;

					if (scrollValue < 0.5f)
					{
						// The image fades in over the first fifth of the pan, for example scroll
						// 0.1 gives 0.1 / 0.2 = 0.5. The caption fades with it only on a slide's
						// first screen.
						fadeValue = MathHelper.Clamp(scrollValue / speed, 0f, 1f);
						if (screenIndex == 0)
							textFadeValue = fadeValue;
					}
					else
					{
						// Mirrors the fade-in over the last fifth: scroll 0.9 gives 1 - (0.9 -
						// 0.8) / 0.2 = 0.5. The caption fades out only on the slide's last screen,
						// so it stays visible across a slide's screens.
						fadeValue = MathHelper.Clamp(1f - (scrollValue - (1f - speed)) / speed, 0f, 1f);
						if (screenIndex == slides[slideIndex].Screens.Length - 1)
							textFadeValue = fadeValue;
					}


					yield return 0;
				}

				screenIndex++;
				scrollValue = 0f;
				if (screenIndex >= slides[slideIndex].Screens.Length)
				{
					screenIndex = 0;
					slideIndex++;
					// The modulo wraps back to the first slide, so the sequence never ends.
					slideIndex %= slides.Length;
				}

				yield return 0;
			}
		}
		private IEnumerator SequenceSingle()
		{
			fadeValue = textFadeValue = 1f;
			float scrollSpeed = 1f / (float)120f;
			if (slides[0].Dir == 1)
			{
				while (scrollValue < 1f)
				{
					scrollValue += scrollSpeed * Engine.TimeMult;
					if (scrollValue > 1f)
						scrollValue = 1f;
					yield return 0;
				}
			}
			else
			{
				// Any Dir other than 1 pans in reverse, from 1 down to 0. In both directions the
				// coroutine then ends and the image stays at its final offset.
				scrollValue = 1f;

				while (scrollValue > 0f)
				{
					scrollValue -= scrollSpeed * Engine.TimeMult;
					if (scrollValue < 0f)
						scrollValue = 0f;
					yield return 0;
				}
			}
		}

		public void FadeOut(Action onComplete)
		{
			// Replacing the coroutine freezes scrollValue where it is. Image and caption then drop
			// 0.1 per frame at TimeMult 1, about 10 frames, before onComplete runs.
			sequence = new Coroutine(FadeOutSequence(onComplete));
		}
		private IEnumerator FadeOutSequence(Action onComplete)
		{
			while (fadeValue > 0f)
			{
				fadeValue -= 0.1f * Engine.TimeMult;
				textFadeValue = fadeValue;
				yield return 0;
			}
			onComplete();
		}

		public override void Update()
		{
			if (!sequence.Finished)
				sequence.Update();
		}

		public override void Render()
		{
			// The screen pans from 10 pixels right of centre to 10 pixels left as scrollValue goes
			// from 0 to 1. The overlay drawn next is always fully opaque.
			Draw.TextureCentered(slides[slideIndex].Screens[screenIndex], RenderPosition + Vector2.Lerp(new Vector2(10, 0), new Vector2(-10, 0), scrollValue), Color.White * fadeValue);
			Draw.TextureCentered(TFGame.MenuAtlas["buy/overlay"], RenderPosition, Color.White);
			Draw.TextCentered(TFGame.Font, slides[slideIndex].TextA, RenderPosition + new Vector2(0, 53), Color.White * textFadeValue);
			Draw.TextCentered(TFGame.Font, slides[slideIndex].TextB, RenderPosition + new Vector2(0, 61), Color.White * textFadeValue);
		}

		public Vector2 RenderPosition
		{
			get
			{
				Vector2 pos = Position;
				// Without an entity the local Position is used alone, so rendering does not depend
				// on being attached.
				if (Entity != null)
					pos += Entity.Position;
				return pos;
			}
		}
	}
}
