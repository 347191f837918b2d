/*
 * Component that keeps an integer State with per-state callbacks: update (run every frame; the
 * state it returns becomes the new State), begin and end (run when the state is entered or left).
 * Setting State to a different value ends the old state, remembers it as PreviousState and begins
 * the new one.
 */
using System;
using System.Collections.Generic;

namespace Monocle
{
	public class StateMachine : Component
	{
		private Dictionary<int, Func<int>> updates = new Dictionary<int, Func<int>>();
		private Dictionary<int, Action> begins = new Dictionary<int, Action>();
		private Dictionary<int, Action> ends = new Dictionary<int, Action>();
		private int state;

		public int PreviousState { get; private set; }

		public StateMachine(int startState)
			: base(true, false)
		{
			state = PreviousState = startState;
		}

		public int State
		{
			get { return state; }
			set
			{
				if (value == state)
					return;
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

		public void SetCallbacks(int state, Func<int> onUpdate, Action begin, Action end)
		{
			updates[state] = onUpdate;
			begins[state] = begin;
			ends[state] = end;
		}

		public override void Update()
		{
			Func<int> update;
			if (updates.TryGetValue(state, out update) && update != null)
				State = update();
		}
	}
}
