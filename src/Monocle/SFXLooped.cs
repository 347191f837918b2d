/*
 * A sound that repeats until stopped, on one looping instance. Playing it while it already sounds
 * only moves its pan and volume, so callers can play it every frame; SetVolume fades it without
 * restarting. Its last pan and volume are kept so Audio can re-record it for replays.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Monocle
{
	public class SFXLooped : SFX
	{
		internal float PanX = 160f;
		internal float Volume = 1f;
		private SoundEffectInstance instance;

		public SFXLooped(string filename, bool obeysMasterPitch = true)
			: base(filename, obeysMasterPitch)
		{
			if (Data != null)
			{
				instance = Data.CreateInstance();
				instance.IsLooped = true;
			}
		}

		internal bool Playing
		{
			get { return instance != null && instance.State == SoundState.Playing; }
		}

		public override void Play(float panX = 160, float volume = 1f)
		{
			if (instance == null)
				return;

			AddToPlayedList(panX, volume);
			PanX = panX;
			instance.Pan = CalculatePan(panX);
			SetVolume(volume);
			if (ObeysMasterPitch)
				instance.Pitch = Audio.MasterPitch;
			if (instance.State != SoundState.Playing)
				instance.Play();
		}

		public void SetVolume(float volume)
		{
			if (instance == null)
				return;
			Volume = volume;
			instance.Volume = MathHelper.Clamp(volume * Audio.MasterVolume, 0f, 1f);
		}

		public override void Stop(bool addToList = true)
		{
			if (instance == null || instance.State == SoundState.Stopped)
				return;
			instance.Stop();
			if (addToList)
				AddToStoppedList();
		}

		public override void Pause()
		{
			if (Playing)
				instance.Pause();
		}

		public override void Resume()
		{
			if (instance != null && instance.State == SoundState.Paused)
				instance.Resume();
		}

		internal override void OnPitchChange()
		{
			if (instance != null)
				instance.Pitch = Audio.MasterPitch;
		}
	}
}
