/*
 * Component for a dying wobble: after Start, Counter falls from 1 to 0 over the given frames
 * (scaled by Engine.TimeMult) while Value swings as a sine, frequency times over that span, with
 * its size shrinking with Counter (through the optional Easer). onChange gets each new Value.
 * A finished wiggler stops, or removes itself if asked to.
 */
using System;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class Wiggler : Component
	{
		public float Counter;
		public float Value;
		private int duration;
		private float frequency;
		private Ease.Easer easer;
		private Action<float> onChange;
		private bool removeSelfOnFinish;
		private float sineCounter;

		public Wiggler(int duration, float frequency, Ease.Easer easer = null, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false)
			: base(false, false)
		{
			this.duration = duration;
			this.frequency = frequency;
			this.easer = easer;
			this.onChange = onChange;
			this.removeSelfOnFinish = removeSelfOnFinish;
			if (start)
				Start();
		}

		public static Wiggler Create(int duration, float frequency = 4f, Ease.Easer easer = null, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false)
		{
			return new Wiggler(duration, frequency, easer, onChange, start, removeSelfOnFinish);
		}

		public static Wiggler Create(int duration, float frequency, Action<float> onChange, bool start = false, bool removeSelfOnFinish = false)
		{
			return new Wiggler(duration, frequency, null, onChange, start, removeSelfOnFinish);
		}

		public void Start()
		{
			Counter = 1f;
			sineCounter = 0f;
			Active = true;
		}

		public void Stop()
		{
			Active = false;
		}

		/// <summary>
		/// Stops and sets Value back to 0.
		/// </summary>
		public void StopAndClear()
		{
			Stop();
			Counter = 0f;
			SetValue(0f);
		}

		public override void Update()
		{
			Counter -= Engine.TimeMult / duration;
			if (Counter <= 0f)
			{
				Counter = 0f;
				Active = false;
				SetValue(0f);
				if (removeSelfOnFinish)
					RemoveSelf();
				return;
			}
			sineCounter += MathHelper.TwoPi * frequency / duration * Engine.TimeMult;
			float size = easer == null ? Counter : easer(Counter);
			SetValue((float)Math.Sin(sineCounter) * size);
		}

		private void SetValue(float value)
		{
			Value = value;
			if (onChange != null)
				onChange(value);
		}
	}
}
