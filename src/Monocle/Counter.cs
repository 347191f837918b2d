/*
 * Frame countdown held by value in a field: Set loads it, SetMax raises it only, Update counts it
 * down by Engine.TimeMult to zero. It converts to true while time is left; JustPassed tells whether
 * the last Update took it down past a given mark.
 */
using System;

namespace Monocle
{
	public class Counter
	{
		public float Value;
		private float previous;

		public Counter(float value = 0f)
		{
			Value = previous = value;
		}

		public void Set(float value)
		{
			Value = previous = value;
		}

		public void SetMax(float value)
		{
			if (value > Value)
				Set(value);
		}

		public void Update()
		{
			previous = Value;
			Value = Math.Max(0f, Value - Engine.TimeMult);
		}

		public bool JustPassed(float mark)
		{
			return previous > mark && Value <= mark;
		}

		public static implicit operator bool(Counter counter)
		{
			return counter.Value > 0f;
		}

		public static implicit operator float(Counter counter)
		{
			return counter.Value;
		}
	}
}
