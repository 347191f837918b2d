/*
 * Drives a full-screen wave shader: Initialize loads it over two coroutine steps and caches its
 * parameters; afterwards setting SineAmplitude attaches the effect to the screen when nonzero and
 * detaches it at zero, and Update advances the wave phase by SineSpeed.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public static class ScreenEffects
	{
		private static Effect effect;
		private static bool loaded;

		private static EffectParameter sineCounter;
		private static EffectParameter sineAmplitude;
		private static EffectParameter sineFrequency;

		private static float lastSineCounter;
		public static float SineSpeed = 0.01f;

		public static IEnumerator Initialize()
		{
			effect = Engine.Instance.Content.Load<Effect>("Misc\\ScreenEffects");
			yield return 0;

			sineCounter = effect.Parameters["Counter"];
			sineAmplitude = effect.Parameters["Amplitude"];
			sineFrequency = effect.Parameters["Frequency"];

			sineCounter.SetValue(0f);
			sineAmplitude.SetValue(0f);
			sineFrequency.SetValue(10f);

			loaded = true;
			yield break;
		}

		public static void Reset()
		{
			if (loaded)
			{
				SineAmplitude = 0;
			}
		}

		public static void Update()
		{
			if (!loaded)
				return;

			if (SineAmplitude > 0)
			{
				lastSineCounter += SineSpeed;
				// C# % keeps the dividend's sign, so with a negative SineSpeed the phase stays
				// between −2π and 0.
				lastSineCounter %= MathHelper.TwoPi;
				sineCounter.SetValue(lastSineCounter);
			}
		}

		public static float SineAmplitude
		{
			get
			{
				// Reads back from the shader parameter, so Initialize must have run first.
				return sineAmplitude.GetValueSingle();
			}
			set
			{
				sineAmplitude.SetValue(value);
				if (value != 0)
					Engine.Instance.Screen.Effect = effect;
				else
					Engine.Instance.Screen.Effect = null;
			}
		}

		public static float SineFrequency
		{
			get
			{
				return sineFrequency.GetValueSingle();
			}
			set
			{
				sineFrequency.SetValue(value);
			}
		}

	}
}
