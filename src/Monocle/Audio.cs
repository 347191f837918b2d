/*
 * The sound effect mixer. Every SFX registers here on creation, so the whole set can be stopped,
 * paused, resumed or re-pitched at once. The master volume scales every new play; the master
 * pitch follows the game's time rate. While RegisterSFX is on, plays and stops are recorded in
 * two lists the replay recorder copies and clears once per captured frame; loops still sounding
 * are re-recorded each update so a replay can start them mid-way. Sounds may be created by the
 * loading task while the game thread stops them, so the registry is locked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public static class Audio
	{
		public static string LOAD_PREFIX = Path.Combine(Calc.LOADPATH, "SFX") + Path.DirectorySeparatorChar;
		public static bool RegisterSFX = true;
		public static List<SFXPlayData> SFXPlayedList = new List<SFXPlayData>();
		public static List<SFX> SFXStoppedList = new List<SFX>();

		private static List<SFX> all = new List<SFX>();
		private static List<SFXLooped> loops = new List<SFXLooped>();
		private static float masterVolume = 1f;
		private static float masterPitch;

		internal static void Register(SFX sfx)
		{
			lock (all)
			{
				all.Add(sfx);
				if (sfx is SFXLooped)
					loops.Add((SFXLooped)sfx);
			}
		}

		public static float MasterVolume
		{
			get { return masterVolume; }
			set { masterVolume = MathHelper.Clamp(value, 0f, 1f); }
		}

		/// <summary>
		/// The master volume in tenths, 0 to 10, as the options menu shows it.
		/// </summary>
		public static int MasterVolumeInt
		{
			get { return (int)Math.Round(masterVolume * 10f); }
			set { MasterVolume = value / 10f; }
		}

		/// <summary>
		/// In octaves, -1 to 1; applied to every sound that obeys the master pitch.
		/// </summary>
		public static float MasterPitch
		{
			get { return masterPitch; }
			set
			{
				value = MathHelper.Clamp(value, -1f, 1f);
				if (value == masterPitch)
					return;
				masterPitch = value;
				lock (all)
					foreach (SFX sfx in all)
						if (sfx.ObeysMasterPitch)
							sfx.OnPitchChange();
			}
		}

		/// <summary>
		/// Half speed plays an octave lower and double speed an octave higher.
		/// </summary>
		public static void SetPitchByGameRate(float rate)
		{
			MasterPitch = rate <= 0 ? -1f : (float)Math.Log(rate, 2);
		}

		public static void Stop()
		{
			lock (all)
				foreach (SFX sfx in all)
					sfx.Stop(false);
		}

		public static void Pause()
		{
			lock (all)
				foreach (SFX sfx in all)
					sfx.Pause();
		}

		public static void Resume()
		{
			lock (all)
				foreach (SFX sfx in all)
					sfx.Resume();
		}

		public static void ClearLists()
		{
			SFXPlayedList.Clear();
			SFXStoppedList.Clear();
		}

		public static void UpdateLoopsToList()
		{
			if (!RegisterSFX)
				return;
			foreach (SFXLooped loop in loops)
			{
				if (loop.Playing)
				{
					SFXPlayedList.RemoveAll(d => d.SFX == loop);
					SFXPlayedList.Add(new SFXPlayData(loop, loop.PanX, loop.Volume));
				}
			}
		}
	}
}
