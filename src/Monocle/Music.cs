/*
 * Plays one looping music track at a time, each name a .wav file in the Music folder of the
 * content root. Initialize lists the files; a track is read from disk when it starts and freed
 * when it ends. Play fades the current track out before the new one starts, PlayImmediate cuts
 * straight over, Stop fades out to silence. Update, run once per frame, drives the fade. A name
 * with no file plays nothing but still becomes CurrentSong.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Monocle
{
	public static class Music
	{
		private const float FADE_STEP = 1f / 30f;

		public static string CurrentSong { get; private set; }

		private static Dictionary<string, string> files = new Dictionary<string, string>();
		private static SoundEffect data;
		private static SoundEffectInstance instance;
		private static float fade = 1f;
		private static bool fadingOut;
		private static float masterVolume = 1f;

		public static void Initialize()
		{
			string dir = Path.Combine(Calc.LOADPATH, "Music");
			if (Directory.Exists(dir))
				foreach (string file in Directory.GetFiles(dir, "*.wav"))
					files[Path.GetFileNameWithoutExtension(file)] = file;
		}

		public static float MasterVolume
		{
			get { return masterVolume; }
			set
			{
				masterVolume = MathHelper.Clamp(value, 0f, 1f);
				ApplyVolume();
			}
		}

		/// <summary>
		/// The master volume in tenths, 0 to 10, as the options menu shows it.
		/// </summary>
		public static int MasterVolumeInt
		{
			get { return (int)Math.Round(masterVolume * 10f); }
			set { MasterVolume = value / 10f; }
		}

		public static void Play(string name)
		{
			if (name == CurrentSong)
				return;
			CurrentSong = name;
			if (instance == null)
				Start();
			else
				fadingOut = true;
		}

		public static void PlayImmediate(string name)
		{
			if (name == CurrentSong && !fadingOut)
				return;
			CurrentSong = name;
			Start();
		}

		public static void Stop()
		{
			CurrentSong = null;
			if (instance != null)
				fadingOut = true;
		}

		public static void Update()
		{
			if (!fadingOut)
				return;
			fade -= FADE_STEP;
			if (fade > 0)
				ApplyVolume();
			else
				Start();
		}

		/// <summary>
		/// Drops the playing track and starts CurrentSong, if it has a file, at full fade.
		/// </summary>
		private static void Start()
		{
			if (instance != null)
			{
				instance.Dispose();
				data.Dispose();
				instance = null;
				data = null;
			}
			fadingOut = false;
			fade = 1f;

			string file;
			if (CurrentSong != null && files.TryGetValue(CurrentSong, out file))
			{
				data = SoundEffect.FromFile(file);
				instance = data.CreateInstance();
				instance.IsLooped = true;
				ApplyVolume();
				instance.Play();
			}
		}

		private static void ApplyVolume()
		{
			if (instance != null)
				instance.Volume = masterVolume * fade;
		}
	}
}
