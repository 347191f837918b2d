/*
 * Shows a single tip as a panel with a slideshow. The panel flies in from the right, waits, then
 * accepts confirm to fly out to the left. TweenInSequence sets canAct when the entrance tween
 * completes. Update then counts the wait down and shows the confirm prompt, and a confirm press
 * calls TweenOut, which removes the entity, invokes the callback and sets Finished.
 */
using System;
using System.Collections;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class TipsScreen : Entity
	{
		private bool canAct;
		private Action onComplete;
		private Counter waitCounter;
		private Wiggler wiggler;

		public bool Finished { get; private set; }

		public TipsScreen(SlideData tip, Action onComplete = null) : base(new Vector2(480, 120), 3)
		{
			this.onComplete = onComplete;

			Depth = -10000;

			// Slide-show of images.
			Slideshow slideshow = new Slideshow(tip);
			slideshow.Position = new Vector2(0, -18);
			Add(slideshow);
			// Get them moving.
			Add(new Coroutine(TweenInSequence()));


			// Wait for a bit.
			waitCounter = new Counter(60);
			wiggler = Wiggler.Create(30, 4f);
			Add(wiggler);
		}

		public override void Update()
		{
			base.Update();

			// The counter only runs once the panel has arrived. The confirm branch below is
			// reached only after the counter has expired.
			if (canAct && waitCounter)
			{
				waitCounter.Update();
				if (!waitCounter)
				{
					wiggler.Start();
				}
			}
			// Done waiting!
			else if (canAct && MenuInput.ConfirmOrStart)
			{
				Sounds.ui_click.Play(160, 1f);
				wiggler.Start();
				// TweenOut clears canAct, so further presses are ignored while the panel leaves.
				TweenOut();
			}
		}

		public override void Render()
		{
			// Draw the panel.
			MenuPanel.DrawPanel(X - 100, Y - 75, 200, 150);

			base.Render();

			// Confirm button.
			if (waitCounter == false && MenuButtons.Confirm != null)
			{
				Vector2 pos = Position + new Vector2(0, 55 + 2);
				// The prompt shrinks to 75% at full wiggle, since the scale is 1 - value * 0.25.
				Draw.TextureCentered(MenuButtons.Confirm, pos, Color.White, 1f - wiggler.Value * 0.25f, 0f);
			}
		}

		IEnumerator TweenInSequence()
		{
			Sounds.sfx_multiStartLevelControlFlyin.Play(160, 1f);
			yield return 10;

			// The start is read after the pause, so the tween begins from wherever the entity then
			// sits, normally (480, 120).
			Vector2 start = Position;
			Vector2 end = new Vector2(160, 120);
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = (Tween t) =>
			{
				Position = Vector2.Lerp(start, end, t.Eased);
			};
			tween.OnComplete = (Tween t) =>
			{
				canAct = true;
			};
			Add(tween);
		}

		private void TweenOut()
		{
			Sounds.sfx_multiStartLevelControlFlyout.Play(160, 1f);

			Vector2 start = Position;
			Vector2 end = new Vector2(-160, 120);
			canAct = false;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 20, true);
			tween.OnUpdate = (Tween t) =>
			{
				Position = Vector2.Lerp(start, end, tween.Eased);
			};
			tween.OnComplete = (Tween t) =>
			{
				RemoveSelf();
				if (onComplete != null)
					onComplete();
				// Finished becomes true only after removal and the callback, so code that polls it
				// sees a fully completed exit.
				Finished = true;
			};
			Add(tween);
		}
	}
}
