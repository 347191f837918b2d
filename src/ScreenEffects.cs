/*
 * Wraps a loaded screen shader with a sine distortion as static settings. Initialize must run
 * first: it loads the effect, reloading if already loaded, and caches its Counter, Amplitude and
 * Frequency parameters. Setting SineAmplitude also switches the shader on the screen on or off.
 * Update advances the sine phase by SineSpeed, a plain field not sent to the shader.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace TowerFall
{
	public static class ScreenEffects
	{
		public static float SineAmplitude
		{
			get
			{
				return sineAmplitude.GetValueSingle();
			}
			set
			{
				sineAmplitude.SetValue(value);
				// Any nonzero amplitude attaches the effect to the screen; zero removes it.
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

		public static bool IsDisposed
		{
			get
			{
				if (effect == null)
					return false;
				return effect.IsDisposed;
			}
		}

		public static void Initialize()
		{
			if (effect != null)
				Engine.Instance.Content.UnloadAsset("Misc\\ScreenEffects");

			effect = Engine.Instance.Content.Load<Effect>("Misc\\ScreenEffects");
			sineCounter = effect.Parameters["Counter"];
			sineAmplitude = effect.Parameters["Amplitude"];
			sineFrequency = effect.Parameters["Frequency"];
			sineCounter.SetValue(0f);
			sineAmplitude.SetValue(0f);
			sineFrequency.SetValue(10f);
			loaded = true;
		}

		public static void Reset()
		{
			if (loaded)
				SineAmplitude = 0f;
		}

		public static void Update()
		{
			// The phase advances only while amplitude is positive, so it holds still while the
			// effect is off, and wraps into 0 to 2π.
			if (loaded && SineAmplitude > 0)
			{
				lastSineCounter += SineSpeed * Engine.TimeMult;
				lastSineCounter %= (float)Math.PI * 2f;
				sineCounter.SetValue(lastSineCounter);
			}
		}
		
		static Effect effect;
		private static bool loaded;
		static EffectParameter sineCounter;
		static EffectParameter sineAmplitude;
		static EffectParameter sineFrequency;
		static float lastSineCounter;
		public static float SineSpeed = 0.01f;
	}
}
