/*
 * A menu entry that slides in from the left, shifts 30 pixels right while selected and tints its
 * blade image toward a warm highlight, running a supplied action on confirm. Its positions come
 * from three points fixed at construction: the resting spot, a spot 100 pixels further left used
 * for entering and leaving, and the selected spot. Each move adds a new tween that writes Position
 * every frame.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;


namespace TowerFall
{
	public class BladeButton : MenuItem
	{
		private static readonly Color SelectedColor = Calc.HexToColor("FFDA9B");

		private const float START_X = -30;
		private const float SELECTED_X = 0;
		private const float MOVE_SPEED = 8;

		private string name;
		private Action confirmAction;

		private Image image;
		private Vector2 selected, tweenTo, tweenFrom;
		private float selectionLerp;

		public BladeButton(float y, string name, Action confirmAction)
			: base(new Vector2(START_X, y))
		{
			// The base places the button at START_X, so the rest point is x = -30, the off-screen
			// point is -130 and the selected point is 0.
			tweenTo = Position;
			tweenFrom = Position + Vector2.UnitX * -100;
			selected = tweenTo + new Vector2(30, 0);
			
			this.name = name;
			this.confirmAction = confirmAction;

			image = new Image(TFGame.MenuAtlas["bladeButton"]);
			// Centring the origin vertically makes the y passed in the middle of the blade.
			image.Origin.Y = image.Height / 2;
			Add(image);
		}

		public override void Update()
		{
			base.Update();

			float previous = selectionLerp;
			// The tint ramps in over four frames and out over ten at normal speed, scaled by
			// Engine.TimeMult. The colour is recomputed only when the value moved.
			if (Selected)
				selectionLerp = Math.Min(1, selectionLerp + 0.25f * Engine.TimeMult);
			else
				selectionLerp = Math.Max(0, selectionLerp - 0.1f * Engine.TimeMult);
			if (previous != selectionLerp)
				image.Color = Color.Lerp(Color.White, SelectedColor, selectionLerp);
		}

		public override void Render()
		{
			base.Render();
			// The label is right-aligned 85 pixels past Position, so it travels with the blade.
			Draw.TextRight(TFGame.Font, name, Position + Vector2.UnitX * 85, Color.Black);
		}

		protected override void OnConfirm()
		{
			Sounds.ui_click.Play(160);
			// confirmAction is invoked with no null check, so callers must supply one.
			confirmAction();
		}

		protected override void OnSelect()
		{
			// Select and deselect tweens run between the fixed rest and selected points, not from
			// wherever the button currently is.
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 10, true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(tweenTo, selected, t.Eased);
			};
			Add(tween);
		}

		protected override void OnDeselect()
		{
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(selected, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenIn()
		{
			Position = tweenFrom;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			// Tweening out starts from the current position, so leaving while selected still
			// slides smoothly to the off-screen point.
			Vector2 start = Position;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = (t) =>
			{
				Position = Vector2.Lerp(start, tweenFrom, t.Eased);
			};
			Add(tween);
		}

	}
}
