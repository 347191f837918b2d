/*
 * Shows one tip as a panel that slides in from the right, locks input for a short wait, then
 * slides out on confirm and hands control back through a callback. The constructor starts the
 * slide-in coroutine, whose tween sets canAct and so opens Update; once the wait runs out, Update
 * accepts confirm and calls TweenOut, whose tween removes the entity and then runs onComplete.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TipsScreen : Entity
	{
		public TipsScreen(SlideData tip, Action onComplete) : base(new Vector2(480, 120), 3)
		{
			this.onComplete = onComplete;
			this.Depth = -10000;

			Add(new Slideshow(new SlideData[] { tip })
			{
				Position = new Vector2(0, -18)
			});

			Add(new Coroutine(this.TweenInSequence()));
			this.waitCounter = new Counter(1 * 60);
			this.wiggler = Wiggler.Create(30, 4f, null, null, false, false);
			base.Add(this.wiggler);
		}

		public override void Update()
		{
			base.Update();

			// Stays false until the slide-in tween finishes, and goes false again when the
			// slide-out begins, so confirm can't fire twice.
			if (this.canAct)
			{
				if (this.waitCounter)
				{
					this.waitCounter.Update();

					// The counter just ran out, so the confirm prompt wiggles as it first appears.
					if (!this.waitCounter)
					{
						this.wiggler.Start();
					}
				}
				else if (MenuInput.ConfirmOrStart)
				{
					Sounds.ui_click.Play(160f, 1f);
					this.wiggler.Start();
					this.TweenOut();
				}
			}
		}

		public override void Render()
		{
			MenuPanel.DrawPanel(X - 100, Y - 75, 200, 150);
			base.Render();

			if (!this.waitCounter && MenuButtons.Confirm != null)
			{
				Vector2 at = base.Position + new Vector2(0f, 57f);
				// While the wiggler is active it shrinks the prompt by up to a quarter of its
				// size.
				Draw.TextureCentered(MenuButtons.Confirm, at, Color.White, 1f - this.wiggler.Value * 0.25f, 0f);
			}
		}

		private IEnumerator TweenInSequence()
		{
			Sounds.sfx_multiStartLevelControlFlyin.Play(160f, 1f);

			yield return 10;

			Vector2 start = this.Position;
			Vector2 end = new Vector2(160, 120);

			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate (Tween t)
			{
				this.Position = Vector2.Lerp(start, end, tween.Eased);
			};

			tween.OnComplete = delegate (Tween t)
			{
				this.canAct = true;
			};

			Add(tween);
			yield break;
		}

		private void TweenOut()
		{
			Sounds.sfx_multiStartLevelControlFlyout.Play(160, 1f);
			Vector2 start = this.Position;
			Vector2 end = new Vector2(-160, 120);

			this.canAct = false;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween.OnUpdate = delegate (Tween t)
			{
				this.Position = Vector2.Lerp(start, end, tween.Eased);
			};

			tween.OnComplete = delegate (Tween t)
			{
				this.RemoveSelf();
				this.onComplete();
			};

			Add(tween);
		}

		bool canAct;
		private Action onComplete;
		private Counter waitCounter;
		private Wiggler wiggler;
	}
}
