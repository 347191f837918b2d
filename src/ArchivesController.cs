/*
 * Turns the pages of the archives. The pages sit side by side, 320 apart, with the current one
 * centred; left and right slide to the neighbour unless the current page says it cannot be left.
 * The page that comes into view gets OnTweenIn. The controller draws the current page's number and
 * title along the bottom, and arrows toward the pages on either side.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesController : MenuItem
	{
		private const float TitleY = 232f;

		private ArchivesPage[] pages;
		private int index;
		private float scroll;
		private Tween scrollTween;
		private SineWave arrowSine;
		private float alpha = 1f;

		public ArchivesController()
			: base(new Vector2(160f, TitleY))
		{
			Add(arrowSine = new SineWave(60));
		}

		public void SetPages(ArchivesPage[] pages)
		{
			this.pages = pages;
			foreach (ArchivesPage page in pages)
				page.Controller = this;
			PlacePages();
		}

		private void PlacePages()
		{
			for (int i = 0; i < pages.Length; i++)
				pages[i].X = 160f + (i - scroll) * 320f;
		}

		public override void Update()
		{
			base.Update();
			if (pages == null || MainMenu == null || MainMenu.State != MainMenu.MenuState.Archives || MainMenu.Transitioning)
				return;
			if (scrollTween != null || !pages[index].CanLeave)
				return;

			if (MenuInput.Left && index > 0)
				GoTo(index - 1);
			else if (MenuInput.Right && index < pages.Length - 1)
				GoTo(index + 1);
		}

		private void GoTo(int next)
		{
			Sounds.ui_move2.Play(160f, 1f);
			float from = scroll;
			index = next;
			scrollTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeInOut, 16, true);
			scrollTween.OnUpdate = delegate(Tween t)
			{
				scroll = MathHelper.Lerp(from, index, t.Eased);
				PlacePages();
			};
			scrollTween.OnComplete = delegate(Tween t)
			{
				scrollTween = null;
				pages[index].OnTweenIn();
			};
			Add(scrollTween);
		}

		public override void Render()
		{
			base.Render();
			if (pages == null || alpha <= 0f)
				return;

			Draw.OutlineTextCentered(TFGame.Font, (index + 1) + "/" + pages.Length + " " + pages[index].Title, Position, Color.White * alpha);
			Subtexture arrow = TFGame.MenuAtlas["portraits/arrow"];
			float bob = arrowSine.Value * 3f;
			if (index > 0)
				Draw.TextureCentered(arrow, new Vector2(10f - bob, 130f), Color.White * alpha, 1f, (float)Math.PI);
			if (index < pages.Length - 1)
				Draw.TextureCentered(arrow, new Vector2(310f + bob, 130f), Color.White * alpha, 1f, 0f);
		}

		public override void TweenIn()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				alpha = t.Eased;
			};
			tween.OnComplete = delegate(Tween t)
			{
				if (pages != null)
					pages[index].OnTweenIn();
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate(Tween t)
			{
				alpha = 1f - t.Eased;
			};
			Add(tween);
		}

		protected override void OnSelect()
		{
		}

		protected override void OnDeselect()
		{
		}

		protected override void OnConfirm()
		{
		}
	}
}
