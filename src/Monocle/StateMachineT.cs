/*
 * StateMachine keyed by an enum (or any value type): the same update/begin/end callbacks per
 * state, plus DelayedStateChange, which switches State after a number of frames (scaled by
 * Engine.TimeMult) unless the state changes first.
 */
using System;
using System.Collections.Generic;

namespace Monocle
{
	public class StateMachine<T> : Component where T : struct
	{
		private Dictionary<T, Func<T>> updates = new Dictionary<T, Func<T>>();
		private Dictionary<T, Action> begins = new Dictionary<T, Action>();
		private Dictionary<T, Action> ends = new Dictionary<T, Action>();
		private T state;
		private bool delayed;
		private T delayedState;
		private float delayFrames;

		public T PreviousState { get; private set; }

		public StateMachine(T startState)
			: base(true, false)
		{
			state = PreviousState = startState;
		}

		public T State
		{
			get { return state; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(value, state))
					return;
				delayed = false;
				Action end;
				if (ends.TryGetValue(state, out end) && end != null)
					end();
				PreviousState = state;
				state = value;
				Action begin;
				if (begins.TryGetValue(state, out begin) && begin != null)
					begin();
			}
		}

		public static implicit operator T(StateMachine<T> machine)
		{
			return machine.state;
		}

		public void SetCallbacks(T state, Func<T> onUpdate, Action begin, Action end)
		{
			updates[state] = onUpdate;
			begins[state] = begin;
			ends[state] = end;
		}

		public void DelayedStateChange(T toState, int frames)
		{
			delayed = true;
			delayedState = toState;
			delayFrames = frames;
		}

		public override void Update()
		{
			if (delayed)
			{
				delayFrames -= Engine.TimeMult;
				if (delayFrames <= 0f)
				{
					delayed = false;
					State = delayedState;
				}
			}
			Func<T> update;
			if (updates.TryGetValue(state, out update) && update != null)
				State = update();
		}
	}
}
