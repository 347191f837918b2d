/*
 * Component that steps an IEnumerator once per frame. Yielding an int n waits n frames (scaled by
 * Engine.TimeMult; 0 or null just waits for the next frame), yielding another IEnumerator runs it
 * to its end first. When the routine ends the coroutine deactivates and, unless RemoveOnComplete
 * is cleared, removes itself. With OneFrameDelay set, a routine begins one frame after it is
 * given. DoNoFrameSkip wraps a long routine so it runs many steps per frame within a time budget.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Monocle
{
	public class Coroutine : Component
	{
		public static bool OneFrameDelay;

		public bool Finished { get; private set; }
		public bool RemoveOnComplete = true;

		private Stack<IEnumerator> enumerators = new Stack<IEnumerator>();
		private float waitTimer;

		public Coroutine(IEnumerator functionCall, bool removeOnComplete = true)
			: base(true, false)
		{
			RemoveOnComplete = removeOnComplete;
			Replace(functionCall);
		}

		/// <summary>
		/// An idle coroutine, to be given a routine later with Replace.
		/// </summary>
		public Coroutine()
			: base(false, false)
		{
		}

		public void Replace(IEnumerator functionCall)
		{
			enumerators.Clear();
			enumerators.Push(functionCall);
			waitTimer = OneFrameDelay ? 1f : 0f;
			Finished = false;
			Active = true;
		}

		public void Cancel()
		{
			enumerators.Clear();
			waitTimer = 0f;
			Finished = true;
			Active = false;
		}

		public override void Update()
		{
			if (waitTimer > 0f)
			{
				waitTimer -= Engine.TimeMult;
				if (waitTimer > 0f)
					return;
			}

			while (enumerators.Count > 0)
			{
				IEnumerator now = enumerators.Peek();
				if (!now.MoveNext())
				{
					enumerators.Pop();
					continue;
				}
				if (now.Current is IEnumerator)
				{
					enumerators.Push((IEnumerator)now.Current);
					continue;
				}
				if (now.Current is int)
					waitTimer = (int)now.Current;
				return;
			}

			Finished = true;
			Active = false;
			if (RemoveOnComplete)
				RemoveSelf();
		}

		public static IEnumerator WaitForFrames(int frames)
		{
			yield return frames;
		}

		/// <summary>
		/// Runs the steps of functionCall back to back, ignoring what they yield, until maxTime
		/// seconds have passed in the frame; then yields a frame and resets the game clock so the
		/// time spent does not make the game skip frames to catch up.
		/// </summary>
		public static IEnumerator DoNoFrameSkip(IEnumerator functionCall, float maxTime = 0.1f)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (functionCall.MoveNext())
			{
				if (watch.Elapsed.TotalSeconds >= maxTime)
				{
					Engine.Instance.ResetElapsedTime();
					yield return null;
					watch.Restart();
				}
			}
			Engine.Instance.ResetElapsedTime();
		}
	}
}
