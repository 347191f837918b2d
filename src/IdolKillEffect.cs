/*
 * Freezes the level and fades a full-screen flash in the idol colour over about 50 frames. After
 * 10 more frames it unfreezes the level and kills every living player except the idol holder.
 * Because the frozen level does not update the idol, this entity updates it directly.
 */
using System.Collections.Generic;
using System.Linq;
using Monocle;
using System.Collections;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class IdolKillEffect : Entity
	{
		private Level level;
		private IdolPickup idol;
		private int playerIndex;

		private float flashAlpha = 1f;

		public IdolKillEffect(IdolPickup idol, int playerIndex)
			: base(2)
		{
			this.idol = idol;
			this.playerIndex = playerIndex;
		}

		public override void Added()
		{
			base.Added();
			
			level = Scene as Level;
			level.Frozen = true;
			Add(new Coroutine(
				DoEffect()
			));
		}

		public override void Update()
		{
			base.Update();
			if (idol.Scene != null)
				idol.Update();
		}

		public override void Render()
		{
			base.Render();
			// Covers the full 320×240 screen that Game sets up.
			Draw.Rect(0f, 0f, 320f, 240f, IdolPickup.EffectColor * flashAlpha);
		}

		private IEnumerator DoEffect()
		{
			Sounds.sfx_countdown.Play(160);
			float alpha = 1f;
			while(alpha > 0f)
			{
				// Drops 0.02 per frame, so it reaches 0 after 50 frames. CubeIn makes the flash
				// fade quickly at first.
				alpha = MathHelper.Max(0f, alpha - 0.02f);
				this.flashAlpha = Ease.CubeIn(alpha);
				yield return 0;
			}
			yield return Coroutine.WaitForFrames(10);
			level.Frozen = false;
			foreach (Player player2 in level.Players)
			{
				// The holder survives, and players who are already dead are skipped.
				if (!player2.Dead && player2.PlayerIndex != this.playerIndex)
				{
					player2.Die(DeathType.Countdown, this.playerIndex, false);
				}
			}
			RemoveSelf();
		}
	}
}
