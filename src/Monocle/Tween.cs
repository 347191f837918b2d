/*
 * Component that runs a progress value from 0 to 1 over a number of frames (scaled by
 * Engine.TimeMult), feeding it through an Easer. OnStart, OnUpdate and OnComplete receive the
 * tween. When it ends a Oneshot tween removes itself, a Persist tween stops and stays for reuse, a
 * Looping tween starts again and a YoyoLooping tween starts again in the other direction.
 */
using System;
using System.Collections;

namespace Monocle
{
	public class Tween : Component
	{
		public enum TweenMode { Persist, Oneshot, Looping, YoyoLooping };

		public TweenMode Mode;
		public Ease.Easer Easer;
		public int Duration;
		public float FramesLeft;
		public float Percent;
		public float Eased;
		public bool Reverse;
		public Action<Tween> OnStart;
		public Action<Tween> OnUpdate;
		public Action<Tween> OnComplete;

		public Tween(TweenMode mode, Ease.Easer easer = null, int duration = 1, bool start = false)
			: base(false, false)
		{
			Mode = mode;
			Easer = easer;
			Duration = duration;
			if (start)
				Start();
		}

		/// <summary>
		/// A Oneshot tween runs at once (callers add it and never start it); others wait for Start.
		/// </summary>
		public static Tween Create(TweenMode mode, Ease.Easer easer = null, int duration = 1, bool start = false)
		{
			return new Tween(mode, easer, duration, start || mode == TweenMode.Oneshot);
		}

		/// <summary>
		/// Adds a started tween with the given update callback to entity.
		/// </summary>
		public static Tween Set(Entity entity, int duration, Ease.Easer easer, Action<Tween> onUpdate, TweenMode mode = TweenMode.Oneshot)
		{
			Tween tween = new Tween(mode, easer, duration, true);
			tween.OnUpdate = onUpdate;
			entity.Add(tween);
			return tween;
		}

		public void Start()
		{
			Start(false);
		}

		public void Start(bool reverse)
		{
			Reverse = reverse;
			FramesLeft = Duration;
			Percent = reverse ? 1f : 0f;
			Eased = Ease(Percent);
			Active = true;
			if (OnStart != null)
				OnStart(this);
		}

		public void Start(int duration, bool reverse = false)
		{
			Duration = duration;
			Start(reverse);
		}

		public void Stop()
		{
			Active = false;
		}

		public override void Update()
		{
			FramesLeft -= Engine.TimeMult;
			float progress = Duration <= 0 ? 1f : Math.Min(1f, Math.Max(0f, 1f - FramesLeft / Duration));
			Percent = Reverse ? 1f - progress : progress;
			Eased = Ease(Percent);
			if (OnUpdate != null)
				OnUpdate(this);

			if (FramesLeft <= 0f)
			{
				if (Mode == TweenMode.Looping)
					Start(Reverse);
				else if (Mode == TweenMode.YoyoLooping)
					Start(!Reverse);
				else
					Active = false;
				if (OnComplete != null)
					OnComplete(this);
				// A Oneshot tween restarted by OnComplete stays.
				if (Mode == TweenMode.Oneshot && !Active)
					RemoveSelf();
			}
		}

		/// <summary>
		/// For a coroutine: yields until the tween has stopped.
		/// </summary>
		public IEnumerator Wait()
		{
			while (Active)
				yield return 0;
		}

		private float Ease(float percent)
		{
			return Easer == null ? percent : Easer(percent);
		}
	}
}
