/*
 * Component that calls actions after given numbers of frames (scaled by Engine.TimeMult),
 * optionally again and again at that interval. RelativeSchedule chains actions one after another:
 * each waits its frames after the previous chained one; RelativePad inserts one more gap as long
 * as the last chained one.
 */
using System;
using System.Collections.Generic;

namespace Monocle
{
	public class Scheduler : Component
	{
		private class Entry
		{
			public Action Action;
			public float FramesLeft;
			public int Interval;
			public bool Loop;
		}

		private List<Entry> entries = new List<Entry>();
		private int relativeTime;
		private int lastRelative;

		public Scheduler()
			: base(true, false)
		{
		}

		public void ScheduleAction(Action action, int frames, bool loop = false)
		{
			entries.Add(new Entry { Action = action, FramesLeft = frames, Interval = frames, Loop = loop });
		}

		public void UnscheduleAction(Action action)
		{
			entries.RemoveAll(e => e.Action == action);
		}

		public void RelativeSchedule(Action action, int frames)
		{
			relativeTime += frames;
			lastRelative = frames;
			ScheduleAction(action, relativeTime);
		}

		public void RelativePad()
		{
			relativeTime += lastRelative;
		}

		public override void Update()
		{
			// Actions may schedule or unschedule others, so work on a snapshot.
			foreach (Entry entry in entries.ToArray())
			{
				if (!entries.Contains(entry))
					continue;
				entry.FramesLeft -= Engine.TimeMult;
				if (entry.FramesLeft > 0f)
					continue;
				if (entry.Loop)
					entry.FramesLeft += entry.Interval;
				else
					entries.Remove(entry);
				entry.Action();
			}
		}
	}
}
