/*
 * Component that counts a number of frames down (scaled by Engine.TimeMult) and then calls
 * OnComplete. When it fires a Oneshot alarm removes itself, a Persist alarm stops and stays for
 * reuse and a Looping alarm starts over.
 */
using System;

namespace Monocle
{
	public class Alarm : Component
	{
		public enum AlarmMode { Persist, Oneshot, Looping };

		public AlarmMode Mode;
		public Action OnComplete;
		public int Duration;
		public float FramesLeft;

		public Alarm(AlarmMode mode, Action onComplete = null, int duration = 1, bool start = false)
			: base(false, false)
		{
			Mode = mode;
			OnComplete = onComplete;
			Duration = duration;
			if (start)
				Start();
		}

		public static Alarm Create(AlarmMode mode, Action onComplete = null, int duration = 1, bool start = false)
		{
			return new Alarm(mode, onComplete, duration, start);
		}

		/// <summary>
		/// Adds a started alarm to entity.
		/// </summary>
		public static Alarm Set(Entity entity, int duration, Action onComplete, AlarmMode mode = AlarmMode.Oneshot)
		{
			Alarm alarm = new Alarm(mode, onComplete, duration, true);
			entity.Add(alarm);
			return alarm;
		}

		public void Start()
		{
			Active = true;
			FramesLeft = Duration;
		}

		public void Start(int duration)
		{
			Duration = duration;
			Start();
		}

		public void Stop()
		{
			Active = false;
		}

		public override void Update()
		{
			FramesLeft -= Engine.TimeMult;
			if (FramesLeft > 0f)
				return;
			if (Mode == AlarmMode.Looping)
				Start();
			else
				Active = false;
			if (OnComplete != null)
				OnComplete();
			// A Oneshot alarm restarted by OnComplete stays.
			if (Mode == AlarmMode.Oneshot && !Active)
				RemoveSelf();
		}
	}
}
