/*
 * Runs a burn timer for the LevelEntity it is attached to. While burning, it emits one fire
 * particle every Interval frames around the entity, in the foreground or background particle
 * system. Start plays the burn sound and raises OnStart only when a burn begins from a cold state.
 * OnFinish fires on the frame the timer runs out on its own. Cancel zeroes the timer without
 * raising OnFinish, because Update skips everything once the counter is empty.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class FireControl : Component
    {
        public System.Action OnStart;
        public System.Action OnFinish;

        public bool Foreground;
        public Vector2 Offset, Range;

        private LevelEntity levelEntity;
        private int defaultBurnTime;
        private Counter counter;
        
        public int Interval = 1;

        public FireControl(bool foreground, Vector2 offset, Vector2 range, int defaultBurnTime = 60)
            : base(true, false)
        {
            Foreground = foreground;
            this.defaultBurnTime = defaultBurnTime;
            Offset = offset;
            Range = range;
            counter = new Counter();
        }

        public FireControl()
            : this(false, Vector2.Zero, Vector2.Zero, 60)
        {
        }

        public override void Added()
        {
            base.Added();
            // Update reads Level through this reference, so the owner is expected to be a
            // LevelEntity.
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
            // A Start while already burning only calls SetMax on the timer. It neither replays the
            // sound nor raises OnStart.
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

        /// <summary>
        /// True while the burn timer is running.
        /// </summary>
        public bool OnFire { get { return counter; } }

        public bool JustPassed(int time)
        {
            return counter.JustPassed(time);
        }
    }
}
