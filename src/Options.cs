/*
 * Serializable user settings with their defaults, which AfterLoad pushes into the engine, audio,
 * music and input systems after a load.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public class Options
	{
		public enum ReplayModes
		{
			UseGPU,
			UseCPU,
			Off
		}

		public bool Fullscreen = true;
		public float MusicVolume = 0.8f;
		public float SFXVolume = 0.8f;
		public bool GamepadVibration = true;
		public bool GamepadDiscovery = true;
		public bool AllowDirectInput = true;
		public bool HoldToPause = false;
		public bool ShowTips = true;
		public ReplayModes ReplayMode = ReplayModes.UseGPU;
		public bool CanSkipReplays = true;
		public bool HeadHuntersCanEndEarly = true;
		public bool ShowInputDuringReplays = false;
		public bool RemoveSlowMotionWaveEffect = false;
		public bool RemoveScrollEffects = false;
		public bool RemoveScreenFlashEffects = false;
		public bool VerticalSync = true;
		public bool DevConsole = false;

		public Options()
		{
		}

		public void AfterLoad()
		{
			if (Fullscreen)
				Engine.Instance.Screen.EnableFullscreen(Screen.FullscreenMode.LargestScale);
			else
				Engine.Instance.Screen.DisableFullscreen();
			// Audio.MasterVolume takes the SFX setting, while music gets its own volume.
			Audio.MasterVolume = SFXVolume;
			Music.MasterVolume = MusicVolume;
			MInput.GamepadVibration = GamepadVibration;
			// Only the off state is written to the graphics device and applied; when vertical sync
			// is on, the device's current setting is left alone. Coroutine.OneFrameDelay is set
			// either way, to the opposite of VerticalSync.
			if (!VerticalSync)
			{
				Engine.Instance.Graphics.SynchronizeWithVerticalRetrace = VerticalSync;
				Engine.Instance.Graphics.ApplyChanges();
			}
			Coroutine.OneFrameDelay = !VerticalSync;
		}
	}
}
