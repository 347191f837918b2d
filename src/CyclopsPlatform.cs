/*
 * A 40x40 solid tweens vertically between Y 220, lowered, and 190, raised, over 120 frames. It
 * jitters its image by one pixel whenever it sits between those heights. Each call starts a fresh
 * tween from the fixed opposite height, not from the current position.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class CyclopsPlatform : Solid
	{
		private Image image;

		public CyclopsPlatform() : base(new Vector2(140f, 220f), 40, 40, false)
		{
			Depth = -149;
			image = new Image(TFGame.BossAtlas["darkfang/risingPlatform"]);
			Add(image);
		}

		public override void Update()
		{
			base.Update();
			if (base.Level.OnInterval(1))
			{
				// The exact comparisons mean any height in between, even a stalled one, keeps the
				// image shaking.
				if (Y != 190f && Y != 220f)
				{
					image.X = Calc.Choose(Calc.Random, new int[] { -1, 1 });
					return;
				}
				image.X = 0f;
			}
		}

		public void Raise()
		{
			Sounds.en_rambossFistRaise.Play(160f, 1f);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 120, true);
			tween.OnUpdate = delegate(Tween t)
			{
				this.MoveTo(new Vector2(X, MathHelper.Lerp(220f, 190f, t.Eased)));
			};
			Add(tween);
		}

		public void Lower()
		{
			Sounds.en_rambossFistLower.Play(160f, 1f);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 120, true);
			tween.OnUpdate = delegate(Tween t)
			{
				this.MoveTo(new Vector2(X, MathHelper.Lerp(190f, 220f, t.Eased)));
			};
			Add(tween);
		}
	}
}
