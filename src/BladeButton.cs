/*
 * Draws a menu button that slides in from the left, nudges right while selected, fades its tint
 * toward SelectedColor, and runs a supplied action on confirm. Motion is driven by one-shot tweens
 * that are added as components from the MenuItem hooks; colour is driven frame by frame from
 * selectionLerp in Update.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class BladeButton : MenuItem
	{
		private const float START_X = -30f;
		private const float SELECTED_X = 0f;
		private const float MOVE_SPEED = 8f;

		private static readonly Color SelectedColor = Calc.HexToColor("FFDA9B");

		private string name;
		private Action confirmAction;
		private Image image;
		private Vector2 selected;
		private Vector2 tweenTo;
		private Vector2 tweenFrom;
		private float selectionLerp;

		/// <summary>
		/// The base position becomes the resting point tweenTo at (-30, y); tweenFrom sits 100
		/// pixels further left at (-130, y), and selected is 30 pixels right at (0, y).
		/// </summary>
		public BladeButton(float y, string name, Action confirmAction)
			: base(new Vector2(START_X, y))
		{
			tweenTo = Position;
			tweenFrom = Position + (Vector2.UnitX * -100);
			selected = tweenTo + new Vector2(30, 0);

			this.name = name;
			this.confirmAction = confirmAction;

			image = new Image(TFGame.MenuAtlas["bladeButton"]);
			// Only Y is centred, so the image's left edge stays at Position.X while it is
			// vertically centred on the row.
			image.Origin.Y = image.Height / 2;

			Add(image);
		}

		public override void Update()
		{
			base.Update();

			var last = selectionLerp;

			// The tint rises in 0.25 steps, reaching full in 4 frames at TimeMult 1, and falls in
			// 0.1 steps, taking 10 frames, so highlighting is quicker than fading.
			if (Selected)
				selectionLerp = Math.Min(1, selectionLerp + 0.25f * Engine.TimeMult);
			else
				selectionLerp = Math.Max(0, selectionLerp - 0.1f * Engine.TimeMult);

			// Recomputing only on change skips the lerp once the value is pinned at 0 or 1.
			if (last != selectionLerp)
				image.Color = Color.Lerp(Color.White, BladeButton.SelectedColor, selectionLerp);
		}

		public override void Render()
		{
			base.Render();
			// The label is right-aligned 85 pixels right of Position, so it slides with the
			// button.
			Draw.TextRight(TFGame.Font, name, Position + (Vector2.UnitX * 85), Color.Black);
		}

		protected override void OnConfirm()
		{
			Sounds.ui_click.Play(160);
			this.confirmAction.Invoke();
		}

		protected override void OnSelect()
		{
			// The duration is (int)(8 * 1.25) = 10; the tween always starts from tweenTo, not from
			// wherever the button currently is.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, (int)(MOVE_SPEED * 1.25f));
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(tweenTo, selected, t.Eased);
			};
			Add(tween);
		}

		protected override void OnDeselect()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, (int)(MOVE_SPEED * 1.25f));
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(selected, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenIn()
		{
			Position = tweenFrom;

			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			// Capturing the current position lets the exit start from either the resting or the
			// selected offset.
			Vector2 start = Position;

			var tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(start, tweenFrom, t.Eased);
			};
			Add(tween);
		}

	}
}
