/*
 * Plays a sound through a small fixed pool of instances so that a few copies can overlap without
 * allocating new ones. Play takes the next instance in round-robin order and cuts it off if it is
 * still sounding; Stop, Pause, Resume and pitch changes sweep the whole pool. When the base sound
 * has no Data, no pool is built and every method returns at once. SFXPlayData holds a sound with
 * its pan and volume so it can be played later.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;


namespace Monocle
{
    /*
     * The base sound: one .wav file under Audio.LOAD_PREFIX, left without Data when the file is
     * absent. Every Play starts a fresh instance so copies overlap; the instances still sounding
     * are kept so Stop, Pause, Resume and pitch changes reach them. Each sound registers itself
     * with Audio, and plays and stops are recorded there for replays.
     */
    public class SFX
    {
        public SoundEffect Data { get; private set; }
        public bool ObeysMasterPitch { get; private set; }
        private System.Collections.Generic.List<SoundEffectInstance> playing = new System.Collections.Generic.List<SoundEffectInstance>();

        public SFX(string filename, bool obeysMasterPitch = true)
        {
            this.ObeysMasterPitch = obeysMasterPitch;
            if (filename != null && System.IO.File.Exists(Audio.LOAD_PREFIX + filename + ".wav"))
                this.Data = SoundEffect.FromFile(Audio.LOAD_PREFIX + filename + ".wav");
            Audio.Register(this);
        }

        public virtual void Play(float panX = 160, float volume = 1f)
        {
            if (this.Data == null || Audio.MasterVolume <= 0)
                return;

            this.AddToPlayedList(panX, volume);
            this.playing.RemoveAll(i => i.State == SoundState.Stopped && Dispose(i));

            SoundEffectInstance instance = this.Data.CreateInstance();
            instance.Volume = MathHelper.Clamp(volume * Audio.MasterVolume, 0, 1);
            instance.Pan = CalculatePan(panX);
            if (this.ObeysMasterPitch)
                instance.Pitch = Audio.MasterPitch;
            instance.Play();
            this.playing.Add(instance);
        }

        public virtual void Stop(bool addToList = true)
        {
            bool anyPlaying = false;
            foreach (SoundEffectInstance instance in this.playing)
            {
                if (instance.State != SoundState.Stopped)
                {
                    anyPlaying = true;
                    instance.Stop();
                }
            }
            if (addToList && anyPlaying)
                this.AddToStoppedList();
        }

        public virtual void Pause()
        {
            foreach (SoundEffectInstance instance in this.playing)
                if (instance.State == SoundState.Playing)
                    instance.Pause();
        }

        public virtual void Resume()
        {
            foreach (SoundEffectInstance instance in this.playing)
                if (instance.State == SoundState.Paused)
                    instance.Resume();
        }

        internal virtual void OnPitchChange()
        {
            foreach (SoundEffectInstance instance in this.playing)
                instance.Pitch = Audio.MasterPitch;
        }

        /// <summary>
        /// Maps a horizontal screen position (0 to 320, centre 160) to a pan of -1 to 1.
        /// </summary>
        protected static float CalculatePan(float x)
        {
            return MathHelper.Clamp((x - 160f) / 160f, -1f, 1f);
        }

        protected void AddToPlayedList(float panX, float volume)
        {
            if (Audio.RegisterSFX)
                Audio.SFXPlayedList.Add(new SFXPlayData(this, panX, volume));
        }

        protected void AddToStoppedList()
        {
            if (Audio.RegisterSFX)
                Audio.SFXStoppedList.Add(this);
        }

        private static bool Dispose(SoundEffectInstance instance)
        {
            instance.Dispose();
            return true;
        }
    }

    public struct SFXPlayData
    {
        public SFX SFX;
        public float X;
        public float Volume;

        public SFXPlayData(SFX sfx, float x, float volume)
        {
            this.SFX = sfx;
            this.X = x;
            this.Volume = volume;
        }

        public void Play()
        {
            this.SFX.Play(this.X, this.Volume);
        }
    }
    public class SFXInstanced : SFX
    {

        public SoundEffectInstance[] Instances { get; private set; }

        public SFXInstanced(string filename, int instances = 2, bool obeysMasterPitch = true)
            : base(filename, obeysMasterPitch)
        {
            if (this.Data != null)
            {
                this.Instances = new SoundEffectInstance[instances];
                for (int i = 0; i < instances; i++)
                {
                    this.Instances[i] = this.Data.CreateInstance();
                }
            }
        }

        public override void Play(float panX = 160, float volume = 1f)
        {
            // Nothing is played or recorded while the master volume is zero.
            if (this.Data == null || Audio.MasterVolume <= 0)
                return;

            // The values are recorded before the master volume is folded in.
            this.AddToPlayedList(panX, volume);

            volume *= Audio.MasterVolume;

            SoundEffectInstance instance = Instances[lastPlayed];
            // With two instances, a lastPlayed of 0 plays instance 0 and moves to 1; the next call
            // plays instance 1 and wraps back to 0, reusing the oldest.
            lastPlayed = ++lastPlayed % Instances.Length;
            instance.Stop(true);
            instance.Pan = CalculatePan(panX);
            instance.Volume = volume;
            instance.Play();
        }

        public override void Stop(bool addToList = true)
        {
            if (this.Data == null)
                return;

            bool anyPlaying = false;
            foreach (SoundEffectInstance instance in Instances)
            {
                if (instance.State != SoundState.Stopped)
                {
                    anyPlaying = true;
                    instance.Stop();
                }
            }
            // Only a stop that actually silenced an instance is recorded.
            if (addToList && anyPlaying)
                this.AddToStoppedList();
        }

        public override void Pause()
        {
            if (this.Data == null)
                return;

            foreach (SoundEffectInstance instance in Instances)
            {
                // Stopped instances are left alone, so Resume restarts only what Pause halted.
                if (instance.State == SoundState.Playing)
                    instance.Pause();
            }
        }

        public override void Resume()
        {
            if (this.Data == null)
                return;

            foreach (SoundEffectInstance instance in Instances)
            {
                if (instance.State == SoundState.Paused)
                    instance.Resume();
            }
        }

        internal override void OnPitchChange()
        {
            if (this.Data == null)
                return;

            foreach (SoundEffectInstance instance in Instances)
            {
                instance.Pitch = Audio.MasterPitch;
            }
        }
        int lastPlayed = 0;
    }
}
