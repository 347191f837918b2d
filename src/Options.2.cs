using System;
using Monocle;

namespace TowerFall
{
	[Serializable]
	public class Options
	{

		public bool Fullscreen = true;
        public float MusicVolume = 0.8f;
        public float SFXVolume = 0.8f;
        public bool ShowTips = true;

        public bool InstantReplay = true;
        public bool CanSkipReplays = true;
        public bool HeadHuntersCanEndEarly = true;
        public bool FinalKillSpotlight = true;

        public bool HoldToPause = false;
        public bool ShowInputDuringReplays = false;

        public bool RemoveSlowMotionWaveEffect = false;
        public bool RemoveScrollEffects = false;
        public bool RemoveScreenFlashEffects = false;

        public bool DevConsole;

		public void AfterLoad()
		{
			if (Fullscreen)
				Engine.Instance.Screen.EnableFullscreen(Screen.FullscreenMode.LargestScale);
			else
				Engine.Instance.Screen.DisableFullscreen();

			Audio.MasterVolume = SFXVolume;
			Music.MasterVolume = MusicVolume;
		}
	}
}
