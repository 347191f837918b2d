/*
 * One row of the options menus: a title on the left of its position and the current State on the
 * right. The callbacks decide what it does: onUpdate refreshes State every frame, onLeft/onRight
 * step a value (arrows show while CanLeft/CanRight), and onConfirm acts when it is confirmed. A
 * confirm that returns a bool is a toggle; true plays the "on" click and false the "off" click.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class OptionsButton : MenuItem
	{
		public string State = "";
		public bool CanLeft = true;
		public bool CanRight = true;
		public Vector2 TweenFrom;
		public Vector2 TweenTo;

		private string title;
		private Action onUpdate;
		private Action onLeft;
		private Action onRight;
		private Func<bool> onToggle;
		private Action onConfirm;
		private Wiggler stateWiggler;
		private SineWave sine;

		public OptionsButton(string title)
			: base(Vector2.Zero)
		{
			this.title = title;
			Add(stateWiggler = Wiggler.Create(20, 4f));
			Add(sine = new SineWave(60));
		}

		public void SetCallbacks(Action onConfirm)
		{
			this.onConfirm = onConfirm;
		}

		public void SetCallbacks(Action onUpdate, Action onLeft, Action onRight, Func<bool> onConfirm = null)
		{
			this.onUpdate = onUpdate;
			this.onLeft = onLeft;
			this.onRight = onRight;
			onToggle = onConfirm;
		}

		public override void Update()
		{
			base.Update();
			if (onUpdate != null)
				onUpdate();

			if (Selected && MainMenu != null && MainMenu.CanAct)
			{
				if (MenuInput.Left && onLeft != null && CanLeft)
				{
					onLeft();
					Changed();
				}
				else if (MenuInput.Right && onRight != null && CanRight)
				{
					onRight();
					Changed();
				}
			}
		}

		private void Changed()
		{
			Sounds.ui_move2.Play(160f, 1f);
			stateWiggler.Start();
			if (onUpdate != null)
				onUpdate();
		}

		public override void Render()
		{
			base.Render();
			Color color = Selected ? BorderButton.SelectedColor : Color.White;
			Vector2 stateScale = Vector2.One * (1f + stateWiggler.Value * 0.2f);
			Draw.OutlineTextJustify(TFGame.Font, title, Position + new Vector2(-8, 0), color, Color.Black, new Vector2(1f, 0.5f));
			Draw.OutlineTextJustify(TFGame.Font, State, Position + new Vector2(8, 0), color, Color.Black, new Vector2(0f, 0.5f), stateScale);

			if (Selected)
			{
				float width = TFGame.Font.MeasureString(State).X;
				float bob = sine.Value;
				if (onLeft != null && CanLeft)
					Draw.OutlineTextCentered(TFGame.Font, "<", Position + new Vector2(2 - bob, 0), color);
				if (onRight != null && CanRight)
					Draw.OutlineTextCentered(TFGame.Font, ">", Position + new Vector2(14 + width + bob, 0), color);
			}
		}

		protected override void OnConfirm()
		{
			if (onToggle != null)
			{
				if (onToggle())
					Sounds.ui_subclickOn.Play(160f, 1f);
				else
					Sounds.ui_subclickOff.Play(160f, 1f);
				stateWiggler.Start();
				if (onUpdate != null)
					onUpdate();
			}
			else if (onConfirm != null)
			{
				Sounds.ui_click.Play(160f, 1f);
				onConfirm();
			}
		}

		protected override void OnSelect()
		{
			sine.Restart();
		}

		protected override void OnDeselect()
		{
		}

		public override void TweenIn()
		{
			Position = TweenFrom;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(TweenFrom, TweenTo, t.Eased);
			};
			Add(tween);
		}

		public override void TweenOut()
		{
			Vector2 start = Position;
			Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			tween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(start, TweenFrom, t.Eased);
			};
			Add(tween);
		}
	}
}
