/*
 * Runs the lava hazard. Added picks which sides spawn and creates Lava entities that all read the
 * shared Target. Update fades the loop sound using the first lava's Percent. In Pickup mode a
 * timer holds Target at END_TARGET and then drops it to START_TARGET. Once the lava has receded,
 * the control notifies OrbLogic and removes itself along with the lavas.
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
			Pickup = 0,
			Variant = 1
		}

		public const int START_TARGET = -50;
		public const int END_TARGET = 15;

		public float Target = START_TARGET;

		public int OwnerIndex { get; private set; }
		private LavaMode mode;
		private Lava[] lavas;
		private Counter targetCounter;

		public LavaControl(LavaMode mode, int ownerIndex) : base(0)
		{
			this.mode = mode;
			this.OwnerIndex = ownerIndex;
			this.Visible = false;

			this.targetCounter = new Counter();

			// Target starts fully raised. Only Pickup mode starts the timer, so Variant lava never
			// recedes.
			this.Target = END_TARGET;
			if (mode == LavaMode.Pickup)
				this.targetCounter.Set(Calc.Range(Calc.Random, 600, 300));
		}

		public override void Added()
		{
			base.Added();
			Sounds.sfx_lavaLoop.SetVolume(0);
			Sounds.sfx_lavaLoop.Play(160, 1);

			// Rolls a 0.001 chance for all four sides, unless the level blocks top and bottom,
			// which forces Left and Right. Otherwise a coin flip chooses between Left/Right and
			// Top/Bottom.
			bool blocksTopAndBottom = ((Level)this.Scene).Tiles.BlocksTopAndBottomLava;
			if (!blocksTopAndBottom && Calc.Chance(Calc.Random, 0.001f))
			{
				// lavas[0] is always Left or Top, the sides that compute Percent, which Update
				// depends on.
				this.lavas = new Lava[4];
				this.Scene.Add(this.lavas[0] = new Lava(this, Lava.LavaSide.Left));
				this.Scene.Add(this.lavas[1] = new Lava(this, Lava.LavaSide.Right));
				this.Scene.Add(this.lavas[2] = new Lava(this, Lava.LavaSide.Top));
				this.Scene.Add(this.lavas[3] = new Lava(this, Lava.LavaSide.Bottom));
			}
			else if (blocksTopAndBottom || Calc.Chance(Calc.Random, 0.5f))
			{
				this.lavas = new Lava[2];
				this.Scene.Add(this.lavas[0] = new Lava(this, Lava.LavaSide.Left));
				this.Scene.Add(this.lavas[1] = new Lava(this, Lava.LavaSide.Right));
			}
			else
			{
				this.lavas = new Lava[2];
				this.Scene.Add(this.lavas[0] = new Lava(this, Lava.LavaSide.Top));
				this.Scene.Add(this.lavas[1] = new Lava(this, Lava.LavaSide.Bottom));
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

			Sounds.sfx_lavaLoop.SetVolume(MathHelper.Clamp(this.lavas[0].Percent, 0, 1));

			if (this.mode == LavaMode.Pickup)
			{
				// The Counter tests true while it is running. On the frame it runs out, Target
				// returns to START_TARGET so the lava recedes.
				if (this.targetCounter)
				{
					this.targetCounter.Update();
					if (!this.targetCounter)
						this.Target = START_TARGET;
				}
				else if (this.lavas[0].Percent <= 0)
				{
					((Level)this.Scene).OrbLogic.OnLavaFinish();
					this.Scene.Remove(this.lavas);
					RemoveSelf();
				}
			}
		}

		/// <summary>
		/// Resets the owner and the timer and raises Target again. This also works while the lava
		/// is mid-retreat.
		/// </summary>
		public void Extend(int ownerIndex)
		{
			this.OwnerIndex = ownerIndex;
			this.Target = END_TARGET;
			this.targetCounter.Set(Calc.Range(Calc.Random, 540, 300));
		}
	}
}
