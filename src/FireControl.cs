/*
 * Keeps an entity burning for a number of frames. Start arms a frame counter, and each Update
 * while the counter is active ticks it, emits one fire particle around Entity.Position + Offset
 * into the level's foreground or normal particles, then calls OnFinish once the counter has run
 * out. OnStart and the burn sound fire only when starting while not already burning. The particles
 * reach the level through the LevelEntity cached in Added.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class FireControl : Component
	{
		public int Interval = 1;
		public Action OnStart;
		public Action OnFinish;
		public bool Foreground;
		public Vector2 Offset;
		public Vector2 Range;
		
		private LevelEntity levelEntity;
		private int defaultBurnTime;
		private Counter counter;

		public FireControl(bool foreground, Vector2 offset, Vector2 range, int defaultBurnTime = 60) : base(true, false)
		{
			Foreground = foreground;
			this.defaultBurnTime = defaultBurnTime;
			Offset = offset;
			Range = range;
			counter = new Counter();
		}

		public FireControl() : this(false, Vector2.Zero, Vector2.Zero, 60) { }

		public override void Added()
		{
			base.Added();
			levelEntity = Entity as LevelEntity;
		}

		public override void Removed()
		{
			base.Removed();
			levelEntity = null;
		}

		public override void Update()
		{
			if (counter)
			{
				counter.Update();
				if (Scene.OnInterval(Interval))
				{
					if (Foreground)
						levelEntity.Level.ParticlesFG.Emit(Particles.Fire, 1, Entity.Position + Offset, Range);
					else
						levelEntity.Level.Particles.Emit(Particles.Fire, 1, Entity.Position + Offset, Range);
				}
				// This runs right after the tick, so OnFinish fires on the same frame the counter
				// ends and only from the burning branch.
				if (!counter && OnFinish != null)
					OnFinish();
			}
		}

		public void Start()
		{
			Start(defaultBurnTime);
		}

		public void Start(int time)
		{
			// A repeat Start while burning skips OnStart and the sound and only passes the new
			// time to the counter.
			if (!counter)
			{
				if (OnStart != null)
					OnStart();
				Sounds.sfx_burn.Play(Entity.X, 1f);
			}
			counter.SetMax(time);
		}

		public void Cancel()
		{
			counter.Set(0);
		}

		public bool OnFire
		{
			get { return counter; }
		}

		public bool JustPassed(int time)
		{
			return counter.JustPassed(time);
		}
	}
}
