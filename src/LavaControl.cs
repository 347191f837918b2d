/*
 * An invisible controller that spawns one to four Lava entities and steers them through its public
 * Target, which each Lava turns into a position every frame. It also sets the looping lava sound's
 * volume from lavas[0].Percent. In Pickup and CataclysmBoss modes it removes itself and its lavas
 * once they have sunk back. Pickup lava retreats when its countdown ends and Extend restarts it,
 * while CataclysmBoss lava retreats only after BossFinish.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class LavaControl : Entity
	{
		public enum LavaMode
		{
			Pickup,
			Variant,
			CataclysmBoss
		}

		public const int START_TARGET = -50;
		public const int END_TARGET = 15;

		public float Target = START_TARGET;
		public int OwnerIndex { get; private set; }
		private LavaMode mode;

		private Lava[] lavas;
		private Counter targetCounter;
		private bool bossDone;

		public LavaControl(LavaMode mode, int ownerIndex) : base(0)
		{
			this.mode = mode;
			OwnerIndex = ownerIndex;

			Visible = false;
			targetCounter = new Counter();
			// Overrides the START_TARGET initializer so the lavas start rising as soon as they
			// exist.
			Target = END_TARGET;
			if (mode == LavaMode.Pickup)
				targetCounter.Set(Calc.Range(Calc.Random, 10 * 60, 5 * 60));
		}

		public override void Added()
		{
			base.Added();
			Sounds.sfx_lavaLoop.SetVolume(0);
			// Starts silent; Update raises the volume as the lava rises.
			Sounds.sfx_lavaLoop.Play(160, 1);

			if (mode == LavaMode.CataclysmBoss)
			{
				lavas = new Lava[]
                {
                    new Lava(this, Lava.LavaSide.Bottom),
                };
				Scene.Add(lavas[0]);
				// Raises the single bottom lava 10 pixels beyond END_TARGET, so its goal becomes
				// 218.
				Target += 10;
			}
			else
			{
				bool topAndBottom = (Scene as Level).Tiles.BlocksTopAndBottomLava;
				// About one time in a thousand all four sides appear, unless the tiles block top
				// and bottom lava. In every branch here lavas[0] is Left or Top, which are the
				// sides that update Percent.
				if (!topAndBottom && Calc.Chance(Calc.Random, 0.001f))
				{
					// allsided
					lavas = new Lava[] 
				{
					new Lava(this, Lava.LavaSide.Left),
					new Lava(this, Lava.LavaSide.Right),
					new Lava(this, Lava.LavaSide.Top),
					new Lava(this, Lava.LavaSide.Bottom),
				};
					Scene.Add(lavas[0]);
					Scene.Add(lavas[1]);
					Scene.Add(lavas[2]);
					Scene.Add(lavas[3]);
				}
				else if (topAndBottom || Calc.Chance(Calc.Random, 0.5f))
				{
					// left right
					lavas = new Lava[] 
				{
					new Lava(this, Lava.LavaSide.Left),
					new Lava(this, Lava.LavaSide.Right)
				};
					Scene.Add(lavas[0]);
					Scene.Add(lavas[1]);
				}
				else
				{
					// top bottom
					lavas = new Lava[] 
				{
					new Lava(this, Lava.LavaSide.Top),
					new Lava(this, Lava.LavaSide.Bottom)
				};
					Scene.Add(lavas[0]);
					Scene.Add(lavas[1]);
				}
			}
		}

		public override void Removed()
		{
			base.Removed();
			Sounds.sfx_lavaLoop.Stop(true);
		}

		public override void Update()
		{
			base.Update();

			Sounds.sfx_lavaLoop.SetVolume(MathHelper.Clamp(lavas[0].Percent, 0, 1));

			if (mode == LavaMode.Pickup)
			{
				if (targetCounter)
				{
					targetCounter.Update();
					// When the countdown expires, the lavas head back to START_TARGET.
					if (!targetCounter)
						Target = START_TARGET;
				}
				else
				{
					// Percent reaches 0 only after the lead lava has fully retracted.
					if (lavas[0].Percent <= 0)
					{
						(Scene as Level).OrbLogic.OnLavaFinish();
						Scene.Remove(lavas);
						RemoveSelf();
					}
				}
			}
			else if (mode == LavaMode.CataclysmBoss)
			{
				// With Target back at -50, this waits for the bottom lava to reach 290, below the
				// screen.
				if (bossDone && lavas[0].Y >= 240 - Target)
				{
					Scene.Remove(lavas);
					RemoveSelf();
				}
			}
		}

		public void Extend(int ownerIndex)
		{
			OwnerIndex = ownerIndex;
			Target = END_TARGET;
			// Restarts the countdown even after it has expired, so a retreating pickup lava rises
			// again.
			targetCounter.Set(Calc.Range(Calc.Random, 9 * 60, 5 * 60));
		}

		public void BossFinish()
		{
			bossDone = true;
			Target = START_TARGET;
		}
	}
}
