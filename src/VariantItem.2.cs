/*
 * Base for every entry in the variant list. Each frame it fades an entry out as it scrolls near
 * the top of the UI camera. It slides entries in from 320 pixels to the left and back out with
 * tweens. Selecting an entry scrolls the camera to it and draws it in front by lowering its depth.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public abstract class VariantItem : MenuItem
	{
		public static readonly Color ActiveSelection = Calc.HexToColor("D8F878");
		public static readonly Color NormalSelection = Calc.HexToColor("3CBCFC");

		public float Alpha
		{
			get;
			private set;
		}

		public VariantItem()
			: base(Vector2.Zero)
		{
		}

		public override void Update()
		{
			base.Update();

			float atBottom = this.MainMenu.UILayer.Camera.Y + 40 - Y;
			if (atBottom < 0)
				Alpha = 1;
			else
				Alpha = 1 - (atBottom / 6f);
		}

		public override void TweenIn()
		{
			Vector2 from = this.Position + new Vector2(-320, 0);
			Vector2 to = this.Position;
			this.Position = from;

			Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, true);
			t.OnUpdate = (t2) => this.Position = Vector2.Lerp(from, to, t2.Eased);
			this.Add(t);
		}

		public override void TweenOut()
		{
			Vector2 from = this.Position;
			Vector2 to = this.Position + new Vector2(-320, 0);

			Tween t = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 12, true);
			t.OnUpdate = (t2) => this.Position = Vector2.Lerp(from, to, t2.Eased);
			this.Add(t);
		}

		protected override void OnSelect()
		{
			// Keeps the selected entry about 120 pixels below the camera top, clamped so the
			// camera never scrolls above 0.
			this.MainMenu.TweenUICameraToY(Math.Max(0, Y - 120), 10);
			// Undone by OnDeselect's Depth++, so the two must stay paired.
			Depth--;
		}

		protected override void OnDeselect()
		{
			Depth++;
		}
	}
}
