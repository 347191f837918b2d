/*
 * Defines a full-screen page for an archives view that slides vertically between a resting height
 * of 70 and an offscreen height of 250. Subclasses can override the TweeningIn and TweeningOut
 * hooks to follow each slide's progress. Horizontal position decides visibility and focus, and the
 * page hides itself whenever X leaves the onscreen window.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class ArchivesPage : MenuItem
	{
		private const float atY = 70f;

		private const float fromY = 250f;

		public ArchivesController Controller;

		private string title;

		private bool canLeave;

		public string Title
		{
			get
			{
				return this.title;
			}
			private set
			{
				this.title = value;
			}
		}

		public bool CanLeave
		{
			get
			{
				return this.canLeave;
			}
			protected set
			{
				this.canLeave = value;
			}
		}

		/// <summary>
		/// Starts at Y 250, the lowered position that TweenIn also resets to. CanLeave starts true;
		/// only subclasses can change it.
		/// </summary>
		public ArchivesPage(string title) : base(new Vector2(0f, 250f))
		{
			this.Title = title;
			this.CanLeave = true;
		}

		public override void Update()
		{
			// Visibility is recomputed on every update from X, so moving the page sideways is
			// enough to show or hide it.
			this.Visible = this.IsOnscreen;
			base.Update();
		}

		public override void TweenIn()
		{
			// Resetting Y before the tween makes each entry start from the lowered position, even
			// if an earlier tween-out was interrupted.
			this.Y = 250f;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate
			{
				this.Y = MathHelper.Lerp(250f, 70f, tween.Eased);
				// Subclasses receive the raw percent, while Y follows the eased value.
				this.TweeningIn(tween.Percent);
			};
			base.Add(tween);
		}

		public virtual void OnTweenIn()
		{
		}

		public override void TweenOut()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate
			{
				this.Y = MathHelper.Lerp(70f, 250f, tween.Eased);
				this.TweeningOut(tween.Percent);
			};
			base.Add(tween);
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

		public virtual void TweeningIn(float percent)
		{
		}

		public virtual void TweeningOut(float percent)
		{
		}

		public bool IsOnscreen
		{
			get
			{
				// This is an open range. For example, X -161 counts as offscreen but X -160 counts
				// as onscreen.
				return this.X > -161f && this.X < 479f;
			}
		}

		public bool IsFocused
		{
			get
			{
				// X 155 is within 10 of 160, so the page counts as focused, but X 170 is not.
				return Math.Abs(this.X - 160f) < 10f;
			}
		}
	}
}
