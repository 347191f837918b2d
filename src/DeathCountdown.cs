/*
 * Shows a countdown digit 16 pixels above its entity that pops in at triple size and eases down to
 * double size each time SetNumber is called.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class DeathCountdown : CompositeComponent
	{
		public bool HUDVisible;

		private Tween tween;
		private Text text;

		public DeathCountdown()
			: base(true, false)
		{
			text = new Text(TFGame.Font, "", Vector2.Zero, Text.HorizontalAlign.Center, Text.VerticalAlign.Center);
			text.Position = new Vector2(0, -16);
			Add(text);

			// Persist keeps the tween attached after it finishes so SetNumber can restart it for
			// each digit, and BackOut lets the scale dip below 2 before settling.
			tween = Tween.Create(Tween.TweenMode.Persist, Ease.BackOut, 60, false);
			tween.OnUpdate = (t) => text.Scale = Vector2.One * MathHelper.Lerp(3f, 2f, t.Eased);
			Add(tween);
		}

		public void SetNumber(int num)
		{
			HUDVisible = true;
			text.DrawText = num.ToString();
			// Resetting to 3 before Start makes each new digit appear large right away.
			text.Scale = Vector2.One * 3f;
			tween.Start();
		}

		public override void Render()
		{
			text.DrawOutline(1);
			base.Render();
		}
	}
}
